/*
 * Two option enums, for the date source and the HTTP verb. Neither names zero, so an unassigned
 * field matches no member.
 */
using System;

namespace aspNetEmail.Aws
{
	[Serializable]
	[CLSCompliant(true)]
	public enum AwsDateTimeOption
	{
		AmazonTime		= 0x1,
		SpecifiedTime	= 0x2
	}
	
	[Serializable]
	[CLSCompliant(true)]
	public enum AwsHttpMethod
	{
		GET	= 0x1,
		POST = 0x02
	}
}
