using System;
using System.Collections.Specialized;
using System.Globalization;
using System.Net;
using System.Text;

namespace aspNetEmail.Calendaring
{
	/// <summary>
	/// A meeting request (one event) in iCalendar (RFC 5545) or vCalendar 1.0 form.
	/// </summary>
	[Serializable]
	[CLSCompliant(true)]
	public class iCalendar
	{
		#region Declarations
		private string location;
		private string summary;
		private string description;
		private DateTime startDate;
		private DateTime endDate;
		private iCalendarType type;
		private CalendarEvent calendarEvent = new CalendarEvent();
		private string uid = Guid.NewGuid().ToString();
		private DateTime stamp = DateTime.UtcNow;
		private string name;
		private NameValueCollection headers = new NameValueCollection();
		#endregion
		#region Constructors
		/// <summary>
		/// Times are taken as local (unless their Kind is Utc) and written in UTC, which every
		/// client shows in its own zone, so timeZoneIndex is not needed and not used.
		/// </summary>
		public iCalendar(string location, string summary, string description, DateTime startDate, DateTime endDate, int timeZoneIndex, iCalendarType calendarType)
		{
			this.location = location;
			this.summary = summary;
			this.description = description;
			this.startDate = startDate;
			this.endDate = endDate;
			this.type = calendarType;
			// Unique, so that two calendars in one message keep apart.
			this.name = "invite-" + this.uid.Substring(0, 8) + ".ics";
		}
		#endregion
		#region Properties
		public CalendarEvent Event
		{
			get { return this.calendarEvent; }
		}
		/// <summary>
		/// The name of the calendar part, and the name that ClearCalendar(string) looks for.
		/// </summary>
		public string Name
		{
			get { return this.name; }
		}
		public iCalendarType Type
		{
			get { return this.type; }
		}
		public OptimizedFormat OptimizedFormat
		{
			get { return OptimizedFormat.RFC; }
		}
		/// <summary>
		/// Quoted-printable, which also suits the generated text and HTML parts.
		/// </summary>
		public MailEncoding ContentTransferEncoding
		{
			get { return MailEncoding.QuotedPrintable; }
		}
		/// <summary>
		/// Extra MIME headers for the calendar part, other than Content-Type and
		/// Content-Transfer-Encoding.
		/// </summary>
		public NameValueCollection Headers
		{
			get { return this.headers; }
		}
		#endregion
		#region Methods
		/// <summary>
		/// A readable summary of the event, for clients that cannot read the calendar.
		/// </summary>
		public string FormatForPlainText(iCalendarType type)
		{
			return this.Format("{0} {1}\r\n", false);
		}

		/// <summary>
		/// The summary of <see cref="FormatForPlainText"/>, HTML-encoded.
		/// </summary>
		public string FormatForHtml(iCalendarType type)
		{
			return "<html><body>\r\n" + this.Format("<b>{0}</b> {1}<br>\r\n", true) + "</body></html>";
		}

		/// <summary>
		/// A new body part that carries this calendar.
		/// </summary>
		public MimeBodyPart ToMimeBodyPart()
		{
			MimeBodyPart part = new MimeBodyPart();
			part.SetCalendar(this);
			if (this.type == iCalendarType.iCal)
			{
				part.ContentType = "text/calendar; method=" + this.Method() + "; name=\"" + this.name + "\"";
			}
			else
			{
				part.ContentType = "text/x-vcalendar; name=\"" + this.name + "\"";
			}
			part.ContentTransferEncoding = this.ContentTransferEncoding;
			return part;
		}

