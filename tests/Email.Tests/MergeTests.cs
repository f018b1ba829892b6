using System;
using System.Collections;
using System.Data;
using System.IO;
using System.Collections.Specialized;
using System.Diagnostics;
using System.Linq;
using System.Text;

using aspNetEmail;
using aspNetEmail.Queuing;
using aspNetEmailInternal;
using Xunit;

namespace Email.Tests
{
	/// <summary>
	/// Mail merges, the pickup and spool folders, the queue writers and CSV input. Every folder is
	/// a temporary one, removed after each test.
	/// </summary>
	public class MergeTests : IClassFixture<SmtpHost>, IDisposable
	{
		readonly string root = Path.Combine(Path.GetTempPath(), "mergetests-" + Guid.NewGuid().ToString("N"));
		readonly SmtpHost host;

		public MergeTests(SmtpHost host)
		{
			this.host = host;
			host.Clear();
			Directory.CreateDirectory(root);
		}

		public void Dispose() { Directory.Delete(root, true); }

		string NewDir()
		{
			string dir = Path.Combine(root, Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dir);
			return dir;
		}

		static string F(EmailMessage m, string column) { return m.MMPrefix + column + m.MMSuffix; }

		/// <summary>A template addressed to the Email column and greeting the Name column.</summary>
		static EmailMessage Template()
		{
			Licence.Load();
			EmailMessage m = new EmailMessage();
			m.FromAddress = "sender@example.com";
			m.AddTo(F(m, "Email"));
			m.Subject = "Hi " + F(m, "Name");
			m.Body = "Dear " + F(m, "Name");
			return m;
		}

		static DataTable People(params string[] names)
		{
			DataTable t = new DataTable("people");
			t.Columns.Add("Email");
			t.Columns.Add("Name");
			foreach (string n in names)
				t.Rows.Add(n.ToLower() + "@example.com", n);
			return t;
		}

		/// <summary>The texts of the files matching the pattern, in name order.</summary>
		static string[] Files(string dir, string pattern = "*")
		{
			return Directory.GetFiles(dir, pattern).OrderBy(f => f, StringComparer.Ordinal).Select(File.ReadAllText).ToArray();
		}

		/// <summary>The greeted names found in the files, sorted.</summary>
		static string Names(string dir, string pattern = "*")
		{
			return string.Join(",", Files(dir, pattern).Select(t => t.Contains("Dear Ann") ? "Ann" : t.Contains("Dear Bob") ? "Bob" : t.Contains("Dear Cy") ? "Cy" : "?").OrderBy(n => n));
		}

		/// <summary>The addresses the server received, one message per entry, in arrival order.</summary>
		string Received() { return string.Join(",", host.Messages().Select(r => string.Join("+", r.RcptTos))); }

		EmailMessage SmtpTemplate()
		{
			EmailMessage m = Template();
			m.Server = host.Server;
			return m;
		}

		[Fact]
		public void SmtpMergeSendsEveryRowFromEverySource()
		{
			EmailMessage m = SmtpTemplate();
			Stopwatch watch = Stopwatch.StartNew();
			Assert.True(m.SendMailMerge(People("Ann", "Bob", "Cy"), 2, 300));
			Assert.True(watch.ElapsedMilliseconds >= 300);
			Assert.Equal("ann@example.com,bob@example.com,cy@example.com", Received());
			Received ann = host.Messages()[0];
			Assert.Equal("Hi Ann", ann.HeaderValue("Subject"));
			Assert.Equal("Dear Ann", ann.FirstPart("text/plain").Text.TrimEnd());
			Assert.Equal(3, m.MailMergeSuccess.Count);

			DataSet ds = new DataSet();
			ds.Tables.Add(People("Ann"));
			host.Clear();
			Assert.True(m.SendMailMerge(ds));
			Assert.True(m.SendMailMerge(new DataView(People("Ann", "Bob", "Cy"), "Name <> 'Bob'", "Name DESC", DataViewRowState.CurrentRows)));
			Assert.True(m.SendMailMerge(new[] { new { Email = "bob@example.com", Name = "Bob" } }));
			Assert.True(m.SendMailMerge(People("Cy").CreateDataReader()));
			Assert.True(m.SendMailMerge(People("Ann").CreateDataReader(), 1, 10));
			Assert.True(m.EndSendMailMerge(m.BeginSendMailMerge(People("Bob"), -1, -1, null, null)));
			Assert.Equal("ann@example.com,cy@example.com,ann@example.com,bob@example.com,cy@example.com,ann@example.com,bob@example.com", Received());
			Assert.Equal("Hi " + F(m, "Name"), m.Subject);
			Assert.False(m.IsConnected);
		}

