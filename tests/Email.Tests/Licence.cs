using System;

using aspNetEmail;
using aspNetEmailInternal;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Email.Tests
{
	/// <summary>
	/// Puts a test behind the licence check: holds a loaded licence header the way a successful
	/// load would leave it. Tests that build a message call Licence.Load() first.
	/// </summary>
	internal static class Licence
	{
		internal static void Load()
		{
			Load(DateTime.Now.AddYears(1));
		}

		/// <summary>A header that expires at the given time.</summary>
		internal static void Load(DateTime expires)
		{
			MessageHeader h = new MessageHeader();
			h.Id = "1";
			h.From = "tests";
			h.Date = expires;
			EmailMessage.SharedMimeHelper = h;
		}
	}
}
