/*
 * Talks to the Amazon Simple Email Service query API. Most public operations fill a
 * NameValueCollection with an Action and its parameters, then hand it to the private SendRequest
 * overload, which encodes, signs and sends it and wraps the reply in an SesResponse. Sending uses
 * SendRawEmail: the sender and recipients come from a parent EmailMessage or from parsed header
 * text, and the whole message text travels base64-encoded as RawMessage.Data. Each signed request
 * needs a Date value, which is taken from the caller, built from the local clock, or fetched from
 * a time server's Date header by a separate GET. The CreateWebRequest and BeforeWebRequest events
 * let callers alter or cancel both kinds of request, and log lines go to ParentMessage when one is
 * set.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Web;

namespace aspNetEmail.Aws
{
	/// <summary>
	/// Both events are marked NonSerialized, so their subscribed handlers are not serialized with
	/// the instance.
	/// </summary>
	[CLSCompliant(true), Serializable()]
	public class Ses {
		/// <summary>
		/// FetchAwsTime requests this URL when DateTimeOption is AmazonTime; only the response's
		/// Date header is read.
		/// </summary>
		private string _awsTimeUrl = "http://time.amazonaws.com/doc/2006-01-16/";
		public string AwsTimeUrl {
			get {
				return _awsTimeUrl;
			}
			set { 
				_awsTimeUrl = value;
			}
		}
		
		/// <summary>
		/// Written in plain form into the X-Amzn-Authorization header of every signed request.
		/// </summary>
		private string _accessKey;
		public string AccessKey  {
			get{
				return _accessKey;
			}
			set {
				_accessKey = value;
			}
		}

		private ICredentials _credentials = null;
		public ICredentials Credentials {
			get {
				return _credentials;
			}
			set {
				_credentials = value;
			}
		}

		/// <summary>
		/// Read only when DateTimeOption is SpecifiedTime. It is trimmed and sent unchanged as both
		/// the Date header and the signed text; a blank value falls back to the local clock.
		/// </summary>
		private string _dateTimeStamp = null;
		public string DateTimeStamp {
			get {
				return _dateTimeStamp;
			}
			set { 
				_dateTimeStamp = value;
			}
		}
		
		/// <summary>
		/// With the default AmazonTime, every signed request first makes an extra HTTP GET to
		/// AwsTimeUrl.
		/// </summary>
		private AwsDateTimeOption _dateTimeOption = AwsDateTimeOption.AmazonTime;
		public AwsDateTimeOption DateTimeOption {
			get {
				return _dateTimeOption;
			}
			set {
				_dateTimeOption = value;
			}
		}

		/// <summary>
		/// Source of the message for Send, and the sink for all WriteLineToLog output.
		/// </summary>
		private EmailMessage _parentMessage;
		public EmailMessage ParentMessage {
			get {
				return _parentMessage;
			}
			set { 
				_parentMessage = value;
			}
		}
		
		/// <summary>
		/// The enum name becomes the HTTP verb through ToString. POST puts the encoded parameters
		/// in a form body, while GET appends them to the endpoint URL.
		/// </summary>
		private AwsHttpMethod _httpMethod = AwsHttpMethod.POST;
		public AwsHttpMethod HttpMethod {
			get {
				return _httpMethod;
			}
			set {
				_httpMethod = value;
			}
		}

		private IWebProxy _proxy = null;
		public IWebProxy Proxy {
			get {
				return this._proxy;
			}
			set {
				this._proxy = value;
			}
		}

		private string _referrer = null;
		public string Referrer {
			get {
				return this._referrer;
			}
			set { 
				this._referrer = value;
			}
		}
		
		/// <summary>
		/// Used only as the HMAC-SHA1 key, read as ASCII bytes, so it is never sent itself.
		/// </summary>
		private string _secretKey;
		public string SecretKey {
			get {
				return _secretKey;
			}
			set {
				_secretKey = value;
			}
		}
		
		/// <summary>
		/// Every SES action is sent to this endpoint.
		/// </summary>
		private string _SesEndPointUrl = "https://email.us-east-1.amazonaws.com/";
		public string SesEndPointUrl {
			get {
				return _SesEndPointUrl;
			}
			set {
				_SesEndPointUrl = value;
			}
		}

		private ISynchronizeInvoke _synchronizingObject;
		public ISynchronizeInvoke SynchronizingObject {
			get {
				return _synchronizingObject;
			}
			set {
				_synchronizingObject = value;
			}
		}
		
		/// <summary>
		/// Timeout in milliseconds, copied to HttpWebRequest.Timeout unless an event handler
		/// supplies its own value.
		/// </summary>
		private int _timeOut = 30000;
		public int TimeOut {
			get {
				return _timeOut;
			}
			set { 
				this._timeOut = value;
			}
		}
		
		private string _userAgent = null;
		public string UserAgent {
			get {
				return this._userAgent;
			}
			set {
				this._userAgent = value;
			}
		}
		
		[field: NonSerialized()]
		public event CreateWebRequestEventHandler CreateWebRequest;
		/// <summary>
		/// Raised before each web request is built. With a synchronizing object, BeginInvoke queues
		/// the handler and returns without waiting, so the caller may read Cancel, Url and the
		/// other args before the handler has run. Without one, the handler runs inline.
		/// </summary>
		protected virtual void OnCreateWebRequest(CreateWebRequestEventArgs e)
		{
			if (this.CreateWebRequest != null)
			{
				if (this._synchronizingObject != null)
				{
					this._synchronizingObject.BeginInvoke(this.CreateWebRequest, new object[] {
					this, e });

					return;
				}

				this.CreateWebRequest(this, e);
			}
		}
		
		[field: NonSerialized()]
		public event BeforeWebRequestEventHandler BeforeWebRequest;
		/// <summary>
		/// Raised with the fully configured HttpWebRequest just before GetResponse, so handlers can
		/// make final changes. It follows the same dispatch rule as OnCreateWebRequest.
		/// </summary>
		protected virtual void OnBeforeWebRequest(BeforeWebRequestEventArgs e)
		{
			if (this.BeforeWebRequest != null)
			{
				if (this._synchronizingObject != null)
				{
					this._synchronizingObject.BeginInvoke(this.BeforeWebRequest, new object[] {
					this, e });

				    return;
				}

				this.BeforeWebRequest(this, e);
			}
		}

		/// <summary>
		/// Every other constructor chains here, so EmailMessage.ValidateLicense runs for each new
		/// instance.
		/// </summary>
		public Ses() {
			EmailMessage.ValidateLicense();
		}
		
		public Ses(EmailMessage emailMessage) : this(){
			this.ParentMessage = emailMessage;
		}
		
		public Ses(string accessKey, string secretKey) : this() {
			AccessKey = accessKey;
			SecretKey = secretKey;
		}
		
		public Ses(EmailMessage emailMessage, string accessKey, string secretKey) : this(){
			AccessKey = accessKey;
			SecretKey = secretKey;
			this.ParentMessage = emailMessage;
		}

		/// <summary>
		/// The address is trimmed before it is sent. The result carries the raw service reply.
		/// </summary>
		public SesResponse DeleteVerifiedEmailAddress(string emailAddress) {
			aspNetEmailInternal.ByteFormatter.IsEmail("emailAddress",emailAddress);
			NameValueCollection nvc = new NameValueCollection();

			nvc.Add("Action","DeleteVerifiedEmailAddress");
			nvc.Add("EmailAddress",emailAddress.Trim());

			SesResponse res = this.SendRequest(nvc,this.SesEndPointUrl,true);
			return res;
		}

		/// <summary>
		/// Checks that AwsTimeUrl is set, then returns the server's raw Date header text. It
		/// returns null if a CreateWebRequest handler cancels.
		/// </summary>
		public string FetchAwsTime() {
			if ((AwsTimeUrl == null) || (AwsTimeUrl.Length == 0)) {
				throw new ArgumentNullException("AwsTimeUrl not specified. This must be a valid URL, eg http://time.amazonaws.com/doc/2006-01-16/");
			}

			string url = AwsTimeUrl;
			return (this.FetchAwsTime(url));
		}

		public SesResponse GetSendQuota() {
			NameValueCollection nvc = new NameValueCollection();
			nvc.Add("Action","GetSendQuota");
			SesResponse res = this.SendRequest(nvc,this.SesEndPointUrl,true);
			return res;
		}

		public SesResponse GetSendStatistics() {
			NameValueCollection nvc = new NameValueCollection();

			nvc.Add("Action","GetSendStatistics");

			SesResponse res = this.SendRequest(nvc,this.SesEndPointUrl,true);
			return res;
		}

		public SesResponse ListVerifiedEmailAddresses() {
			NameValueCollection nvc = new NameValueCollection();

			nvc.Add("Action","ListVerifiedEmailAddresses");

			SesResponse res = this.SendRequest(nvc,this.SesEndPointUrl,true);
			return res;
		}

		/// <summary>
		/// Sender and recipients are read from ParentMessage, and its ToString output becomes the
		/// raw message.
		/// </summary>
		public SesResponse Send() {
			if(ParentMessage == null) {
				throw new ArgumentNullException("ParentMessage","ParentMessage not specified. This must be the valid MessageEmail object.");
			}
			return SendRequest(this.ParentMessage);
		}

		/// <summary>
		/// Passing null for recipients and sender makes the three-argument overload derive both
		/// from the message headers.
		/// </summary>
		public SesResponse SendEmailText(string emailMessageText) {
			aspNetEmailInternal.ByteFormatter.IsEmail("emailMessageText",emailMessageText);
			return SendEmailText(emailMessageText,null,null);
		}

		public SesResponse SendEmailText(string emailMessageText, string[] recipients, string mailFrom) {
			aspNetEmailInternal.ByteFormatter.IsEmail("emailMessageText",emailMessageText);
			// Values the caller supplies are kept; only missing ones are filled in. Reading stops
			// at the first empty line, which ends the header block. For example, a message whose
			// third line is empty yields a two-line header string, and the body is never parsed.
			if((recipients == null || recipients.Length == 0) || (mailFrom == null || mailFrom.Trim().Length == 0)) {
				//parse through message text to get headers, pass those along to make the required parameters for the send operation
				StringBuilder header = new StringBuilder();
				StringReader sr = new StringReader(emailMessageText);
				string line;
				while((line = sr.ReadLine()) != null) {
					if(line.Length == 0) {
						break;
					} else {
						header.Append(line);
						header.Append(Environment.NewLine);
					}
				}
				string headerText = header.ToString();
				//get headers and call send
				EmailMessage headerMessage = EmailMessage.Parse(headerText);
				if(recipients == null || recipients.Length == 0) {
					recipients = this.GetRecipientsFromEmailMessage(headerMessage);
				}
				if(mailFrom == null || mailFrom.Trim().Length == 0) {
					mailFrom = this.GetFromAddressFromEmailMessage(headerMessage);
				}
			}
			return SendRequest(mailFrom,recipients,emailMessageText);
		}

		public SesResponse VerifyEmailAddress(string emailAddress) {
			aspNetEmailInternal.ByteFormatter.IsEmail("emailAddress",emailAddress);
			NameValueCollection nvc = new NameValueCollection();

			nvc.Add("Action","VerifyEmailAddress");
			nvc.Add("EmailAddress",emailAddress.Trim());

			SesResponse res = this.SendRequest(nvc,this.SesEndPointUrl,true);
			return res;
		}
		
		/// <summary>
		/// Builds a plain unsigned GET under the same event, timeout, proxy, credential, referrer
		/// and user-agent rules as the signed request. A WebException that carries a response still
		/// counts, so an error status still yields its Date header.
		/// </summary>
		private string FetchAwsTime(string requestUrl) {
			// Build the HTTP request
		    string method = "GET";
		    bool timeoutSpecified = false;
		    string referrer = this.Referrer;
		    CreateWebRequestEventArgs createWebRequestEventArgs = new CreateWebRequestEventArgs(this.TimeOut, method, null, requestUrl, this.UserAgent, timeoutSpecified);
		    
			if (this.CreateWebRequest != null)
			{
			    this.OnCreateWebRequest(createWebRequestEventArgs);
		    
				if (createWebRequestEventArgs.Cancel)
				{
					return null;
				}

			}

		    HttpWebRequest webReq = null;
		    WebResponse webResp = null;
		    
		    try {
		        if ((createWebRequestEventArgs.Url != null) && (createWebRequestEventArgs.Url.Length > 0)) {
		            requestUrl = createWebRequestEventArgs.Url;
		        }
		    
		        webReq = (HttpWebRequest)WebRequest.Create(requestUrl);
		        
		        // The args' TimeOut wins whenever it is -1 or greater. Only a value below -1 lets
		        // a positive instance TimeOut apply.
		        if (createWebRequestEventArgs.TimeOut > -1) {
		            webReq.Timeout = createWebRequestEventArgs.TimeOut;
		        } else if (this.TimeOut > 0) {
		            webReq.Timeout = this.TimeOut;
		        }
		    
		        if ((createWebRequestEventArgs.Method != null) && (createWebRequestEventArgs.Method.Trim().Length > 0)) {
		            webReq.Method = createWebRequestEventArgs.Method;
		        } else if ((method != null) && (method.Trim().Length > 0)) {
		            webReq.Method = method;
		        }
		        
		        // proxy support
		        if (createWebRequestEventArgs.Proxy != null)
		        {
		            webReq.Proxy = createWebRequestEventArgs.Proxy;
		        } else if (this._proxy != null)
		        {
		            webReq.Proxy = this._proxy;
		        }
		        // Credentials
		        if (createWebRequestEventArgs.Credentials != null)
		        {
		            webReq.Credentials = createWebRequestEventArgs.Credentials;
		            this.WriteLineToLog("Using specified Credentials");
		        }
		        else if (this._credentials != null)
		        {
		            webReq.Credentials = this._credentials;
		            this.WriteLineToLog("Using instance specified Credentials");
		        }
		        else
		        {
		            this.WriteLineToLog("No Credentials specified, attempting default credentials");
		        }
		        if (webReq.Credentials != null)
		        {
		            NetworkCredential credential = webReq.Credentials as NetworkCredential;
		            if (credential != null)
		            {
		                this.WriteLineToLog(string.Format("Credential UserName {0} Domain {1}", credential.UserName, credential.Domain));
		            }
		        }
		        
		        if ((createWebRequestEventArgs.Referrer != null) && (createWebRequestEventArgs.Referrer.Length > 0)) {
		            webReq.Referer = createWebRequestEventArgs.Referrer;
		        } else if ((referrer != null) && (referrer.Length > 0)) {
		            webReq.Referer = referrer;
		        }
		    
		        if (webReq.Referer != null) {
		            this.WriteLineToLog(string.Format("Referrer: {0}", webReq.Referer));
		        }
		        
		        if (createWebRequestEventArgs.UserAgent != null) {
		            webReq.UserAgent = createWebRequestEventArgs.UserAgent;
		        } else if (this.UserAgent != null) {
		            webReq.UserAgent = this.UserAgent;
		        }
		        
		        // timeoutSpecified is false here, so AllowAutoRedirect ends true only when a
		        // handler sets FollowHttpRedirects to true.
		        if (createWebRequestEventArgs.FollowHttpRedirects != timeoutSpecified) {
		            webReq.AllowAutoRedirect = createWebRequestEventArgs.FollowHttpRedirects;
		        } else {
		            webReq.AllowAutoRedirect = timeoutSpecified;
		        }
		        
		        WriteLineToLog("EndpointUrl: " + requestUrl);
		        
		        if (this.BeforeWebRequest != null)
		        {
		            BeforeWebRequestEventArgs beforeWebRequestEventArgs = new BeforeWebRequestEventArgs(webReq);
		            OnBeforeWebRequest(beforeWebRequestEventArgs);
		        }
		        
		        webResp = webReq.GetResponse();
		    }
		    catch (WebException ex) {
		        webResp = ex.Response;
		    }
		    
		    // Reached only when no response came back at all, as on a connection failure.
		    if (webResp == null) {
		        throw new ArgumentNullException("WebResponse not received from: " + AwsTimeUrl);
		    }
		    
		    string headers = webResp.Headers.ToString();
		    
		    WriteLineToLog("Server returned headers info: " + headers.Trim());
		    
		    // The header indexer yields null when no Date header is present, and that null is
		    // returned as the timestamp.
		    string awsDateTimeStamp = webResp.Headers["Date"];
		    webResp.Close();
		    
		    WriteLineToLog("Amazon Webservice returned date header: " + awsDateTimeStamp + "...");
		    
		    return awsDateTimeStamp;
		}
		
		private SesResponse SendRequest(EmailMessage emailMessage) {
			string from = GetFromAddressFromEmailMessage(emailMessage);
			string[] recipients = GetRecipientsFromEmailMessage(emailMessage);
			SesResponse emailMessageRes = SendRequest(from,recipients,emailMessage.ToString());
			return emailMessageRes;
		}
		/// <summary>
		/// Joins CcAddresses, CarbonCopyAddresses and BccAddresses in that order, skipping any list
		/// that is null and keeping duplicates. If all three are null the array is empty, and the
		/// send then throws in SendRequest.
		/// </summary>
		private string[] GetRecipientsFromEmailMessage(EmailMessage emailMessage) {
			ArrayList al = new ArrayList();
			if (emailMessage.CcAddresses != null) {
				foreach (string s in emailMessage.CcAddresses) {
					al.Add(s);
				}
			}
			if (emailMessage.CarbonCopyAddresses != null) {
				foreach (string s in emailMessage.CarbonCopyAddresses) {
					al.Add(s);
				}
			}
			if (emailMessage.BccAddresses != null) {
				foreach (string s in emailMessage.BccAddresses) {
					al.Add(s);
				}
			}
			return ((string[])al.ToArray(typeof(string)));
		}
		/// <summary>
		/// ReversePath wins whenever it is non-null, even if it is empty. Otherwise FromAddress is
		/// used.
		/// </summary>
		private string GetFromAddressFromEmailMessage(EmailMessage emailMessage) {
			string from = string.Empty;
			if (emailMessage.ReversePath != null) {
				from = emailMessage.ReversePath;
			}
			else {
				from = emailMessage.FromAddress;
			}
			return from;
		}
		private SesResponse SendRequest(string awsFrom, string[] awsRecipients, string messageText) {
			aspNetEmailInternal.ByteFormatter.IsEmail("awsFrom",awsFrom);
			aspNetEmailInternal.ByteFormatter.IsEmail("messageText",messageText);
			// A non-empty array whose entries are all blank passes this check but produces no
			// Destinations parameters.
			if(awsRecipients == null || awsRecipients.Length == 0) {
				throw new ArgumentNullException("awsRecipients","Cannot send message, no recipients specified.");
			}
			
			NameValueCollection nvc = new NameValueCollection();

			WriteLineToLog("Building Simple Email Service Message");
			nvc.Add("Action","SendRawEmail");
			
			WriteLineToLog("Source/From: " + awsFrom);
			nvc.Add("Source",awsFrom);
			
			// Numbering starts at 1 and advances only for non-empty entries. So {"x", "", "y"}
			// becomes Destinations.member.1=x and Destinations.member.2=y, with no gap.
			int count = 1;
			foreach (string recipient in awsRecipients) {
				if((recipient != null) && (recipient.Length > 0)) {
					string recipientKey = "Destinations.member." + count.ToString();
					WriteLineToLog(recipientKey + ": " + recipient);
					nvc.Add(recipientKey, recipient);
					count++;
				}
			}
			{
				// ASCII encoding turns each non-ASCII character into '?', so 8-bit content
				// survives only if the text is already in 7-bit transfer form. Base64 then lets
				// the bytes travel as a single form value.
				byte[] bytes = ASCIIEncoding.ASCII.GetBytes(messageText);
				{
					string rawMessageData = Convert.ToBase64String(bytes);
					nvc.Add("RawMessage.Data", rawMessageData);
				}
			}
			
			{
				SesResponse sesres = this.SendRequest(nvc,this.SesEndPointUrl,true);
				return sesres;
			}
		}
		private string CreateAmzAuthorizationHeader(string stringToSign) {
			string AWSAuthHeaderSignature = CreateAmzAuthorizationHeaderSignature(stringToSign);
			// Placeholder {1} is skipped, so the "HTTPS" argument passed below never appears in
			// the header.
			string AWSAuthHeader = "AWS3-HTTPS AWSAccessKeyId={0},Algorithm=HmacSHA1,Signature={2}";
			AWSAuthHeader = string.Format(AWSAuthHeader, this.AccessKey, "HTTPS", AWSAuthHeaderSignature);
			return AWSAuthHeader;
		}

		/// <summary>
		/// Computes the base64 HMAC-SHA1 of the ASCII stringToSign, keyed by the ASCII SecretKey.
		/// Writing through a CryptoStream into Stream.Null feeds the hash, and Close finalizes it
		/// so Hash is filled. The 20-byte digest becomes a 28-character base64 string.
		/// </summary>
		private string CreateAmzAuthorizationHeaderSignature(string stringToSign) {
			byte[] bKey = ASCIIEncoding.ASCII.GetBytes(SecretKey);
			byte[] bMessage = ASCIIEncoding.ASCII.GetBytes(stringToSign);
			HMACSHA1 myhmacsha1 = new HMACSHA1(bKey);
			CryptoStream cs = new CryptoStream(Stream.Null, myhmacsha1, CryptoStreamMode.Write);
			cs.Write(bMessage, 0, bMessage.Length);
			cs.Close();
			byte[] hashBytes = myhmacsha1.Hash;
			string sig = Convert.ToBase64String(hashBytes);
			return sig;
		}

		/// <summary>
		/// There are three outcomes. SpecifiedTime with a non-blank DateTimeStamp returns that
		/// value trimmed. SpecifiedTime with a blank stamp converts DateTime.Now to UTC and formats
		/// it with "r", the RFC 1123 pattern ddd, dd MMM yyyy HH:mm:ss GMT. Any other option
		/// fetches the time server's Date header.
		/// </summary>
		private string CreateApplyTimeStampDateTime() {
			if (this.DateTimeOption == AwsDateTimeOption.SpecifiedTime) {
				if ((this.DateTimeStamp == null) || (this.DateTimeStamp.Trim().Length == 0)) {
					DateTime currentDateAndTime = DateTime.Now;
					currentDateAndTime = currentDateAndTime.ToUniversalTime();
					return currentDateAndTime.ToString("r");
				} else {
					return this.DateTimeStamp.Trim();
				}
			} else {
				return this.FetchAwsTime();
			}
		}

		/// <summary>
		/// Does nothing when ParentMessage is null, so an instance built with only keys logs
		/// nothing.
		/// </summary>
		private void WriteLineToLog(string msg) {
			if (this._parentMessage != null) {
				this._parentMessage.WriteLineToLog(msg);
			}
		}
		/// <summary>
		/// Strips the trailing '&amp;' left by the parameter join loop.
		/// </summary>
		private static char[] AWSParameterAndValueSeperatorChars = new char[] { '&' };
		/// <summary>
		/// Encodes the parameters, optionally moves them into the URL, signs the request with a
		/// timestamp, sends it and wraps the reply. It returns null only when a CreateWebRequest
		/// handler cancels; any later failure is stored in SesResponse.Exception instead of being
		/// thrown.
		/// </summary>
		private SesResponse SendRequest(NameValueCollection requestParameters, string requestUrl, bool urlEncodeRequestParameters) {
			string querystring = string.Empty;
			{
				StringBuilder sb = new StringBuilder();

				// Pairs are joined as key=value&. For example, {Action=GetSendQuota} gives
				// "Action=GetSendQuota&", trimmed to "Action=GetSendQuota". When encoding is on,
				// the base64 characters '+', '/' and '=' become %2b, %2f and %3d. A key holding
				// several values yields them comma-joined through the indexer.
				foreach (string key in requestParameters) {
					if (urlEncodeRequestParameters) {
						sb.Append(HttpUtility.UrlEncode(key));
					}
					else {
						sb.Append(key);
					}
					sb.Append("=");
					if (urlEncodeRequestParameters) {
						sb.Append(HttpUtility.UrlEncode(requestParameters[key]));
					}
					else {
						sb.Append(requestParameters[key]);
					}
					sb.Append("&");
				}
				querystring = sb.ToString();
				querystring = querystring.TrimEnd(AWSParameterAndValueSeperatorChars);
			}
			
			if (this.HttpMethod == AwsHttpMethod.GET) {
				if (querystring != null && querystring.Length > 0) {
					// IndexOf greater than 0 means the URL already has a query string, so '&'
					// continues it. An empty querystring adds no separator.
					if (requestUrl.IndexOf("?") > 0) {
						requestUrl += "&";
					} else {
						requestUrl += "?";
					}
				}
				requestUrl += querystring;
			}
			
			{
				string method = HttpMethod.ToString();
			
				bool timeoutSpecified = false;
			
				// The instance Referrer is not consulted here, because this local fallback is
				// null; only a handler-supplied referrer is applied.
				string referrer = null;
			
				CreateWebRequestEventArgs createWebRequestEventArgs = new CreateWebRequestEventArgs(this.TimeOut, method, null, requestUrl, this.UserAgent, timeoutSpecified);
				if (this.CreateWebRequest != null)
				{
					this.OnCreateWebRequest(createWebRequestEventArgs);
					if (createWebRequestEventArgs.Cancel)
					{
						return null;
					}
				}
			
				{
					HttpWebRequest webReq = null;
			
					{
						WebResponse webResp = null;
			
						{
							Stream stream = null;
			
							{
								StreamReader sr = null;
			
								{
									SesResponse res = new SesResponse();
			
									{
										try {
											if ((createWebRequestEventArgs.Url != null) && (createWebRequestEventArgs.Url.Length > 0)) {
												requestUrl = createWebRequestEventArgs.Url;
											}
				
											webReq = (HttpWebRequest)WebRequest.Create(requestUrl);
				
											// The timestamp is fetched once per request, possibly
											// over the network. The same string becomes both the
											// Date header and the signed text, so the two always
											// match.
											string awsTimeStamp = this.CreateApplyTimeStampDateTime();
											string amzAuthorizationHeader = this.CreateAmzAuthorizationHeader(awsTimeStamp);
											try {
												// HttpWebRequest rejects Date through Headers.Add
												// because it is a restricted header, so the
												// non-public AddWithoutValidate is invoked by
												// reflection. A failure here is wrapped and ends up
												// in res.Exception through the outer catch.
												Type webHeaderCollectionType = webReq.Headers.GetType();
												System.Reflection.MethodInfo info = webHeaderCollectionType.GetMethod("AddWithoutValidate", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
												info.Invoke(webReq.Headers, new string[] { "Date", awsTimeStamp });
											} catch (Exception ex) {
												throw new Exception("Could not set Date header. ", ex);
											}
											webReq.Headers.Add("X-Amzn-Authorization", amzAuthorizationHeader);

											if ((createWebRequestEventArgs.Method != null) && (createWebRequestEventArgs.Method.Trim().Length > 0)) {
												webReq.Method = createWebRequestEventArgs.Method;
											} else if ((method != null) && (method.Trim().Length > 0)) {
												webReq.Method = method;
											}
				
											// The case-insensitive compare means a
											// handler-supplied "Post" also gets a form body, with
											// the ASCII querystring written as that body.
											if ((webReq.Method != null) && (webReq.Method.ToLower() == "post")) {
												webReq.ContentType = "application/x-www-form-urlencoded";
												if (querystring != null) {
													byte[] bytes = System.Text.ASCIIEncoding.ASCII.GetBytes(querystring);
													webReq.GetRequestStream().Write(bytes, 0, bytes.Length);
													webReq.GetRequestStream().Close();
												}
											}
				
											// Same timeout precedence as in FetchAwsTime.
											if (createWebRequestEventArgs.TimeOut > -1) {
												webReq.Timeout = createWebRequestEventArgs.TimeOut;
											} else if (this.TimeOut > 0) {
												webReq.Timeout = this.TimeOut;
											}
				
											// proxy support
											if (createWebRequestEventArgs.Proxy != null)
											{
												webReq.Proxy = createWebRequestEventArgs.Proxy;
											}
											else if (this._proxy != null)
											{
												webReq.Proxy = this._proxy;
											}
				
											// Credentials
											if (createWebRequestEventArgs.Credentials != null)
											{
												webReq.Credentials = createWebRequestEventArgs.Credentials;
												WriteLineToLog("Using specified Credentials");
											}
											else if (this._credentials != null)
											{
												webReq.Credentials = this._credentials;
												WriteLineToLog("Using instance specified Credentials");
											}
											else
											{
												WriteLineToLog("No Credentials specified, attempting default credentials");
											}
				
											if (webReq.Credentials != null)
											{
												NetworkCredential credential = webReq.Credentials as NetworkCredential;
												if (credential != null)
												{
													WriteLineToLog(string.Format("Credential UserName {0} Domain {1}", credential.UserName, credential.Domain));
												}
											}
				
											if ((createWebRequestEventArgs.Referrer != null) && (createWebRequestEventArgs.Referrer.Length > 0)) {
												webReq.Referer = createWebRequestEventArgs.Referrer;
											} else if ((referrer != null) && (referrer.Length > 0)) {
												webReq.Referer = referrer;
											}
				
											if (webReq.Referer != null) {
												WriteLineToLog(string.Format("Referrer: {0}", webReq.Referer));
											}
				
											if (createWebRequestEventArgs.UserAgent != null) {
												webReq.UserAgent = createWebRequestEventArgs.UserAgent;
											} else if (this.UserAgent != null) {
												webReq.UserAgent = this.UserAgent;
											}
				
											if (createWebRequestEventArgs.FollowHttpRedirects != timeoutSpecified) {
												webReq.AllowAutoRedirect = createWebRequestEventArgs.FollowHttpRedirects;
											} else {
												webReq.AllowAutoRedirect = timeoutSpecified;
											}
				
											WriteLineToLog("EndpointUrl: " + requestUrl);
				
											if (this.BeforeWebRequest != null) {
												BeforeWebRequestEventArgs beforeWebRequestEventArgs = new BeforeWebRequestEventArgs(webReq);
												OnBeforeWebRequest(beforeWebRequestEventArgs);
											}
				
											// On success the whole response body goes to
											// ResultString, and Exception is not set here.
											webResp = webReq.GetResponse();
											stream = webResp.GetResponseStream();
											sr = new StreamReader(stream);
											res.ResultString = sr.ReadToEnd();
											sr.Close();
											WriteLineToLog("Simple Email Service Response: " + res.ResultString);
											return res;
										} catch (WebException webException) {
											if (webException.Response == null) {
												res.Exception = webException;
												WriteLineToLog("Aws Request Failed with exception: " + webException.ToString());
												return res;
											}
											WriteLineToLog("Headers returned with web exception response: " + webException.Response.Headers.ToString().TrimEnd(new char[0]));
											res.Exception = webException;
											webResp = webException.Response;
											stream = webResp.GetResponseStream();
											sr = new StreamReader(stream);
											res.ErrorString = sr.ReadToEnd();
											WriteLineToLog("Simple Email Service Response: " + res.ErrorString);
											sr.Close();
											return res;
										} catch (Exception ex) {
											res.Exception = ex;
											WriteLineToLog("Aws Request Failed with exception: " + ex.ToString());
											return res;
										}
									}
								}
							}
						}
					}
				}
			}
		}
	}
}