		[Fact]
		public void SmtpMergeFillsFieldsWithOtherDelimiters()
		{
			Licence.Load();
			EmailMessage m = new EmailMessage(host.Server);
			m.MMPrefix = "[[";
			m.MMSuffix = "]]";
			m.FromAddress = "[[Sender]]";
			m.FromName = "[[Name]] Team";
			m.AddTo("[[Email]]");
			m.AddBcc("audit@example.com");
			m.Subject = "Order [[Order]]";
			m.Body = "Dear [[Name]], order [[Order]] is ready.";
			m.XHeaders = new NameValueCollection { { "Customer", "[[Name]]" } };
			DataTable t = People("Ann", "Bob");
			t.Columns.Add("Order");
			t.Columns.Add("Sender");
			t.Rows[0]["Order"] = "17";
			t.Rows[0]["Sender"] = "shop@example.com";
			t.Rows[1]["Order"] = "18";
			t.Rows[1]["Sender"] = "store@example.com";
			Assert.True(m.SendMailMerge(t));
			Received[] r = host.Messages();
			Assert.Equal("shop@example.com", r[0].MailFrom);
			Assert.Equal(new[] { "ann@example.com", "audit@example.com" }, r[0].RcptTos);
			Assert.Equal("Order 17", r[0].HeaderValue("Subject"));
			Assert.Contains("[[Name]] Team", r[0].HeaderValue("From"));
			Assert.Equal("Ann", r[0].HeaderValue("X-Customer"));
			Assert.Equal("Dear Bob, order 18 is ready.", r[1].FirstPart("text/plain").Text.TrimEnd());
			Assert.Equal("store@example.com", r[1].MailFrom);
			Assert.Equal("[[Sender]]", m.FromAddress);
		}

		[Fact]
		public void SmtpListMergesSendToEveryAddress()
		{
			Licence.Load();
			EmailMessage m = new EmailMessage(host.Server);
			m.MMPrefix = "<%";
			m.MMSuffix = "%>";
			m.FromAddress = "sender@example.com";
			m.Subject = "News";
			string path = Path.Combine(root, "list.txt");
			File.WriteAllText(path, "ann@example.com\n\nbob@example.com\n");
			Assert.True(m.SendMailMergeList(path, -1, -1));
			Assert.True(m.SendMailMergeList(new ArrayList { "cy@example.com" }, -1, -1));
			Assert.True(m.SendMailMergeList(new[] { "ann@example.com", " " }, 1, 1));
			Assert.True(m.SendMailMergeList("bob@example.com; cy@example.com;", ";", -1, -1));
			Assert.Equal("ann@example.com,bob@example.com,cy@example.com,ann@example.com,bob@example.com,cy@example.com", Received());
		}

		[Fact]
		public void SmtpMergeEventsProgressAndCancelling()
		{
			EmailMessage m = SmtpTemplate();
			ArrayList seen = new ArrayList(), progress = new ArrayList();
			m.BeforeRowMerge += (s, e) => seen.Add(e.DataRow["Name"]);
			m.MMProgress += (row, ok) => progress.Add(row["Name"] + ":" + ok);
			m.MergedRowSent += (s, e) => e.Cancel = e.Row["Name"].Equals("Bob");
			Assert.False(m.SendMailMerge(People("Ann", "Bob", "Cy")));
			Assert.Equal(new ArrayList { "Ann", "Bob" }, seen);
			Assert.Equal(new ArrayList { "Ann:True", "Bob:True" }, progress);
			Assert.Equal("ann@example.com,bob@example.com", Received());

			// CancelMailMerge stops the loop before the next row.
			EmailMessage c = SmtpTemplate();
			c.MergedRowSent += (s, e) => c.CancelMailMerge = true;
			host.Clear();
			Assert.True(c.SendMailMerge(People("Ann", "Bob")));
			Assert.Equal("ann@example.com", Received());

			// A refused recipient fails only its row.
			using (SmtpHost refusing = SmtpHost.Start("--refuse", "bob@example.com"))
			{
				EmailMessage f = Template();
				f.Server = refusing.Server;
				f.ThrowException = false;
				ArrayList outcomes = new ArrayList();
				f.MergedRowSent += (s, e) => outcomes.Add(e.Success);
				Assert.True(f.SendMailMerge(People("Ann", "Bob", "Cy")));
				Assert.Equal(new ArrayList { true, false, true }, outcomes);
				Assert.Equal(2, f.MailMergeSuccess.Count);
				Assert.Equal(2, refusing.Messages().Length);
			}
		}

