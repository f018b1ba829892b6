using System;

namespace aspNetEmail.Calendaring
{
	[Serializable]
	public class Attendee
	{
		public Attendee(string email) { throw new NotImplementedException(); }
		public string Email { get { throw new NotImplementedException(); } set { throw new NotImplementedException(); } }
		public string FullName { get { throw new NotImplementedException(); } set { throw new NotImplementedException(); } }
		public ParticipationStatus ParticipationStatus { get { throw new NotImplementedException(); } set { throw new NotImplementedException(); } }
		public RoleType Role { get { throw new NotImplementedException(); } set { throw new NotImplementedException(); } }
		public bool RSVP { get { throw new NotImplementedException(); } set { throw new NotImplementedException(); } }
	}
}
