/*
 * A serializable ApplicationException subtype whose constructors only forward to the base class,
 * so callers can catch it by type while message and inner exception behave as usual.
 */
using System;
using System.Security;
using System.Runtime.Serialization;


namespace aspNetEmail.Calendaring {
    [
        Serializable,
        CLSCompliant(true)
    ]
    public class InvalidEventException : ApplicationException  {
        public InvalidEventException()  {
        }

        public InvalidEventException(string message)  :
            base(message)  {
        }

        public InvalidEventException(string message, Exception exception)  :
            base(message, exception)  {
        }
        
        /// <summary>
        /// Required for the Serializable attribute to round-trip; it restores base fields from
        /// stored data.
        /// </summary>
        protected InvalidEventException(SerializationInfo serializationInfo, StreamingContext streamingContext) :
            base(serializationInfo, streamingContext)  {
        }
    }
}