		[Fact]
		public void SmtpMergeLoadsEachRowsAttachment()
		{
			string ann = Path.Combine(root, "ann.txt");
			File.WriteAllText(ann, "for ann");
			DataTable t = People("Ann", "Bob", "Cy");
			t.Columns.Add("File");
			t.Rows[0]["File"] = ann;
			t.Rows[1]["File"] = "";
			t.Rows[2]["File"] = Path.Combine(root, "missing.txt");

			EmailMessage m = SmtpTemplate();
			m.AddAttachment(F(m, "File"), AttachmentMMBehavior.DoNotSend);
			m.ThrowException = false;
			Assert.True(m.SendMailMerge(t));
			Received only = host.Messages().Single();
			Assert.Equal(new[] { "ann@example.com" }, only.RcptTos);
			Assert.Contains(only.Parts, p => p.FileName == "ann.txt");
			string queue = NewDir();
			Assert.True(new Rfc2822Queue(m) { Directory = queue }.SendMailMerge(t));
			Assert.Contains("ann.txt", Files(queue).Single());

			host.Clear();
			EmailMessage w = SmtpTemplate();
			w.AddAttachment(F(w, "File"), AttachmentMMBehavior.SendWithoutAttachment);
			Assert.True(w.SendMailMerge(t));
			Received[] r = host.Messages();
			Assert.Equal(3, r.Length);
			Assert.Contains(r[0].Parts, p => p.FileName == "ann.txt");
			Assert.DoesNotContain(r[1].Parts, p => p.FileName != null);
			Assert.DoesNotContain(r[2].Parts, p => p.FileName != null);

			EmailMessage x = SmtpTemplate();
			x.AddAttachment(F(x, "File"), AttachmentMMBehavior.ThrowException);
			Assert.Throws<EmailException>(() => x.SendMailMerge(t));
		}

		[Fact]
		public void PickupWritesOneFilePerRowFromEverySource()
		{
			Licence.Load();
			string single = NewDir();
			EmailMessage one = new EmailMessage();
			one.FromAddress = "sender@example.com";
			one.AddTo("solo@example.com");
			one.Subject = "Solo";
			Assert.True(one.SendToMSPickup(single));
			string text = Files(single, "*.eml").Single();
			Assert.StartsWith(string.Format(EmailMessage.MSXSender, "sender@example.com"), text);
			Assert.Contains(string.Format(EmailMessage.MSXReceiver, "solo@example.com"), text);
			Assert.Contains("Solo", text);

			EmailMessage m = Template();
			DataTable people = People("Ann", "Bob", "Cy");
			string table = NewDir(), set = NewDir(), view = NewDir(), list = NewDir(), reader = NewDir(), async = NewDir();
			Assert.True(m.SendMailMergeToMSPickup(people, table));
			string[] texts = Files(table);
			Assert.Equal(3, texts.Length);
			string ann = texts.Single(t => t.Contains("Dear Ann"));
			Assert.Contains(string.Format(EmailMessage.MSXReceiver, "ann@example.com"), ann);
			Assert.Contains("Hi Ann", ann);
			Assert.DoesNotContain("bob@example.com", ann);

			DataSet ds = new DataSet();
			ds.Tables.Add(People("Ann", "Bob"));
			Assert.True(m.SendMailMergeToMSPickup(ds, set));
			Assert.Equal("Ann,Bob", Names(set));

			DataView dv = new DataView(people, "Name <> 'Bob'", "Name DESC", DataViewRowState.CurrentRows);
			Assert.True(m.SendMailMergeToMSPickup(dv, view));
			Assert.Equal("Ann,Cy", Names(view));

			Assert.True(m.SendMailMergeToMSPickup(new[] { new { Email = "bob@example.com", Name = "Bob" } }, list));
			Assert.Equal("Bob", Names(list));

			Assert.True(m.SendMailMergeToMSPickup(People("Cy").CreateDataReader(), reader));
			Assert.True(m.SendMailMergeToMSPickup(people.Select("Name = 'Ann'"), reader));
			Assert.Equal("Ann,Cy", Names(reader));

			Assert.True(m.EndSendMailMergeToMSPickup(m.BeginSendMailMergeToMSPickup(People("Ann"), async, null, null)));
			Assert.Equal("Ann", Names(async));

			// The template comes back after every merge.
			Assert.Equal("Hi " + F(m, "Name"), m.Subject);
			Assert.Equal(F(m, "Email"), m.To);
		}

