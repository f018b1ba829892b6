namespace aspNetEmail;

using System;
using System.Net;
using System.Collections.Specialized;
using aspNetEmailInternal;

/// <summary>
/// DirectSend sends an email message directly to the recipient's email server. 
/// </summary>
[Serializable]
[CLSCompliant(true)]
public class DirectSend {
    private EmailMessage emailMessage;

    /// <summary>
    /// Shared by every DirectSend in the process; the setter keeps DnsServerStrings in step with
    /// it.
    /// </summary>
    private static IPAddress[] dnsServers;

	  internal static String[] DnsServerStrings;

    #region public properties
    /// <summary>
    /// Gets or sets the Email Message to be sent out
    /// </summary>
    public EmailMessage EmailMessage {
        get { return this.emailMessage; }
        set { this.emailMessage = value; }
    }

    #endregion

    /// <summary>
    /// Instantiates a new DirectSend
    /// </summary>
    public DirectSend() {
    }

    /// <summary>
    /// Sends the contents of the current EmailMessage property as an email 
    /// </summary>
    /// <returns>a Boolean - true if Successful, false otherwise</returns>
    public Boolean Send() {
        return Send(this.EmailMessage);
    }

    /// <summary>
    /// Gets or sets an array of IPAddress for the dns servers to use for the lookups by DirectSend. 
    /// </summary>
    /// <example>
    /// This example demonstrates using the DnsServers property:
    /// <code>
    /// C#
    /// aspNetEmail.DirectSend.DnsServers = new System.Net.IPAddress[] 
    /// { 
    ///   System.Net.IPAddress.Parse("NNN.NNN.NNN.NNN"),
    ///   System.Net.IPAddress.Parse("NNN.NNN.NNN.NNN")
    /// };
    /// 
    /// VB.NET
    /// Shared DnsServers = New System.Net.IPAddress() { _
    ///   System.Net.IPAddress.Parse("NNN.NNN.NNN.NNN"), _ 
    ///   System.Net.IPAddress.Parse("NNN.NNN.NNN.NNN") }
    /// </code>
    /// </example>
    public static IPAddress[] DnsServers {
        set {
            dnsServers = value;
            // The string copy is rebuilt for a non-empty array, and cleared otherwise; null entries
            // stay null in it.
            if (dnsServers != null && dnsServers.Length > 0) {
                DnsServerStrings = new String[dnsServers.Length];
                for (Int32 i = 0; i < dnsServers.Length; i++) {
                    if (dnsServers[i] != null) {
                        DnsServerStrings[i] = dnsServers[i].ToString();
                    }
                }
            }
            else {
                DnsServerStrings = null;
            }
        }
        get {
            return dnsServers;
        }
    }

    /// <summary>
    /// Returns an array of the default DNS servers 
    /// </summary>
    /// <returns>A string array of servers</returns>
    /// <remarks>
    /// This method returns the default DNS servers
    /// </remarks>
    public static String[] GetDefaultDnsServers() {
        // Passing null asks for defaults with no particular message in mind.
        return DnsServerDefaults.GetDnsServers(null);
    }

    /// <summary>
    /// Returns an array of DNS servers based on the given message 
    /// </summary>
    /// <param name="msg">The EmailMessage to use in determinging the DNS servers</param>
    /// <returns>A string array of servers</returns>
    /// <remarks>
    /// This method returns the DNS servers that are optimal for this EmailMessage 
    /// object. Although DNS servers will always be returned, any DnsServers that were explicitly
    /// set via the DirectSend.DnsServers property will take foremost.
    /// </remarks>
    public static String[] GetDefaultDnsServers(EmailMessage msg) {
        return EmailSender.GetDnsServers(msg);
    }

    /// <summary>
    /// Adds a DNS server to the DNS server list using the specified IP string
    /// </summary>
    /// <param name="ipString">IP address as a string of the DNS server to add. (Eg. 123.123.123.123)</param>
    /// <remarks>
    /// This method adds a DNS Server to the DnsServers property based on a string passed in.
    /// </remarks>
    /// <example>
    /// <code>
    /// C#
    /// aspNetEmail.DirectSend.AddDnsServer("255.255.255.255");
    ///                  
    /// VB.NET
    /// aspNetEmail.DirectSend.AddDnsSever("255.255.255.255")
    /// </code>
    /// </example>
    public static void AddDnsServer(String ipString) {
        if (ipString == null || ipString.Trim().Length == 0) {
            throw new ArgumentNullException(StringDecoder.Decode("ᓒᓙᒼᓝᓛᓒᓗᓐ"), StringDecoder.Decode("ᓒᓙᒼᓝᓛᓒᓗᓐᒉᓌᓊᓗᓗᓘᓝᒉᓋᓎᒉᓗᓞᓕᓕᒉᓘᓛᒉᓊᒉᓣᓎᓛᓘᒉᓕᓎᓗᓐᓝᓑᒉᓜᓝᓛᓒᓗᓐᒗ"));
        }

        // IPAddress.Parse throws a FormatException for text that is not an address.
        IPAddress ia = IPAddress.Parse(ipString);
        AddDnsServer(ia);
    }

