using System;
using System.Globalization;

namespace aspNetEmail
{
	/// <summary>Provides information about an email message send via a SMTP
	/// server supporting Microsoft Exchange Server 2003's X-Accounting
	/// header implementation.</summary>
	[Serializable]
	[CLSCompliant(true)]
	public class XAccounting
	{static private byte[] xActCmd = {(byte)'x', (byte)'a', (byte)'c', (byte)'t', (byte)13, (byte)10};
		
		/// <summary>The email message object.</summary>
		private EmailMessage _ParentEmailMessage;

		/// <summary>The fields returned in the x-act command response.</summary>
		XAccountingField[] _Fields;


		/// <summary>Gets or sets the accounting fields.</summary>
		public XAccountingField[] Fields
		{
			// Accepts null, which would make Find throw on its loop.
			set { _Fields = value; }
			get { return _Fields; }
		}

	
		/// <summary>Initializes a new instance of the XAccounting class.</summary>
		public XAccounting()
		{
			// Starts empty, so Find returns null before any response has been read.
			_Fields = new XAccountingField[0];
		}


		/// <summary>Locate the XAccounting field.</summary>
		public XAccountingField Find(string name)
		{
			// Find returns null for a null name or when no field matches; matching ignores
			// surrounding spaces in the query and letter case under the current culture.
			XAccountingField field = null;
			int i;

			// Simple checks
			if (name == null) return field;

			// Do it
			name = name.Trim().ToLower(CultureInfo.CurrentCulture);
			for (i = 0; i < _Fields.Length; i++)
			{
				field = _Fields[i];
				// A field whose Name is null throws here; ParseLine never produces one.
				if (field.Name.ToLower(CultureInfo.CurrentCulture) == name) return field;
			}

			return null;
		}

		
		/// <summary>Binds the SMTP email object.</summary>
		internal void Attach(EmailMessage e)
		{
			// Set the parent.
			_ParentEmailMessage = e;

			// Register with parent.
			_ParentEmailMessage.SmtpServerResponse += new SmtpServerResponseEventHandler(PEM_SmtpServerResponse);
		}

		/// <summary>
		/// The command is sent when the server's EHLO reply arrives, and the reply is read when the
		/// end of the message data is reached.
		/// </summary>
		private void PEM_SmtpServerResponse(object sender, SmtpServerResponseEventArgs e)
		{
			switch(e.SmtpState)
			{
				case SmtpState.Ehlo: SendXActCommand(); break;

				case SmtpState.DataEnd: ReadXActResponse(e.Response); break;
			}
		}

        /// <summary>Sends the X-Act command</summary>
		private void SendXActCommand()
		{
			string xActDescription = aspNetEmailInternal.StringDecoder.Decode("ᓡᓊᓌᓝᑶᑳ");
			string xActLabel = aspNetEmailInternal.StringDecoder.Decode("ᒛᒞᒙ");
			// The command is sent as the XAccounting state so ValidateServerReply checks the reply
			// against that state.
			_ParentEmailMessage.SendCommand(xActDescription, false, true, SmtpState.XAccounting);
			_ParentEmailMessage.ValidateServerReply(xActLabel, aspNetEmailInternal.StringDecoder.Decode("ᓂᓘᓞᓛᒉᓜᓢᓜᓝᓎᓖᒉᓍᓘᓎᓜᒉᓗᓘᓝᒉᓊᓙᓙᓎᓊᓛᒉᓝᓘᒉᓜᓞᓙᓙᓘᓛᓝᒉᓁᒪᒬᒬᒸᒾᒷᒽᒲᒷᒰ"), SmtpState.XAccounting, out _);
		}

		private void ReadXActResponse(string response)
		{
			// Replaces, never appends to, any fields from an earlier send.
			_Fields = XAccountingField.ParseLines(response);
		}
	}
}
