namespace aspNetEmail
{
	using System;
	using System.Collections.Specialized;

	using aspNetEmailInternal;

	public partial class EmailMessage
	{
		/// <summary>
		/// Sends the message over the SMTP connection. With connect set, a missing connection is
		/// opened first; with disconnect set, a connection opened by this call is closed at the
		/// end. A connection opened before (Connect) stays open for the next message.
		/// </summary>
		internal bool Send(bool connect, bool disconnect)
		{
			bool sent = false;
			bool opened = false;
			bool cancelled;
			InitializeEncodings();
			try
			{
				if (defaultFrom == null || defaultFrom.Length < 1)
				{
					throw new EmailException(StringDecoder.Decode("ᒶᓊᓒᓕᒉᒶᓎᓜᓜᓊᓐᓎᒉᓖᓞᓜᓝᒉᓌᓘᓗᓝᓊᓒᓗᒉᓊᒉᒯᒻᒸᒶᒉᓎᓖᓊᓒᓕᒉᓊᓍᓍᓛᓎᓜᓜ"));
				}
				MessageUtilities.ValidateRecipients(CcAddresses, CarbonCopyAddresses, BccAddresses, this);
				if (beforeEmailSendHandlers != null)
				{
					BeforeEmailSendEventArgs args = new BeforeEmailSendEventArgs(ToString());
					OnBeforeEmailSend(args);
					if (!args.Send)
					{
						return false;
					}
				}
				if (connect && (connection == null || !connected))
				{
					ConnectToServer();
					opened = true;
				}
				SendCommand("MAIL FROM:<" + (ReversePath != null && ReversePath.Length > 0 ? ReversePath : defaultFrom) + ">" + GetDeliveryNotificationText(), true, true, SmtpState.MailFrom);
				ValidateServerReply(ShortCodes.Code07, StringDecoder.Decode("ᓒᓗᓟᓊᓕᓒᓍᒉᓘᓔᒉᓛᓎᓜᓙᓘᓗᓜᓎᒣ"), SmtpState.MailFrom, out cancelled);
				foreach (NameValueCollection list in new NameValueCollection[] { CcAddresses, CarbonCopyAddresses, BccAddresses })
				{
					for (int i = 0; list != null && i < list.Count; i++)
					{
						SendCommand("RCPT TO:<" + list.GetKey(i) + ">" + FormatDeliveryNotification(list.GetKey(i)), true, true, SmtpState.RcptTo);
						try
						{
							ValidateServerReply(ShortCodes.Code07, StringDecoder.Decode("ᓒᓗᓟᓊᓕᓒᓍᒉᓘᓔᒉᓛᓎᓜᓙᓘᓗᓜᓎᒣ"), SmtpState.RcptTo, out cancelled);
						}
						catch (SmtpProtocolException ex)
						{
							// 251 (forwarded) is a success; a refusal is only logged when recipient
							// errors are ignored and the connection still stands.
							if (ex.ActualReplyCode != ShortCodes.Code08 && !(IgnoreRecipientErrors && connected))
							{
								throw;
							}
							WriteLog(ex.Message + lineBreak);
						}
					}
				}
				SendCommand("DATA", true, true, SmtpState.DataInit);
				ValidateServerReply(ShortCodes.Code10, StringDecoder.Decode("ᓒᓗᓟᓊᓕᓒᓍᒉᓘᓔᒉᓛᓎᓜᓙᓘᓗᓜᓎᒣ"), SmtpState.DataInit, out cancelled);
				SendMessageData();
				ValidateServerReply(ShortCodes.Code07, StringDecoder.Decode("ᓒᓗᓟᓊᓕᓒᓍᒉᓘᓔᒉᓛᓎᓜᓙᓘᓗᓜᓎᒣ"), SmtpState.DataEnd, out cancelled);
				sent = true;
			}
			catch (Exception ex)
			{
				// A connection kept for the next message is reset, so that message starts a new
				// transaction.
				if (connected && connection != null && !(disconnect && opened))
				{
					try
					{
						SendCommand("RSET", true, true, SmtpState.Rset);
						ValidateServerReply(ShortCodes.Code07, StringDecoder.Decode("ᓒᓗᓟᓊᓕᓒᓍᒉᓘᓔᒉᓛᓎᓜᓙᓘᓗᓜᓎᒣ"), SmtpState.Rset, out cancelled);
					}
					catch
					{
					}
				}
				HandleError(string.Empty, ex);
			}
			finally
			{
				if (disconnect && opened)
				{
					CloseConnection();
				}
			}
			return sent;
		}
	}
}
