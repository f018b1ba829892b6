namespace aspNetEmail
{
	/// <summary>
	/// Represents an email message composed of an original email message and 
	/// your reply.
	/// </summary>
	public class ReplyEmail: ForwardReplyEmail
	{
		/// <summary>
		/// Returns or sets whether this email should be sent to all received 
		/// recipients of the original email including CC people.
		/// </summary>
		public bool ReplyToAll
		{
			get { return m_replyAll ; }
			set { m_replyAll = value ; }
		}
		private bool m_replyAll = false ;
		/// <summary>
		/// Creates a new instance.
		/// </summary>
		public ReplyEmail()
		{
			this.SubjectPrefix = "Re: " ;
		}
		
		/// <summary>
		/// Creates a new instance with the specified subject prefix.
		/// </summary>
		/// <param name="subjectPrefix">The prefix to use for the reply email.</param>
		public ReplyEmail( string subjectPrefix ) : this()
		{
			// A null prefix becomes empty, so the subject gets no prefix instead of the default
			// "Re: " set by the chained constructor.
			if ( subjectPrefix == null )
			{
				subjectPrefix = string.Empty ;
			}
			
			this.SubjectPrefix = subjectPrefix ;
		}

		/// <summary>
		/// Renders the output for the email message.
		/// </summary>
		public override void Render()
		{
			// The base class builds FormattedMessage first, so the recipient changes below must
			// come after it or they would be overwritten.
			base.Render();

			if ( this.OriginalMessage != null ) 
			{
				// Reply-to-all appends the original Cc and To strings as they are, so the sender's
				// own address can be among them.
				if ( this.m_replyAll )
				{
					if ( this.OriginalMessage.Cc != null )
					{
						this.FormattedMessage.Cc += aspNetEmailInternal.StringDecoder.Decode( "ᒕ" ) + this.OriginalMessage.Cc ;
					}

					if ( this.OriginalMessage.To != null )
					{
						this.FormattedMessage.To += aspNetEmailInternal.StringDecoder.Decode( "ᒕ" ) + this.OriginalMessage.To ;
					}
				}
				
				// The original sender is always added as a recipient, whether or not ReplyToAll is
				// set.
				string name = this.OriginalMessage.FromName ;
				string email = this.OriginalMessage.FromAddress ;
				
				// A null FromName uses the address-only overload. A null FromAddress is passed
				// through unchanged.
				if ( name != null )
				{
					this.FormattedMessage.AddTo( email , name ) ;
				}else{
					this.FormattedMessage.AddTo( email ) ;
				}
			}
		}
	}
}
