using System;
using System.Collections;
using System.Data;
using System.ComponentModel;
using System.Text;
using System.IO;
using System.Security.Principal;
using System.Web;
using System.Web.Mail;
using Microsoft.Win32;

using aspNetEmailInternal;

namespace aspNetEmail.Queuing
{
	/// <summary>
	/// Implements the Queue that stores messages for the MailEnable SMTP server.
	/// </summary>
	public class MailEnable : QueueBase {

		/// <summary>
		/// The default extension is kept as set here; GetFileNameWithExtension adds a leading dot
		/// when it is missing, so a value with or without one gives the same file name.
		/// </summary>
		private string fileExtension = StringDecoder.Decode("ᒗᓖᓊᓒ");
		
		private string commandDirectory;

		/// <summary>
		/// Gets or sets the command directory of the MailEnable SMTP server.
		/// </summary>
		/// <value></value>
		public string CommandDirectory 
		{
			get 
			{
				return commandDirectory;
			}
			set 
			{
				// A null value is accepted and clears the setting, which makes Validate fall back
				// to the registry path on the next send.
				if (value != null && !Directory.Exists(value))
				{
					throw new DirectoryNotFoundException(StringDecoder.Decode("ᒾᓗᓊᓋᓕᓎᒉᓝᓘᒉᓕᓘᓌᓊᓝᓎᒉᓝᓑᓎᒉᒬᓘᓖᓖᓊᓗᓍᒭᓒᓛᓎᓌᓝᓘᓛᓢᒗ"));
				}
				commandDirectory = value;
			}
		}

		/// <summary>
		/// File extension used to store messages.
		/// </summary>
		/// <value></value>
		public string FileExtension 
		{
			get 
			{
				return fileExtension;
			}
			set 
			{
				fileExtension = value;
			}
		}

		private string queueDirectory;
		/// <summary>
		/// Gets or sets the queue directory that the MailEnable SMTP server uses to write messages to disk.
		/// </summary>
		/// <value></value>
		public string QueueDirectory 
		{
			get 
			{
				return queueDirectory;
			}
			set 
			{
				// A null value is accepted and clears the setting, which makes Validate fall back
				// to the registry path on the next send.
				if (value != null && !Directory.Exists(value))
				{
					throw new DirectoryNotFoundException(StringDecoder.Decode("ᒾᓗᓊᓋᓕᓎᒉᓝᓘᒉᓕᓘᓌᓊᓝᓎᒉᓝᓑᓎᒉᒺᓞᓎᓞᓎᒭᓒᓛᓎᓌᓝᓘᓛᓢᒗ"));
				}
				queueDirectory = value;
			}
		}

		[NonSerialized]
		private MailEnableWriteEventHandler onMailEnableWriteEvent;

		/// <summary>
		/// Occurs when the MimeMessage has been written to disk, letting you change the contents of the MIME message.
		/// </summary>
		public event MailEnableWriteEventHandler MailEnableWrite 
		{
			add
			{
				onMailEnableWriteEvent += value;
			}
			remove 
			{
				onMailEnableWriteEvent -= value;
			}
		}

		/// <summary>
		/// Raises the MailEnableWrite event.
		/// </summary>
		protected virtual void OnMailEnableWrite(MailEnableWriteEventArgs e) 
		{
			// With a SynchronizingObject the handlers are run through Invoke, so this
			// method waits for them to finish before returning.
			if (onMailEnableWriteEvent != null) 
			{
				if (SynchronizingObject != null) 
				{
					SynchronizingObject.Invoke(onMailEnableWriteEvent, new object[] { this, e });
				} 
				else 
				{
					onMailEnableWriteEvent(this, e);
				}
			}
		}

		private string registryKey;

		/// <summary>
		/// Gets or sets the registry key to look for, under HKEY_LOCAL_MACHINE.
		/// </summary>
		/// <value></value>
		public string RegistryKey 
		{
			get 
			{
				// A null key is filled with the default on first read, so only an empty string set
				// by the caller reaches the length check in VerifyRegistry.
				if (registryKey == null) 
				{
					registryKey = StringDecoder.Decode("ᒼᒸᒯᒽᓀᒪᒻᒮᓅᒶᓊᓒᓕᒉᒮᓗᓊᓋᓕᓎᓅᒶᓊᓒᓕᒉᒮᓗᓊᓋᓕᓎᓅᒬᓘᓗᓗᓎᓌᓝᓘᓛᓜ");
				}
				return registryKey;
			}
			set 
			{
				registryKey = value;
			}
		}

