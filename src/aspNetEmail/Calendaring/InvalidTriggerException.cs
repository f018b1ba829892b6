/*
 * Exception type derived from ApplicationException with no fields of its own; every constructor
 * forwards to its base counterpart, keeping message, inner exception and serialization standard.
 */
using System;
using System.Security;
using System.Runtime.Serialization;


namespace aspNetEmail.Calendaring {
    [
        Serializable,
        CLSCompliant(true)
    ]
    public class InvalidTriggerException : ApplicationException  {
        public InvalidTriggerException()  {
        }

        public InvalidTriggerException(string message)  :
            base(message)  {
        }

        public InvalidTriggerException(string message, Exception exception)  :
            base(message, exception)  {
        }
        
        /// <summary>
        /// Deserialization hook; without it, restoring a serialized instance would fail.
        /// </summary>
        protected InvalidTriggerException(SerializationInfo serializationInfo, StreamingContext streamingContext) :
            base(serializationInfo, streamingContext)  {
        }
    }
}
