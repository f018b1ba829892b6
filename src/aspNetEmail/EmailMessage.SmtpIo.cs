/*
 * Builds the outgoing message text, sends commands and message data over the SMTP connection, and
 * reads and checks the server's replies. WriteMessageBody fills a MessageBodyWriter with headers,
 * MIME headers and body, and SendMessageData sends that buffer followed by a closing sequence.
 * SendCommand encodes text and writes it to the connection, in chunks if it is large.
 * ValidateServerReply then uses ReadResponse to collect the reply and compares its first three
 * characters with the expected code, throwing on a mismatch. Failures go through HandleError,
 * which logs through WriteLog and then throws or returns depending on throwExceptionEnabled and
 * any error handler. Send or read failures clear the shared connected field, and CloseConnection
 * clears both connected and connection.
 */
using System;
using System.Collections.Specialized;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using System.IO;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using aspNetEmailInternal;

namespace aspNetEmail
{
	public partial class EmailMessage : IDisposable
	{
		/// <summary>
		/// When priorityValue is High or Low, all four header lines for that level are written
		/// together. Otherwise headerPriority, msPriority, importanceLevel and fallbackPriority
		/// each control one line on their own, so those lines can differ or be left out. Any value
		/// other than High or Low writes nothing.
		/// </summary>
		private void WritePriorityHeaders( MessageBodyWriter b )
		{
			if ( priorityValue == MailPriority.High ||
					priorityValue == MailPriority.Low )
			{
				if ( priorityValue == MailPriority.High )
				{
					b.Append( StringDecoder.Decode( "ᓁᒖᒹᓛᓒᓘᓛᓒᓝᓢᒣᒉᒚ" ) + lineBreak );
					b.Append( StringDecoder.Decode( "ᓁᒖᒶᒼᒶᓊᓒᓕᒖᒹᓛᓒᓘᓛᓒᓝᓢᒣᒉᒱᓒᓐᓑ" ) + lineBreak );
					b.Append( StringDecoder.Decode( "ᒹᓛᓒᓘᓛᓒᓝᓢᒣᒉᒾᓛᓐᓎᓗᓝ" ) + lineBreak );
					b.Append( StringDecoder.Decode( "ᒲᓖᓙᓘᓛᓝᓊᓗᓌᓎᒣᒉᓑᓒᓐᓑ" ) + lineBreak );
				}
				else if ( priorityValue == MailPriority.Low )
				{
					b.Append( StringDecoder.Decode( "ᓁᒖᒹᓛᓒᓘᓛᓒᓝᓢᒣᒉᒞ" ) + lineBreak );
					b.Append( StringDecoder.Decode( "ᓁᒖᒶᒼᒶᓊᓒᓕᒖᒹᓛᓒᓘᓛᓒᓝᓢᒣᒉᒵᓘᓠ" ) + lineBreak );
					b.Append( StringDecoder.Decode( "ᒹᓛᓒᓘᓛᓒᓝᓢᒣᒉᒷᓘᓗᒖᒾᓛᓐᓎᓗᓝ" ) + lineBreak );
					b.Append( StringDecoder.Decode( "ᒲᓖᓙᓘᓛᓝᓊᓗᓌᓎᒣᒉᓕᓘᓠ" ) + lineBreak );
				}
			}
			else
			{
				// Reached only when priorityValue is neither High nor Low; each of the four fields
				// below adds at most one line.
				if ( headerPriority == MailPriority.High )
				{
					b.Append( StringDecoder.Decode( "ᓁᒖᒹᓛᓒᓘᓛᓒᓝᓢᒣᒉᒚ" ) + lineBreak );
				}
				else if ( headerPriority == MailPriority.Low )
				{
					b.Append( StringDecoder.Decode( "ᓁᒖᒹᓛᓒᓘᓛᓒᓝᓢᒣᒉᒞ" ) + lineBreak );
				}

				if ( msPriority == MailPriority.High )
				{
					b.Append( StringDecoder.Decode( "ᓁᒖᒶᒼᒶᓊᓒᓕᒖᒹᓛᓒᓘᓛᓒᓝᓢᒣᒉᒱᓒᓐᓑ" ) + lineBreak );
				}
				else if ( msPriority == MailPriority.Low )
				{
					b.Append( StringDecoder.Decode( "ᓁᒖᒶᒼᒶᓊᓒᓕᒖᒹᓛᓒᓘᓛᓒᓝᓢᒣᒉᒵᓘᓠ" ) + lineBreak );
				}

				if ( importanceLevel == MailPriority.High )
				{
					b.Append( StringDecoder.Decode( "ᒲᓖᓙᓘᓛᓝᓊᓗᓌᓎᒣᒉᓑᓒᓐᓑ" ) + lineBreak );
				}
				else if ( importanceLevel == MailPriority.Low )
				{
					b.Append( StringDecoder.Decode( "ᒲᓖᓙᓘᓛᓝᓊᓗᓌᓎᒣᒉᓕᓘᓠ" ) + lineBreak );
				}

				if ( fallbackPriority == MailPriority.High )
				{
					b.Append( StringDecoder.Decode( "ᒹᓛᓒᓘᓛᓒᓝᓢᒣᒉᒾᓛᓐᓎᓗᓝ" ) + lineBreak );
				}
				else if ( fallbackPriority == MailPriority.Low )
				{
					b.Append( StringDecoder.Decode( "ᒹᓛᓒᓘᓛᓒᓝᓢᒣᒉᒷᓘᓗᒖᒾᓛᓐᓎᓗᓝ" ) + lineBreak );
				}
			}
		}

