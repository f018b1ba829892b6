using System;

namespace aspNetEmail.Calendaring
{
	[Serializable]
	public class iCalendarProperty
	{
		public string Name { get { throw new NotImplementedException(); } set { throw new NotImplementedException(); } }
		public string ValueProp { get { throw new NotImplementedException(); } set { throw new NotImplementedException(); } }
		public virtual string ToString(iCalendarType cal) { throw new NotImplementedException(); }
	}
}
