using System;
using System.Text;
using System.Collections;
using System.Net.Sockets;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text.RegularExpressions;

namespace aspNetEmailInternal
{
	/// <summary>
	/// Class header.
	/// </summary>
	internal class AttachmentExtractor 
	{
		/// <summary>
		/// Returns null for a null message. Otherwise it changes the same instance in place and
		/// returns it.
		/// </summary>
		internal static aspNetEmail.EmailMessage ExtractAttachments( aspNetEmail.EmailMessage message )
		{
			
			if ( message == null )
			{
				return null ;
			}
			
			string rawEncoding = message.Body ;
			
			// A whitespace-only body is left as it is. Otherwise the body is replaced by the text
			// that remains once attachment blocks are removed.
			if ( rawEncoding != null && rawEncoding.Trim().Length > 0 )
			{
				AttachmentExtractor raw = new AttachmentExtractor();
				
				raw.Parse( rawEncoding );
				
				if ( raw.Attachments.Count > 0 )
				{
					if ( message.Attachments == null )
					{
						// Extracted attachments are appended after any that already exist.
						message.Attachments = new ArrayList();
					}
					
					for (int i = 0 ; i < raw.Attachments.Count; i++ )
					{
						message.Attachments.Add( raw.Attachments[ i ] );
					}
				}
				
				message.Body = raw.Text.ToString();
			}
			
			return message ;
		}
		private StringBuilder m_content = new StringBuilder();
		
		/// <summary>
		/// Returns the text content of the message.
		/// </summary>
		public string Text
		{
			get { return m_content.ToString(); }
		}
		
		
		private ArrayList m_attachments ;
		/// <summary>
		/// Gets the collection of attachments extracted from the original raw 
		/// email message.
		/// </summary>
		public ArrayList Attachments
		{
			get 
			{ 
				if ( m_attachments == null )
				{
					m_attachments = new ArrayList();
				}
				return m_attachments; 
			}
		}
		
		
		/// <summary>
		/// Class constructor.
		/// </summary>
		public AttachmentExtractor()
		{
		}
		private void Parse( string rawText )
		{
			if ( rawText == null || rawText.Length == 0 )
			{
				return ;
			}
			
			// The text is turned into UTF-8 bytes only so it can be read back line by line through
			// a StreamReader.
			byte[] bytes = Encoding.UTF8.GetBytes( rawText );
			
			MemoryStream output = new MemoryStream( bytes ) ;
			
			this.Parse( output );
			
			output.Close();
		}
		
		/// <summary>
		/// Class overloaded method
		/// </summary>
		/// <param name="input"></param>
		private void Parse(System.IO.Stream input)
		{
			StreamReader reader = new StreamReader( input ) ;
			
			this.Parse( reader );
			
			reader.Close();
		}
		