    /// <summary>
    /// Adds a DNS server to the DNS server list using the specified IPAddress
    /// </summary>
    /// <param name="ipAddress">IP address as an IPAddress of the DNS server to add.</param>
    /// <remarks>
    /// This method adds a DNS Server to the DnsServers property based on a IPAddress object
    /// that is passed in.
    /// </remarks>
    /// <example>
    /// <code>
    /// C#
    /// System.Net.IPAddress ip = System.Net.IPAddress.Parse("255.255.255.255");
    /// aspNetEmail.DirectSend.AddDnsServer(ip);
    ///                  
    /// VB.NET
    /// Dim ip As System.Net.IPAddress
    /// ip = System.Net.IPAddress.Parse("255.255.255.255")
    /// aspNetEmail.DirectSend.AddDnsServer(ip)
    /// </code>
    /// </example>
    public static void AddDnsServer(IPAddress ipAddress) {
        if (ipAddress == null) {
            throw new ArgumentNullException(StringDecoder.Decode("ᓒᓙᒪᓍᓍᓛᓎᓜᓜ"));
        }

        // The list is copied into a new, longer array and assigned through the setter so the
        // cached strings are rebuilt; the existing array is never changed in place.
        IPAddress[] curServerList = DnsServers;

        if (curServerList == null || curServerList.Length == 0) {
            curServerList = new IPAddress[1];
            curServerList[0] = ipAddress;
            DnsServers = curServerList;
            return;
        }

        Int32 l = curServerList.Length;
        IPAddress[] newList = new IPAddress[l + 1];

        Array.Copy(curServerList, newList, l);
        newList[l] = ipAddress;
        DnsServers = newList;
    }  

    /// <summary>
    /// Sends a message directly to a recipient using the specified parameters.
    /// </summary>
    /// <param name="fromAddress">Email address of the sender</param>
    /// <param name="toAddress">Email address of the recipient</param>
    /// <param name="subject">Emai's subject</param>
    /// <param name="body">Body of the Email</param>
    /// <param name="bodyFormat">Format of the body of the message (text or html)</param>
    /// <returns>True if the message was sent, false otherwise</returns>
    /// <example>
    /// <code>
    /// C#
    ///	if (!aspNetEmail.DirectSend.Send("sender@example.com", 
    ///   "recipient@example.com", "Test Subject", "Test Body", aspNetEmail.MailFormat.Text))
    /// {
    ///		Console.WriteLine("Message failed to send.");
    /// }
    /// 
    /// VB.NET
    /// If Not aspNetEmail.DirectSend.Send("sender@example.com", _ 
    ///   "recipient@example.com", "Test Subject", "Test Body", aspNetEmail.MailFormat.Text) Then
    ///		Console.WriteLine("Message failed to send.")
    /// End If
    /// </code>
    /// </example>
    public static Boolean Send(String fromAddress, String toAddress, String subject, String body, MailFormat bodyFormat) {
        EmailMessage msg = new EmailMessage();
        msg.To = toAddress;
        msg.FromAddress = fromAddress;
        msg.Subject = subject;
        msg.Body = body;
        msg.BodyFormat = bodyFormat;

        return Send(msg);
    }

    ///<summary>
    /// Sends an EmailMessage
    ///</summary>
    /// <param name="emailMessage">EmailMessage to send</param>
    ///<example>
    /// Send an EmailMessage
    /// <code>
    /// C#
    /// DirectSend directSend = new DirectSend();
    /// // fill in the EmailMessage...
    /// directSend.EmailMessage = myEmailMessage;
    /// directSend.Send();
    /// 
    /// VB.NET
    /// Dim directSend As New DirectSend()
    /// directSend.EmailMessage = myEmailMessage
    /// directSend.Send()
    /// </code>
    /// </example>
    public static Boolean Send(EmailMessage emailMessage) {
        // Uses a default DNS timeout of 30000.
        return Send(emailMessage, 30000);
    }
    
