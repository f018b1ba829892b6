using System;
using System.Collections.Specialized;

namespace aspNetEmail
{
	[Serializable]
	internal class EmbedItem
	{
		internal byte[] Data;
		internal string Name;
		internal string ContentType;
		internal string Location;
		internal string OriginalUrl;
		internal StringCollection Tags = new StringCollection();
		/// <summary>
		/// Url is another name for OriginalUrl; both read and write the same field.
		/// </summary>
		internal string Url { get { return OriginalUrl; } set { OriginalUrl = value; } }
	}
}