		/// <summary>
		/// A preset messageBody with non-whitespace text is sent exactly as stored when
		/// bodyEncodeAllowed is set, and no headers are generated for it. A null or whitespace-only
		/// body falls through to the normal order of headers, then MIME headers, then body.
		/// </summary>
		private void WriteMessageBody( MessageBodyWriter b )
		{
			if ( bodyEncodeAllowed && messageBody != null && messageBody.Trim().Length > 0 )
			{
				b.Append( messageBody );
				return;
			}

			WriteHeaders( b );
			WriteMimeHeaders( b );
			WriteBody( b );
		}

		/// <summary>
		/// Each encoding is filled only while it is null, so later calls keep whatever was chosen
		/// first. Both start as ASCII. A name equal to ConfigStrings.Text20 (compared upper-cased
		/// in the current culture) keeps ASCII. One equal to Text21 gives UTF-8 that writes no
		/// byte-order mark and does not throw on invalid bytes. Any other name goes to
		/// Encoding.GetEncoding, which throws for names it does not know.
		/// </summary>
		internal void InitializeEncodings()
		{
			if ( encoding == null )
			{
				encoding = Encoding.ASCII;

				if ( charsetName != null && charsetName.ToUpper( System.Globalization.CultureInfo.CurrentCulture ) != ConfigStrings.Text20.ToUpper( System.Globalization.CultureInfo.CurrentCulture ) )
				{
					if ( charsetName.ToUpper( System.Globalization.CultureInfo.CurrentCulture ) == ConfigStrings.Text21.ToUpper( System.Globalization.CultureInfo.CurrentCulture ) )
					{
						encoding = new UTF8Encoding( false, false );
					}
					else
					{
						encoding = Encoding.GetEncoding( charsetName );
					}
				}
			}

			if ( headerEncoding2 == null )
			{
				headerEncoding2 = Encoding.ASCII;

				if ( charSetHeaderValue != null && charSetHeaderValue.ToUpper( System.Globalization.CultureInfo.CurrentCulture ) != ConfigStrings.Text20.ToUpper( System.Globalization.CultureInfo.CurrentCulture ) )
				{
					if ( charSetHeaderValue.ToUpper( System.Globalization.CultureInfo.CurrentCulture ) == ConfigStrings.Text21.ToUpper( System.Globalization.CultureInfo.CurrentCulture ) )
					{
						headerEncoding2 = new UTF8Encoding( false, false );
					}
					else
					{
						headerEncoding2 = Encoding.GetEncoding( charSetHeaderValue );
					}
				}
			}
		}

		/// <summary>
		/// Lists the local time zone's standard and daylight names, the current local time, whether
		/// daylight saving is in effect, the UTC equivalent and offset, and the current year's
		/// daylight-change start, end and delta. s and f are the format strings for each entry.
		/// </summary>
		private string BuildTimeZoneInfo()
		{
			StringBuilder sb = new StringBuilder();

			System.TimeZone local = TimeZone.CurrentTimeZone;
			string s = StringDecoder.Decode( "ᓤᒙᒕᒖᒜᒙᓦᓤᒚᓦᑶᑳ" );

			string f = StringDecoder.Decode( "ᓤᒙᒕᒖᒜᒙᓦᓤᒚᒣᓢᓢᓢᓢᒖᒶᒶᒖᓍᓍᒉᒱᒱᒣᓖᓖᓦᑶᑳ" );

			DateTime dt = DateTime.Now;
			int year = dt.Year;

			sb.AppendFormat( s, StringDecoder.Decode( "ᒼᓝᓊᓗᓍᓊᓛᓍᒉᓝᓒᓖᓎᒉᓗᓊᓖᓎᒣ" ), local.StandardName );
			sb.AppendFormat( s, StringDecoder.Decode( "ᒭᓊᓢᓕᓒᓐᓑᓝᒉᓜᓊᓟᓒᓗᓐᒉᓝᓒᓖᓎᒉᓗᓊᓖᓎᒣ" ), local.DaylightName );
			sb.AppendFormat( f, StringDecoder.Decode( "ᒬᓞᓛᓛᓎᓗᓝᒉᓍᓊᓝᓎᒉᓊᓗᓍᒉᓝᓒᓖᓎᒣ" ), dt );
			sb.AppendFormat( s, StringDecoder.Decode( "ᒭᓊᓢᓕᓒᓐᓑᓝᒉᓜᓊᓟᓒᓗᓐᒉᓝᓒᓖᓎᒨ" ), local.IsDaylightSavingTime( dt ) );

			DateTime utcTime = local.ToUniversalTime( dt );
			TimeSpan offSet = local.GetUtcOffset( dt );

			sb.AppendFormat( f, StringDecoder.Decode( "ᒬᓘᓘᓛᓍᓒᓗᓊᓝᓎᓍᒉᒾᓗᓒᓟᓎᓛᓜᓊᓕᒉᒽᓒᓖᓎᒣ" ), utcTime );
			sb.AppendFormat( s, StringDecoder.Decode( "ᒾᒽᒬᒉᓘᓏᓏᓜᓎᓝᒣ" ), offSet );

			// The year comes from DateTime.Now above, so the daylight change dates shown are
			// always for the current year.
			DaylightTime dlt = local.GetDaylightChanges( year );
			sb.AppendFormat( StringDecoder.Decode( "ᒭᓊᓢᓕᓒᓐᓑᓝᒉᓜᓊᓟᓒᓗᓐᒉᓝᓒᓖᓎᒉᓏᓘᓛᒉᓢᓎᓊᓛᒉᓤᒙᓦᒣ" ), year );
			sb.AppendFormat( StringDecoder.Decode( "ᓤᒙᒣᓢᓢᓢᓢᒖᒶᒶᒖᓍᓍᒉᒱᒱᒣᓖᓖᓦᒉᓝᓘᒉᓤᒚᒣᓢᓢᓢᓢᒖᒶᒶᒖᓍᓍᒉᒱᒱᒣᓖᓖᓦᒕᒉᓍᓎᓕᓝᓊᒣᒉᓤᒛᓦᑶᑳ" ), dlt.Start, dlt.End, dlt.Delta );

			return sb.ToString();
		}

