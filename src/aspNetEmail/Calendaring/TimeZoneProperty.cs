/*
 * Builds a TZID calendar property from a UTC offset, turning the offset into hours and minutes
 * text just before the base class formats the property.
 */
using System;
using System.Globalization;

namespace aspNetEmail.Calendaring
{
	[Serializable()]
	[CLSCompliant(true)]
	internal class TimeZoneProperty : iCalendarProperty
	{
		#region Declarations
		/// <summary>
		/// MinValue means no offset was set, so ToString leaves the existing value untouched.
		/// </summary>
		protected TimeSpan timeZoneValueProp = TimeSpan.MinValue;
		#endregion
		#region Constructors
		public TimeZoneProperty() : base()
		{
			base.Name = "TZID";
		}
		public TimeZoneProperty(TimeSpan ts) : this()
		{
			this.timeZoneValueProp = ts;
		}
		#endregion
		#region Properties
		public TimeSpan TimeZoneValue
		{
			get { return this.timeZoneValueProp; }
			set { this.timeZoneValueProp = value; }
		}
		#endregion
		#region Methods
		public override string ToString(iCalendarType cal)
		{
			if (this.timeZoneValueProp != TimeSpan.MinValue)
			{
				if (this.timeZoneValueProp.TotalHours > 13 || this.timeZoneValueProp.TotalHours < -12)
				{
					throw new ApplicationException("TimeZone offset only extends into the range (-12:00 - 13:00)");
				}
				// Minutes come from the absolute span; for example, -5:30 gives "-05" plus "30",
				// producing "-0530".
				ValueProp =
					this.timeZoneValueProp.Hours.ToString("00", CultureInfo.CurrentCulture) +
					((this.timeZoneValueProp < TimeSpan.Zero) ?
						this.timeZoneValueProp.Negate() : this.timeZoneValueProp).Minutes.ToString("00", CultureInfo.CurrentCulture);
			}
			return base.ToString (cal);
		}
		#endregion
	}
}
