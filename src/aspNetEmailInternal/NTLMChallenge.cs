using System;
using System.Net.Sockets;
using System.Security.Cryptography;

namespace aspNetEmailInternal
{
	/// <summary>
	/// Class header.
	/// </summary>
	internal class NtlmChallenge
	{
		/// <summary>
		/// Class fields.
		/// </summary>
		public byte[] Message ;
		
		/// <summary>
		/// Class fields.
		/// </summary>
		public byte[] Challenge ;
		
		/// <summary>
		/// Class constructor.
		/// </summary>
		/// <param name="base64String"></param>
		public NtlmChallenge( string base64String )
		{
			if ( base64String != null )
			{
				// "334" is the SMTP continuation reply code. It is stripped so that only the
				// base64 payload remains.
				if ( base64String.StartsWith( "334" ) )
				{
					base64String = base64String.Substring( 3 ) ;
				}

				// Convert.FromBase64String throws FormatException on invalid base64 input. A null
				// string leaves Challenge and Message null.
				byte[] buffer = Convert.FromBase64String( base64String.Trim() ) ;

				this.Parse( buffer );
			}
		}

		/// <summary>
		/// Class overloaded constructor.
		/// </summary>
		/// <param name="data"></param>
		public NtlmChallenge(byte[] data)
		{
			this.Parse( data );
		}

		/// <summary>
		/// Class method.
		/// </summary>
		/// <param name="data"></param>
		private void Parse(byte[] data)
		{
			// The parameter name passed in the exception is the literal "null".
			if (data == null)
			{
				throw new ArgumentNullException("null", "The raw data to parse an NTLMChallenge object from cannot be null");
			}
			// The first 12 bytes must be "NTLMSSP", a zero byte, and the type-2 marker 2,0,0,0.
			// Input shorter than 12 bytes throws IndexOutOfRangeException.
			int index = 0;

			if( data[ index ] != (byte)'N' )
			{
				throw new ArgumentOutOfRangeException( String.Format( "The raw data to parse an NTLMChallenge object from contains an unexpected value at index {0}. Got {1}, expected {2}" , index , data[ index ] , (byte)'N' ) );
			}

			index ++ ;

			if( data[ index ] != (byte)'T' )
			{
				throw new ArgumentOutOfRangeException( String.Format( "The raw data to parse an NTLMChallenge object from contains an unexpected value at index {0}. Got {1}, expected {2}" , index , data[ index ] , (byte)'T' ) );
			}

			index ++ ;

			if( data[ index ] != (byte)'L' )
			{
				throw new ArgumentOutOfRangeException( String.Format( "The raw data to parse an NTLMChallenge object from contains an unexpected value at index {0}. Got {1}, expected {2}" , index , data[ index ] , (byte)'L' ) );
			}

			index ++ ;

			if( data[ index ] != (byte)'M' )
			{
				throw new ArgumentOutOfRangeException( String.Format( "The raw data to parse an NTLMChallenge object from contains an unexpected value at index {0}. Got {1}, expected {2}" , index , data[ index ] , (byte)'M' ) );
			}

			index ++ ;

			if( data[ index ] != (byte)'S' )
			{
				throw new ArgumentOutOfRangeException( String.Format( "The raw data to parse an NTLMChallenge object from contains an unexpected value at index {0}. Got {1}, expected {2}" , index , data[ index ] , (byte)'S' ) );
			}

			index ++ ;

			if( data[ index ] != (byte)'S' )
			{
				throw new ArgumentOutOfRangeException( String.Format( "The raw data to parse an NTLMChallenge object from contains an unexpected value at index {0}. Got {1}, expected {2}" , index , data[ index ] , (byte)'S' ) );
			}

			index ++ ;

			if( data[ index ] != (byte)'P' )
			{
				throw new ArgumentOutOfRangeException( String.Format( "The raw data to parse an NTLMChallenge object from contains an unexpected value at index {0}. Got {1}, expected {2}" , index , data[ index ] , (byte)'P' ) );
			}

			index ++ ;

			if( data[ index ] != (byte)0 )
			{
				throw new ArgumentOutOfRangeException( String.Format( "The raw data to parse an NTLMChallenge object from contains an unexpected value at index {0}. Got {1}, expected {2}" , index , data[ index ] , (byte)0 ) );
			}

			index ++ ;

			if( data[ index ] != (byte)2 )
			{
				throw new ArgumentOutOfRangeException( String.Format( "The raw data to parse an NTLMChallenge object from contains an unexpected value at index {0}. Got {1}, expected {2}" , index , data[ index ] , (byte)2 ) );
			}

			index ++ ;

			if( data[ index ] != (byte)0 )
			{
				throw new ArgumentOutOfRangeException( String.Format( "The raw data to parse an NTLMChallenge object from contains an unexpected value at index {0}. Got {1}, expected {2}" , index , data[ index ] , (byte)0 ) );
			}

			index ++ ;

			if( data[ index ] != (byte)0 )
			{
				throw new ArgumentOutOfRangeException( String.Format( "The raw data to parse an NTLMChallenge object from contains an unexpected value at index {0}. Got {1}, expected {2}" , index , data[ index ] , (byte)0 ) );
			}

			index ++ ;

			if( data[ index ] != (byte)0 )
			{
				throw new ArgumentOutOfRangeException( String.Format( "The raw data to parse an NTLMChallenge object from contains an unexpected value at index {0}. Got {1}, expected {2}" , index , data[ index ] , (byte)0 ) );
			}
			
			// The 8-byte server challenge is at offset 24. Data shorter than 32 bytes throws
			// IndexOutOfRangeException.
			Challenge = new byte[ 8 ];
			
			int counter = 24;
			index = 0;
			while(index < 8)
			{
				Challenge[ index ] = data[ counter ++ ];		
				index++ ;
			}
			
			// The whole message is kept by reference, not copied.
			this.Message = data ;
		}
	}
}
