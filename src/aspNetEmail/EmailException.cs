namespace aspNetEmail
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// An exception for general status and error messages from other classes.
    /// Defines constructors so that this trappable type object can be created and then thrown.
    /// </summary>
    /// <remarks>EmailException provides the exception type for the other Email adaptor components.</remarks>
    [Serializable]
    [CLSCompliant(true)]
    public class EmailException : Exception
    {
        /// <summary>
        /// Default Constructor.
        /// </summary>
        public EmailException()
        {
        }

        /// <summary>
        /// Creates a new instance of <see cref="EmailException"/>.
        /// </summary>
        /// <param name="errorMessage">The error message.</param>
        public EmailException(string errorMessage) : base(errorMessage)
        {
        }

        /// <summary>
        /// Creates a new insance of <see cref="EmailException"/> with an inner exception.
        /// </summary>
        /// <param name="errorMessage">The error message.</param>
        /// <param name="exception">The exception that is the cause of the current exception.</param>
        public EmailException(string errorMessage, Exception exception) : base(errorMessage, exception)
        {
        }

        /// <summary>
        /// Creates a new instance of <see cref="EmailException"/> using serialization.
        /// </summary>
        /// <param name="serializationInfo">The object that holds the serialized object data.</param>
        /// <param name="streamingContext">The contextual information about the source of destination</param>
        /// <remarks>
        /// Implemented automatically to support binary serialisation of exceptions.
        /// </remarks>
        public EmailException(SerializationInfo serializationInfo, StreamingContext streamingContext)
            : base(serializationInfo, streamingContext)
        {
        }
    }
}
