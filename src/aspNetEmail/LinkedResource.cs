using System;

namespace aspNetEmail
{
	/// <summary>
	/// Plain holder; every field starts null until set.
	/// </summary>
	internal class LinkedResource
	{
		internal string Tag;
		internal string RelativeUrl;
		internal string AbsoluteUrl;
		internal string Content;
	}
}