		/// <summary>
		/// Converts one char to one byte; Convert.ToByte throws OverflowException for any char
		/// above 255, so only text within that range can be converted. A null s throws at s.Length.
		/// </summary>
		private byte[] ToAsciiBytes( string s )
		{
			byte[] bytes = new byte[ checked( ( uint ) s.Length ) ];
			char[] chs = s.ToCharArray();

			for ( int i = 0; i < s.Length; i++ )
			{
				bytes[i] = Convert.ToByte( chs[ i ] );
			}

			return bytes;
		}

		/// <summary>
		/// Does nothing unless loggingEnabled is set. Each entry is prefixed with the time and
		/// milliseconds. The first entry also gets a banner with VersionNumber, the long date and
		/// the runtime version. The finished text then goes to each enabled output: the in-memory
		/// log when ForceLogging is set, the file at logFilePath, and the LogHandler event.
		/// </summary>
		internal void WriteLog( string b )
		{
			if ( loggingEnabled )
			{
				DateTime dt = DateTime.Now;
				string time = StringDecoder.Decode( "ᓤᒉ" ) +  dt.ToString( StringDecoder.Decode( "ᒽ" ), System.Globalization.DateTimeFormatInfo.InvariantInfo ) +
					StringDecoder.Decode( "ᒗ" ) + dt.Millisecond.ToString( StringDecoder.Decode( "ᒙᒙᒙ" ) ) + StringDecoder.Decode( "ᒉᓦ" );
				b = time + b;

				if ( ! headerWritten )
				{
					string systemDescription = time + StringDecoder.Decode( "ᒖᒖᒖᒖᒉᓊᓜᓙᒷᓎᓝᒮᓖᓊᓒᓕᒉ" ) + VersionNumber() + StringDecoder.Decode("ᒉᓄ") + DateTime.Now.ToLongDateString() + StringDecoder.Decode( "ᓆᒉᒖᒖᒖᒖᒖᑶᑳ" );

					// Only the runtime-version part is guarded; if it fails, the banner is written
					// without it.
					try
					{
						systemDescription = systemDescription + time + StringDecoder.Decode( "ᒗᒷᒮᒽᒉᒿᓎᓛᓜᓒᓘᓗᒉᓄ" ) + Environment.Version.ToString() + StringDecoder.Decode( "ᓆᑶᑳ" );
					}
					catch { }

					b = systemDescription + b;

					headerWritten = true;
				}

				if ( ForceLogging )
				{
					if ( log == null )
					{
						log = new StringBuilder();
					}
					log.Append( b );
				}

				if ( logFilePath != null && logFilePath.Length > 0 )
				{
					// The second argument is append, so the file is truncated only while
					// logOverwriteEnabled is set. Clearing the flag afterwards makes later entries
					// in the same run append instead of erasing earlier ones.
					StreamWriter sw = new StreamWriter( logFilePath, ! logOverwriteEnabled );

					sw.Write( b );
					sw.Flush();
					sw.Close();

					if ( logOverwriteEnabled )
					{
						logOverwriteEnabled = false;
					}
				}

				if ( LogHandler != null )
				{
					LogEventArgs leb = new LogEventArgs();
					leb.LogEntry = b;

					OnLogEvent( leb );
				}
			}
		}

