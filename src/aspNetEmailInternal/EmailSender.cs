using System;
using aspNetEmail;

namespace aspNetEmailInternal
{
	/// <summary>
	/// Sends a message through the mail servers found for a domain
	/// </summary>
	class EmailSender
	{
		string server;

		public string Server
		{
			get { return server; }
			set { server = value; }
		}

		public EmailSender()
		{
		}

		// Looks up the mail servers of the domain and sends the message through them,
		// falling back to the domain itself when no servers are found
		internal static bool SendWithFallback( string domain, EmailMessage message, int timeout)
		{
			// Stays empty when the lookup throws, so the domain fallback below is used.
			string hosts = string.Empty;

			try
			{
				hosts = BuildHostList( domain, message, timeout);
			}
			catch( Exception ex)
			{
				message.HandleError( StringDecoder.Decode("ᒾᓗᓊᓋᓕᓎᒉᓝᓘᒉᓛᓎᓜᓘᓕᓟᓎᒉᓖᓊᓒᓕᒉᓜᓎᓛᓟᓎᓛᓜᒗᒉᒫᓎᒉᓜᓞᓛᓎᒉᒭᒷᒼᒉᓜᓎᓛᓟᓎᓛᓜᒉᓊᓛᓎᒉᓜᓎᓝᒉᓘᓗᒉᓝᓑᓎᒉᒷᒲᒬᒉᓘᓏᒉᓝᓑᓎᒉᓜᓎᓛᓟᓎᓛᒉᓊᓜᓙᒷᓎᓝᒮᓖᓊᓒᓕᒉᓒᓜᒉᓒᓗᓜᓝᓊᓕᓕᓎᓍᒗᒉᒲᓏᒉᓗᓘᓝᒕᒉᓙᓛᓘᓐᓛᓊᓖᓖᓊᓝᓒᓌᓊᓕᓕᓢᒉᓌᓊᓕᓕᒉᒭᓒᓛᓎᓌᓝᒼᓎᓗᓍᒗᒪᓍᓍᒭᓗᓜᒼᓎᓛᓟᓎᓛᒑᒗᒗᒗᒒᒉᓝᓘᒉᓊᓍᓍᒉᓊᒉᒭᓗᓜᒉᓜᓎᓛᓟᓎᓛᒉᓝᓑᓊᓝᒉᓊᓜᓙᒷᓎᓝᒮᓖᓊᓒᓕᒉᓌᓊᓗᒉᓙᓎᓛᓏᓘᓛᓖᒉᒶᓁᒉᓛᓎᓌᓘᓛᓍᒉᓕᓘᓘᓔᓞᓙᓜᒉᓊᓐᓊᓒᓗᓜᓝᒗ"), ex);
			}

			// A list holding only separators counts as empty, as if no servers were found.
			if( hosts == null || hosts.Trim().Length == 0 || hosts.Replace( StringDecoder.Decode("ᒤ"), string.Empty).Trim().Length == 0)
			{
				string[] parts = new string[5];
				parts[0] = StringDecoder.Decode("ᒾᓗᓊᓋᓕᓎᒉᓝᓘᒉᓕᓘᓌᓊᓝᓎᒉᓖᓊᓒᓕᒉᓜᓎᓛᓟᓎᓛᓜᒉᓏᓘᓛᒉᓍᓘᓖᓊᓒᓗᒉ");
				parts[1] = domain;
				parts[2] = StringDecoder.Decode("ᒽᓑᓎᒉᓍᓘᓖᓊᓒᓗᒉᓗᓊᓖᓎᒉᓒᓝᓜᓎᓕᓏᒉᓠᓒᓕᓕᒉᓋᓎᒉᓞᓜᓎᓍᒉᓊᓜᒉᓝᓑᓎᒉᓖᓊᓒᓕᒉᓜᓎᓛᓟᓎᓛᒗᒉᒼᓎᓝᓝᓒᓗᓐᒉᓝᓑᓎᒉᒗᒼᓎᓛᓟᓎᓛᒉᓙᓛᓘᓙᓎᓛᓝᓢᒉᓝᓘᒉ");
				parts[3] = domain;
				parts[4] = StringDecoder.Decode("ᒗᑶᑳ");
				message.WriteLog( string.Concat( parts));

				// With no mail-exchanger records, the domain itself is used as the server.
				hosts = domain;
			}
			else
			{
				message.WriteLineToLog( StringDecoder.Decode("ᒽᓑᓎᒉᓏᓘᓕᓕᓘᓠᓒᓗᓐᒉᒶᓁᒉᓜᓎᓛᓟᓎᓛᓜᒉᓠᓎᓛᓎᒉᓏᓘᓞᓗᓍᒉᓏᓘᓛᒉᓄ") + domain + StringDecoder.Decode("ᓆᒉ") + hosts);
			}

			// Drops a leading separator so the server list does not begin with an empty entry.
			if( hosts.StartsWith( StringDecoder.Decode("ᒤ")))
				hosts = hosts.Substring( 1);

			message.Server = hosts;

			return message.Send();
		}

