/*
 * Declares two exception types, one for recurrence and one for duration, both derived from
 * ApplicationException. Each has the usual four constructors, so it can be raised empty, with a
 * message, or wrapping an inner exception. The fourth, protected constructor rebuilds it during
 * serialization.
 */
using System;

namespace aspNetEmail.Calendaring
{
    [Serializable]
    [System.CLSCompliant(true)]
    public class InvalidRecurrenceException : System.ApplicationException
    {
        public InvalidRecurrenceException()
        {
        }

        public InvalidRecurrenceException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// The caught exception is kept as InnerException, so its message and stack trace travel
        /// with the new one.
        /// </summary>
        public InvalidRecurrenceException(string message, Exception exception)
            : base(message, exception)
        {
        }

        /// <summary>
        /// Exceptions implement ISerializable, so a [Serializable] subclass needs this constructor
        /// to be restored from SerializationInfo. Without it, deserialization fails at runtime.
        /// </summary>
        protected InvalidRecurrenceException(System.Runtime.Serialization.SerializationInfo serializationInfo, System.Runtime.Serialization.StreamingContext streamingContext)
            : base(serializationInfo, streamingContext)
        {
        }
    }


    [Serializable]
    [System.CLSCompliant(true)]
    public class InvalidDurationException : System.ApplicationException
    {
        public InvalidDurationException()
        {
        }

        public InvalidDurationException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Wraps the underlying failure as InnerException, as the recurrence type does.
        /// </summary>
        public InvalidDurationException(string message, Exception exception)
            : base(message, exception)
        {
        }

        /// <summary>
        /// Same serialization constructor. Being protected, it also lets subclasses chain to it.
        /// </summary>
        protected InvalidDurationException(System.Runtime.Serialization.SerializationInfo serializationInfo, System.Runtime.Serialization.StreamingContext streamingContext)
            : base(serializationInfo, streamingContext)
        {
        }
    }
}
