using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Collections.Specialized;
using System.Text;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Runtime.Remoting;

namespace aspNetEmailInternal
{
	/* 
		Header class name value string functionality:

		Called with value string: User-Agent : Mozilla/IE
		Will provide name string: User-Agent and
		Value string: Mozilla/IE

		Provides ToString method that can be used for reconstructing
		a new header.
	*/

	/// <summary>
	/// Headers are held in this class.  Decodes MIME encoded values.
	/// </summary>
	internal class HeaderField
	{
		// stores the text following the colon
		private string rawValue;
		// stores the charset of the decoded value
		private string charset;
		// stores the name
		protected string name;
		// stores the value
		protected string value;
		// stores the semicolon delimted values
		protected NameValueCollection parameters;

        /// <summary>
        /// Gets a NameValueCollection containing all available values found in parsed header.
        /// </summary>
        public NameValueCollection Parameters { get { return parameters; } }
    
        /// <summary>
        /// Gets or sets the charset found while decoding the value.
        /// </summary>
        public string Charset { get { return charset; } set { charset = value; } }

		/// <summary>
		/// Gets or sets the name of a email header (eg. "Content-Transfer-Encoding")
		/// </summary>
		public string Name { get { return name; } set { name = value; } }

		/// <summary>
		/// Gets or sets the raw text following the colon of the header.
		/// </summary>
		public string RawValue { get { return rawValue; } set { rawValue = value; } }

		/// <summary>
		/// Used to reconstruction the header into a string consumable for email functionality.
		/// (eg. "Content-Transfer-Encoding: 8bit")
		/// </summary>
		/// <returns></returns>
        public override string ToString() {
            // Capacity is a guess from the parameter count and does not limit the length; the
            // builder grows as needed.
            StringBuilder sb = new System.Text.StringBuilder(parameters.Count + 2);
            sb.Append(name + StringDecoder.Decode("ᒣᒉ") + value);

            if (parameters.Count > 0) {
                for (int x = 0; x < parameters.Count; x++) {
                    // Each parameter is written back with its value quoted, because Parse strips
                    // one leading and one trailing quote from stored values.
                    sb.Append(StringDecoder.Decode("ᒤᑶᑳᑲ") + parameters.Keys[x] +StringDecoder.Decode("ᒦᒋ") + parameters[x] +StringDecoder.Decode("ᒋ"));
                }
            }

            // The terminator is appended once, after every parameter, so a header with parameters
            // still ends the same way as one without.
            sb.Append(StringDecoder.Decode("ᑶᑳ"));

            return sb.ToString();
        }

		/// <summary>
		/// Gets or sets the value of a email header (eg. "Content-Transfer-Encoding" would return "8bit")
		/// </summary>
		public string Value { get { return value; } set { this.value = value; } }

        /// <summary>
        /// Gets the email header's value followed by its embedded name value pairs.
        /// </summary>
        public string ValueWithParameters
        {
            get
            {
                StringBuilder sbHeader = new System.Text.StringBuilder(parameters.Count + 2);
                sbHeader.Append(value);
                if(parameters.Count > 0) 
                {
                    for(int index=0; index < parameters.Count; index++) 
                    {
                        // Same parameter formatting as ToString, without the name prefix and
                        // terminator.
                        sbHeader.Append(StringDecoder.Decode("ᒤᑶᑳᑲ") + parameters.Keys[index] + StringDecoder.Decode("ᒦᒋ") + parameters[index] +StringDecoder.Decode("ᒋ"));
                    }
                }
                return sbHeader.ToString();
            }
        }

		/// <summary>
		/// Initializes a new instance of the <see cref="HeaderField"/> class.
		/// </summary>
        public HeaderField() { parameters = new NameValueCollection(0);}

