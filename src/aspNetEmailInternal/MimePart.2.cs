namespace aspNetEmailInternal
{
	using System;
	using System.Collections;

	internal partial class MimePart
	{
		private void Parse(MimeReader reader, ArrayList mimeParts) { throw new NotImplementedException(); }
	}
}
