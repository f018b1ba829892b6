/*
 * Declares a serializable, CLS-compliant exception derived from ApplicationException; each
 * constructor passes its arguments unchanged to the matching base constructor, so it holds no
 * extra state.
 */
using System;
using System.Security;
using System.Runtime.Serialization;


namespace aspNetEmail.Calendaring {
    [
        Serializable,
        CLSCompliant(true)
    ]
    public class AlarmRequiredArgumentsException : ApplicationException  {
        public AlarmRequiredArgumentsException()  {
        }

        public AlarmRequiredArgumentsException(string message)  :
            base(message)  {
        }

        public AlarmRequiredArgumentsException(string message, Exception exception)  :
            base(message, exception)  {
        }
        
        /// <summary>
        /// Called during deserialization to rebuild the message and inner exception from
        /// serializationInfo.
        /// </summary>
        protected AlarmRequiredArgumentsException(SerializationInfo serializationInfo, StreamingContext streamingContext) :
            base(serializationInfo, streamingContext)  {
        }
    }
}
