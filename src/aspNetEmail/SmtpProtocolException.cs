namespace aspNetEmail
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// An exception for status and error messages from the SMTP protocol. This type may be thrown when a SMTP
    /// protocol execption occurs when connecting to the SMTP server.
    /// <para>
    /// This exception is thrown when a invalid SMTP reply code was received by the SMTP client.
    /// </para>
    /// </summary>
    /// <remarks>
    /// <para>
    /// The reply codes can be retreived by using the properties <see cref="ExpectedReplyCode"/> and <see cref="ActualReplyCode"/>.
    /// </para>
    /// </remarks>
    [Serializable]
    [CLSCompliant(true)]
    public class SmtpProtocolException : EmailException
    {
        /// <summary>
        /// Reply codes are kept as the raw strings passed in and are never parsed or checked here.
        /// Both stay null unless the three-argument constructor or a setter supplies them.
        /// </summary>
        private string _expectedReplyCode;
        private string _actualReplyCode;

        /// <summary>
        /// Gets or sets the expected reply code of this exception.
        /// </summary>
        public string ExpectedReplyCode
        {
            // Returns null when the exception was built without reply codes.
            get { return _expectedReplyCode; }
            // The setter is public, so a handler can fill in or change the code after the
            // exception is created.
            set { _expectedReplyCode = value; }
        }

        /// <summary>
        /// Gets or sets the actual reply code of this exception.
        /// </summary>
        public string ActualReplyCode
        {
            get { return _actualReplyCode; }
            set { _actualReplyCode = value; }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SmtpProtocolException"/> class.
        /// </summary>
        public SmtpProtocolException()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SmtpProtocolException"/> class.
        /// </summary>
        /// <param name="errorMessage">The error message, expects data from the SMTP connection.</param>
        public SmtpProtocolException(string errorMessage) : base(errorMessage)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SmtpProtocolException"/> class.
        /// </summary>
        /// <param name="errorMessage">The error message.</param>
        /// <param name="expectedReplyCode">The expected reply code that was not received.</param>
        /// <param name="actualReplyCode">The actual reply code that was received.</param>
        public SmtpProtocolException(string errorMessage, string expectedReplyCode, string actualReplyCode)
            : base(errorMessage)
        {
            // Assigned through the properties after the base constructor has set the message. Null
            // or empty codes are stored as given.
            ExpectedReplyCode = expectedReplyCode;
            ActualReplyCode = actualReplyCode;
        }

        /// <summary>
        /// Creates a new insance of <see cref="SmtpProtocolException"/> with an inner exception.
        /// </summary>
        /// <param name="errorMessage">The error message.</param>
        /// <param name="exception">The exception that is the cause of the current exception.</param>
        public SmtpProtocolException(string errorMessage, Exception exception) : base(errorMessage, exception)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SmtpProtocolException"/> class.
        /// </summary>
        /// <param name="serializationInfo">The object that holds the serialized object data.</param>
        /// <param name="streamingContext">The contextual information about the source of destination</param>
        /// <remarks>
        /// Implemented automatically to support binary serialisation of exceptions.
        /// </remarks>
        protected SmtpProtocolException(SerializationInfo serializationInfo, StreamingContext streamingContext)
            : base(serializationInfo, streamingContext)
        {
        }
    }
}
