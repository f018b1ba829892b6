namespace aspNetEmail
{
	using System;
	using System.IO;
	using System.Reflection;

	using aspNetEmailInternal;

	/// <summary>
	/// This is the main object and class for the aspNetEmail component.
	/// </summary>
	public partial class EmailMessage: IDisposable
	{
		/// <summary>
		/// Loads a valid aspNetEmail license.
		/// </summary>
		/// <param name="path">The path to a valid aspNetEmail license</param>
		/// 
		public static void LoadLicenseFile(string path)
		{
			// Loading is a no-op once a license is held, so the first successful load wins until
			// UnloadLicense is called.
			if(SharedMimeHelper != null) return;

			SharedMimeHelper = Bootstrapper.LoadFromFile(path);
		}

		/// <summary>
		/// Loads a valid aspNetEmail license.
		/// </summary>
		/// <param name="xmlString">The content of an aspNetEmail license</param>
		/// 
		public static void LoadLicenseString(string xmlString)
		{
			if(SharedMimeHelper != null) return;

			SharedMimeHelper = Bootstrapper.LoadFromString(xmlString, null);
		}

		/// <summary>
		/// Loads a valid aspNetEmail license.
		/// </summary>
		/// <param name="stream">The stream from an aspNetEmail license</param>
		/// 
		public static void LoadLicenseStream(Stream stream)
		{
			if(SharedMimeHelper != null) return;
			
			// Detects the encoding from a byte order mark if one is present. The stream is not
			// closed here; the caller owns it.
			StreamReader sr= new StreamReader(stream, true);
			String xmlString = sr.ReadToEnd();
			
			// Goes through LoadLicenseString so stream and string input share one parsing path.
			EmailMessage.LoadLicenseString(xmlString);
		}
		
		/// <summary>
		/// Attempts to load a valid aspNetEmail license from any embedded resource
		/// within any loaded assembly.
		/// </summary>
		/// 
		public static void LoadLicenseResource() 
		{
			LoadLicenseResource(null);
		}

		/// <summary>
		/// Attempts to load a valid aspNetEmail license from any embedded resource
		/// within any loaded assembly.
		/// 
		/// This looks through all embedded resources for a resource with the supplied name.
		/// </summary>
		/// <param name="resourceName">The name of a valid aspNetEmail license resource</param>
		/// 
		public static void LoadLicenseResource(string resourceName)
		{
			if(SharedMimeHelper != null) return;
			// A null or blank name falls back to the built-in default resource name; a supplied
			// name is trimmed and lower-cased to match the lower-cased resource names.
			if(resourceName == null || resourceName.Trim().Length == 0) resourceName = ResourceStrings.EncodedText04;
			else resourceName = resourceName.Trim().ToLower();

			Assembly[] assemblies = AppDomain.CurrentDomain.GetAssemblies();
			bool found = false;
			for(int j = 0; j < assemblies.Length; j++)
			{
				Assembly assembly = assemblies[j];

				string[] resourceNames = new string[0];
				try
				{
					resourceNames = assembly.GetManifestResourceNames();
				}
				catch {continue;}

				foreach(string name in resourceNames)
				{
					// Matching is a case-insensitive substring test, so any resource whose name
					// merely contains the requested name is taken; the first match in assembly
					// order wins.
					if(name.ToLower().IndexOf(resourceName) > -1)
					{
						Stream stream = assembly.GetManifestResourceStream(name);
						try
						{
							LoadLicenseStream(stream);
						}
						catch(Exception e)
						{
							// Wraps any failure from the matched resource with its name and the
							// inner exception text, so a bad embedded license is reported instead
							// of silently skipped.
							throw new Exception(StringDecoder.Decode("ᒪᓗᒉᓎᓛᓛᓘᓛᒉᓘᓌᓌᓞᓛᓛᓎᓍᒉᓕᓘᓊᓍᓒᓗᓐᒉᓝᓑᓎᒉᓕᓒᓌᓎᓗᓜᓎᒉᒑ") + name + StringDecoder.Decode("ᒒᒉᓊᓜᒉᓊᓗᒉᓎᓖᓋᓎᓍᓍᓎᓍᒉᓛᓎᓜᓘᓞᓛᓌᓎᒗᒉᓄ") + e.ToString() + StringDecoder.Decode("ᓆ"), e); 
						}

						stream.Close();
						found = true;
					}

					// Stops after the first matching resource so only one license is ever loaded.
					if(found) break; // We have the one and only license file
				}

				// Returns once a license is loaded; if nothing matches in any assembly the method
				// ends quietly and leaves SharedMimeHelper null.
				if (found) return;

			}
		}
		
		/// <summary>
		/// Unloads the loaded license
		/// 
		/// Normally, you can ignore this as the License will remain loaded
		/// for the session once it is loaded in the application.
		/// </summary>
		/// 
		public static void UnloadLicense()
		{
			// The next ValidateLicense call will try the default file and then embedded resources
			// again.
			SharedMimeHelper = null;
		}

		internal static void ValidateLicense()
		{
			string exceptionStrings = String.Empty; ;
			
			// Order matters: the default file is tried first, then embedded resources. Failures
			// are collected rather than thrown so that both sources get a chance.
			if(SharedMimeHelper == null) // Try loading from default location
			{
				try
				{
					SharedMimeHelper = Bootstrapper.LoadFromFile(null);
				}
				catch(Exception e)
				{
					exceptionStrings += e.ToString();
				}
			}
			
			try
			{
				if(SharedMimeHelper == null) LoadLicenseResource();
			}
			catch(Exception e)
			{
				exceptionStrings += StringDecoder.Decode("ᒻᓎᓜᓘᓞᓛᓌᓎᒉᒮᓡᓌᓎᓙᓝᓒᓘᓗᒣᑶᑳ") + e.ToString();
			}
			
			// Only when both sources fail is an exception raised, carrying every collected error
			// text.
			if(SharedMimeHelper == null) 
				throw new Exception(StringDecoder.Decode("ᒾᓗᓊᓋᓕᓎᒉᓝᓘᒉᓕᓘᓌᓊᓝᓎᒉᓁᓖᓕᒉᒵᓒᓌᓎᓗᓜᓎᒉᓏᓒᓕᓎᒗ") + exceptionStrings);
			
			// Bit values are parsed before verification, which runs on every call, even when the
			// license was already loaded.
			Bootstrapper.ParseBitValues(SharedMimeHelper);
			Bootstrapper.Verify(SharedMimeHelper);
		}
		
		/// <summary>
		/// This method is used to send an email message with a very simple interface.
		/// </summary>
		/// <param name="fromAddress">The email address to be sent as the sender</param>
		/// <param name="toAddress">The email address to be recipient</param> 
		/// <param name="subject">The subject of the email address to be sent</param> 
		/// <param name="body">The body of the email to be sent</param> 
		/// <param name="mailServer">Name or IP address of the server that will be the smtp relay</param> 
		/// <returns>True on successful send</returns>
		/// 
		public static bool Send (string fromAddress, string toAddress, string subject, string body, string mailServer)
		{
			EmailMessage email = new EmailMessage(mailServer);
			
			email.To = toAddress;
			email.FromAddress = fromAddress;
			email.Subject = subject;
			email.Body = body;

			return email.Send();
		}

		/// <summary>
		/// This method is used to send an email message with a very simple interface, with an HTML body.
		/// </summary>
		/// <param name="fromAddress">The email address to be sent as the sender</param>
		/// <param name="toAddress">The email address to be recipient</param> 
		/// <param name="subject">The subject of the email address to be sent</param> 
		/// <param name="body">The body of the email to be sent</param> 
		/// <param name="mailServer">Name or IP address of the server that will be the smtp relay</param> 
		/// <returns>True on successful send</returns>
		/// 
		public static bool SendHtml(string fromAddress, string toAddress, string subject, string body, string mailServer)
		{
			EmailMessage email = new EmailMessage(mailServer);

			email.BodyFormat = MailFormat.Html;

			email.FromAddress = fromAddress;
			email.To = toAddress;
			email.Subject = subject;
			email.Body = body;

			return email.Send();
		}

		/// <summary>
		/// This method is used to send an email message with a very simple interface, using the output form a webpage request as the body.
		/// </summary>
		/// <param name="fromAddress">The email address to be sent as the sender</param>
		/// <param name="toAddress">The email address to be recipient</param> 
		/// <param name="subject">The subject of the email address to be sent</param> 
		/// <param name="mailServer">Name or IP address of the server that will be the smtp relay</param> 
		/// <param name="url">URL to fetch the body from</param>
		/// <param name="followRedirects">Follow any HTTP redirects while fetching the body</param>
		/// <param name="autoEmbedImages">Embed the images of the fetched page into the email</param>
		/// <returns>True on successful send</returns>
		/// 
		public static bool SendWebPage(string fromAddress, string toAddress, string subject, string mailServer, string url, bool followRedirects, bool autoEmbedImages)
		{
			EmailMessage email = new EmailMessage(mailServer);

			email.FromAddress = fromAddress;
			email.To = toAddress;
			email.Subject = subject;
			email.AppendBodyFromUrl(url, followRedirects, autoEmbedImages);

			return email.Send();
		}

		/// <summary>
		/// This method is used to send an email message that has been constructed by this instance of the aspNetEmail.EmailMessage class.
		/// 
		/// The email is sent to the smtp mail server that was set when instantiating this class.
		/// </summary>
		/// <returns>True on successful send</returns>
		/// 
		/// 
		public bool Send()
		{	   
			// Delegates to the two-flag overload with both flags set to true.
			return Send(true, true);
		} 
	}
}
