using System;
using aspNetEmail;

namespace aspNetEmailInternal
{
	/// <summary>
	/// Represents an email address.
	/// </summary>
	internal class AddressParser
	{
		/// <summary>
		/// Gets or sets the validation pattern used to extract the email address from the raw address.
		/// </summary>
		public string ValidationPattern { get { return validationPattern; } set { validationPattern = value; } }

		/// <summary>
		/// Gets the friendly name (full name of recepient as shown in email program).
		/// </summary>
		public string DisplayName { get { return displayName; } }

		/// <summary>
		/// Gets the email address part of the address string.
		/// </summary>
		public string EmailAddress { get { return emailAddress; } }

		/// <summary>
		/// Gets the raw addressing string.
		/// </summary>
		public string RawAddress { get { return rawAddress; } }

		#region Fields
		private string rawAddress;
		private string displayName = null;
		private string emailAddress = null;
		/// <summary>
		/// Each instance copies the shared default pattern, so changing this property affects only
		/// this parser.
		/// </summary>
		private string validationPattern = EmailMessage.DefaultValidationPattern;
		#endregion

        /// <summary> Initializes a new instance of the <see cref="AddressParser"/> class. </summary>
        public AddressParser() {}

        /// <summary> Initializes a new instance of the <see cref="AddressParser"/> class. </summary>
        public AddressParser(string rawAddress) : this() {
            // With null input, no fields are set, and EmailAddress and DisplayName stay null
            // rather than empty.
            if (rawAddress == null) { return; }

			this.rawAddress = rawAddress.Trim();
            Parse();
		}

        /// <summary> Parse the address in to subparts. </summary>
        public void Parse() {
            if (rawAddress == null) { return; }

			string address = rawAddress;
			string email = string.Empty;
			string name = string.Empty;

			int i;

			//examine for quoted name portion
			if( address.StartsWith(StringDecoder.Decode("ᒋ")) ) {
				// The search starts at 1 so the opening quote is not counted as the closing one;
				// with no closing quote, the text falls through to the unquoted path.
				i = address.IndexOf(StringDecoder.Decode("ᒋ"), 1);
				if( i > -1 ) {
					name = address.Substring(0, i+1);
					address = address.Substring(i+1).Trim();
				}
			}

			// user name name may be unquoted if it is located before the email brackets.
			int nRetName = address.IndexOf(StringDecoder.Decode("ᒥ"));
			// Position 0 is excluded, so an address that starts with the bracket keeps an empty
			// name; a quoted name already found takes precedence.
			if( nRetName > 0 && name.Length == 0 ) {
				name = address.Substring(0, nRetName).Trim();
				address = address.Substring(nRetName).Trim();
			}

			if( name.Length > 0 ) {
				// drop off the quotes
				if (name.StartsWith(StringDecoder.Decode("ᒋ"))) { name = name.Remove(0, 1); }
                if (name.EndsWith(StringDecoder.Decode("ᒋ"))) { name = name.Remove(name.Length - 1, 1); }

				// decode encoded names
                if (HeaderField.IsEncodedWord(name)) { name = HeaderField.DecodeText(name); }
            }

            // Only brackets at the ends are trimmed; any brackets inside stay for the pattern to
            // reject or skip.
            address = address.Trim(AddressTrimChars);

			// Use regex to actually validate as a sanity check
			// This also breaks up the address
			if( email.Length == 0 ) {
                // The pattern is compiled on every call; a pattern that is not valid throws here.
                System.Text.RegularExpressions.Regex reg = new System.Text.RegularExpressions.Regex(validationPattern);
                System.Text.RegularExpressions.Match match = reg.Match(address);

				if( match != null && match.Groups.Count > 0 && match.Groups[0] != null && match.Groups[0].Length > 0) {
					email = match.Groups[0].Value;

					// strip out the rest if for some reason display name is unquoted
					if( name.Length == 0 )
						name = address.Replace(email, string.Empty).Replace(StringDecoder.Decode("ᒋ"), string.Empty).Replace(StringDecoder.Decode("ᓄᓆ"), string.Empty).Trim();
				}
			}

			// If nothing matches, EmailAddress becomes empty, and the name found so far is still
			// kept.
			emailAddress = email;
			displayName = name;
        }

		/// <summary>
		/// Converts the Email Address to a string in the format Name &lt;Email&gt;
		/// </summary>
		/// <returns>string</returns>
		public override string ToString() {
			if( displayName != null && displayName.Trim().Length > 0 ) {
				// A name made only of whitespace counts as absent, so the output has just the
				// bracketed address.
				return StringDecoder.Decode("ᒋ") + displayName + StringDecoder.Decode("ᒋᒉᒥ") + emailAddress + StringDecoder.Decode("ᒧ");
            } else {
				return StringDecoder.Decode("ᒥ") + emailAddress + StringDecoder.Decode("ᒧ");
			}
		}

		// characters trimmed from the address
		private static char[] AddressTrimChars = new char[]{'<', '>'};
	}
}
