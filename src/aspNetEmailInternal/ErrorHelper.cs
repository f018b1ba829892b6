using System;

namespace aspNetEmailInternal
{
	internal static class ErrorHelper
	{
		internal static string QueueDirNotSpecifiedEx { get { throw new NotImplementedException(); } }
		internal static string MailMergeNoData { get { throw new NotImplementedException(); } }
		internal static string MailMergeTableErrors { get { throw new NotImplementedException(); } }
		internal static string MailMergeNoRecipients { get { throw new NotImplementedException(); } }
		internal static string GenericFullStop { get { throw new NotImplementedException(); } }
		internal static string MailMergeCouldntSend { get { throw new NotImplementedException(); } }
	}
}