		/// <summary>
		/// Initializes a new instance of the <see cref="HeaderField"/> class.
		/// </summary>
		/// <param name="completeHeader">A string representing a properly formed header (ex. "Content-Transfer-Encoding: 8bit")</param>
        public HeaderField(string completeHeader) : this() {
            if (completeHeader != null) {
                int i = completeHeader.IndexOf(StringDecoder.Decode("ᒣ"));
                // rawValue is taken before Parse runs and is kept whatever Parse does later; with
                // no colon it stays null.
                if (i > -1 && completeHeader.Length > i) { rawValue = completeHeader.Substring(i + 1); }
            }

            this.Parse(completeHeader);
		}

		#region Value String Parsing Code
		
		/// <summary>
		/// Parses the header into its name and value components automatically decoding the value and extracting and embedded
		/// namevalue content in the value string.
		/// </summary>
		public void Parse(string completeHeader) {
			// The collection is cleared and the fields reset first, so a re-parse of the same
			// instance never keeps parameters from an earlier header.
			parameters.Clear();
			name = string.Empty;
			value = string.Empty;
			if (completeHeader == null) { return; }
			
			// find the portion before the colon
			int i = completeHeader.IndexOf(StringDecoder.Decode("ᒣ"));
			// Without a colon, name and value stay empty rather than null.
			if ( i < 0 ) { return; }
			
			// store the raw header name 
			name = completeHeader.Substring(0, i).Trim();

			// find the portion after the colon up to the semi-colon
			int j = completeHeader.IndexOf(StringDecoder.Decode("ᒤ"), i);
			if( j < 0) {
				// store the raw header value - decode value
				string strVal = completeHeader.Substring(i+1, completeHeader.Length - (i+1)).Trim();
				// Only a value without parameters is decoded and sets Charset; a value followed by
				// parameters is stored as raw text.
				value = DecodeValue(strVal, out charset);				
				
				return;
			}

			// store the raw header value
			value = completeHeader.Substring(i+1, j - (i+1)).Trim();

			// now lets extract embedded key values in the header
			string strRemaining = completeHeader.Substring(j+1, completeHeader.Length - (j+1)).Trim();
			string strValueSegment;
			string strValueName, strValueValue;
			
			string[] sKeyVals = SplitSemiColons(strRemaining);
			
			int k=0;
			for(int x=0; x < sKeyVals.Length; x++) {
				strValueSegment = sKeyVals[x];
				k = strValueSegment.IndexOf(StringDecoder.Decode("ᒦ"));
				// A segment with no separator, or one at position zero with no name, is dropped.
				if( k > 0 ) {
					strValueName = strValueSegment.Substring(0,k).Trim();
					strValueValue = strValueSegment.Substring(k+1, strValueSegment.Length - (k+1)).Trim();
					// At most one quote is stripped from each end, so doubled quotes leave one
					// behind.
					if (strValueValue.StartsWith(StringDecoder.Decode("ᒋ"))) { strValueValue = strValueValue.Substring(1, strValueValue.Length - 1); }
                    if (strValueValue.EndsWith(StringDecoder.Decode("ᒋ"))) { strValueValue = strValueValue.Substring(0, strValueValue.Length - 1); }
					// Duplicate names are appended to the same key rather than replaced.
					Parameters.Add(strValueName, strValueValue);
				}
			}
		}