    public static Boolean Send(EmailMessage emailMessage, Int32 dnsTimeout) {
        // Only a null message throws; recipient problems are reported through HandleError and a
        // false return.
        if (emailMessage == null) {
            throw new ArgumentNullException(StringDecoder.Decode("ᓎᓖᓊᓒᓕᒶᓎᓜᓜᓊᓐᓎ"), StringDecoder.Decode("ᓎᓖᓊᓒᓕᒶᓎᓜᓜᓊᓐᓎᒉᓌᓊᓗᓗᓘᓝᒉᓋᓎᒉᓗᓞᓕᓕᒗ"));
        }

        NameValueCollection to = emailMessage.CcAddresses;
        if (to == null || to.Count == 0) {
            // at least one recipient is required
            emailMessage.HandleError(String.Empty, new EmailException(StringDecoder.Decode("ᒷᓘᒉᒐᒽᒸᒐᒉᓊᓍᓍᓛᓎᓜᓜᓎᓜᒉᓠᓎᓛᓎᒉᓏᓘᓞᓗᓍᒉᓒᓗᒉᓝᓑᓎᒉᓎᓖᓊᓒᓕᒶᓎᓜᓜᓊᓐᓎ")));
            return false;
        }

        // Only the first address in the collection is used to choose the destination server.
        String toKey = to.Keys[0];
        if (toKey == null || toKey.Trim().Length == 0) {
            emailMessage.HandleError(String.Empty, new EmailException(StringDecoder.Decode("ᒐᒽᓘᒐᒉᓊᓍᓍᓛᓎᓜᓜᒉᓌᓊᓗᓗᓘᓝᒉᓋᓎᒉᓗᓞᓕᓕᒉᓘᓛᒉᓊᒉᓣᓎᓛᓘᒉᓕᓎᓗᓐᓝᓑᒉᓜᓝᓛᓒᓗᓐᒗ")));
            return false;
        }
        toKey = toKey.Trim();

        // Log
        emailMessage.WriteLineToLog(StringDecoder.Decode("ᒼᓎᓗᓍᓒᓗᓐᒉᓖᓎᓜᓜᓊᓐᓎᒉᓝᓘᒉ") + toKey + StringDecoder.Decode("ᒗᒉᒹᓊᓛᓜᓒᓗᓐᒉᓊᓍᓍᓛᓎᓜᓜᒉᓏᓘᓛᒉᓍᓘᓖᓊᓒᓗᒗ"));

        // ensure a valid email address
        Int32 atSymbol = toKey.IndexOf(StringDecoder.Decode("ᒩ"));
        // Rejects an address with no @ or with nothing after it; the domain is taken after the
        // first @.
        if (atSymbol == -1 || atSymbol + 1 == toKey.Length) {
            emailMessage.HandleError(String.Empty, new EmailException(StringDecoder.Decode("ᒲᓗᓟᓊᓕᓒᓍᒉᒐᒽᓘᒐᒉᓊᓍᓍᓛᓎᓜᓜᒉᓄ") + toKey + StringDecoder.Decode("ᓆᒉᓠᓊᓜᒉᓎᓗᓝᓎᓛᓎᓍᒗ")));
            return false;
        }
        
        // x.com                
        String recAddress =	toKey.Substring(atSymbol + 1);
        
        // send the message
        return EmailSender.SendWithFallback(recAddress, emailMessage, dnsTimeout);
    }

    /// <summary>
    /// If there's more than one address specified, then we should return a ';' delimited list of addresses
    /// </summary>
    /// <returns>If successful, returns a string of all hostnames ';' delimited. Otherwise, returns an empty string.</returns>
    /// <para>Returns an instance of System.String.</para>
    /// <param name="domainName">The domain name to get the MX records from. E.g. “domainname.com”.</param>
    public static String GetMXRecords(String domainName) {
        return GetMXRecords(domainName, null);
    }


    public static String GetMXRecords(String domainName, EmailMessage message) {
        return GetMXRecords(domainName, message, 30000);
    }

    /// <summary>
    /// The domain is trimmed before lookup, and null and blank values throw.
    /// </summary>
    public static String GetMXRecords(String domainName, EmailMessage message, Int32 dnsTimeout) {
        if (domainName == null) {
            throw new ArgumentNullException(StringDecoder.Decode("ᓍᓘᓖᓊᓒᓗᒷᓊᓖᓎ"), StringDecoder.Decode("ᒽᓑᓎᒉᓍᓘᓖᓊᓒᓗᒉᓗᓊᓖᓎᒉᓌᓊᓗᓗᓘᓝᒉᓋᓎᒉᓗᓞᓕᓕᒗ"));
        }
        domainName = domainName.Trim();
        if (domainName.Length == 0) {
            throw new ArgumentNullException(StringDecoder.Decode("ᓍᓘᓖᓊᓒᓗᒷᓊᓖᓎ"), StringDecoder.Decode("ᒽᓑᓎᒉᓍᓘᓖᓊᓒᓗᒉᓗᓊᓖᓎᒉᓌᓊᓗᓗᓘᓝᒉᓋᓎᒉᓊᓗᒉᓎᓖᓙᓝᓢᒉᓜᓝᓛᓒᓗᓐᒗ"));
        }
        // A throwaway message is created when none is passed, so a lookup can always run.
        if (message == null) {
            // the lookup requires a message
            message = new EmailMessage();
        }
        
        return EmailSender.BuildHostList(domainName, message, dnsTimeout);
    }    
}