		/// <summary>
		/// Class overloaded method.
		/// </summary>
		/// <param name="reader"></param>
		private void Parse(StreamReader reader)
		{
			
			m_content = new StringBuilder();
			
			string line = reader.ReadLine() ;
			
			MemoryStream memory = new MemoryStream();
			
			while ( line != null )
			{
				// The pattern spans a line break, so it is matched against this line and the next.
				string next = reader.ReadLine() ;
				Match match = m_pattern.Match( line + "\n" + next ) ;
				
				if ( match.Length > 0 )
				{
					string fileName = match.Groups[ "fileName" ].Value ;
					string contentId = match.Groups[ "contentId" ].Value ;

					// Encoded lines are read until a line starting with "--_" or the end of input.
					// Blank lines are skipped.
					bool looping = true ;
					
					while( looping ) 
					{
						line = reader.ReadLine() ;
						
						if ( line == null )
						{
							break ;
						}
						
						if( line.Length == 0 )
						{
							continue ;
						}

						if ( line.ToLower().StartsWith( "--_" ) )
						{
							looping = false ;
							break ;
						}

						byte[] buffer = Encoding.ASCII.GetBytes( line );
								
						// The first character holds the count of decoded bytes on the line. Each
						// encoded character carries 6 bits, so 4 characters give 3 bytes.
						int read = Decode( buffer[ 0 ] );
								
						int index = 1 ;
								
						// The loop covers the count in steps of 3. A missing trailing character
						// stays zero in temp, and Decode turns that zero into 224.
						for (int i = 0; i < read; i = i + 3 ) 
						{
								
							byte[] temp = new byte[ 4 ] ;
								
							temp[ 0 ] = buffer[ index ] ;
							if ( index + 1 < buffer.Length ) 
							{
								temp[ 1 ] = buffer[ index + 1 ] ;
								if ( index + 2 < buffer.Length ) 
								{
									temp[ 2 ] = buffer[ index + 2 ];
									if ( index + 3 < buffer.Length ) 
									{
										temp[ 3 ] = buffer[ index + 3 ];
									}
								}
							}

							index += 4 ;
								
							temp = Decode( temp );
								
							// The 4 six-bit values are packed into 3 bytes. For example 6-bit
							// 1,2,3,4 gives 0x04, 0x20, 0xC4.
							byte enc = (byte)((temp[ 0 ] << 2) + (temp[ 1 ] >> 4));
							byte enc2 = (byte)((temp[ 1 ] << 4) + (temp[ 2 ] >> 2));
							byte enc3 = (byte)((temp[ 2 ] << 6) + temp[ 3 ]);
								
							byte[] el = new byte[ 3 ] ;
								
							el[ 0 ] = enc ;
							el[ 1 ] = enc2 ;
							el[ 2 ] = enc3 ;
								
							// The last group of a line writes only the bytes the count leaves.
							memory.Write( el , 0 , Math.Min( el.Length , read - i ) );
						}
					}
							
					aspNetEmail.Attachment item = new aspNetEmail.Attachment() ;
					
					item.ContentDisposition = "attachment" ;
					
					item.AddHeader( "Content-ID" , contentId );
					
					if ( fileName != null && fileName.Length > 0 )
					{
						item.FileName = fileName ;
						item.Name = fileName ;
						item.ContentType = ByteFormatter.ForExtension( fileName ) ;
					}

					byte[] data = memory.ToArray();
					
					item.Data = data;
					
					this.Attachments.Add(item);
					
					// A fresh stream is used for each attachment so the data of one never joins
					// the next.
					memory = new MemoryStream();
					next = reader.ReadLine() ;
				}
				else{
					// Lines are joined with "\n", so any original "\r\n" endings become "\n".
					m_content.Append( line );
					m_content.Append( "\n" );
				}

				line = next ;
			}
		}
		
		private static Regex m_pattern = new Regex( @"(?:Content-Type:\s+(?:(?:application)|(?:text)|(?:image)|(?:audio)|(?:video));\s+name=""(?<fileName>[^""]+?\.(?:(?:(?:(?:txt)|(?:xml)|(?:mht))|(?:zip))|(?:[a-z]{3})))"")\r?\n(?:Content-ID:\s+(?<contentId>\S+))" , RegexOptions.Compiled | RegexOptions.IgnoreCase | RegexOptions.Multiline | RegexOptions.IgnorePatternWhitespace ) ;
		
		/// <summary>
		/// The value 0x60 counts as zero, like a space. Other characters are offset by 32.
		/// </summary>
		private byte Decode(byte character)
		{
			if ( character == 0x60 )
			{
				character = 32 ; 
			}
			character -= 32;

			return character ;
		}
		
		/// <summary>
		/// The array is changed in place and then returned.
		/// </summary>
		private byte[] Decode( byte[] character )
		{
			for (int i = 0; i < character.Length; i++) 
			{
				if ( character[ i ] == 0x60 )
				{
					character[ i ] = 32 ; 
				}
				character[ i ] -= 32;
			}

			return character ;
		}
	} 
}