		/// <summary>
		/// Text no longer than maxLength is returned unchanged. Longer text is broken at the last
		/// space before the limit; a line with no usable space is cut hard at maxLength. Example
		/// with "aaa bbb ccc" and maxLength 5: at "aaa b" the last space is at index 3, so "aaa"
		/// and final_crlf are emitted and "b" is carried over. The same happens at "bbb c", and the
		/// leftover "ccc" is appended at the end, giving three lines.
		/// </summary>
		internal static string WrapLines( string b, int maxLength )
		{
			string final_crlf = StringDecoder.Decode( "ᑶᑳ" );

			StringBuilder sb = new StringBuilder();
			int charsInLine = 0;

			char[] content = b.ToCharArray();
			int pos = 0;

			StringBuilder sbb = new StringBuilder();

			if ( content.Length > maxLength )
			{
				for ( int i = 0; i < content.Length; i++ )
				{
					// A space at the start of a line (charsInLine still zero) is dropped, so lines
					// after a hard cut or an existing line break do not start with spaces.
					if ( charsInLine != 0 || content[ i ] != ' ' )
					{
						sbb.Append( content[ i ] );
						charsInLine++;

						if ( content[ i ] == ' ' )
						{
							pos = charsInLine - 1;
						}

						// A line break already in the input is kept as is: the pending line is
						// flushed and both counters reset, so wrapping restarts after it.
						if ( content[ i ] == '\r' && i + 1 < content.Length && content[ i + 1 ] == '\n' )
						{
							sbb.Append( content[ i + 1 ] );
							i++;

							sb.Append( sbb.ToString() );

							charsInLine = 0;
							pos = 0;
							sbb = new StringBuilder();
						}
					}

					if ( maxLength == charsInLine )
					{
						// pos equal to charsInLine - 1 means the only space is the final
						// character, so breaking there would leave nothing to carry over; the
						// whole chunk is emitted instead.
						if ( pos == 0 || pos == charsInLine - 1 )
						{
							// did not find a space or all the string is without spaces
							// accept this longer string, issue a normal crlf, restart counting characters

							sb.Append( sbb.ToString() + final_crlf );
							charsInLine = 0;
							sbb = new StringBuilder();
						}
						else
						{
							// get all until the last space, issue a crlf, accumulate this longer string

							sb.Append( sbb.ToString( 0, pos ) + final_crlf );
							// Removes the emitted part and the space after it; the remainder
							// becomes the start of the next line, and charsInLine restarts from
							// its length.
							sbb.Remove( 0, pos + 1 );
							charsInLine = sbb.Length;
						}

						pos = 0;
					}
				}

				// the rest
				if ( sbb.Length > 0 )
				{
					sb.Append( sbb.ToString() );
				}

				return sb.ToString();
			}
			else
			{
				return b;
			}
		}

		/// <summary>
		/// The outer catch swallows every exception, including one from Close, so this method never
		/// throws to its caller.
		/// </summary>
		private void CloseConnection()
		{
			try
			{
				if ( connection != null )
				{
					try
					{
						SendQuit();
					}

					catch
					{
					}

					// SendQuit failures are ignored so the socket is always closed and the
					// field cleared.
					connection.Close();
					connection = null;
				}

				connected = false;
			}
			catch
			{
			}
		}

		/// <summary>
		/// Returns null when no handler is attached, so callers must check for null. Otherwise it
		/// returns the same args object after the event, so Cancel or Text changes made by the
		/// handler are visible to the caller.
		/// </summary>
		private BeforeSmtpSendEventArgs RaiseBeforeSmtpSend( string text, Socket socket, SmtpState state )
		{
			if ( beforeSmtpSendHandler != null )
			{
				BeforeSmtpSendEventArgs sea = new BeforeSmtpSendEventArgs( false, socket, text, state );

				OnBeforeSmtpSend( sea );

				return sea;
			}
			else
			{
				return null;
			}
		}

		/// <summary>
		/// The handler's text replaces the body only when it actually set Contents (contentsSet). A
		/// handler that leaves it unset keeps the original body.
		/// </summary>
		private string RenderContents( string body )
		{
			if ( renderContentsHandler != null )
			{
				RenderEmailContentsEventArgs reca = new RenderEmailContentsEventArgs( body );

				OnRenderEmailContents( reca );

				if ( reca.contentsSet )
				{
					return reca.Contents;
				}
			}

			// none or not set
			return body;
		}

		/// <summary>
		/// Only a notification; nothing is read back from the args, so a handler cannot change what
		/// is sent.
		/// </summary>
		internal void RaiseBeforeSocketSend( byte[] bytes, int start, int number )
		{
			if ( beforeSocketSendHandler != null )
			{
				BeforeSocketSendEventArgs dsea = new BeforeSocketSendEventArgs( bytes, start, number );

				OnBeforeSocketSend( dsea );
			}
		}

