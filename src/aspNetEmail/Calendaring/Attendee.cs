using System;

namespace aspNetEmail.Calendaring
{
	/// <summary>
	/// A person invited to an event; the event's organizer is one too.
	/// </summary>
	[Serializable]
	[CLSCompliant(true)]
	public class Attendee
	{
		#region Declarations
		private string email;
		private string fullName;
		private ParticipationStatus participationStatus = ParticipationStatus.NEEDSACTION;
		private RoleType role = RoleType.REQ_PARTICIPANT;
		private bool rsvp = true;
		#endregion
		#region Constructors
		public Attendee(string email)
		{
			this.email = email;
		}
		#endregion
		#region Properties
		public string Email
		{
			get { return this.email; }
			set { this.email = value; }
		}
		public string FullName
		{
			get { return this.fullName; }
			set { this.fullName = value; }
		}
		public ParticipationStatus ParticipationStatus
		{
			get { return this.participationStatus; }
			set { this.participationStatus = value; }
		}
		public RoleType Role
		{
			get { return this.role; }
			set { this.role = value; }
		}
		/// <summary>
		/// Whether a reply is asked for; true by default, as for attendees taken from the To list.
		/// </summary>
		public bool RSVP
		{
			get { return this.rsvp; }
			set { this.rsvp = value; }
		}
		#endregion
	}
}
