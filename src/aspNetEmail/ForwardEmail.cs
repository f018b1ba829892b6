using System;
using aspNetEmail;

namespace aspNetEmail
{
	/// <summary>
	/// ForwardEmail is a ForwardReplyEmail that sets a subject prefix
	/// for forwarded messages.
	/// </summary>
	public class ForwardEmail : ForwardReplyEmail
	{
		#region Public methods
        /// <summary>
        /// Create a ForwardEmail object with default settings.
        /// After instantiating, at least use the Load, LoadBinary, LoadFile, 
        /// LoadStream or LoadString methods to load the message to be
        /// forwarded and the Render method to create the forwarded message.
        /// </summary>
		public ForwardEmail() : base()
		{
			// The default forward prefix. It is added only when the original subject does not
			// already start with it, ignoring case.
			SubjectPrefix = "FW:";
		}

        /// <summary>
        /// Create a ForwardEmail object with default settings and a specific subject prefix.
        /// </summary>
        /// <param name="subjectPrefix">The subject prefix to prefix the forwarded message's
        /// subject with.</param>
		public ForwardEmail(string subjectPrefix) : this()
		{
			// A null prefix becomes empty, which leaves the original subject unchanged.
			if (subjectPrefix == null)
			{
			    subjectPrefix = String.Empty;			
            }
            SubjectPrefix = subjectPrefix;
		}
		#endregion
	}
}
