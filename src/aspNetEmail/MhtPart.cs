using System;

namespace aspNetEmail
{
	/// <summary>
	/// Plain holder; Url is parsed while Source stays text.
	/// </summary>
	internal class MhtPart
	{
		internal string Source;
		internal Uri Url;
		internal string Html;
	}
}
