using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;
using System.Text.RegularExpressions;

using aspNetEmail;
using aspNetEmail.Calendaring;
using Xunit;

namespace Email.Tests
{
	public class CalendarTests : IClassFixture<SmtpHost>
	{
		readonly SmtpHost host;

		public CalendarTests(SmtpHost host)
		{
			this.host = host;
			host.Clear();
		}

		// 09:00 and 10:30 UTC, handed over as local times as a caller would.
		static readonly DateTime Start = new DateTime(2030, 1, 2, 9, 0, 0, DateTimeKind.Utc).ToLocalTime();
		static readonly DateTime End = Start.AddMinutes(90);

		static EmailMessage Message()
		{
			Licence.Load();
			EmailMessage msg = new EmailMessage();
			msg.FromAddress = "boss@example.com";
			msg.FromName = "The Boss";
			msg.AddTo("ann@example.com", "Ann Smith");
			msg.AddTo("bob@example.com");
			msg.Subject = "Meeting";
			return msg;
		}

		/// <summary>
		/// The decoded body of the first part of the given content type, or null.
		/// </summary>
		static string Part(string mime, string contentType)
		{
			Match m = Regex.Match(mime, "^Content-Type: " + Regex.Escape(contentType) + "(?<head>.*?)\r\n\r\n(?<body>.*?)\r\n--", RegexOptions.Singleline | RegexOptions.Multiline | RegexOptions.IgnoreCase);
			if (!m.Success)
			{
				return null;
			}
			string body = m.Groups["body"].Value;
			if (m.Groups["head"].Value.IndexOf("quoted-printable", StringComparison.OrdinalIgnoreCase) >= 0)
			{
				body = Regex.Replace(body.Replace("=\r\n", ""), "=([0-9A-F]{2})", q => ((char)Convert.ToInt32(q.Groups[1].Value, 16)).ToString());
			}
			return body;
		}

