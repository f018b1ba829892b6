using System;
using System.Collections;

namespace aspNetEmail
{
	/// <summary>
	/// The urls found in tags or style sheets, one EmbedItem per distinct url with every tag that holds it.
	/// </summary>
	internal class StyleSheetCollector : IEnumerable
	{
		private ArrayList items = new ArrayList();

		internal void Add(string url, string tag)
		{
			foreach (EmbedItem item in items)
			{
				if (item.OriginalUrl == url)
				{
					if (!item.Tags.Contains(tag))
					{
						item.Tags.Add(tag);
					}
					return;
				}
			}
			EmbedItem newItem = new EmbedItem();
			newItem.OriginalUrl = url;
			newItem.Tags.Add(tag);
			items.Add(newItem);
		}

		internal int Count { get { return items.Count; } }

		public IEnumerator GetEnumerator() { return items.GetEnumerator(); }
	}
}
