using System;

namespace aspNetEmail
{
	internal class LinkedResource
	{
		internal string Tag;
		internal string RelativeUrl;
		internal string AbsoluteUrl;
		internal string Content;
		internal string ContentLocation { get { return Tag; } set { Tag = value; } }
		internal string Url { get { return RelativeUrl; } set { RelativeUrl = value; } }
		internal string ValueAbsoluteUri { get { return AbsoluteUrl; } set { AbsoluteUrl = value; } }
		internal string Contents { get { return Content; } set { Content = value; } }
	}
}
