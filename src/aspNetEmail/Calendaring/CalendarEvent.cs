using System;
using System.Collections;

namespace aspNetEmail.Calendaring
{
	[Serializable]
	public class CalendarEvent
	{
		public Attendee Organizer { get { throw new NotImplementedException(); } }
		public ArrayList Attendees { get { throw new NotImplementedException(); } }
	}
}
