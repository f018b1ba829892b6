namespace aspNetEmail
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// The <c>SmtpTimeOutException</c> is thrown when a time out exception to a SMTP server occurs.
    /// This sort of exception may occur the connection server is not available over the present network
    /// or when the connection is timed out. No connection may occur when the firewall prevents a connection to the
    /// server, or the SMTP server is not available (offline). Please check with your firewall administrator to remove
    /// any firewall restrictions.
    /// </summary>
    [Serializable]
    [CLSCompliant(true)]
    public class SmtpTimeOutException : EmailException
    {
        /// <summary>
        /// Default Constructor.
        /// </summary>
        public SmtpTimeOutException()
        {
        }

        /// <summary>
        /// Creates a new instance of <see cref="SmtpTimeOutException"/>.
        /// </summary>
        /// <param name="errorMessage">The error message.</param>
        public SmtpTimeOutException(string errorMessage) : base(errorMessage)
        {
        }

        /// <summary>
        /// Creates a new insance of <see cref="SmtpTimeOutException"/> with an inner exception.
        /// </summary>
        /// <param name="errorMessage">The error message.</param>
        /// <param name="exception">The exception that is the cause of the current exception.</param>
        public SmtpTimeOutException(string errorMessage, Exception exception) : base(errorMessage, exception)
        {
        }

        /// <summary>
        /// Creates a new instance of <see cref="SmtpTimeOutException"/> using serialization.
        /// </summary>
        /// <param name="serializationInfo">The object that holds the serialized object data.</param>
        /// <param name="streamingContext">The contextual information about the source of destination</param>
        /// <remarks>
        /// Implemented automatically to support binary serialisation of exceptions.
        /// </remarks>
        protected SmtpTimeOutException(SerializationInfo serializationInfo, StreamingContext streamingContext)
            : base(serializationInfo, streamingContext)
        {
        }
    }
}