        /// <summary> Break on semi-colons (but first handling a mix of multiple semicolons and doublequotes, e.g. Subject: Hi;" there;" bob!)</summary>
        /// <param name="input">String to split.</param>
        /// <returns>String array containing split values.</returns>
        private static string[] SplitSemiColons(string input) {
            // Empty or null input returns an empty array, never null, so callers can loop without
            // a check.
            string[] retArray = new string[0]; if (input == null || input.Length == 0) { return retArray; }
            StringCollection coll = new System.Collections.Specialized.StringCollection();

            StringBuilder sb = new System.Text.StringBuilder();
            bool inQuotes = false;
            for (int i = 0; i < input.Length; i++) {
                char c = input[i];
                switch (c) {
                    case '\n':
                    case '\r':
                    case '\t':
                        // Line breaks and tabs are dropped outside quotes and kept inside them, so
                        // folded header text does not leak into parameter names.
                        if (inQuotes) { sb.Append(c); }
                        break;

                    case '"':
                        // Quote characters toggle state and are never copied, so a quoted segment
                        // like x;" y;" z comes out as one piece with its semicolons.
                        inQuotes = !inQuotes;
                        break;

                    case ';':
                        if (inQuotes) { sb.Append(c); break; }
                        string s= sb.ToString();
                        // Empty segments, such as from ";;", are skipped.
                        if( s.Length > 0 ) {
                            coll.Add(s);
                        }
                        sb = new StringBuilder();
                        break;

                    default:
                        sb.Append(c);
                        break;
                }
            }

            string remainder = sb.ToString();
            // The text after the last semicolon is kept only if it is not empty.
            if( remainder.Length > 0 ) {
                coll.Add(sb.ToString());
            }

            if (coll.Count > 0) { retArray = new string[coll.Count]; coll.CopyTo(retArray, 0); }

            return retArray;
        }
		#endregion
		
		/// <summary>
		/// Decodes a quoted printable encoded word value in the given charset.
		/// </summary>
		/// <param name="value">The encoded value.</param>
		/// <param name="charSet">The charset of the value.</param>
		/// <returns>The decoded value.</returns>
		private static string DecodeQuotedPrintable(string value, string charSet)  {
			if( value == null ) { return null; }

			value = value.Replace( StringDecoder.Decode("ᓈ"), StringDecoder.Decode("ᒉ"));

			return AddressParser2.DecodeQuotedPrintable(value, charSet); 
		}

		/// <summary>
		/// Decodes the encoded words found in the given text.
		/// </summary>
		/// <param name="b">The text to decode.</param>
		/// <returns>The decoded text.</returns>
        internal static string DecodeText(string b) {
            string c;
            return DecodeValue(b, out c);
        }

		/// <summary>
		/// Decodes the encoded words found in the given text and returns the charset of the last one.
		/// </summary>
        public static string DecodeValue(string b, out string qm) {
            qm = null;
            // Null gives an empty string, not null, and qm stays null.
            if (b == null) { return string.Empty; }

            b = JoinContinuedLines(b);
            // RemoveWhitespaceBetweenEncodedWords runs before matching so that adjacent encoded
            // words join into one decoded run without the gap between them.
            if (IsEncodedWord(b)) {
                b = RemoveWhitespaceBetweenEncodedWords(b);

                MatchCollection mc = EncodedWordRegex.Matches(b);
                if (mc != null && mc.Count > 0) {
                    foreach (Match m in mc) {
                        string decoded = string.Empty;
                        // qm is overwritten on each match, so it ends up holding the charset of
                        // the last encoded word, even one whose encoding is skipped.
                        qm = m.Groups[StringDecoder.Decode("ᓌᓑᓊᓛᓜᓎᓝ")].Value;
                        string encoding = m.Groups[StringDecoder.Decode("ᓎᓝᓢᓙᓎ")].Value.ToLower();
                        string encodedValue = m.Groups[StringDecoder.Decode("ᓎᓝᓎᓡᓝ")].Value;
                        if (encodedValue.Length > 0) {
                            if (encoding == StringDecoder.Decode("ᓚ")) { decoded = DecodeQuotedPrintable(encodedValue, qm); }
                            else if (encoding == StringDecoder.Decode("ᓋ")) { decoded = AddressParser2.DecodeBase64(encodedValue, qm); }
                            else { continue; }
                            string mV = m.Value;
                            // Replace swaps every copy of the same encoded word at once; later
                            // matches that were already replaced find nothing and do no harm.
                            b = b.Replace(mV, decoded);
                        }
                    }
                }
            }

            return b;
        }