		/// <summary>
		/// The calendar object itself.
		/// </summary>
		public override string ToString()
		{
			bool iCal = this.type == iCalendarType.iCal;
			Attendee organizer = this.calendarEvent.Organizer;
			StringBuilder sb = new StringBuilder();
			this.Append(sb, "BEGIN", "VCALENDAR");
			this.Append(sb, "VERSION", iCal ? "2.0" : "1.0");
			this.Append(sb, "PRODID", "-//Email//Calendaring//EN");
			this.Append(sb, "METHOD", iCal ? this.Method() : null);
			this.Append(sb, "BEGIN", "VEVENT");
			this.Append(sb, "UID", this.uid);
			this.Append(sb, "DTSTAMP", iCal ? ToUtc(this.stamp) : null);
			this.Append(sb, "SEQUENCE", "0");
			this.Append(sb, "DTSTART", ToUtc(this.startDate));
			this.Append(sb, "DTEND", ToUtc(this.endDate));
			this.Append(sb, "SUMMARY", this.summary);
			this.Append(sb, "LOCATION", this.location);
			this.Append(sb, "DESCRIPTION", this.description);
			if (iCal)
			{
				this.Append(sb, "ORGANIZER" + CommonName(organizer), MailTo(organizer.Email));
			}
			else
			{
				this.Append(sb, "ATTENDEE;ROLE=ORGANIZER", organizer.Email);
			}
			foreach (Attendee attendee in this.calendarEvent.Attendees)
			{
				if (iCal)
				{
					this.Append(sb, "ATTENDEE" + CommonName(attendee) + ";ROLE=" + attendee.Role.ToString().Replace('_', '-') + ";PARTSTAT=" + (attendee.ParticipationStatus == ParticipationStatus.NEEDSACTION ? "NEEDS-ACTION" : attendee.ParticipationStatus.ToString()) + ";RSVP=" + (attendee.RSVP ? "TRUE" : "FALSE"), MailTo(attendee.Email));
				}
				else
				{
					this.Append(sb, "ATTENDEE;ROLE=ATTENDEE;EXPECT=" + (attendee.Role == RoleType.OPT_PARTICIPANT ? "REQUEST" : attendee.Role == RoleType.NON_PARTICIPANT ? "FYI" : "REQUIRE") + ";STATUS=" + (attendee.ParticipationStatus == ParticipationStatus.NEEDSACTION ? "NEEDS ACTION" : attendee.ParticipationStatus.ToString()) + ";RSVP=" + (attendee.RSVP ? "YES" : "NO"), attendee.Email);
				}
			}
			this.Append(sb, "END", "VEVENT");
			this.Append(sb, "END", "VCALENDAR");
			return sb.ToString();
		}

		/// <summary>
		/// RFC 5546 wants at least one attendee in a REQUEST; without any the event is published.
		/// </summary>
		private string Method()
		{
			return this.calendarEvent.Attendees.Count > 0 ? "REQUEST" : "PUBLISH";
		}

		private void Append(StringBuilder sb, string name, string value)
		{
			iCalendarProperty property = new iCalendarProperty();
			property.Name = name;
			property.ValueProp = value;
			sb.Append(property.ToString(this.type));
		}

		private static string ToUtc(DateTime date)
		{
			return date.ToUniversalTime().ToString("yyyyMMdd'T'HHmmss'Z'", CultureInfo.InvariantCulture);
		}

		private static string MailTo(string email)
		{
			return (email == null || email.Length == 0) ? null : "mailto:" + email;
		}

		private static string CommonName(Attendee person)
		{
			return person.FullName == null ? string.Empty : ";CN=\"" + person.FullName.Replace("\"", "'") + "\"";
		}

		/// <summary>
		/// Label and value lines of the readable summary; values left null are left out.
		/// </summary>
		private string Format(string format, bool html)
		{
			string attendees = null;
			foreach (Attendee attendee in this.calendarEvent.Attendees)
			{
				attendees = (attendees == null ? string.Empty : attendees + ", ") + Person(attendee);
			}
			string[] lines = { "Summary:", this.summary, "Location:", this.location, "Start:", this.startDate.ToString("f", CultureInfo.CurrentCulture),
				"End:", this.endDate.ToString("f", CultureInfo.CurrentCulture), "Organizer:", Person(this.calendarEvent.Organizer), "Attendees:", attendees, "Description:", this.description };
			StringBuilder sb = new StringBuilder();
			for (int i = 0; i < lines.Length; i += 2)
			{
				if (lines[i + 1] != null)
				{
					sb.AppendFormat(format, lines[i], html ? WebUtility.HtmlEncode(lines[i + 1]) : lines[i + 1]);
				}
			}
			return sb.ToString();
		}

		private static string Person(Attendee person)
		{
			return (person.FullName == null || person.FullName == person.Email) ? person.Email : person.FullName + " <" + person.Email + ">";
		}
		#endregion
	}
}