		private string registryKeyName;
		/// <summary>
		/// Gets or sets the registry key value name inside the RegistryKey to look for, which contains the MailEnable directory.
		/// </summary>
		/// <value></value>
		public string RegistryKeyName 
		{
			get 
			{
				if (registryKeyName == null) 
				{
					registryKeyName = StringDecoder.Decode("ᒬᓘᓗᓗᓎᓌᓝᓘᓛᒉᒻᓘᓘᓝᒉᒭᓒᓛᓎᓌᓝᓘᓛᓢ");
				}
				return registryKeyName;
			}
			set 
			{
				registryKeyName = value;
			}
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		public MailEnable()
		{
		}

		/// <summary>
		/// Overloaded constructor that takes an EmailMessage object and puts it in the Queue
		/// </summary>
		public MailEnable(EmailMessage message) : this() 
		{
			this.EmailMessage = message;
		}
		
		#region Sending

		/// <summary>
		/// Writes the MimeMessage and the Command file out to disk, if properly configured.
		/// Throws an exception if there's an error initializing.
		/// </summary>
		public override bool Send() 
		{
			// Validate all of the data required to write to the spooler
			Validate();

			string extension = GetFileNameWithExtension();
			// A GUID with its separators removed keeps every file name unique, so two sends never
			// overwrite each other's files.
			string fileName = Guid.NewGuid().ToString().Replace(StringDecoder.Decode("ᒖ"), string.Empty) + extension;
			bool write = Send(fileName);
			return write;
		}

		/// <summary>
		/// Writes the MailEnable files out to disk
		/// </summary>
		private bool Send(string fileName) 
		{
			// Both files share one name, so the command file and the message file can be paired by
			// name alone.
			string queuePath = Path.Combine(QueueDirectory, fileName);
			string commandPath = Path.Combine(CommandDirectory, fileName);
			string[] toAddresses;
			string fromAddress = string.Empty;
			string commandContents = GetMimeMessageData(out toAddresses, out fromAddress);
			bool retVal = WriteMessages(fileName, commandPath, queuePath, commandContents, toAddresses, fromAddress);
			return retVal;
		}

		#endregion

		#region SendMailMerge

		/// <summary>
		/// Sends a MailMerge to mass-email, using the information provided in the DataTable.  Specify a MMPrefix and MMSuffix and replace with named fields (case-sensitive) in the DataTable.
		/// <br><br>Separate each recipient email address and display name (optional) with a semi-colan.  For extended recipients that have myEmail@mydomain.com, "Hello, my name is <<Name>>".Email, use <<FieldValue>>.Email and <<FieldValue>>.DisplayName
		/// <br><br>For Email, specify the email addess of the recipent, and use <<FieldValue>>
		/// <br><br>Subject, Body, and AltText fields also support MailMerge field replacement
		/// </summary>
		/// <param name="dataTable">The DataTable containing your data source</param>
		public override bool SendMailMerge(DataTable dataTable) 
		{
			return SendMailMergePrivate(dataTable);
		}

		#endregion

		#region Help Methods

		/// <summary>
		/// Makes sure that we can write the email to disk with the provided configuration information.
		/// </summary>
		private void Validate() 
		{
			base.ValidateMessage();
			// Validate QueueDirectory
			Validate_QueueDirectory();
			// Validate CommandDirectory
			Validate_CommandDirectory();
		}
		
		/// <summary>
		/// Makes sure that we can write the email to disk with the provided configuration information.
		/// </summary>
		private void Validate_QueueDirectory() 
		{
			base.LogMessage(StringDecoder.Decode("ᒿᓊᓕᓒᓍᓊᓝᓒᓗᓐᒉᒶᓊᓒᓕᒮᓗᓊᓋᓕᓎᒉᓚᓞᓎᓞᓎᒉᓍᓒᓛᓎᓌᓝᓘᓛᓢᑶᑳ"));
			// Look at the first directory path.
			bool retVal = Validate(queueDirectory);
			if (!retVal) 
			{
				// Look at the 2nd directory path
				string strRegistry = VerifyRegistry();
				// The registry value may come with or without a trailing separator; one is added
				// so the fixed subpath is always appended cleanly.
				if (!strRegistry.EndsWith(Path.DirectorySeparatorChar.ToString()))
				{
					strRegistry += Path.DirectorySeparatorChar.ToString();
				}
				strRegistry+= StringDecoder.Decode("ᓅᒼᒶᒽᒹᓅᒸᓞᓝᓐᓘᓒᓗᓐᓅᒶᓎᓜᓜᓊᓐᓎᓜᓅ");
				if (Directory.Exists(strRegistry))
				{
					base.LogMessage(StringDecoder.Decode("ᒽᓑᓎᒉᓏᓘᓕᓕᓘᓠᓒᓗᓐᒉᓍᓒᓛᓎᓌᓝᓘᓛᓢᒉᓠᓊᓜᒉᓕᓘᓌᓊᓝᓎᓍᒉᓏᓘᓛᒉᓝᓑᓎᒉᒶᓊᓒᓕᒮᓗᓊᓋᓕᓎᒉᓚᓞᓎᓞᓎᒉᓍᓒᓛᓎᓌᓝᓘᓛᓢᒣᒉ") + strRegistry + StringDecoder.Decode("ᑶᑳ"));
					// The resolved path is stored in the field, so later sends skip the registry
					// lookup.
					queueDirectory = strRegistry;
				}
				else
				{
					HandleException(new DirectoryNotFoundException(StringDecoder.Decode("ᒾᓗᓊᓋᓕᓎᒉᓝᓘᒉᓕᓘᓌᓊᓝᓎᒉᒶᓊᓒᓕᒉᒮᓗᓊᓋᓕᓎᒉᓚᓞᓎᓞᓎᒉᓍᓒᓛᓎᓌᓝᓘᓛᓢᒣᒉ") + strRegistry));
				}
			}
		}
		
		/// <summary>
		/// Makes sure that we can write the email to disk with the provided configuration information.
		/// </summary>
		private void Validate_CommandDirectory() 
		{
			base.LogMessage(StringDecoder.Decode("ᒿᓊᓕᓒᓍᓊᓝᓒᓗᓐᒉᒶᓊᓒᓕᒮᓗᓊᓋᓕᓎᒉᓚᓞᓎᓞᓎᒉᓍᓒᓛᓎᓌᓝᓘᓛᓢᑶᑳ"));
			// Look at the first directory path.
			bool retVal = Validate(commandDirectory);
			if (!retVal) 
			{
				// Look at the 2nd directory path
				string strRegistry = VerifyRegistry();
				if (!strRegistry.EndsWith(Path.DirectorySeparatorChar.ToString()))
				{
					strRegistry += Path.DirectorySeparatorChar.ToString();
				}
				strRegistry+= StringDecoder.Decode("ᓅᒼᒶᒽᒹᓅᒸᓞᓝᓐᓘᓒᓗᓐᓅ");
				if (Directory.Exists(strRegistry))
				{
					base.LogMessage(StringDecoder.Decode("ᒽᓑᓎᒉᓏᓘᓕᓕᓘᓠᓒᓗᓐᒉᓍᓒᓛᓎᓌᓝᓘᓛᓢᒉᓠᓊᓜᒉᓕᓘᓌᓊᓝᓎᓍᒉᓏᓘᓛᒉᓝᓑᓎᒉᒶᓊᓒᓕᒮᓗᓊᓋᓕᓎᒉᓌᓘᓖᓖᓊᓗᓍᒉᓍᓒᓛᓎᓌᓝᓘᓛᓢᒣᒉ") + strRegistry + StringDecoder.Decode("ᑶᑳ"));
					commandDirectory = strRegistry;
				}
				else
				{
					HandleException(new DirectoryNotFoundException(StringDecoder.Decode("ᒾᓗᓊᓋᓕᓎᒉᓝᓘᒉᓕᓘᓌᓊᓝᓎᒉᒶᓊᓒᓕᒉᒮᓗᓊᓋᓕᓎᒉᓌᓘᓖᓖᓊᓗᓍᒉᓍᓒᓛᓎᓌᓝᓘᓛᓢᒣᒉ") + strRegistry));
				}
			}
		}

		/// <summary>
		/// Checks whether the first value is valid
		/// </summary>
		private bool Validate(string firstValue) 
		{
			bool retVal = false;

			// First check the first value
			if (firstValue != null && firstValue.Trim().Length > 0)
			{
				if (Directory.Exists(firstValue))
				{
					retVal = true;
				}
				else
				{
					HandleException(new DirectoryNotFoundException(StringDecoder.Decode("ᒽᓑᓎᒉᓜᓙᓎᓌᓒᓏᓒᓎᓍᒉᓍᓒᓛᓎᓌᓝᓘᓛᓢᒉᓄ") + firstValue + StringDecoder.Decode("ᓆᒉᓠᓊᓜᒉᓗᓘᓝᒉᓏᓘᓞᓗᓍᒗᒉ")));
				}
			}
			return retVal;
		}
		
		/// <summary>
		/// Verifies registry data
		/// </summary>
		private string VerifyRegistry() 
		{
			// Make sure we pull the right registry key name and add it to the registry key
			if (RegistryKey == null || RegistryKey.Length == 0) 
			{
				throw new ArgumentNullException(StringDecoder.Decode("ᒶᓊᓒᓕᒮᓗᓊᓋᓕᓎᒗᒻᓎᓐᓒᓜᓝᓛᓢᒴᓎᓢ"), StringDecoder.Decode("ᒽᓑᓎᒉᒶᓊᓒᓕᒮᓗᓊᓋᓕᓎᒗᒻᓎᓐᓒᓜᓝᓛᓢᒴᓎᓢᒉᓙᓛᓘᓙᓎᓛᓝᓢᒉᓌᓊᓗᓗᓘᓝᒉᓋᓎᒉᓗᓞᓕᓕᒉᓘᓛᒉᓊᒉᓣᓎᓛᓘᒉᓕᓎᓗᓐᓝᓑᒉᓜᓝᓛᓒᓗᓐᒉᓠᓑᓎᓗᒉᓜᓎᓊᓛᓌᓑᓒᓗᓐᒉᓏᓘᓛᒉᓝᓑᓎᒉᓖᓊᓒᓕᓎᓗᓊᓋᓕᓎᒉᓍᓒᓛᓎᓌᓝᓘᓛᓢᒗ"));
			}

			if (RegistryKeyName == null || RegistryKeyName.Length == 0) 
			{
				throw new ArgumentNullException(StringDecoder.Decode("ᒶᓊᓒᓕᒮᓗᓊᓋᓕᓎᒗᒻᓎᓐᓒᓜᓝᓛᓢᒴᓎᓢᒷᓊᓖᓎ"), StringDecoder.Decode("ᒽᓑᓎᒉᒶᓊᓒᓕᒮᓗᓊᓋᓕᓎᒗᒻᓎᓐᓒᓜᓝᓛᓢᒴᓎᓢᒷᓊᓖᓎᒉᓙᓛᓘᓙᓎᓛᓝᓢᒉᓌᓊᓗᓗᓘᓝᒉᓋᓎᒉᓗᓞᓕᓕᒉᓘᓛᒉᓊᒉᓣᓎᓛᓘᒉᓕᓎᓗᓐᓝᓑᒉᓜᓝᓛᓒᓗᓐᒉᓠᓑᓎᓗᒉᓜᓎᓊᓛᓌᓑᓒᓗᓐᒉᓏᓘᓛᒉᓝᓑᓎᒉᓖᓊᓒᓕᓎᓗᓊᓋᓕᓎᒉᓍᓒᓛᓎᓌᓝᓘᓛᓢᒗ"));
			}

			// The key is opened under HKEY_LOCAL_MACHINE. A missing key and a missing or
			// non-string value both throw, so the caller never receives null.
			RegistryKey registryKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(RegistryKey);
			if (registryKey == null) 
			{
				throw new ArgumentNullException(StringDecoder.Decode("ᒶᓊᓒᓕᒮᓗᓊᓋᓕᓎᒗᒻᓎᓐᓒᓜᓝᓛᓢᒴᓎᓢ"), StringDecoder.Decode("ᒾᓗᓊᓋᓕᓎᒉᓝᓘᒉᓕᓘᓌᓊᓝᓎᒉᒶᓊᓒᓕᒉᒮᓗᓊᓋᓕᓎᒉᓛᓎᓐᓒᓜᓝᓛᓢᒉᓔᓎᓢᒉᓊᓝᒉᒱᒴᒵᒶᓅ") + RegistryKey);
			}
			string retPath = registryKey.GetValue(RegistryKeyName) as string;
			if (retPath == null) 
			{
				throw new ArgumentNullException(StringDecoder.Decode("ᒶᓊᓒᓕᒮᓗᓊᓋᓕᓎᒗᒻᓎᓐᓒᓜᓝᓛᓢᒴᓎᓢ"), StringDecoder.Decode("ᒾᓗᓊᓋᓕᓎᒉᓝᓘᒉᓕᓘᓌᓊᓝᓎᒉᒶᓊᓒᓕᒉᒮᓗᓊᓋᓕᓎᒉᓛᓎᓐᓒᓜᓝᓛᓢᒉᓔᓎᓢᒉᓊᓝᒉᒱᒴᒵᒶᓅ") + RegistryKey + StringDecoder.Decode("ᒉᒣᒉ") + RegistryKeyName);
			}
			return retPath;
		}
		
		/// <summary>
		/// Gets the unixtime.
		/// </summary>
		private int GetUnixTime(DateTime dt) 
		{
			// The difference is taken from DateTime.Now, which is local time. The result is in
			// whole seconds, and times before 1970 are clamped to 0. For example, 100 seconds
			// after the start gives 100.
			DateTime dtUnixStart = new DateTime(1970, 1, 1, 0, 0, 0, 0);
			TimeSpan span = dt.Subtract(dtUnixStart);
			int retVal = (int) span.TotalSeconds;
			if (retVal < 0) 
			{
				retVal = 0;
			}
			return retVal;
		}

		/// <summary>
		/// Gets the command contents for MailEnable's SMTP queue.
		/// </summary>
		string GetCommandContents(string[] toAddresses, string fromAddress, string commandFile) 
		{
			// Any missing input yields an empty string instead of an exception, and the empty
			// result is then written as the command file.
			if (fromAddress == null)
			{
				base.LogMessage(StringDecoder.Decode("ᒷᓘᒉᓜᓎᓗᓍᓎᓛᒉᓏᓘᓞᓗᓍᒉᓏᓘᓛᒉᓝᓑᓎᒉᓖᓎᓜᓜᓊᓐᓎᒗᑶᑳ"));
				return string.Empty;
			}
			if (commandFile == null)
			{
				base.LogMessage(StringDecoder.Decode("ᒾᓗᓊᓋᓕᓎᒉᓝᓘᒉᓕᓘᓌᓊᓝᓎᒉᒶᒪᒲᒉᓏᓒᓕᓎᓗᓊᓖᓎᒉᓏᓘᓛᒉᓝᓑᓎᒉᓖᓎᓜᓜᓊᓐᓎᒗᑶᑳ"));
				return string.Empty;
			}
			if (toAddresses == null)
			{
				base.LogMessage(StringDecoder.Decode("ᒷᓞᓕᓕᒉᓛᓎᓌᓒᓙᓒᓎᓗᓝᓜᒉᓏᓘᓞᓗᓍᒉᓏᓘᓛᒉᓝᓑᓎᒉᓖᓎᓜᓜᓊᓐᓎᒗᑶᑳ"));
				return string.Empty;
			}
			if (toAddresses.Length == 0)
			{
				base.LogMessage(StringDecoder.Decode("ᒷᓘᒉᓛᓎᓌᓒᓙᓒᓎᓗᓝᓜᒉᓏᓘᓞᓗᓍᒉᓏᓘᓛᒉᓝᓑᓎᒉᓖᓎᓜᓜᓊᓐᓎᒗᑶᑳ"));
				return string.Empty;
			}
			StringBuilder sbCommand = new StringBuilder();
			string lineseparator = StringDecoder.Decode("ᓤᒙᓦᒦᓤᒚᓦᑶᑳ");
			string lineends = StringDecoder.Decode("ᓄᒼᒶᒽᒹᒣᓤᒙᓦᓆ");
			int dt = GetUnixTime(DateTime.Now);
			sbCommand.AppendFormat(lineseparator, StringDecoder.Decode("ᒬᓘᓖᓖᓊᓗᓍᒽᓢᓙᓎ"), StringDecoder.Decode("ᒷᒸᒻᒶᒪᒵ"));
			// The first address is written without a separator, and each further address is
			// prefixed by one, so three recipients give two separators.
			string strTemp = string.Format(lineends, toAddresses[0]);
			for (int i = 1; i < toAddresses.Length; i++)
			{
				strTemp += StringDecoder.Decode("ᒤ") + string.Format(lineends, toAddresses[i]);
			}

			sbCommand.AppendFormat(lineseparator, StringDecoder.Decode("ᒻᓎᓌᓒᓙᓒᓎᓗᓝᓜ"), strTemp);
			sbCommand.AppendFormat(lineseparator, StringDecoder.Decode("ᒼᓎᓗᓍᓎᓛ"), string.Format(lineends, fromAddress));
			sbCommand.AppendFormat(lineseparator, StringDecoder.Decode("ᒻᓎᓝᓛᓒᓎᓜ"), StringDecoder.Decode("ᒙ"));
			// The same timestamp is used for both fields, so the message becomes due at the moment
			// it is queued.
			sbCommand.AppendFormat(lineseparator, StringDecoder.Decode("ᒽᓒᓖᓎᒪᓌᓚᓞᓒᓛᓎᓍ"), dt);
			sbCommand.AppendFormat(lineseparator, StringDecoder.Decode("ᒷᓎᓡᓝᒼᓎᓗᓍᒽᓒᓖᓎ"), dt);
			sbCommand.AppendFormat(lineseparator, StringDecoder.Decode("ᒶᓎᓜᓜᓊᓐᓎᒲᒭ"), commandFile);
			sbCommand.AppendFormat(lineseparator, StringDecoder.Decode("ᒹᓛᓒᓘᓛᓒᓝᓢ"), StringDecoder.Decode("ᒷᓘᓛᓖᓊᓕ"));
			sbCommand.AppendFormat(lineseparator, StringDecoder.Decode("ᒼᓝᓊᓝᓞᓜ"), StringDecoder.Decode("ᒾᓗᒼᓎᓗᓝ"));
			return sbCommand.ToString();
		}

		/// <summary>
		/// Retrieves the data need to write the Mime message to disk.
		/// </summary>
		private string GetMimeMessageData(out string[] toAddresses, out string fromAddress) 
		{
			fromAddress = this.GetReturnAddress();
			toAddresses = this.GetHeaderNames();
			string retVal = this.EmailMessage.ToString();
			return retVal;
		}

		/// <summary>
		/// commandContents holds the MIME text that goes to queuePath, and origMessageContents
		/// holds the command text that goes to commandPath.
		/// </summary>
		private bool WriteMessages(string fileName, string commandPath, string queuePath, string commandContents, string[] toEmails, string fromAddress) 
		{
			bool retVal = true;
			// Save the original message contents
			string origMessageContents = GetCommandContents(toEmails, fromAddress, fileName);
			if (onMailEnableWriteEvent != null) 
			{
				MailEnableWriteEventArgs evt = new MailEnableWriteEventArgs(origMessageContents, commandPath, commandContents, queuePath);
				OnMailEnableWrite(evt);
				// Changes made by a handler take effect only when it sets modified. Cancel is
				// honoured only in that case, and a cancel means neither file is written.
				if (evt.modified) 
				{
					if (evt.Cancel) 
					{
						base.LogMessage(StringDecoder.Decode("ᒶᓊᓒᓕᒮᓗᓊᓋᓕᓎᒉᓠᓛᓒᓝᓎᒉᓌᓊᓗᓌᓎᓕᓕᓎᓍᒉᓏᓘᓛᒉ") + evt.MAIPath + StringDecoder.Decode("ᑶᑳ"));
						return false;
					}
					commandPath = evt.CommandPath;
					origMessageContents = evt.CommandContents;
					commandContents = evt.MAIContents;
					queuePath = evt.MAIPath;
				}
			}
			StreamWriter writer = null;
			try 
			{
				base.LogMessage(StringDecoder.Decode("ᓀᓛᓒᓝᓒᓗᓐᒉᓖᓊᓒᓕᒉᓎᓗᓊᓋᓕᓎᒉᓏᓒᓕᓎᒉᓝᓘᒉ") + queuePath + StringDecoder.Decode("ᑶᑳ"));
				// The message file is written and closed before the command file is created. If
				// the first write fails, no command file is produced.
				writer = new StreamWriter(queuePath, false, this.Encoding);
				writer.Write(commandContents);
				writer.Flush();
				writer.Close();
				base.LogMessage(StringDecoder.Decode("ᓀᓛᓒᓝᓒᓗᓐᒉᓖᓊᓒᓕᒉᓎᓗᓊᓋᓕᓎᒉᓌᓘᓖᓖᓊᓗᓍᒉᓏᓒᓕᓎᒉᓝᓘᒉ") + commandPath + StringDecoder.Decode("ᑶᑳ"));
				writer = new StreamWriter(commandPath, false, this.Encoding);
				writer.Write(origMessageContents);
				writer.Flush();
				writer.Close();
			} 
			catch (Exception ex) 
			{
				retVal = false;
				HandleException(ex);
			} 
			finally 
			{
				try 
				{
					if (writer != null) 
					{
						writer.Close();
						writer = null;
					}
				} 
				catch 
				{
				}
			}
			return retVal;
		} 

		/// <summary>
		/// Does the MailMerge
		/// </summary>
		private bool SendMailMergePrivate(DataTable dataTable) 
		{
			// Validate runs before the table check, so a misconfigured directory fails even when
			// the table has no rows.
			bool retValue = true;
			// First make sure the properties look okay on this message
			Validate();

			try 
			{
				// Make sure the DataTable has actual data
				if (dataTable == null || dataTable.Rows.Count == 0) 
				{
					retValue = false;
					throw new EmailException(StringDecoder.Decode("ᒽᓑᓎᒉᒭᓊᓝᓊᒽᓊᓋᓕᓎᒉᓌᓘᓗᓝᓊᓒᓗᓒᓗᓐᒉᓝᓑᓎᒉᓖᓊᓒᓕᒉᓖᓎᓛᓐᓎᒉᓍᓊᓝᓊᒉᓖᓞᓜᓝᒉᓗᓘᓝᒉᓋᓎᒉᓗᓞᓕᓕᒕᒉᓊᓗᓍᒉᓖᓞᓜᓝᒉᓌᓘᓗᓝᓊᓒᓗᒉᓊᓝᒉᓕᓎᓊᓜᓝᒉᒚᒉᓛᓘᓠᒉᓘᓏᒉᓍᓊᓝᓊᒗ"));
				}
			} 
			catch (EmailException ex) 
			{
				retValue = false;
				HandleException(ex);
			} 
			catch (Exception ex) 
			{
				retValue = false;
				ReportError(StringDecoder.Decode("ᓊᓗᒉᓞᓗᓑᓊᓗᓍᓕᓎᓍᒉᓎᓡᓌᓎᓙᓝᓒᓘᓗᒉᓘᓌᓌᓞᓛᓛᓎᓍᒉᓍᓞᓛᓒᓗᓐᒉᓝᓑᓎᒉᒶᓊᓒᓕᒶᓎᓛᓐᓎᒼᓎᓗᓍᒉᓖᓎᓝᓑᓘᓍᒗ"), ex);
			}
			// Make sure there is data to send to
			if (retValue)
			{
				try 
				{
					string strFileNamePattern = GetFileNameWithExtensionForMailMerge();
					int colCount = dataTable.Columns.Count;
					ColumnReplacer repMerge = new ColumnReplacer(this.EmailMessage.MMPrefix, this.EmailMessage.MMSuffix);
					// Setup the replacement collection
					for (int i = 0; i < colCount; i++) 
					{
						repMerge.AddColumn(dataTable.Columns[i].ColumnName);
					}
					// Go through and merge and write out the data
					int rowCount = dataTable.Rows.Count;
					MailMergeProcessor copier = new MailMergeProcessor();
					copier.Snapshot(this.EmailMessage);
					for (int j = 0; j < rowCount; j++) 
					{
						DataRow dr = dataTable.Rows[j];
						bool blnWrite = true;
						try 
						{
							// Reset all contents for write
							this.EmailMessage = copier.Restore(this.EmailMessage);
							if (beforeRowMergeHandler != null) 
							{
								BeforeRowMergeEventArgs bae = new BeforeRowMergeEventArgs(dr);
								OnBeforeRowMerge(bae);
							}
							this.EmailMessage = copier.ResolveRecipients(dr, this.EmailMessage);
							int ct = MessageUtilities.ReportCollectionCounts(this.EmailMessage);
							// A row with no recipients left after the merge is reported and
							// skipped. The loop goes on with the next row.
							if (ct < 1) 
							{
								// Log the error
								blnWrite = false;
								ReportError(string.Empty, new EmailException(StringDecoder.Decode("ᒷᓘᒉᓟᓊᓕᓒᓍᒉᓛᓎᓌᓒᓙᓒᓎᓗᓝᓜᒉᓠᓎᓛᓎᒉᓏᓘᓞᓗᓍᒉᓒᓗᒉᒭᓊᓝᓊᒻᓘᓠᒉᒑᓒᓗᓍᓎᓡᒉᓘᓏᒉᓛᓘᓠᒣᒉ") + j.ToString() + StringDecoder.Decode("ᒒ")));
								if (IsDebugLogging()) 
								{
									base.LogMessage(StringDecoder.Decode("ᒵᓘᓐᓐᓒᓗᓐᒉᒭᓊᓝᓊᒻᓘᓠᒉᓌᓘᓗᓝᓎᓗᓝᓜᑶᑳ"));
									MessageUtilities.AppendDataRow(dr, this.EmailMessage);
								}
							} 
							else 
							{
								this.EmailMessage = copier.ReplaceTokens(repMerge, dr, this.EmailMessage, out blnWrite);
								if (blnWrite) 
								{
									// Build up the new filename
									string mergeFileName = string.Format(strFileNamePattern, j);
									blnWrite = Send(mergeFileName);
								}
							}
						} 
						catch (Exception rex) 
						{
							blnWrite = false;
							ReportError(StringDecoder.Decode("ᒪᓗᒉᓎᓛᓛᓘᓛᒉᓘᓌᓌᓞᓛᓛᓎᓍᒉᓎᓖᓊᓒᓕᓒᓗᓐᒉᓝᓑᓎᒉᓛᓎᓌᓒᓙᓒᓎᓗᓝᓜᒉᓘᓏᒉᓝᓑᓎᒉᒶᓊᓒᓕᒉᒶᓎᓛᓐᓎᒉᒭᓊᓝᓊᒽᓊᓋᓕᓎᒣᒉ"), rex);
						}
						// Note that we have completed, and give end-users the opportunity to cancel this process.
						if (mergedRowSentHandler != null) 
						{
							MergedRowSentEventArgs me = new MergedRowSentEventArgs(dr, blnWrite);
							OnMergedRowSent(me);
							// A subscriber can stop the whole run after any row. Files already
							// written for earlier rows stay in the queue.
							if (me.Cancel) 
							{
								retValue = false;
								base.LogMessage(StringDecoder.Decode("ᒮᓡᓒᓝᓒᓗᓐᒉᒶᓊᓒᓕᒶᓎᓛᓐᓎᒉᓋᓎᓌᓊᓞᓜᓎᒉᓌᓊᓗᓌᓎᓕᒉᓠᓊᓜᒉᓌᓊᓕᓕᓎᓍᒗᑶᑳ"));
								break;
							}
						}
					}
					// Reset all contents back to the original message state
					this.EmailMessage = copier.Restore(this.EmailMessage);
				} 
				catch (Exception ex) 
				{
					retValue = false;
					ReportError(StringDecoder.Decode("ᓊᓗᒉᓎᓛᓛᓘᓛᒉᓘᓌᓌᓞᓛᓛᓎᓍᒉᓍᓞᓛᓒᓗᓐᒉᓝᓑᓎᒉᓖᓊᓒᓕᒉᓖᓎᓛᓐᓎᒉᓌᓊᓕᓕᒗ"), ex);
				}
			}
			return retValue;
		}
		#endregion

		#region File and Directory Utility Methods
		private string GetFileNameWithExtensionForMailMerge() 
		{
			// The result becomes a format string with the row index, so any brace characters in
			// BaseEFN would break the string.Format call.
			string strUUID = Guid.NewGuid().ToString().Replace(StringDecoder.Decode("ᒖ"), string.Empty) + StringDecoder.Decode("ᓈᓤᒙᓦ");
			if (this.EmailMessage != null && this.EmailMessage.BaseEFN != null && this.EmailMessage.BaseEFN.Trim().Length > 0)
			{
				DateTime now = DateTime.Now;
				// The fields are not zero-padded, so different times can produce the same text.
				// Month 1 day 12 and month 11 day 2 both give 112.
				string date = now.Year.ToString() + now.Month.ToString() + now.Day.ToString() + now.Hour.ToString() + now.Minute.ToString() + now.Second.ToString() + now.Millisecond.ToString();
				strUUID = this.EmailMessage.BaseEFN + date + StringDecoder.Decode("ᓈᓤᒙᓦ");
			}

			strUUID += GetFileNameWithExtension();
			return strUUID;
		}
		
		string GetFileNameWithExtension() 
		{
			// A null extension gives file names with no extension. A blank extension still
			// produces a lone dot.
			if (fileExtension == null) 
			{
				return string.Empty;
			}
			string fileExt = fileExtension.Trim();
			if (!fileExt.StartsWith(StringDecoder.Decode("ᒗ")))
			{
				fileExt = StringDecoder.Decode("ᒗ") + fileExt;
			}
			return fileExt;
		}
		#endregion
	}
}