        // Join continued lines
        private static string JoinContinuedLines(string b) {
            if (b == null) { return string.Empty; }
            string[] sa = AddressParser2.SplitLines(b);
            StringBuilder sb = new System.Text.StringBuilder();
            for (int i = 0; i < sa.Length; i++) {
                string c = sa[i];
                if (c.Length != 0) {
                    if (i > 0) {
                        char x = c[0];
                        // Only one leading space or tab is removed from each continuation line;
                        // any further indentation stays.
                        if (x == '\t' || x == ' ') { c = c.Remove(0, 1); }
                    }

                    sb.Append(c);
                }
            }

            return sb.ToString();
        }

        // Remove all whitespace between two adjacent encoded words 
        private static string RemoveWhitespaceBetweenEncodedWords(string b) {
            if (b == null) { return string.Empty; }
            // Blank input is returned as it is, not trimmed.
            if (b.Trim().Length == 0) { return b; }
            string temp = AdjacentEncodedWordsRegex.Replace(b, string.Empty);
            return temp;
        }

		/// <summary>
		/// Converts a header into a header string (Name: Value) with the value decoded.
		/// </summary>
		/// <param name="b">The header.</param>
		/// <returns>string</returns>
        public static string FormatHeader(HeaderField b) {
            if (b == null) { return string.Empty; }

            string strvalue = DecodeText(b.Value);

            return b.Name + StringDecoder.Decode("ᒣᒉ") + strvalue;
        }

		/// <summary>
		/// Returns the string representation of a header (Name: Value).  Decodes the value if it is encoded.
		/// </summary>
		/// <param name="b">A string representing a properly formed header (ex. "Content-Transfer-Encoding: 8bit")</param>
		/// <returns>A string representing a properly formed header (ex. "Content-Transfer-Encoding: 8bit")</returns>
        public static string DecodeHeaderString(string b) {
            if (b == null) { return string.Empty; }
            HeaderField x = new HeaderField(b);
            return FormatHeader(x);
        }

		/// <summary>
		/// Returns whether the passed in string is headercontent encoded.
		/// </summary>
		/// <param name="b"></param>
		/// <returns></returns>
        public static bool IsEncodedWord(string b) {
            if (b == null) { return false; }
            string value = b.Trim();
            int lead = value.IndexOf(StringDecoder.Decode("ᒦᒨ"));
            int end = value.IndexOf(StringDecoder.Decode("ᒨᒦ"));
            // The end marker must come more than two characters after the start marker; if the
            // start is missing, lead is -1 and any end marker past index 1 still counts.
            if (end > lead + 2) { return true; }
            return false;
        }

		/// <summary>
		/// Returns the header if it is not a null reference, otherwise a new empty header.
		/// </summary>
		/// <param name="b"></param>
		/// <returns></returns>
        public static HeaderField EnsureHeader(HeaderField b) {
            if (b != null) { return b; }
            // The replacement header is built from a lone colon, so its name and value are empty
            // strings and its parameters are empty, not null.
            return new HeaderField(StringDecoder.Decode("ᒣ"));
        }

		private static Regex EncodedWordRegex = new Regex(StringDecoder.Decode("ᒦᓅᒨᒑᒨᒥᓌᓑᓊᓛᓜᓎᓝᒧᒗᒔᒒᓅᒨᒑᒨᒥᓎᓝᓢᓙᓎᒧᒺᓥᒫᒒᓅᒨᒑᒨᒥᓎᓝᓎᓡᓝᒧᓄᓇᓅᒨᓆᒓᒒᓅᒨᒦ"), RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.IgnorePatternWhitespace);
		private static Regex AdjacentEncodedWordsRegex = new Regex(StringDecoder.Decode("ᓅᒨᒦᒑᓅᓛᓅᓗᒒᒨᓅᓜᒓᒑᒨᒥᓎᓗᓌᓘᓍᓒᓗᓐᓙᓛᓎᓏᓒᓡᒧᒦᓅᒨᒑᒨᒥᓌᓑᓊᓛᓜᓎᓝᒧᒗᒔᒨᒒᓅᒨᒑᒨᒥᓎᓝᓢᓙᓎᒧᒺᓥᒫᒒᓅᒨᒒ"), RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.IgnorePatternWhitespace);
	}
}