		[Fact]
		public void PickupListMergesAddressEveryEntryEvenWithOtherDelimiters()
		{
			Licence.Load();
			EmailMessage m = new EmailMessage();
			m.MMPrefix = "[[";
			m.MMSuffix = "]]";
			m.FromAddress = "sender@example.com";
			m.Subject = "List";
			string array = NewDir(), separated = NewDir(), file = NewDir(), arrayList = NewDir();

			Assert.True(m.SendMailMergeListToMSPickup(new[] { "ann@example.com", " ", "bob@example.com " }, array));
			Assert.True(m.SendMailMergeListToMSPickup("ann@example.com;bob@example.com", ";", separated));
			string path = Path.Combine(root, "list.txt");
			File.WriteAllText(path, "ann@example.com\nbob@example.com\n");
			Assert.True(m.SendMailMergeListToMSPickup(path, file));
			Assert.True(m.SendMailMergeListToMSPickup(new ArrayList { "ann@example.com", "bob@example.com" }, arrayList));
			foreach (string dir in new[] { array, separated, file, arrayList })
			{
				string[] texts = Files(dir);
				Assert.Equal(2, texts.Length);
				Assert.Single(texts, t => t.Contains(string.Format(EmailMessage.MSXReceiver, "ann@example.com")));
				Assert.Single(texts, t => t.Contains(string.Format(EmailMessage.MSXReceiver, "bob@example.com")));
			}
		}

		[Fact]
		public void IMailSpoolGetsDataAndQueueFilesPerMessage()
		{
			string dFiles = string.Format(ConfigStrings.DataFileFormat, "*"), qFiles = string.Format(ConfigStrings.ControlFileFormat, "*");
			EmailMessage one = Template();
			one.SetToList(null);
			one.AddTo("solo@example.com");
			string single = NewDir();
			Assert.True(one.SendToIMailQueue(single));
			string q = Files(single, qFiles).Single();
			string d = Directory.GetFiles(single, dFiles).Single();
			Assert.StartsWith(string.Format(ConfigStrings.DataFileLineFormat, d), q);
			Assert.Contains(string.Format(ConfigStrings.SenderLineFormat, "sender@example.com"), q);
			Assert.Contains(string.Format(ConfigStrings.RecipientLineFormat, "solo@example.com"), q);

			// The queue file names the data file that a write handler chose, on its own and in a merge.
			string data = string.Format(ConfigStrings.DataFileFormat, "renamed"), renamed = NewDir(), mergeRenamed = NewDir();
			one.BeforeQueueWrite += (s, e) => e.Filenames[1] = data;
			Assert.True(one.SendToIMailQueue(renamed));
			Assert.StartsWith(string.Format(ConfigStrings.DataFileLineFormat, Path.Combine(renamed, data)), Files(renamed, qFiles).Single());
			EmailMessage handled = Template();
			handled.BeforeQueueWrite += (s, e) => e.Filenames[1] = data;
			Assert.True(handled.SendMailMergeToIMailQueue(People("Cy"), mergeRenamed));
			Assert.StartsWith(string.Format(ConfigStrings.DataFileLineFormat, Path.Combine(mergeRenamed, data)), Files(mergeRenamed, qFiles).Single());

			EmailMessage m = Template();
			string table = NewDir(), view = NewDir(), list = NewDir(), async = NewDir();
			Assert.True(m.SendMailMergeToIMailQueue(People("Ann", "Bob"), table));
			Assert.Equal("Ann,Bob", Names(table, dFiles));
			Assert.Single(Files(table, qFiles), t => t.Contains(string.Format(ConfigStrings.RecipientLineFormat, "bob@example.com")));
			Assert.True(m.SendMailMergeToIMailQueue(new DataView(People("Ann", "Bob"), "Name = 'Bob'", null, DataViewRowState.CurrentRows), view));
			Assert.Equal("Bob", Names(view, dFiles));
			Assert.True(m.EndSendMailMergeToIMailQueue(m.BeginSendMailMergeToIMailQueue(People("Cy"), async, null, null)));
			Assert.Equal("Cy", Names(async, dFiles));

			EmailMessage l = Template();
			l.SetToList(null);
			l.MMPrefix = "[[";
			l.MMSuffix = "]]";
			Assert.True(l.SendMailMergeListToIMailQueue("ann@example.com,bob@example.com", ",", list));
			Assert.Equal(2, Files(list, qFiles).Count(t => t.Contains("@example.com")));
		}