		// Queries the DNS servers for the mail servers of the domain and
		// returns their host names, ordered by preference, in a single list
		internal static string BuildHostList( string domain, EmailMessage message, int timeout)
		{
			// Configured servers take priority over the defaults.
			string[] dnsServers = GetDnsServers( message);

			if( dnsServers == null || dnsServers.Length == 0)
				message.HandleError( null, new EmailException( StringDecoder.Decode("ᒷᓘᒉᒭᒷᒼᒉᓜᓎᓛᓟᓎᓛᓜᒉᓜᓙᓎᓌᓒᓏᓒᓎᓍᒉᓏᓘᓛᒉᒭᒷᒼᒉᓕᓘᓘᓔᓞᓙᒗ")));

			message.WriteLineToLog( StringDecoder.Decode("ᒹᓎᓛᓏᓘᓛᓖᓒᓗᓐᒉᒶᓁᒉᓛᓎᓌᓘᓛᓍᒉᓕᓘᓘᓔᓞᓙᒉᓏᓘᓛᒉᓍᓘᓖᓊᓒᓗᒉᓄ") + domain + StringDecoder.Decode("ᓆ"));

			DnsAnswer[] answers = DnsServerDefaults.ResolveRecords( domain, timeout, dnsServers, message);

			if( answers == null || answers.Length == 0)
			{
				message.WriteLog( StringDecoder.Decode("ᒽᓑᓎᒉᒭᒷᒼᒉᒼᓎᓛᓟᓎᓛᒉᓍᓒᓍᒉᓗᓘᓝᒉᓛᓎᓝᓞᓛᓗᒉᓊᓗᓢᒉᒶᓁᒉᓛᓎᓌᓘᓛᓍᓜᒉᓏᓘᓛᒉ") + domain + StringDecoder.Decode("ᒗᑶᑳ"));
				return string.Empty;
			}

			string hosts = string.Empty;

			message.WriteLineToLog( StringDecoder.Decode("ᒼᓘᓛᓝᓒᓗᓐᒉᒶᓁᒉᒻᓎᓌᓘᓛᓍᓜ"));
			// Sorting by preference makes the joined list try the most preferred host first.
			Array.Sort( answers, new AnswerPriorityComparer());

			for( int i = 0; i < answers.Length; i++)
			{
				string answer = answers[i].AnswerString;

				// Empty answer strings are skipped and add nothing to the list.
				if( answer.Length > 0)
				{
					message.WriteLineToLog( StringDecoder.Decode("ᒹᓊᓛᓜᓒᓗᓐᒉᒶᓁᒉᒻᓎᓌᓘᓛᓍᒣᒉ") + answer);

					// Drop the preference in front of the host name
					int separatorIndex = answer.IndexOf( StringDecoder.Decode("ᒕ"));

					// Without a separator the whole answer string is used as the host name.
					if( separatorIndex > -1)
						hosts = hosts + StringDecoder.Decode("ᒤ") + answer.Remove( 0, separatorIndex + 1);
					else
						hosts = hosts + StringDecoder.Decode("ᒤ") + answer;
				}
			}

			// Every entry is prefixed with a separator, so the leading one is removed here.
			if( hosts.Length > 0 && hosts[0] == ';')
				hosts = hosts.Remove( 0, 1);

			return hosts;
		}

		// Returns the configured DNS servers, or the default ones when none are configured
		internal static string[] GetDnsServers( EmailMessage message)
		{
			string[] servers = null;

			if( DirectSend.DnsServerStrings != null && DirectSend.DnsServerStrings.Length > 0)
			{
				// The configured array is copied, so changes to it during the lookup do not affect
				// this list.
				servers = new string[DirectSend.DnsServerStrings.Length];
				DirectSend.DnsServerStrings.CopyTo( servers, 0);
			}
			else
			{
				servers = DnsServerDefaults.GetDnsServers( message);
			}

			return servers;
		}
	}
}
