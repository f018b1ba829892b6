using System;
using System.Collections;
using System.IO;

namespace aspNetEmail
{
	/// <summary>A single field of an X-Accounting server response.</summary>
	[Serializable]
	[CLSCompliant(true)]
	public class XAccountingField
	{
		/// <summary>
		/// Every part starts as an empty string, so ParseLine can append characters with += without
		/// null checks.
		/// </summary>
		private string _SmtpReplyCode;
		private string _XAccountingCode;
		private string _Name;
		private string _Value;

		/// <summary>The unparsed response line.</summary>
		internal string RawLine;


		/// <summary>Gets or sets the SMTP reply code.</summary>
		public string SmtpReplyCode
		{
			set { _SmtpReplyCode = value; }
			get { return _SmtpReplyCode; }
		}


		/// <summary>Gets or sets the field name.</summary>
		public string Name
		{
			set { _Name = value; }
			get { return _Name; }
		}


		/// <summary>Gets or sets the field value.</summary>
		public string Value
		{
			set { _Value = value; }
			get { return _Value; }
		}


		/// <summary>Initializes a new instance of the XAccountingField class.</summary>
		public XAccountingField()
		{
			_SmtpReplyCode = String.Empty;
			_XAccountingCode = String.Empty;
			_Name = String.Empty;
			_Value = String.Empty;
		}


		/// <summary>Gets or sets the X-Accounting code.</summary>
		public string XAccountingCode
		{
			set { _XAccountingCode = value; }
			get { return _XAccountingCode; }
		}


		/// <summary>Returns the response line, or the field rebuilt from its parts.</summary>
		public override string ToString()
		{
			// A parsed field returns its trimmed source line unchanged, even if the properties
			// have since been edited.
			if (RawLine != null) return RawLine;

			string format = aspNetEmailInternal.StringDecoder.Decode("ᓤᒙᓦᒉᓤᒚᓦᒉᓤᒛᓦᒦᓤᒜᓦ");
			return String.Format(format, new object[] { _SmtpReplyCode, _XAccountingCode, _Name, _Value });
		}


		/// <summary>Parses a single response line.</summary>
		public static XAccountingField ParseLine(string line)
		{
			// A null line gives a field with RawLine null; an empty or blank line gives RawLine
			// set to an empty string.
			XAccountingField field = new XAccountingField();
			if (line == null) return field;

			line = line.Trim();
			field.RawLine = line;
			if (line.Length == 0) return field;

			// 0 = reply code, 1 = accounting code, 2 = name, 3 = value
			int part = 0;
			foreach (char ch in line)
			{
				// Stops at the first embedded line break, so anything after it is ignored.
				if (ch == '\r' || ch == '\n') return field;

				switch (part)
				{
					case 0:
						// The reply code ends at a space or a hyphen, so both "250 " and "250-"
						// continuation lines split the same way.
						if (ch == ' ' || ch == '-') part = 1;
						else field.SmtpReplyCode += ch;
						break;

					case 1:
						if (ch == ' ') part = 2;
						else field.XAccountingCode += ch;
						break;

					case 2:
						// Only the first '=' separates name from value; later '=' characters stay
						// in the value.
						if (ch == '=') part = 3;
						else field.Name += ch;
						break;

					default:
						field.Value += ch;
						break;
				}
			}

			// Only name and value are trimmed; the codes keep whatever the spaces around them
			// left.
			field.Name = field.Name.Trim();
			field.Value = field.Value.Trim();
			return field;
		}


		/// <summary>Parses every line of a server response.</summary>
		public static XAccountingField[] ParseLines(string lines)
		{
			// Null or blank input gives an empty array, never null.
			if (lines == null) return new XAccountingField[0];

			lines = lines.Trim();
			if (lines.Length == 0) return new XAccountingField[0];

			ArrayList list = new ArrayList();
			StringReader reader = new StringReader(lines);
			string line;
			while ((line = reader.ReadLine()) != null)
			{
				// Each line becomes one field, so the result keeps the order of the server's
				// lines.
				list.Add(ParseLine(line));
			}

			return (XAccountingField[])list.ToArray(typeof(XAccountingField));
		}
	}
}
