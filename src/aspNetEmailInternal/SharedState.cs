/*
 * Two process-wide static caches; nothing here creates them, so they start null.
 */
using System.Collections;

namespace aspNetEmailInternal
{
	internal class SharedState
	{
		internal static Hashtable ProxyCache;
		internal static Hashtable SessionCache;
	}
}