		[Fact]
		public void IisPickupWriterWritesMessagesAndMerges()
		{
			EmailMessage m = Template();
			string single = NewDir(), table = NewDir(), set = NewDir(), view = NewDir(), list = NewDir(), arrays = NewDir();
			IISSmtp iis = new IISSmtp(m);
			iis.PickupDirectory = table;
			Assert.True(iis.SendMailMerge(People("Ann", "Bob")));
			Assert.Equal("Ann,Bob", Names(table, "*.eml"));
			string ann = Files(table).Single(t => t.Contains("Dear Ann"));
			Assert.StartsWith(string.Format(EmailMessage.MSXSender, "sender@example.com") + string.Format(EmailMessage.MSXReceiver, "ann@example.com"), ann);

			DataSet ds = new DataSet();
			ds.Tables.Add(People("Cy"));
			Assert.True(new IISSmtp(m) { PickupDirectory = set }.SendMailMerge(ds));
			Assert.True(new IISSmtp(m) { PickupDirectory = view }.SendMailMerge(new DataView(People("Ann", "Bob"), "Name = 'Bob'", null, DataViewRowState.CurrentRows)));
			Assert.True(new IISSmtp(m) { PickupDirectory = list }.SendMailMerge(new[] { new { Email = "ann@example.com", Name = "Ann" } }));
			Assert.Equal("Cy", Names(set));
			Assert.Equal("Bob", Names(view));
			Assert.Equal("Ann", Names(list));

			// The write event may move a file or cancel it.
			IISSmtp events = new IISSmtp();
			events.PickupWrite += (s, e) => { if (e.Contents.Contains("solo")) e.Path = Path.Combine(single, "moved.eml"); else e.Cancel = true; };
			EmailMessage solo = Template();
			solo.SetToList(null);
			solo.AddTo("solo@example.com");
			Assert.True(events.Send(solo, single));
			Assert.True(File.Exists(Path.Combine(single, "moved.eml")));
			solo.SetToList(null);
			solo.AddTo("other@example.com");
			Assert.False(events.Send());
			Assert.Single(Directory.GetFiles(single));

			EmailMessage l = Template();
			l.SetToList(null);
			l.MMPrefix = "[[";
			l.MMSuffix = "]]";
			IISSmtp lists = new IISSmtp(l) { PickupDirectory = arrays };
			Assert.True(lists.SendMailMergeList(new[] { "ann@example.com" }));
			Assert.True(lists.SendMailMergeList(new ArrayList { "bob@example.com" }));
			Assert.True(lists.SendMailMergeList("cy@example.com\r\ndi@example.com", "\r\n"));
			Assert.Equal(4, Directory.GetFiles(arrays).Length);
		}