		/// <summary>
		/// Records ex as lastException and logs the message, the exception and its inner
		/// exception's message. The stack trace is logged through LogError only when
		/// includeStackTrace is set. Whether to throw starts from throwExceptionEnabled, and an
		/// error handler can change that through ThrowException. When it does not throw, or when b
		/// is blank and ex is null, the method returns normally, so callers must decide themselves
		/// whether to continue.
		/// </summary>
		internal void HandleError( string b, Exception ex )
		{
			this.lastException = ex;

			if ( b != null && b.Length > 0 )
			{
				WriteLog( b + lineBreak );
			}

			if ( ex != null )
			{
				WriteLog( ex.Message + lineBreak );

				if ( ex.InnerException != null )
				{
					WriteLog( ex.InnerException.Message + lineBreak );
				}

				if ( includeStackTrace )
				{
					LogError( b + lineBreak + lineBreak, ex );
				}
			}

			exceptionRaised = false;

			bool throwException = this.throwExceptionEnabled;

			if ( errorHandler != null )
			{
				ErrorEventArgs eaa = new ErrorEventArgs( ex, throwException );
				OnError( eaa );

				throwException = eaa.ThrowException;
			}

			if ( throwException )
			{
				// A non-blank b becomes an EmailException carrying the version and, when ex
				// exists, its full text with ex as the inner exception. With a blank b, ex itself
				// is thrown again.
				if ( b != null && b.Trim().Length > 0 )
				{
					b += StringDecoder.Decode( "ᒑᓟ" ) + VersionNumber() + StringDecoder.Decode( "ᒒ" );

					if ( ex != null )
					{
						b += StringDecoder.Decode( "ᑶᑳ" ) + ex.ToString();
						throw new EmailException( b, ex );
					}
					else
					{
						throw new EmailException( b );
					}
				}
				else if ( ex != null )
				{
					throw ex;
				}
			}
		}

		/// <summary>
		/// Receives into an 8 KB buffer, decodes each piece as ASCII, logs it and appends it to
		/// result until a stop condition holds or Receive returns 0. Receiving the expected code
		/// with its decoded suffix, in text that ends with the decoded terminator, counts as
		/// success and sets connected. A reply with a different code also ends the loop, but
		/// without an exception; ValidateServerReply compares the codes afterwards.
		/// </summary>
		internal string ReadResponse( ISocketTransport socket, string expectedCode, out int bytesRead )
		{
			byte[] _bf = new byte[ 8192 ];

			string result = string.Empty;
			bool hr = false;

			do
			{
				bytesRead = socket.Receive( _bf, _bf.Length, SocketFlags.None );

				string tmp = System.Text.Encoding.ASCII.GetString( _bf, 0, bytesRead );
				WriteLog( tmp );

				result += tmp;

				if ( result.IndexOf( expectedCode + StringDecoder.Decode( "ᒉ" ) ) > -1 && result.EndsWith( StringDecoder.Decode( "ᑳ" ) ) )
				{
					hr = true;
					connected = true;
				}
				else if ( result.Length > 3 )
				{
					// A three-character code followed by a space at the very start, and not the
					// expected code, is treated as a complete reply with another code.
					if ( result[ 3 ] == ' ' && result.Substring ( 0, 3 ) != expectedCode )
					{
						break;
					}
					else if ( smartTimeOutEnabled )
					{
						int i = result.LastIndexOf( StringDecoder.Decode( "ᑳ" ) );
						int k = 0;

						while ( i > 2 && ! hr && k < 50 )
						{
							k++;

							string buf = string.Empty;
							for ( int j = i + 1; j < result.Length; j++ )
							{
								buf = buf + result[ j ];

								if ( buf.Length == 4 && buf[ 3 ] == ' ' && buf.Substring ( 0, 3 ) != expectedCode )
								{
									hr = true;
									break;
								}
							}

							i = result.LastIndexOf( StringDecoder.Decode( "ᑳ" ), i - 1 );
						}
					}
					else
					{
						// Without smart time-out, only the last line of result is checked, and the
						// loop stops only when the text also ends with the terminator, so a partly
						// received last line keeps reading.
						StringReader sr = new StringReader ( result );
						string line = string.Empty;
						string ls;
						while ( ( ls = sr.ReadLine () ) != null )
						{
							line = ls;
						}
						
				        if ( line.Length > 3 && line[ 3 ] == ' ' && line.Substring ( 0, 3 ) != expectedCode && result.EndsWith ( StringDecoder.Decode( "ᑳ" ) ) )
					    {
						break;
					    }
					}
				}
			} while ( bytesRead > 0 && ! hr );

			return result;
		}

