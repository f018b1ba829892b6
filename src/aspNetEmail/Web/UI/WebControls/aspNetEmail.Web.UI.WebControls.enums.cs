/*
 * Option enums for the web controls. FormOutputTypes and InitiationEvent are flags, e.g. Email |
 * TextFile = 5, and Any = 7 covers all three events.
 */
using System;

namespace aspNetEmail.Web.UI.WebControls
{
	public enum EmailTransportType
	{
		Smtp		= 0x01,
		MSSmtp		= 0x02,
		IMail		= 0x04
	}
	
	[Flags()]
	public enum FormOutputTypes
	{
		Email       = 0x01,
		XmlFile     = 0x02,
		TextFile    = 0x04,
	}
	
	[Flags()]
	public enum InitiationEvent
	{
		Init		= 0x1,
		Load		= 0x2,
		PreRender	= 0x4,
		Any			= Init | Load | PreRender
	}
	
	/// <summary>
	/// Not a flags enum, so Rendered = 3 is its own value, not PlainText | Html.
	/// </summary>
	public enum TextFormat
	{
		PlainText	= 0x1,
		Html		= 0x2,
		Rendered	= 0x3
	}
}
