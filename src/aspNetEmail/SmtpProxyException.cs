namespace aspNetEmail
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// An exception which throws errors relating to the general use of error handling with the SMTP connection to a web proxy.
    /// </summary>
    [Serializable]
    [CLSCompliant(true)]
    public class SmtpProxyException : EmailException
    {
        /// <summary>
        /// Creates a new instance of <see cref="SmtpProxyException"/>.
        /// </summary>
        public SmtpProxyException()
        {
        }

        /// <summary>
        /// Creates a new instance of <see cref="SmtpProxyException"/>.
        /// </summary>
        /// <param name="errorMessage">The error meesage displayed when the exception is thrown.</param>
        public SmtpProxyException(string errorMessage)
            : base(errorMessage)
        {
        }

        /// <summary>
        /// Creates a new instance of <see cref="SmtpProxyException"/>.
        /// </summary>
        /// <param name="errorMessage">The error meesage displayed when the exception is thrown.</param>
        /// <param name="innerException">The exception that is the cause of the current exception.</param>
        public SmtpProxyException(string errorMessage, Exception innerException)
            : base(errorMessage, innerException)
        {
        }

        /// <summary>
        /// Creates a new instance of <see cref="SmtpProxyException"/>.
        /// </summary>
        /// <param name="info">Holds serialized object data for the exception being thrown.</param>
        /// <param name="context">Contains the conatextual information about the source or destination.</param>
        public SmtpProxyException(SerializationInfo info, StreamingContext context)
        : base(info, context)
        {
        }
    }
}