		[Fact]
		public void IMailWriterWritesDataAndQueueFiles()
		{
			string dFiles = string.Format(ConfigStrings.DataFileFormat, "*"), qFiles = string.Format(ConfigStrings.ControlFileFormat, "*");
			EmailMessage m = Template();
			string dir = NewDir(), merged = NewDir();
			IMail imail = new IMail();
			imail.Host = "relay.example.com";
			int writes = 0;
			imail.IMailWrite += (s, e) => { writes++; if (e.DFileContents.Contains("Dear Bob")) e.Cancel = true; };
			imail.EmailMessage = m;
			imail.SpoolDirectory = merged;
			Assert.True(imail.SendMailMerge(People("Ann", "Bob")));
			Assert.Equal(2, writes);
			Assert.Equal("Ann", Names(merged, dFiles));
			string q = Files(merged, qFiles).Single();
			Assert.Contains(string.Format(ConfigStrings.DomainLineFormat, "relay.example.com"), q);
			Assert.Contains(string.Format(ConfigStrings.RecipientLineFormat, "ann@example.com"), q);

			EmailMessage solo = Template();
			solo.SetToList(null);
			solo.AddTo("solo@example.com");
			Assert.True(new IMail().Send(solo, dir));
			Assert.Single(Directory.GetFiles(dir, dFiles));
			Assert.Contains(string.Format(ConfigStrings.DomainLineFormat, "example.com"), Files(dir, qFiles).Single());
		}

		[Fact]
		public void MailEnableWriterPairsMessageAndCommandFiles()
		{
			EmailMessage m = Template();
			string queue = NewDir(), command = NewDir();
			Assert.Throws<DirectoryNotFoundException>(() => new MailEnable().QueueDirectory = Path.Combine(root, "missing"));
			Assert.Throws<DirectoryNotFoundException>(() => new MailEnable().CommandDirectory = Path.Combine(root, "missing"));

			MailEnable me = new MailEnable(m);
			me.QueueDirectory = queue;
			me.CommandDirectory = command;
			string cancelled = null;
			me.MailEnableWrite += (s, e) => { if (e.MAIContents.Contains("Dear Cy")) { cancelled = e.MAIPath; e.Cancel = true; } };
			Assert.True(me.SendMailMerge(People("Ann", "Bob", "Cy")));
			Assert.Equal("Ann,Bob", Names(queue));
			Assert.Equal(Directory.GetFiles(queue).Select(Path.GetFileName).OrderBy(f => f), Directory.GetFiles(command).Select(Path.GetFileName).OrderBy(f => f));
			Assert.False(File.Exists(cancelled));
			string[] commands = Files(command);
			Assert.Single(commands, t => t.Contains("bob@example.com"));
			Assert.All(commands, t => Assert.Contains("sender@example.com", t));

			EmailMessage solo = Template();
			solo.SetToList(null);
			solo.AddTo("solo@example.com");
			me.EmailMessage = solo;
			Assert.True(me.Send());
			Assert.Equal(3, Directory.GetFiles(command).Length);
		}

		[Fact]
		public void SmarterMailWriterWritesMessageAndHeaderFiles()
		{
			EmailMessage m = Template();
			string dir = NewDir(), merged = NewDir();
			SmarterMail sm = new SmarterMail(m);
			sm.SpoolDirectory = merged;
			int writes = 0;
			sm.SmarterMailWrite += (s, e) => writes++;
			Assert.True(sm.SendMailMerge(People("Ann", "Bob")));
			Assert.Equal(2, writes);
			Assert.Equal("Ann,Bob", Names(merged, "*.eml"));
			Assert.Single(Files(merged, "*.hdr"), t => t.Contains("bob@example.com"));

			// An empty reverse path leaves the sender line to the From address.
			EmailMessage solo = Template();
			solo.SetToList(null);
			solo.AddTo("solo@example.com");
			solo.ValidateAddress = false;
			solo.ReversePath = "";
			Assert.True(new SmarterMail().Send(solo, dir));
			string[] hdr = Files(dir, "*.hdr").Single().Split(new[] { "\r\n" }, StringSplitOptions.None);
			Assert.Equal("sender@example.com", hdr[1]);
			Assert.Equal("solo@example.com", hdr[2]);
			Assert.Single(Directory.GetFiles(dir, "*.eml"));
		}

