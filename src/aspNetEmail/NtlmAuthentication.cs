using System;
using System.Text;
using System.Net.Sockets;
using System.Security.Cryptography;

using aspNetEmailInternal;

namespace aspNetEmail
{
	/// <summary>
	/// This object is used to perform POP before SMTP authentication. 
	/// Use it to indicate the machine name and domain the request is 
	/// coming from.
	/// </summary>
	[Serializable]
	public class NtlmAuthentication
	{
		private string m_domain ;
		/// <summary>
		/// Returns or sets the domain to use for POP before SMTP 
		/// authentication.
		/// </summary>
		/// <remarks>
		/// The default value is the current domain for the host using 
		/// the component.
		/// </remarks>
		public string Domain
		{
			get { return m_domain ; }
			set { m_domain = value ; }
		}
		private string m_hostname ;
		/// <summary>
		/// Returns or sets the machine name for POP before SMTP 
		/// authentication.
		/// </summary>
		/// <remarks>
		/// The default value is the machine name for the host using 
		/// the component.
		/// </remarks>
		public string Hostname
		{
			get { return m_hostname ; }
			set { m_hostname = value ; }
		}
		private string m_password ;
		/// <summary>
		/// Returns or sets the password to use for POP before SMTP 
		/// authentication.
		/// </summary>
		/// <remarks>
		/// This field is not currently in use.
		/// </remarks>
		public string Password
		{
			get { return m_password ; }
			set { m_password = value ; }
		}
		private string m_username ;
		/// <summary>
		/// Returns or sets the username to use for POP before SMTP 
		/// authentication.
		/// </summary>
		/// <remarks>
		/// This field is not currently in use.
		/// </remarks>
		public string Username
		{
			get { return m_username ; }
			set { m_username = value ; }
		}
		/// <summary>
		/// Creates a new instance.
		/// </summary>
		public NtlmAuthentication()
		{
			// If the machine name cannot be read, Hostname stays null and construction still
			// succeeds.
			try{
				this.Hostname = System.Environment.MachineName ;
			}catch{
			}

			// If the domain cannot be read, Domain stays null. Both values can be overwritten
			// before BuildMessage.
			try{
				this.Domain = System.Environment.UserDomainName ;
			}catch{
			}

		}

		/// <summary>
		/// Only the domain and host name are sent. Username and Password are not used in this
		/// message.
		/// </summary>
		internal byte[] BuildMessage()
		{
			NtlmMessageBuilder builder = new NtlmMessageBuilder() ;
			builder.Domain = this.Domain ;
			builder.Hostname = this.Hostname ;
			return builder.GetBytes() ;
		}
	}
}
