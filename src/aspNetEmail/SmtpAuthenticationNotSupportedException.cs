namespace aspNetEmail
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// An exception for status and error messages from the SMTP protocol. This type may be thrown when an SMTP
    /// authentication exception occurs. When authentication is not supported by the SMTP server, this exception is thrown.
    /// Please turn off SMTP authentication or use a different SMTP server.
    /// </summary>
    [Serializable]
    [CLSCompliant(true)]
    public class SmtpAuthenticationNotSupportedException : EmailException
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SmtpAuthenticationNotSupportedException"/> class.
        /// </summary>
        public SmtpAuthenticationNotSupportedException()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SmtpAuthenticationNotSupportedException"/> class.
        /// </summary>
        /// <param name="errorMessage">The error message.</param>
        public SmtpAuthenticationNotSupportedException(string errorMessage) : base(errorMessage)
        {
        }

        /// <summary>
        /// Creates a new insance of <see cref="SmtpAuthenticationNotSupportedException"/> with an inner exception.
        /// </summary>
        /// <param name="errorMessage">The error message.</param>
        /// <param name="exception">The exception that is the cause of the current exception.</param>
        public SmtpAuthenticationNotSupportedException(string errorMessage, Exception exception)
            : base(errorMessage, exception)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SmtpAuthenticationNotSupportedException"/> class.
        /// </summary>
        /// <param name="serializationInfo">The object that holds the serialized object data.</param>
        /// <param name="streamingContext">The contextual information about the source of destination</param>
        /// <remarks>
        /// Implemented automatically to support binary serialisation of exceptions.
        /// </remarks>
        protected SmtpAuthenticationNotSupportedException(SerializationInfo serializationInfo, StreamingContext streamingContext)
            : base(serializationInfo, streamingContext)
        {
        }
    }
}
