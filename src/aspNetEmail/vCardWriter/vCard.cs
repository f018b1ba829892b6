using System;

namespace aspNetEmail.vCardWriter
{
	public class vCard
	{
		public Attachment ToAttachment() { throw new NotImplementedException(); }
	}
}
