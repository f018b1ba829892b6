using System;
using System.Net;

using aspNetEmail;

namespace aspNetEmailInternal
{
	internal static class DnsResolver
	{
		internal static IPAddress Resolve(string hostOrIp, EmailMessage logTo) { throw new NotImplementedException(); }
		internal static bool IsIPAddress(string s) { throw new NotImplementedException(); }
	}
}
