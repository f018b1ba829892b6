using System ;

using aspNetEmail ;

namespace aspNetEmailInternal
{
	/// <summary>
	/// A message waiting to be sent.
	/// </summary>
	[Serializable]
	[CLSCompliant(true)]
	internal class QueuedMessage
	{
		private MessageStatus m_state ;
		private DateTime m_sendDate ;
		private string m_subject ;
		private string m_body ;
		private IFormatProvider m_formatProvider ;
		private EmailMessage m_message ;

		internal MessageStatus GetState()
		{
			return m_state ;
		}

		internal void SetState( MessageStatus state )
		{
			m_state = state ;
		}

		internal DateTime GetSendDate()
		{
			return m_sendDate ;
		}

		internal void SetSendDate( DateTime sendDate )
		{
			m_sendDate = sendDate ;
		}

		internal string GetSubject()
		{
			return m_subject ;
		}

		internal void SetSubject( string subject )
		{
			m_subject = subject ;
		}

		internal string GetBody()
		{
			return m_body ;
		}

		internal void SetBody( string body )
		{
			m_body = body ;
		}

		internal IFormatProvider GetFormatProvider()
		{
			return m_formatProvider ;
		}

		internal void SetFormatProvider( IFormatProvider formatProvider )
		{
			m_formatProvider = formatProvider ;
		}

		internal QueuedMessage( EmailMessage message )
		{
			// DateTime.MinValue marks a message with no scheduled send time. The two-argument
			// constructor overwrites it.
			m_sendDate = DateTime.MinValue ;
			// Every new entry starts in the Queued state. Only SetState moves it on.
			m_state = MessageStatus.Queued ;
			m_message = message ;
		}

		/// <summary>
		/// Chains to the single-argument constructor so the state and message are set before the
		/// send date is replaced.
		/// </summary>
		internal QueuedMessage( EmailMessage message , DateTime sendDate ) : this( message )
		{
			m_sendDate = sendDate ;
		}
	}
}