		/// <summary>
		/// Reads the reply on connection and returns it if its code equals expectedCode; otherwise
		/// it throws SmtpProtocolException with both codes. Socket error 10060, the Winsock
		/// timed-out code, becomes SmtpTimeOutException, and any other socket error becomes
		/// SmtpConnectionException. cancel is set only when a response handler cancels.
		/// </summary>
		internal string ValidateServerReply( string expectedCode, string command, SmtpState state, out bool cancel )
		{
			cancel = false;
			string result = string.Empty;
			string actual_code = string.Empty;
			int bytesInBuffer;

			try
			{
				bytesInBuffer = 0;
				result = ReadResponse( connection, expectedCode, out bytesInBuffer );

				// Zero bytes and empty text mean the server closed the connection. The
				// EmailException thrown here, naming additionalHeaders2 and portNumber, is caught
				// by the general catch below and turned into an SmtpProtocolException.
				if ( bytesInBuffer == 0 && result.Length == 0 )
				{
					this.connected = false;
					throw new EmailException ( StringDecoder.Decode( "ᒽᓑᓎᒉᓌᓘᓗᓗᓎᓌᓝᓒᓘᓗᒉᓠᓊᓜᒉᓍᓛᓘᓙᓙᓎᓍᒉᓏᓛᓘᓖᒉᓝᓑᓎᒉᓛᓎᓖᓘᓝᓎᒉᓜᓎᓛᓟᓎᓛᒉ" ) + additionalHeaders2 + StringDecoder.Decode( "ᒕᒉᓙᓘᓛᓝᒉ" ) + portNumber + StringDecoder.Decode( "ᒗ" ) );
				}
			}

			catch ( SocketException soex )
			{
				if ( soex.ErrorCode == 10060 )
				{
					throw new SmtpTimeOutException ( StringDecoder.Decode( "ᒽᓑᓎᒉᒼᓖᓝᓙᒉᓌᓘᓗᓗᓎᓌᓝᓒᓘᓗᒉᓝᓘᒉᓝᓑᓎᒉᓛᓎᓖᓘᓝᓎᒉᒼᓖᓝᓙᒉᓜᓎᓛᓟᓎᓛᒉᓑᓊᓜᒉᓝᓒᓖᓎᓍᒉᓘᓞᓝᒗᒉᒽᓛᓢᒉᓒᓗᓌᓛᓎᓊᓜᓒᓗᓐᒉᓝᓑᓎᒉᒮᓖᓊᓒᓕᒶᓎᓜᓜᓊᓐᓎᒗᒽᓒᓖᓎᒸᓞᓝᒉᓙᓛᓘᓙᓎᓛᓝᓢᒗ" ), soex );
				}
				else
				{
					throw new SmtpConnectionException ( soex.ToString () );
				}
			}

			catch ( Exception ex )
			{
				string msg = command + StringDecoder.Decode( "ᓄᒉ" ) + ex.Message;
				actual_code = result;

				// With a partial reply, the message includes it and actual_code takes its first
				// three characters. With no reply at all, connected is cleared.
				if ( result != null && result.Length > 0 )
				{
					msg = msg + StringDecoder.Decode( "ᒉᒑᒉ" ) + expectedCode + StringDecoder.Decode( "ᒉᓠᓊᓜᒉᓗᓘᓝᒉᓏᓘᓞᓗᓍᒉᓒᓗᒉᓝᓑᓎᒉᓛᓎᓙᓕᓢᒉᓜᓝᓛᓒᓗᓐᒉᒣᒉ" ) + result + StringDecoder.Decode( "ᒒᒉ" );

					if ( result.Length > 2 )
					{
						actual_code = result.Substring( 0, 3 );
					}
				}
				else
				{
					this.connected = false;
				}

				msg = msg + StringDecoder.Decode( "ᓆ" );

				throw new SmtpProtocolException( msg, expectedCode, actual_code );
			}

			// check if socket returned the expected code
			bool proper_response = false;

			// actual_code is the first three characters of the reply, or the whole reply if it is
			// shorter.
			actual_code = result;
			if ( result != null && result.Length > 2 )
			{
				actual_code = result.Substring( 0, 3 );
			}

			// A response handler may replace ActualReplyCode or cancel. Cancelling logs, sets
			// cancel and closes the connection, but the code check below still runs, so a
			// mismatched code throws even after the cancel.
			if ( smtpResponseHandler != null )
			{
				SmtpServerResponseEventArgs srv = new SmtpServerResponseEventArgs( connection.Socket, result, state );

				srv.ExpectedReplyCode = expectedCode;
				srv.ActualReplyCode = actual_code;

				OnSmtpServerResponse( srv );

				actual_code = srv.ActualReplyCode;

				if ( srv.Cancel )
				{
					try
					{
						WriteLog( StringDecoder.Decode( "ᒬᓕᓘᓜᓒᓗᓐᒉᒼᓖᓝᓙᒉᓜᓎᓜᓜᓒᓘᓗᒉᓋᓎᓌᓊᓞᓜᓎᒉᒼᓖᓝᓙᒼᓎᓛᓟᓎᓛᒻᓎᓜᓙᓘᓗᓜᓎᒮᓟᓎᓗᓝᒪᓛᓐᓜᒗᒬᓊᓗᓌᓎᓕᒉᒦᒉᓝᓛᓞᓎᒗᑶᑳ" ) );

						cancel = true;

						CloseConnection();
					}
					catch {}
				}
			}

			if ( actual_code == expectedCode )
			{
				proper_response = true;
			}

			if ( ! proper_response )
			{
				string msg = string.Empty;

				if ( result != null )
				{
					command += result;
				}

				msg = msg + StringDecoder.Decode( "ᒑᒶᓒᓜᓜᓒᓗᓐᒉᒻᓎᓙᓕᓢᒉᒬᓘᓍᓎᒐ" ) + expectedCode + StringDecoder.Decode( "ᒐᒒ" );

				// extract command executed
				if ( command != null && command.Length > 0 )
				{
					msg = StringDecoder.Decode( "ᒉᓄᒪᓍᓍᓒᓝᓒᓘᓗᓊᓕᒉᒱᓎᓕᓙᒣ" ) + command + StringDecoder.Decode( "ᓆ" );
				}

				// The exception carries both expectedCode and actual_code so callers can inspect
				// the exact mismatch.
				throw new SmtpProtocolException( msg, expectedCode, actual_code );
			}

			return result;
		}

