using System;

namespace aspNetEmail
{
	/// <summary>
	/// Not marked Flags, and None is 1 rather than 0, so a default(HtmlEncodeOption) matches no
	/// member.
	/// </summary>
	public enum HtmlEncodeOption
	{
		None                = 0x0001,
		NamedCodes          = 0x0002,
		NumberedCodes       = 0x0004,
	}


	/// <summary>
	/// Bit flags. All is 0xFF, every option including ReplaceUnderscore and HtmlEncode.
	/// </summary>
	[Flags()]
	public enum HtmlFormOptions
	{
		None                = 0x00,
		Form                = 0x01,
		QueryString         = 0x02,
		Cookies	            = 0x04,
		ServerVariables     = 0x08,
		ReplaceUnderscore   = 0x10,
		Referrer            = 0x20,
		HtmlEncode          = 0x40,
		RequestDetails      = 0x80,
		All                 = 0xFF,
		MarkInvalidFields   = 0x100,
		MarkMissingControls = 0x200,
	}


	/// <summary>
	/// Sequential values, not bits, so sections cannot be combined with bitwise OR.
	/// </summary>
	public enum ServerErrorSection
	{
		Application         = 0x01,
		Cookies             = 0x02,
		Form                = 0x03,
		QueryString         = 0x04,
		ServerVariables     = 0x05,
		Exception           = 0x06,
		RequestInformation  = 0x07,
		Session             = 0x08,
		Cache               = 0x09,
		All                 = 0x0A,
		Trace               = 0x0B,
		IgnoreUnderscoreNames = 0x0C,
		SortSectionItems    = 0x0D,
	}
	
	
	/// <summary>
	/// Sent as the connection greeting; Ehlo also drives the XAccounting handshake.
	/// </summary>
	public enum SmtpGreeting
	{
		Ehlo	= 0x01,
		Helo	= 0x02
	}
	
	
	/// <summary>
	/// Not marked Flags although its values are distinct bits.
	/// </summary>
	public enum CssOption
	{
		None                    = 0x00,
		EmbedLinkedSheets       = 0x01,
		ConvertToAbsoluteUrl    = 0x02,
	}
	
	
	/// <summary>
	/// Values are distinct bits, but the type is not marked Flags.
	/// </summary>
	public enum EmbedImageOption
	{
		None                    = 0x00,
		ContentLocation         = 0x01,
		ContentId               = 0x02,
		ConvertToAbsoluteUrl    = 0x04,
	}


	/// <summary>
	/// All is 0x17FFF, which covers None through InputTag (0x10000) and leaves out
	/// ReplaceWithEmptyString and every higher value.
	/// </summary>
	[Flags()]
	public enum HtmlRemovalOptions
	{
		None                    = 0x00000,
		Scripts                 = 0x00001,
		AppletTag               = 0x00002,
		ParamTag                = 0x00004,
		EmbedTag                = 0x00008,
		ObjectTag               = 0x00010,
		IFrame                  = 0x00020,
		FrameSet                = 0x00040,
		FrameTag                = 0x00080,
		ViewState               = 0x00100,
		EventTarget             = 0x00200,
		EventArgument           = 0x00400,
		NoScriptTag             = 0x00800,
		FormTag                 = 0x01000,
		NoFramesTag             = 0x02000,
		HtmlComments            = 0x04000,
		InputHiddenTag          = 0x08000,
		InputTag                = 0x10000,
		ReplaceWithEmptyString  = 0x20000,
		AnchorTag               = 0x40000,
		AnchorTagReplaceWithHref = 0x80000,
		AnchorTagHrefInBrackets = 0x100000,
		InputSubmitTag          = 0x200000,
		ReplaceSelectTagWithSelectedText = 0x400000,
		ReplaceInputTextAreaWithValue = 0x800000,
		All                     = 0x17FFF,
	}
	
	
	/// <summary>
	/// Never and the other conditions are separate bits, so a caller can combine them. All is 0x0E,
	/// Success | Failure | Delay, and excludes Never.
	/// </summary>
	[Flags()]
	public enum DeliveryNotificationCondition
	{
		None		= 0x00,
		Never		= 0x01,
		Success		= 0x02,
		Failure		= 0x04,
		Delay		= 0x08,
		All			= Success | Failure | Delay,
	}

	/// <summary>SMTP states</summary>
	public enum SmtpState
	{
		/// <summary>SMTP state has not yet been set.</summary>
        Unknown = 0x00000,
		/// <summary>SMTP state is at connection.</summary>
		Init  = 0x00001,
		/// <summary>Server supports HELO command.</summary>
		Helo  = 0x00002,
		/// <summary>Server supports EHLO command.</summary>
		Ehlo  = 0x00004,
		/// <summary>SMTP state is at the "from" field.</summary>
		MailFrom  = 0x00008,
		/// <summary>SMTP state is at the "rcpt to" field.</summary>
		RcptTo  = 0x00010,
		/// <summary>SMTP state is at the initiation of the DATA command.</summary>
		DataInit  = 0x00020,
		/// <summary>SMTP state is at end of data. (Carriage return, linefeed, period, carriage return, line feed)</summary>
		DataEnd  = 0x00040,
		/// <summary>SMTP state is a reset command.</summary>
		Rset  = 0x00080,
		/// <summary>SMTP state is a quit command.</summary>
		Quit  = 0x00100,
		/// <summary>Server supports auth login.</summary>
		AuthLogin  = 0x00200,
		/// <summary>
		/// From AuthLoginUsername on, each state is one bit, so states can be tested with bitwise
		/// AND.
		/// </summary>
		AuthLoginUsername  = 0x00400,
		AuthLoginPassword  = 0x00800,
		AuthPlain  = 0x01000,
		/// <summary>
		/// The state used for the x-act command and its reply.
		/// </summary>
		XAccounting  = 0x02000,
		AuthCramMD5 = 0x04000,
		AuthCramMD5Hash = 0x08000,
		StartTLS = 0x10000,
		Noop = 0x20000,
		NtlmRequest = 0x40000,
		NtlmNegotiate = 0x080000,
		NtlmResponse = 0x100000,
		OAuth = 0x0200000
	}

	/// <summary>Specifies SMTP authentication methods that can be used.</summary>
	[Serializable]
	[CLSCompliant(true)]
	public enum SmtpAuthentication
	{
		/// <summary>
		/// Values are bits, although the type is not marked Flags.
		/// </summary>
		None = 0,
		AuthLogin = 0x01,
		/// <summary>AUTH PLAIN authentication (RFC 2554).</summary>
		AuthPlain = 0x02,
		/// <summary>CRAM MD5 authentication.</summary>
		CramMD5 = 0x4,
		/// <summary>NTLM authentication.</summary>
		Ntlm = 0x8,
		OAuth = 0x10
	}

	/// <summary>Type of SMTP proxy server.</summary>
	public enum SmtpProxyAuthentication : byte
	{
		/// <summary>No proxy server authentication.</summary>
		None  = 0x00,
		/// <summary>Username-password authentication.</summary>
		UsernamePassword = 0x02
	}

	/// <summary>SOCKS Proxy Server type.</summary>
	public enum SmtpProxyType : byte
	{
		/// <summary>No proxy server.</summary>
		None  = 0x00,
		/// <summary>SOCKS version 4 proxy server.</summary>
		Socks4 = 0x01,
		/// <summary>SOCKS version 5 proxy server.</summary>
		Socks5 = 0x02
	}
}
