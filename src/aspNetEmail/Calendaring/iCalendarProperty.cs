using System;
using System.Text;

namespace aspNetEmail.Calendaring
{
	/// <summary>
	/// One named property of a calendar, written as a single content line.
	/// </summary>
	[Serializable]
	[CLSCompliant(true)]
	public class iCalendarProperty
	{
		#region Declarations
		private string name;
		private string valueProp;
		#endregion
		#region Properties
		/// <summary>
		/// The property name, with any parameters, e.g. ORGANIZER;CN="name".
		/// </summary>
		public string Name
		{
			get { return this.name; }
			set { this.name = value; }
		}
		/// <summary>
		/// The value, unescaped.
		/// </summary>
		public string ValueProp
		{
			get { return this.valueProp; }
			set { this.valueProp = value; }
		}
		#endregion
		#region Methods
		/// <summary>
		/// Returns the line NAME:VALUE with CRLF, or an empty string when there is no value. iCal escapes
		/// \ ; , and newlines and folds at 75 octets; vCal escapes ; and writes newlines quoted-printable.
		/// </summary>
		public virtual string ToString(iCalendarType cal)
		{
			if (this.valueProp == null || this.valueProp.Length == 0)
			{
				return string.Empty;
			}
			string value = this.valueProp.Replace("\r\n", "\n").Replace('\r', '\n');
			if (cal == iCalendarType.vCal)
			{
				value = value.Replace(";", "\\;");
				if (value.IndexOf('\n') < 0)
				{
					return this.name + ":" + value + "\r\n";
				}
				return this.name + ";ENCODING=QUOTED-PRINTABLE:" + value.Replace("=", "=3D").Replace("\n", "=0D=0A") + "\r\n";
			}
			string line = this.name + ":" + value.Replace("\\", "\\\\").Replace(";", "\\;").Replace(",", "\\,").Replace("\n", "\\n");
			StringBuilder sb = new StringBuilder();
			int octets = 0;
			foreach (char c in line)
			{
				// UTF-8 length; a surrogate pair counts 4 on its first half, so a fold never splits it.
				int n = c < 0x80 ? 1 : c < 0x800 ? 2 : char.IsHighSurrogate(c) ? 4 : char.IsLowSurrogate(c) ? 0 : 3;
				if (octets + n > 75)
				{
					sb.Append("\r\n ");
					octets = 1;
				}
				sb.Append(c);
				octets += n;
			}
			return sb.Append("\r\n").ToString();
		}
		#endregion
	}
}