		/// <summary>
		/// Checks the RFC 5545 content-line syntax (CRLF, iCal folding at 75 octets, NAME;PARAM=..:VALUE,
		/// nested BEGIN/END) and returns the unfolded lines.
		/// </summary>
		static List<string> Parse(string ics)
		{
			Assert.EndsWith("\r\n", ics);
			Assert.DoesNotContain("\n", ics.Replace("\r\n", ""));
			foreach (string physical in ics.Split(new string[] { "\r\n" }, StringSplitOptions.None))
			{
				Assert.True(Encoding.UTF8.GetByteCount(physical) <= 75 || !ics.Contains("VERSION:2.0"), physical);
			}
			List<string> lines = new List<string>(ics.Replace("\r\n ", "").Split(new string[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries));
			Stack<string> open = new Stack<string>();
			foreach (string line in lines)
			{
				Assert.Matches("^[A-Z-]+(;[A-Z-]+=(\"[^\"]*\"|[^\";:,]*))*:", line);
				if (line.StartsWith("BEGIN:"))
				{
					open.Push(line.Substring(6));
				}
				else if (line.StartsWith("END:"))
				{
					Assert.Equal(open.Pop(), line.Substring(4));
				}
			}
			Assert.Empty(open);
			Assert.Equal("BEGIN:VCALENDAR", lines[0]);
			return lines;
		}

		static string Line(List<string> lines, string name)
		{
			return lines.Find(l => l.StartsWith(name + ":") || l.StartsWith(name + ";"));
		}

		[Fact]
		public void InviteToTheToListIsSentWithCalendarAndSummaries()
		{
			EmailMessage msg = Message();
			msg.Server = host.Server;
			iCalendar cal = msg.AddCalendar("Room 1, floor 2", "Plan; the year", Start, End);
			Assert.True(msg.Send());
			Received mail = host.Messages()[0];
			Assert.Contains("method=REQUEST; name=\"" + cal.Name + "\"", mail.Raw);

			List<string> lines = Parse(mail.FirstPart("text/calendar").Text);
			foreach (string name in new string[] { "VERSION", "PRODID", "UID", "DTSTAMP", "SEQUENCE" })
			{
				Assert.NotNull(Line(lines, name));
			}
			Assert.Contains("METHOD:REQUEST", lines);
			Assert.Contains("BEGIN:VEVENT", lines);
			Assert.Contains("DTSTART:20300102T090000Z", lines);
			Assert.Contains("DTEND:20300102T103000Z", lines);
			Assert.Contains("SUMMARY:Plan\\; the year", lines);
			Assert.Contains("LOCATION:Room 1\\, floor 2", lines);
			Assert.Null(Line(lines, "DESCRIPTION"));
			Assert.Contains("ORGANIZER;CN=\"The Boss\":mailto:boss@example.com", lines);
			Assert.Contains("ATTENDEE;CN=\"Ann Smith\";ROLE=REQ-PARTICIPANT;PARTSTAT=NEEDS-ACTION;RSVP=TRUE:mailto:ann@example.com", lines);
			Assert.Contains("ATTENDEE;CN=\"bob@example.com\";ROLE=REQ-PARTICIPANT;PARTSTAT=NEEDS-ACTION;RSVP=TRUE:mailto:bob@example.com", lines);

			Assert.Contains("Plan; the year", mail.FirstPart("text/plain").Text);
			Assert.Contains("The Boss <boss@example.com>", mail.FirstPart("text/plain").Text);
			Assert.Contains("Ann Smith &lt;ann@example.com&gt;", mail.FirstPart("text/html").Text);
		}

		[Fact]
		public void VCalendarInviteIsVersionOneWithOrganizerAsAttendee()
		{
			EmailMessage msg = Message();
			msg.AddCalendar("Room 1", "Plan", "line one\r\nline two; = end", Start, End, -1, iCalendarType.vCal);
			string path = Path.GetTempFileName();
			Assert.True(msg.SaveToFile(path));
			string vcs = Part(File.ReadAllText(path), "text/x-vcalendar");
			File.Delete(path);
			Assert.NotNull(vcs);
			List<string> lines = Parse(vcs);
			Assert.Contains("VERSION:1.0", lines);
			Assert.Null(Line(lines, "METHOD"));
			Assert.Contains("DTSTART:20300102T090000Z", lines);
			Assert.Contains("DESCRIPTION;ENCODING=QUOTED-PRINTABLE:line one=0D=0Aline two\\; =3D end", lines);
			Assert.Contains("ATTENDEE;ROLE=ORGANIZER:boss@example.com", lines);
			Assert.Contains("ATTENDEE;ROLE=ATTENDEE;EXPECT=REQUIRE;STATUS=NEEDS ACTION;RSVP=YES:ann@example.com", lines);
		}

		[Fact]
		public void CallerBuiltCalendarAddressesTheMail()
		{
			Licence.Load();
			iCalendar cal = new iCalendar("Lab", "Review", "Bring <notes> & " + new string('x', 200), Start, End, -1, iCalendarType.iCal);
			cal.Event.Organizer.Email = "chair@example.com";
			cal.Event.Organizer.FullName = "Chair";
			Attendee opt = new Attendee("opt@example.com");
			opt.FullName = "Opt \"Q\" Person";
			opt.Role = RoleType.OPT_PARTICIPANT;
			opt.ParticipationStatus = ParticipationStatus.ACCEPTED;
			opt.RSVP = false;
			cal.Event.Attendees.Add(opt);
			cal.Event.Attendees.Add(new Attendee("req@example.com"));

			EmailMessage msg = new EmailMessage();
			msg.AddCalendar(cal, true);
			Assert.Equal("chair@example.com", msg.FromAddress);
			Assert.Equal("Chair", msg.FromName);
			Assert.Contains("opt@example.com", msg.To);
			Assert.Contains("req@example.com", msg.To);

			List<string> lines = Parse(Part(msg.ToString(), "text/calendar"));
			Assert.Contains("ORGANIZER;CN=\"Chair\":mailto:chair@example.com", lines);
			Assert.Contains("ATTENDEE;CN=\"Opt 'Q' Person\";ROLE=OPT-PARTICIPANT;PARTSTAT=ACCEPTED;RSVP=FALSE:mailto:opt@example.com", lines);
			Assert.Contains("ATTENDEE;ROLE=REQ-PARTICIPANT;PARTSTAT=NEEDS-ACTION;RSVP=TRUE:mailto:req@example.com", lines);
			Assert.Contains("DESCRIPTION:Bring <notes> & " + new string('x', 200), lines);
			Assert.Contains("<b>Description:</b> Bring &lt;notes&gt; &amp; x", cal.FormatForHtml(cal.Type));

			// Without attendees a request is not valid: the calendar is published instead.
			iCalendar open = new iCalendar("Hall", "Open day", null, Start, End, -1, iCalendarType.iCal);
			Assert.Contains("METHOD:PUBLISH", Parse(open.ToString()));
			Assert.StartsWith("text/calendar; method=PUBLISH;", open.ToMimeBodyPart().ContentType);
		}

		[Fact]
		public void TimeZonePropertyWritesItsOffsetAsDigits()
		{
			Assert.Equal("TZID:-0530\r\n", new TimeZoneProperty(new TimeSpan(-5, -30, 0)).ToString(iCalendarType.iCal));
			Assert.Equal("TZID:0900\r\n", new TimeZoneProperty(TimeSpan.FromHours(9)).ToString(iCalendarType.iCal));
		}

		[Fact]
		public void CalendarsAreClearedOneByOneOrAll()
		{
			EmailMessage msg = Message();
			iCalendar first = msg.AddCalendar("A", "First", Start, End);
			iCalendar second = msg.AddCalendar("B", "Second", Start, End);
			string mime = msg.ToString();
			Assert.Contains(first.Name, mime);
			Assert.Contains(second.Name, mime);

			msg.ClearCalendar(first);
			mime = msg.ToString();
			Assert.DoesNotContain(first.Name, mime);
			Assert.Contains("SUMMARY:Second", mime);

			msg.ClearCalendar(" " + second.Name.ToUpper() + " ");
			Assert.Null(Part(msg.ToString(), "text/calendar"));

			msg.AddCalendar("C", "Third", Start, End);
			msg.ClearCalendars();
			Assert.Empty(msg.MimeBodyParts);
		}

		[Fact]
		public void InviteWithoutToListOrSenderGoesToTheErrorHandler()
		{
			Licence.Load();
			EmailMessage msg = new EmailMessage();
			msg.FromAddress = "boss@example.com";
			Assert.Throws<EmailException>(() => msg.AddCalendar("Room", "Plan", Start, End));

			msg = new EmailMessage();
			msg.AddTo("ann@example.com");
			Assert.Throws<EmailException>(() => msg.AddCalendar("Room", "Plan", Start, End));

			// Told not to throw, the message reports the error and still builds the calendar.
			int errors = 0;
			msg.Error += (sender, e) => errors++;
			msg.ThrowException = false;
			iCalendar cal = msg.AddCalendar("Room", "Plan", Start, End);
			Assert.Equal(1, errors);
			Assert.Null(cal.Event.Organizer.Email);
			Assert.Equal(1, cal.Event.Attendees.Count);
		}

		[Fact]
		public void CalendarPartsSurviveTheMergeCopy()
		{
			// A mail merge copies the parts with BinaryFormatter before each row.
			EmailMessage msg = Message();
			iCalendar cal = msg.AddCalendar("Room", "Plan", Start, End);
			MemoryStream stream = new MemoryStream();
			BinaryFormatter formatter = new BinaryFormatter();
			formatter.Serialize(stream, msg.MimeBodyParts);
			stream.Position = 0;
			EmailMessage copy = Message();
			foreach (MimeBodyPart part in (System.Collections.ArrayList)formatter.Deserialize(stream))
			{
				copy.AddMimeBodyPart(part);
			}

			List<string> lines = Parse(Part(copy.ToString(), "text/calendar"));
			Assert.Contains("SUMMARY:Plan", lines);
			Assert.Equal(Line(Parse(cal.ToString()), "UID"), Line(lines, "UID"));
		}
	}
}
