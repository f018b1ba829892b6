using System;
using System.Collections;
using System.Data;
using System.Text.RegularExpressions;

using aspNetEmail;

namespace aspNetEmailInternal 
{
	/// <summary>
	/// Executes a replace on a string and returns that updated string
	/// </summary>
	internal class ColumnReplacer 
	{
		public string Prefix = StringDecoder.Decode("ᒌᒌ");
		public string Suffix = StringDecoder.Decode("ᒌᒌ");
		/// <summary>
		/// Stores a collection of replacements (with a compiled regex to run)
		/// </summary>
		public ArrayList Patterns = new ArrayList();
		/// <summary>
		/// Constructor
		/// </summary>
		public ColumnReplacer(string prefix, string suffix) 
		{
			if (prefix != null)
			{
				Prefix = prefix;
			}
			if (suffix != null)
			{
				Suffix = suffix;
			}
		}

		/// <summary>
		/// Adds a column to the collection
		/// </summary>
		public void AddColumn(string columnName) 
		{
			ColumnPattern d = new ColumnPattern();
			d.ColumnName = columnName;
			// Regex.Escape makes the prefix, the column name and the suffix match literally, even
			// when they contain regex metacharacters.
			string strPattern = Regex.Escape(Prefix + columnName + Suffix);
			// Matching ignores case, so a token whose case differs from the column name is still
			// replaced.
			d.Pattern = new Regex(strPattern, RegexOptions.Compiled | RegexOptions.IgnoreCase);
			if (Patterns == null) 
			{
				Patterns = new ArrayList();
			}
			Patterns.Add(d);
		}

		/// <summary>
		/// Executes the replacement, given the data row and represents all of the body parts
		/// </summary>
		public void ReplaceTokens(DataRow dr, EmailMessage message) 
		{
			if (Patterns == null || Patterns.Count == 0) 
			{
				return;
			}
			// Go through and map each column
			for (int i = 0; i < Patterns.Count; i++) 
			{
				ColumnPattern d = (ColumnPattern) Patterns[i];
				string strReplacement = string.Empty;
				// A DBNull value replaces the token with an empty string, which removes it from
				// the text.
				if (dr[d.ColumnName] != System.DBNull.Value) 
				{
					strReplacement = dr[d.ColumnName].ToString();
					// Every occurrence of one character in the value is doubled before the value
					// becomes a Regex replacement string.
					strReplacement = strReplacement.Replace(StringDecoder.Decode("ᒍ"), StringDecoder.Decode("ᒍᒍ"));
				}
				if (message.Subject != null && message.Subject.Length > 0)
				{
					message.Subject = d.Pattern.Replace(message.Subject, strReplacement);
				}
				if (message.Body != null && message.Body.Length > 0)
				{
					message.Body = d.Pattern.Replace(message.Body, strReplacement);
				}
				if (message.AltText != null && message.AltText.Length > 0)
				{
					message.AltText = d.Pattern.Replace(message.AltText, strReplacement);
				}
				if (message.MessageId != null && message.MessageId.Length > 0)
				{
					message.MessageId = d.Pattern.Replace(message.MessageId, strReplacement);
				}
				if (message.MimeBodyParts != null && message.MimeBodyParts.Count > 0)
				{
					// The array holds the same part objects, so setting Body on them updates the
					// parts held by the message.
					MimeBodyPart[] mimebodypartCollection = (MimeBodyPart[]) message.MimeBodyParts.ToArray(typeof(MimeBodyPart));
					for (int j = 0; j < mimebodypartCollection.Length; j++) 
					{
						if (mimebodypartCollection[j].Body != null && mimebodypartCollection[j].Body.Length > 0)
						{
							mimebodypartCollection[j].Body = d.Pattern.Replace(mimebodypartCollection[j].Body, strReplacement);
						}
					}
				}
			}
		}

		#region Inner Classes

		/// <summary>
		/// Wrapper class
		/// </summary>
		public class ColumnPattern 
		{
			public string ColumnName;
			public Regex Pattern;
		}

		#endregion
	}
}
