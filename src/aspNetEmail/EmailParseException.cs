namespace aspNetEmail
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// An exception for parse status and error messages from other classes.
    /// Defines constructors so that this trappable type object can be created and then thrown.
    /// </summary>
    [Serializable]
    [CLSCompliant(true)]
    public class EmailParseException : Exception
    {
        /// <summary>
        /// Default Constructor.
        /// </summary>
        public EmailParseException()
        {
        }

        /// <summary>
        /// Creates a new instance of <see cref="EmailParseException"/>.
        /// </summary>
        /// <param name="errorMessage">The error message.</param>
        public EmailParseException(string errorMessage) : base(errorMessage)
        {
        }

        /// <summary>
        /// Creates a new insance of <see cref="EmailParseException"/> with an inner exception.
        /// </summary>
        /// <param name="errorMessage">The error message.</param>
        /// <param name="exception">The exception that is the cause of the current exception.</param>
        public EmailParseException(string errorMessage, Exception exception) : base(errorMessage, exception)
        {
        }

        /// <summary>
        /// Creates a new instance of <see cref="EmailParseException"/> using serialization.
        /// </summary>
        /// <param name="serializationInfo">The object that holds the serialized object data.</param>
        /// <param name="streamingContext">The contextual information about the source of destination</param>
        /// <remarks>
        /// Implemented automatically to support binary serialisation of exceptions.
        /// </remarks>
        public EmailParseException(SerializationInfo serializationInfo, StreamingContext streamingContext)
            : base(serializationInfo, streamingContext)
        {
        }
    }
}