		[Fact]
		public void Rfc2822QueueWritesOneFilePerRowWithItsExtension()
		{
			EmailMessage m = Template();
			string dir = NewDir(), merged = NewDir();
			Rfc2822Queue q = new Rfc2822Queue(m);
			Assert.Equal(ErrorCodeHelper.QueueDirNotSpecifiedEx, Assert.Throws<ArgumentNullException>(() => q.Send()).ParamName);
			q.Directory = merged;
			q.FileExtension = ".txt";
			int writes = 0;
			q.Rfc2822QueueWrite += (s, e) => writes++;
			Assert.True(q.SendMailMerge(People("Ann", "Bob", "Cy")));
			Assert.Equal(3, writes);
			Assert.Equal("Ann,Bob,Cy", Names(merged));
			Assert.All(Directory.GetFiles(merged), f => Assert.DoesNotContain(".eml", f));
			Assert.All(Directory.GetFiles(merged), f => Assert.EndsWith(".txt", f));

			EmailMessage solo = Template();
			solo.SetToList(null);
			solo.AddTo("solo@example.com");
			Assert.True(new Rfc2822Queue().Send(solo, dir));
			Assert.EndsWith(".eml", Directory.GetFiles(dir).Single());
		}

		[Fact]
		public void WritersReportTheirOwnErrors()
		{
			EmailMessage m = Template();
			string dir = NewDir();
			IISSmtp iis = new IISSmtp(m) { PickupDirectory = dir };
			EmailException empty = Assert.Throws<EmailException>(() => iis.SendMailMerge(People()));
			Assert.Equal(ErrorHelper.MailMergeNoData, empty.Message);
			Assert.Throws<EmailException>(() => new Rfc2822Queue(m) { Directory = dir }.SendMailMerge(People()));
			Assert.Throws<EmailException>(() => new IISSmtp(m) { PickupDirectory = Path.Combine(root, "missing") }.Send());
			Assert.Throws<EmailException>(() => m.SendMailMergeToMSPickup(People(), dir));
			Assert.Throws<EmailException>(() => m.SendToMSPickup(Path.Combine(root, "missing")));

			// A row without a recipient is reported and skipped; the other rows are written.
			DataTable people = People("Ann", "Bob", "Cy");
			people.Rows[1]["Email"] = DBNull.Value;
			m.ThrowException = false;
			Assert.False(m.SendToMSPickup(Path.Combine(root, "missing")));
			Assert.False(m.SendToIMailQueue(Path.Combine(root, "missing")));
			foreach (QueueBase writer in new QueueBase[] { new IISSmtp(m) { PickupDirectory = NewDir() }, new Rfc2822Queue(m) { Directory = NewDir() } })
			{
				ArrayList outcomes = new ArrayList();
				writer.MergedRowSent += (s, e) => outcomes.Add(e.Success);
				Assert.True(writer.SendMailMerge(people));
				Assert.Equal(new ArrayList { true, false, true }, outcomes);
				Assert.Equal(ErrorHelper.MailMergeNoRecipients + "1" + ErrorHelper.GenericFullStop, m.LastException().Message);
			}
		}

		[Fact]
		public void CsvFileFeedsAMerge()
		{
			EmailMessage m = Template();
			string path = Path.Combine(root, "people.csv"), semi = Path.Combine(root, "people.txt");
			File.WriteAllText(path, "Email,Name\r\nann@example.com,\"Ann\"\r\nbob@example.com,Bob\r\n");
			File.WriteAllText(semi, "Email;Name\nbob@example.com;Bob\n", Encoding.Unicode);
			DataTable parsed = CsvUtility.ParseFile(path);
			CsvUtility reader = new CsvUtility();
			reader.Separator = ';';
			DataTable read = reader.ReadFile(semi, Encoding.Unicode);
			string a = NewDir(), b = NewDir();
			Assert.True(m.SendMailMergeToMSPickup(parsed, a));
			Assert.True(m.SendMailMergeToMSPickup(read, b));
			Assert.Equal("Ann,Bob", Names(a));
			Assert.Equal("Bob", Names(b));
		}
	}
}
