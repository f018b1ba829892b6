/*
 * DnsAnswer carries one DNS record's name, raw data, TTL and answer text. AnswerPriorityComparer
 * lets Array.Sort order answers by the integer at the start of their answer text, lowest first,
 * with entries it cannot read ranked at -1.
 */
using System;
using System.Collections;

namespace aspNetEmailInternal
{
	// Helper class to handle a names and preferences
	class DnsAnswer
	{
		/// <summary>
		/// Read by the comparer, which expects the preference number, then a separator, at the
		/// start.
		/// </summary>
		string answerString;
		byte[] hostname;
		string name;
		int TTL;

		public string AnswerString
		{
			get { return answerString; }
			set { answerString = value; }
		}

		public byte[] Data
		{
			get { return hostname; }
			set { hostname = value; }
		}

		public string Name
		{
			get { return name; }
			set { name = value; }
		}

		public int Ttl
		{
			get { return TTL; }
			set { TTL = value; }
		}

		public DnsAnswer( string answerString)
		{
			this.answerString = answerString;
		}

		public DnsAnswer( string name, byte[] data, string answerString, int TTL)
		{
			this.name = name;
			this.hostname = data;
			this.answerString = answerString;
			this.TTL = TTL;
		}
	}

	// Comparer class for DnsAnswer
	class AnswerPriorityComparer : IComparer
	{
		/// <summary>
		/// Returns -1 when the object is not a DnsAnswer, the text is null, the separator is absent
		/// or first, or the prefix is not an integer. Such entries therefore sort ahead of any
		/// non-negative preference.
		/// </summary>
		private int MXPreference( object o)
		{
			DnsAnswer mx = o as DnsAnswer;

			if( mx == null)
				return -1;

			string answerString = mx.AnswerString;

			if( answerString == null)
				return -1;

			// Find the separator after the preference number
			int spaceIndex = answerString.IndexOf( StringDecoder.Decode("ᒕ"));
            int result;

            // Requiring index above zero rejects text that starts with the separator and has no
            // number in front of it.
            if (spaceIndex > 0)
            {
                try
                {
                    int pref = int.Parse(answerString.Substring(0, spaceIndex));
                    result = pref;
                }
                catch
                {
                    result = -1;
                }
            }
            else
            {
                return -1;
            }

			return result;
		}

		public int Compare( object objectX, object objectY)
		{
			int preferenceX = MXPreference( objectX);
			int preferenceY = MXPreference( objectY);

            // Returns only -1, 0 or 1. For example, preferences 5 and 20 give -1, so 5 sorts
            // first.
            if (preferenceX < preferenceY)
                return -1;
            if (preferenceX == preferenceY)
                return 0;
            return 1;
		}
	}
}
