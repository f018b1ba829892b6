using System;
using System.Collections;

namespace aspNetEmail
{
	internal class StyleSheetCollector : IEnumerable
	{
		internal void Add(string url, string tag) { throw new NotImplementedException(); }
		internal int Count { get { throw new NotImplementedException(); } }
		public IEnumerator GetEnumerator() { throw new NotImplementedException(); }
	}
}
