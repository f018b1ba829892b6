using System;
using System.Collections;

namespace aspNetEmail.Calendaring
{
	/// <summary>
	/// The people of a calendar's event: its organizer and its attendees.
	/// </summary>
	[Serializable]
	[CLSCompliant(true)]
	public class CalendarEvent
	{
		#region Declarations
		private Attendee organizer = new Attendee(null);
		private ArrayList attendees = new ArrayList();
		#endregion
		#region Properties
		/// <summary>
		/// Never null; its Email and FullName start null.
		/// </summary>
		public Attendee Organizer
		{
			get { return this.organizer; }
		}
		/// <summary>
		/// The <see cref="Attendee"/> objects invited.
		/// </summary>
		public ArrayList Attendees
		{
			get { return this.attendees; }
		}
		#endregion
	}
}
