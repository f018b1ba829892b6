namespace aspNetEmail
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// The <c>SmtpConnectionException</c> is thrown when a connection exception to a SMTP server occurs.
    /// This sort of exception may occur the connection server is not available over the present network
    /// or when the connection is timed out. No connection may occur when the firewall prevents a connection to the
    /// server, or the SMTP server is not available (offline). Please check with your firewall administrator to remove
    /// any firewall restrictions.
    /// </summary>
    [Serializable]
    [CLSCompliant(true)]
    public class SmtpConnectionException : EmailException
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SmtpConnectionException"/> class.
        /// </summary>
        public SmtpConnectionException()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SmtpConnectionException"/> class.
        /// </summary>
        /// <param name="errorMessage">The error message.</param>
        public SmtpConnectionException(string errorMessage)
            : base(errorMessage)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SmtpConnectionException"/> class.
        /// </summary>
        /// <param name="errorMessage">The error message.</param>
        /// <param name="exception">The exception that is the cause of the current exception.</param>
        public SmtpConnectionException(string errorMessage, Exception exception)
            : base(errorMessage, exception)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SmtpConnectionException"/> class.
        /// </summary>
        /// <param name="serializationInfo">The object that holds the serialized object data.</param>
        /// <param name="streamingContext">The contextual information about the source or destination.</param>
        protected SmtpConnectionException(SerializationInfo serializationInfo, StreamingContext streamingContext)
            : base(serializationInfo, streamingContext)
        {
        }
    }
}
