using System;
using System.Collections.Specialized;

namespace aspNetEmail.Calendaring
{
	[Serializable]
	public class iCalendar
	{
		public iCalendar(string location, string summary, string description, DateTime startDate, DateTime endDate, int timeZoneIndex, iCalendarType calendarType) { throw new NotImplementedException(); }
		public CalendarEvent Event { get { throw new NotImplementedException(); } }
		public string Name { get { throw new NotImplementedException(); } }
		public iCalendarType Type { get { throw new NotImplementedException(); } }
		public OptimizedFormat OptimizedFormat { get { throw new NotImplementedException(); } }
		public MailEncoding ContentTransferEncoding { get { throw new NotImplementedException(); } }
		public NameValueCollection Headers { get { throw new NotImplementedException(); } }
		public string FormatForPlainText(iCalendarType type) { throw new NotImplementedException(); }
		public string FormatForHtml(iCalendarType type) { throw new NotImplementedException(); }
		public MimeBodyPart ToMimeBodyPart() { throw new NotImplementedException(); }
		public override string ToString() { throw new NotImplementedException(); }
	}
}
