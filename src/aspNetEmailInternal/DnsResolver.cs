using System;
using System.Net;

using aspNetEmail;

namespace aspNetEmailInternal
{
	internal static class DnsResolver
	{
		/// <summary>
		/// A literal address is parsed without a lookup; a name gives its first IPv4 address.
		/// Throws when the name does not resolve to one.
		/// </summary>
		internal static IPAddress Resolve(string hostOrIp, EmailMessage logTo)
		{
			if (IsIPAddress(hostOrIp))
			{
				return IPAddress.Parse(hostOrIp);
			}
			foreach (IPAddress address in Dns.GetHostAddresses(hostOrIp))
			{
				if (address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
				{
					if (logTo != null)
					{
						logTo.WriteLog(hostOrIp + " = " + address + ConfigStrings.LineBreak);
					}
					return address;
				}
			}
			throw new SmtpConnectionException(StringDecoder.Decode("ᒼᓎᓛᓟᓎᓛᒉᓄ") + hostOrIp + StringDecoder.Decode("ᓆᒉᓏᓊᓒᓕᓎᓍᒉᒭᒷᒼᒉᓛᓎᓜᓘᓕᓞᓝᓒᓘᓗᒗᑶᑳ"));
		}

		internal static bool IsIPAddress(string s)
		{
			IPAddress address;
			return IPAddress.TryParse(s, out address);
		}
	}
}
