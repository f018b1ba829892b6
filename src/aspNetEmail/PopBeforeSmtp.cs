using System;
using System.Xml.Serialization;

namespace aspNetEmail
{
	/// <summary>
	/// Logs in to a POP3 server before the SMTP connection opens, so that the server lets the
	/// sender's address relay.
	/// </summary>
	[Serializable]
	public class PopBeforeSmtp
	{
		[XmlIgnore]
		public EmailMessage EmailMessage { get { throw new NotImplementedException(); } set { throw new NotImplementedException(); } }
		public bool AutoExecute { get { throw new NotImplementedException(); } }
		public bool Execute() { throw new NotImplementedException(); }
	}
}