		/// <summary>
		/// The writer is allowed to flush as it fills, and body logging follows logBodyEnabled. The
		/// closing sequence is appended after the whole body, before the final SendBuffered call
		/// sends what remains.
		/// </summary>
		private void SendMessageData()
		{
			MessageBodyWriter b = new MessageBodyWriter( this );

			b.LogContent = logBodyEnabled;
			b.CanFlush = true;
			WriteMessageBody( b );
			b.Append( StringDecoder.Decode( "ᑶᑳᒗ" ), false, false );

			b.SendBuffered( true );
		}

		/// <summary>
		/// Throws if there is no connection. A BeforeSmtpSend handler may replace the text or
		/// cancel; a cancelled send still returns true without writing anything. Every path that
		/// returns gives true, because every failure is turned into an EmailException and clears
		/// connected.
		/// </summary>
		internal bool SendCommand( string data, bool sendCrlf, bool log, SmtpState state )
		{
			if ( connection == null )
			{
				throw new SmtpConnectionException ( StringDecoder.Decode( "ᒪᓝᓝᓎᓖᓙᓝᓎᓍᒉᓝᓘᒉᓜᓎᓗᓍᒉᓍᓊᓝᓊᒉᓝᓘᒉᓝᓑᓎᒉᒼᓖᓝᓙᒉᓜᓎᓛᓟᓎᓛᒉᓘᓗᒉᓊᒉᓌᓕᓘᓜᓎᓍᒉᒑᓘᓛᒉᓗᓞᓕᓕᒒᒉᓜᓘᓌᓔᓎᓝᒗ" ) );
			}

			if ( sendCrlf )
			{
				data = data + lineBreak;
			}

			bool debugWasCalled = false;

			try
			{
				BeforeSmtpSendEventArgs smt_se = RaiseBeforeSmtpSend( data, connection.Socket, state );
				if ( smt_se != null )
				{
					if ( smt_se.Cancel )
					{
						WriteLog( StringDecoder.Decode( "ᓌᓊᓗᓌᓎᓕᓕᓎᓍᒉᓜᓎᓗᓍᓒᓗᓐᒉᓍᓊᓝᓊᒉᓝᓘᒉᓜᓘᓌᓔᓎᓝᒉᓋᓎᓌᓊᓞᓜᓎᒉᒫᓎᓏᓘᓛᓎᒼᓖᓝᓙᒼᓎᓗᓍᒮᓟᓎᓗᓝᒪᓛᓐᓜᒗᒬᓊᓗᓌᓎᓕᒉᒦᒉᓝᓛᓞᓎᒗ" ) );

						return true;
					}
					else
					{
						data = smt_se.Text;
					}
				}

				if ( log )
				{
					WriteLog( data );
				}

				byte[] bytes = activeEncoding.GetBytes( data );

				int pos = chunkSize;

				// A chunkSize below 1, or data that fits in one chunk, is sent with a single call.
				// Otherwise chunks follow in order. For example, 10,000 bytes with chunkSize 4096
				// are sent as 4096 bytes at offset 0, 4096 at 4096, then 1808 at 8192.
				if ( pos < 1 || bytes.Length <= pos )
				{
					connection.Send( bytes, 0, bytes.Length, SocketFlags.None );
				}
				else
				{
					if ( log )
					{
						WriteLog( StringDecoder.Decode( "ᒫᓞᓏᓏᓎᓛᓒᓗᓐᒉᓝᓑᓎᒉᓜᓘᓌᓔᓎᓝᒉᓠᓛᓒᓝᓎᓜᒕᒉᓍᓞᓎᒉᓝᓘᒉᓊᒉᒼᓘᓌᓔᓎᓝᒫᓞᓏᓏᓎᓛᒵᓎᓗᓐᓝᓑᒉᓘᓏᒉ" ) + chunkSize );
					}

					if ( log && chunkDelayMs > 0 && state == SmtpState.DataEnd )
					{
						WriteLog( string.Format( StringDecoder.Decode( "ᒼᓕᓎᓎᓙᓒᓗᓐᒉᓤᒙᓦᓖᓜᒉᓋᓎᓝᓠᓎᓎᓗᒉᓎᓊᓌᓑᒉᓋᓞᓏᓏᓎᓛᒉᓠᓛᓒᓝᓎᒗ" ), chunkDelayMs ) );
					}

					int blength = bytes.Length;
					int index = 0;

					connection.Send(
						bytes,
						0,
						pos,
						SocketFlags.None );

					// Move Send Pointer the bytes length
					index = index + chunkSize;

					// The rest goes one chunk at a time; the last chunk may be shorter.
					while ( index < blength )
					{
						if ( ( blength - index ) < pos )
						{
							pos = blength - index;
						}

						// The pause is taken only between chunks and only in the DataEnd state,
						// never before the first chunk.
						if ( state == SmtpState.DataEnd && chunkDelayMs > 0)
						{
							Thread.Sleep ( chunkDelayMs );
						}
						connection.Send(
							bytes,
							index,
							pos,
							SocketFlags.None );

						index = index + pos;
					}
				}
				debugWasCalled = true;
			}
			catch ( Exception ex )
			{
				this.connected = false;
				debugWasCalled = false;
				string msg = StringDecoder.Decode( "ᒾᓗᓊᓋᓕᓎᒉᓝᓘᒉᓠᓛᓒᓝᓎᒉᓝᓘᒉᓖᓊᓒᓕᒉᓜᓎᓛᓟᓎᓛᒉᓏᓘᓛᒉᓝᓑᓎᒉᓏᓘᓕᓕᓘᓠᓒᓗᓐᒉᓛᓎᓊᓜᓘᓗᒣᒉ" ) + ex.Message;
				throw new EmailException( msg, ex );
			}

			return debugWasCalled;
		}

		/// <summary>
		/// These accessors get and set the To, Cc and Bcc address collections as they are, without
		/// creating an empty one.
		/// </summary>
		internal NameValueCollection GetToList()
		{
			return CcAddresses;
		}

		internal void SetToList( NameValueCollection value )
		{
			CcAddresses = value;
		}

		internal NameValueCollection GetCcList()
		{
			return this.CarbonCopyAddresses;
		}

		internal void SetCcList( NameValueCollection value )
		{
			this.CarbonCopyAddresses = value;
		}

		internal NameValueCollection GetBccList()
		{
			return this.BccAddresses;
		}

		internal void SetBccList( NameValueCollection value )
		{
			this.BccAddresses = value;
		}

		/// <summary>
		/// Built once from errorContext and cached, so later changes to errorContext have no
		/// effect. Returns null while errorContext is null. IgnorePatternWhitespace makes unescaped
		/// whitespace in the pattern insignificant and lets # start a comment.
		/// </summary>
		private Regex GetTemplateRegex()
		{
			if ( templateRegex == null && errorContext != null )
			{
				templateRegex = new Regex( errorContext, RegexOptions.IgnoreCase | RegexOptions.IgnorePatternWhitespace );
			}

			return templateRegex;
		}

		/// <summary>
		/// These static strings are decoded once, when the class is first initialised, and shared
		/// by all instances.
		/// </summary>
		private static string msxReceiver = StringDecoder.Decode( "ᓁᒖᒻᓎᓌᓎᓒᓟᓎᓛᒣᒉᓤᒙᓦᑶᑳ" );
		private static string msxSender = StringDecoder.Decode( "ᓁᒖᒼᓎᓗᓍᓎᓛᒣᒉᓤᒙᓦᑶᑳ" );
		/// <summary>
		/// One lock object shared by every EmailMessage instance, not one per message.
		/// </summary>
		private static object syncLock = new object();
		private static string autoLoadFromConfigKey = StringDecoder.Decode( "ᒮᓖᓊᓒᓕᒶᓎᓜᓜᓊᓐᓎᒗᒪᓞᓝᓘᒵᓘᓊᓍᒯᓛᓘᓖᒬᓘᓗᓏᓒᓐ" );
		/// <summary>
		/// Characters refused in file names: quotes, wildcards, path and drive separators,
		/// brackets, several punctuation marks, and carriage return, line feed and tab.
		/// </summary>
		private static char[] invalidFileNameChars = new char[] { '"', '*', '|', ',', '\\', '/', ':', '<', '>', '{', '}', '`', '\'', ';', '(', ')', '&', '#', '%', '?', '\r', '\n', '\t' };
		
		private static string configKeyPrefix = StringDecoder.Decode( "ᓎᓖᓊᓒᓕᓖᓎᓜᓜᓊᓐᓎᒗ" );



		/// <summary>
		/// Public callback type that takes a mail-merge DataRow and whether that row succeeded.
		/// </summary>
		public delegate void MMRowProgress( DataRow dataRow, bool success );

		private delegate bool SendDelegate();

		private delegate bool SendMailMergeDelegate( DataTable MailMergeData, int BatchSize, int Pause );

		private delegate bool SendMailMergeToIMailQueueDelegate( DataTable MailMergeData, string SpoolDirectoryPath );

		private delegate bool SendMailMergeToMSPickupDelegate( DataTable MailMergeData, string MSPickupDirectoryPath );

		private delegate void TextCallback( string text );

		internal delegate void LogCallback( string text );

		private delegate string PathResolver( string pickupDirectory );
	}
}
