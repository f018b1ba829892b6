/*
 * Loads HTML from a URL, a local file, a string or a rendered ASP.NET Control into RawHtmlContent.
 * Render then turns that text into RenderedHtmlContent: it strips markup, encodes the text,
 * inserts a base tag and picks a charset, and it can embed or rewrite images, style sheets and
 * anchors. The result is returned as MIME body parts, a full EmailMessage, plain text, or a
 * multipart MHT archive that is built separately from the raw HTML. Every web fetch goes through
 * OpenWebRequest, where the CreateWebRequest and BeforeWebRequest handlers can change or cancel
 * the request. The members share instance state: the raw and rendered HTML, _baseUrl,
 * _urlContentBase, the accumulated response headers and the embedded-object list. A Load method
 * must run before Render, and the To* methods call Render on their own only while no render has
 * finished.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Web.UI;
using aspNetEmailInternal;


namespace aspNetEmail
{
    /// <summary>
    /// HTML Utilities made easy!
    /// Create an Email directly from a mime URL or a file on your hard disk.  
    /// Turn HTML into Plain Text with one method call. 
    /// Download entire Url's and send them as an Email. 
    /// Turn controls into HTML.  
    /// Check if a webpage is alive. 
    /// Parse URL into a collection of resources. 
    /// Pull MetaTags from a URL. 
    /// Pull the page title.
    /// </summary>
    public class HtmlUtility
    {

        //-------------------------------------
        // BEGIN DATAMEMBERS
        //-------------------------------------
        private System.Text.Encoding _charEncoding;
        /// <summary>
        /// Uri that relative links are resolved against. LoadUrl, LoadFile, LoadString, LoadControl
        /// and the UrlContentBase setter assign it, and Reset starts it at a fixed default Uri, so
        /// it is non-null right after construction. DownloadBytes also uses it as the referrer.
        /// </summary>
        private System.Uri _baseUrl;
        /// <summary>
        /// Encoding chosen by ToMHTString from the detected charset name, falling back to
        /// _charEncoding when that name cannot be resolved. ToMHTFile writes with it when no
        /// encoding is passed.
        /// </summary>
        private System.Text.Encoding _encoding;
        internal LinkedResource[] pendingSheets;
        /// <summary>
        /// Set to true only at the end of RenderCore and cleared only by Reset. While it is false,
        /// ToHtmlPart, ToPlainTextPart, ToPlainText and the ToEmailMessage overloads call Render
        /// first. After one render they reuse RenderedHtmlContent even if new content has been
        /// loaded since.
        /// </summary>
        private bool _htmlBodyParsed;
        /// <summary>
        /// Collects the trimmed header block of each page LoadUrl downloads, with CRLF after each
        /// block. RenderCore reads a charset from it when neither CharSet nor a meta tag supplies
        /// one. Only Reset empties it.
        /// </summary>
        private StringBuilder _respHeader;
        internal LinkedResource[] pendingImages;
        /// <summary>
        /// List of EmbeddedObject instances built by ReplaceImages. It stays null until
        /// ClearEmbeddedImages or SetHtmlControlAttributes creates it, which is why EmbeddedImages
        /// can return null. It persists across renders until ClearEmbeddedImages or Reset.
        /// </summary>
        private System.Collections.ArrayList _binaryResources;

        #region "Properties"


        /// <summary>
        /// When true, ReplaceImages creates an embedded object even for an image whose download
        /// returned no bytes. Otherwise such an image is only rewritten (absolute-URL mode) or
        /// logged.
        /// </summary>
        private bool _allowEmptyEmbeddedImages = false;
        public bool AllowEmptyEmbeddedImages
        {
            get
            {
                return _allowEmptyEmbeddedImages;
            }
            set
            {
                _allowEmptyEmbeddedImages = value;
            }
        }

        /// <summary>
        /// Gates local file access. DownloadEmbeddedObject and LoadUrl throw when it is off,
        /// ImportCss returns false, and DownloadResources logs and leaves the content empty.
        /// LoadFile and LoadString do not consult it.
        /// </summary>
        private bool _allowFileScheme = false;
		public bool AllowFileScheme
		{
			get
			{
				return _allowFileScheme;
			}
			set
			{
				_allowFileScheme = value;
			}
		}


		/// <summary>
		/// Fallback credentials for each request, used when no CreateWebRequest handler sets
		/// credentials on its event args.
		/// </summary>
		private ICredentials _credentials = null;
		public ICredentials Credentials
		{
			get
			{
				return _credentials;
			}
			set
			{
				_credentials = value;
			}
		}

        /// <summary>
        /// Content location copied onto the HTML part by ToHtmlPart. LoadUrl sets it to the final
        /// response Uri. LoadFile sets it to any non-null baseUrl, even a blank one.
        /// </summary>
        private string email_content_location;
		public string ContentLocation
		{
			get
			{
				return email_content_location;
			}
			set
			{
				email_content_location = value;
			}
		}

		/// <summary>
		/// Cookie container shared by every request from this instance, so cookies set by one
		/// response are sent on later requests. Reset replaces it with a new empty container.
		/// </summary>
		CookieContainer _cookies = null;
		public CookieContainer Cookies
		{
			get
			{
				return _cookies;
			}
			set
			{
				_cookies = value;
			}
		}

		/// <summary>
		/// Backs ResolveHrefs. When true, RenderCore runs the tag pass even when no image or CSS
		/// option is set, and ResolveAnchors makes relative anchor hrefs absolute.
		/// </summary>
		private bool _followFrameLinks = false;
		public bool ResolveHrefs
		{
			get
			{
				return _followFrameLinks;
			}
			set
			{
				_followFrameLinks = value;
			}
		}

		/// <summary>
		/// Proxy used when a CreateWebRequest handler does not supply one on the event args.
		/// </summary>
		private IWebProxy _proxy = null;
		public IWebProxy Proxy
		{
			get
			{
				return _proxy;
			}
			set
			{
				_proxy = value;
			}
		}

        private string _charSet;
		public string CharSet
		{
			get
			{
				return _charSet;
			}
			set
			{
                _charSet = value;
                // A null or blank name falls back to UTF-8. Any other name goes to
                // Encoding.GetEncoding, which throws ArgumentException for names it does not know;
                // the EmailMessage constructor overload swallows that exception.
                if ((value == null) || (value.Trim().Length == 0))
                {
                    _charEncoding = Encoding.UTF8;
                }
                else
                {
                    _charEncoding = Encoding.GetEncoding(value);
                }
			}
		}  

		/// <summary>
		/// EmbedLinkedSheets downloads linked and imported sheets and inlines them as style
		/// elements. ConvertToAbsoluteUrl only rewrites their URLs. None leaves CSS references
		/// untouched.
		/// </summary>
		private CssOption _cssOption = CssOption.None;
		public CssOption CssOption
		{
			get
			{
				return _cssOption;
			}
			set
			{
				_cssOption = value;
			}
		}     

		/// <summary>
		/// Option used by the parameterless Render. A value other than None also makes that Render
		/// add the embedded objects to ParentMessage.
		/// </summary>
		private EmbedImageOption _embedImageOption = EmbedImageOption.None;

		public EmbedImageOption EmbedImageOption
		{
			get
			{
				return _embedImageOption;
			}
			set
			{
				_embedImageOption = value;
			}
		} 
    
		public EmbeddedObject[] EmbeddedImages
		{
			get
			{
				// The distinction matters to callers: null means no image pass has run and
				// ClearEmbeddedImages has not been called. An empty array means the list exists
				// but holds nothing.
				if (_binaryResources == null)
				{
					return null;
				}
				else if (_binaryResources.Count == 0)
				{
					return new EmbeddedObject[0];
				}
				else
				{
					return (EmbeddedObject[]) _binaryResources.ToArray(typeof(EmbeddedObject));
				}
			}
		}

		/// <summary>
		/// RenderCore passes the body to ByteFormatter.HtmlEncode with this option unless it is
		/// None.
		/// </summary>
		HtmlEncodeOption _htmlEncodeOption = HtmlEncodeOption.NamedCodes;
		public HtmlEncodeOption HtmlEncodeOption
		{
			get
			{
				return _htmlEncodeOption;
			}
			set
			{
				_htmlEncodeOption = value;
			}
		}

		HtmlFormUtility _htmlFormUtility = null;
		private HtmlFormUtility FormUtility
		{
			get
			{
				return _htmlFormUtility;
			}
			set
			{
				_htmlFormUtility = value;
			}
		}


		/// <summary>
		/// Default removal set; Reset restores the same flags. RenderCore adds Scripts back on
		/// every render unless OverrideScriptRemoval is true, so clearing only that flag here has
		/// no lasting effect.
		/// </summary>
		HtmlRemovalOptions _htmlRemovalOptions = HtmlRemovalOptions.Scripts |
			HtmlRemovalOptions.AppletTag |
			HtmlRemovalOptions.ParamTag |
			HtmlRemovalOptions.EmbedTag |
			HtmlRemovalOptions.ObjectTag |
			HtmlRemovalOptions.ViewState |
			HtmlRemovalOptions.NoScriptTag;
		public HtmlRemovalOptions HtmlRemovalOptions
		{
			get
			{
				return _htmlRemovalOptions;
			}
			set
			{
				_htmlRemovalOptions = value;
			}
		}     

		/// <summary>
		/// When true, a 404 makes OpenWebRequest close the response and return null instead of
		/// reporting through OnException. Callers treat the null as a failed download.
		/// </summary>
		private bool _ignore404 = false;
		public bool Ignore404
		{
			get
			{
				return _ignore404;
			}
			set
			{
				_ignore404 = value;
			}
		}

		/// <summary>
		/// When true, a 500 response is not reported through OnException. Ignore500Content then
		/// decides whether OpenWebRequest returns null or the error response itself.
		/// </summary>
		private bool _ignore500 = false;
		public bool Ignore500
		{
			get
			{
				return _ignore500;
			}
			set
			{
				_ignore500 = value;
			}
		}

		/// <summary>
		/// With Ignore500 on and this false, the 500 response is returned as if it succeeded. Its
		/// error page is then read as content, and IsAlive reports the URL as alive.
		/// </summary>
		private bool _ignore500Content = true;
		public bool Ignore500Content
		{
			get
			{
				return _ignore500Content;
			}
			set
			{
				_ignore500Content = value;
			}
		}       

		/// <summary>
		/// Default for HttpWebRequest.AllowAutoRedirect on requests made through OpenUrl. When it
		/// is on, LoadUrl resolves links against the final address after redirects.
		/// </summary>
		private bool _followHttpEquivRedirects = true;
		public bool FollowHttpRedirects
		{
			get
			{
				return _followHttpEquivRedirects;
			}
			set
			{
				_followHttpEquivRedirects = value;
			}
		}

		/// <summary>
		/// When true, LoadUrl and the web ServerFile overload follow a Refresh meta tag to the page
		/// it names, and that page's content replaces the first.
		/// </summary>
		private bool _followMetaTagRedirects = false;
		public bool FollowMetaTagRedirects
		{
			get
			{
				return _followMetaTagRedirects;
			}
			set
			{
				_followMetaTagRedirects = value;
			}
		}

		/// <summary>
		/// When true, RenderCore stops forcing the Scripts flag into HtmlRemovalOptions, so script
		/// handling follows whatever flags are set.
		/// </summary>
		private bool _overrideScriptRemoval = false;
		public bool OverrideScriptRemoval
		{
			get
			{
				return _overrideScriptRemoval;
			}
			set
			{
				_overrideScriptRemoval = value;
			}
		}

		/// <summary>
		/// Receives log lines, errors, UrlContentBase and the embedded objects. When it is null,
		/// LogLine discards messages and OnException throws instead of delegating.
		/// </summary>
		EmailMessage email_parent_message = null;
		public EmailMessage ParentMessage
		{
			get
			{
				return email_parent_message;
			}
			set
			{
				email_parent_message = value;
			}
		}

		/// <summary>
		/// Referrer for IsAlive and LoadUrl requests. DownloadBytes uses it only when no referrer
		/// is passed and _baseUrl is null.
		/// </summary>
		private string _referrer;
		public string Referrer
		{
			get
			{
				return _referrer;
			}
			set
			{
				_referrer = value;
			}
		}

        /// <summary>
        /// Input to Render and ToMHTString. The Load methods replace it or append to it, and
        /// ImportCss inserts a style element into it.
        /// </summary>
        private string email_raw_html;
		public string RawHtmlContent
		{
			get
			{
				return email_raw_html;
			}
			set
			{
				email_raw_html = value;
			}
		}

        /// <summary>
        /// Output of RenderCore. It stays null after Reset until a render finds non-empty raw HTML.
        /// </summary>
        private string email_rendered_html;
		public string RenderedHtmlContent
		{
			get
			{
				return email_rendered_html;
			}
			set
			{
				email_rendered_html = value;
			}
		}


        /// <summary>
        /// When true, RenderCore inserts a base tag built from _baseUrl, so relative links in the
        /// rendered HTML still resolve in a mail client.
        /// </summary>
        private bool _setHtmlBaseTag = true;
		public bool SetHtmlBaseTag
		{
			get
			{
				return _setHtmlBaseTag;
			}
			set
			{
				_setHtmlBaseTag = value;
			}
		}

        /// <summary>
        /// When true, the Load methods copy the content base onto ParentMessage, and ToHtmlPart
        /// copies it onto the HTML part.
        /// </summary>
        private bool _setUrlContentBase = true;
		public bool SetUrlContentBase
		{
			get
			{
				return _setUrlContentBase;
			}
			set
			{
				_setUrlContentBase = value;
			}
		}

		/// <summary>
		/// When set, all four events are raised through its BeginInvoke. BeginInvoke does not wait
		/// for the handler, so values a handler writes to the event args are not guaranteed to be
		/// set when the firing code reads them.
		/// </summary>
		private ISynchronizeInvoke _synchronizingObject;
		public ISynchronizeInvoke SynchronizingObject
		{
			get
			{
				return _synchronizingObject;
			}
			set
			{
				_synchronizingObject = value;
			}
		}
   
		/// <summary>
		/// Request timeout in milliseconds. OpenWebRequest uses it when the CreateWebRequest args
		/// carry a negative timeout and this value is positive.
		/// </summary>
		private int _timeOut = 30000; //30 seconds
		public int TimeOut
		{
			get
			{
				return _timeOut;
			}
			set
			{
				_timeOut = value;
			}
		}

		private string _urlContentBase;
		public string UrlContentBase
		{
			get
			{
				return _urlContentBase;
			}

			set
			{
				_urlContentBase = value;
				// Setting the property also moves _baseUrl. A null value throws
				// ArgumentNullException and a relative string throws UriFormatException.
				// LoadControl, LoadFile and LoadString keep a value set here because they fill
				// _urlContentBase only while it is null; LoadUrl overwrites it.
				_baseUrl = new System.Uri(value);
			}
		}

		/// <summary>
		/// Sent as the User-Agent header unless a handler supplies one. When it is missing and a
		/// server answers 500, the reported error gets an extra hint.
		/// </summary>
		private string _userAgent;
		public string UserAgent
		{
			get
			{
				return _userAgent;
			}
			set
			{
				_userAgent = value;
			}
		}     
        #endregion

        #region "Public Events"

        [field: NonSerialized()]
		public event CreateEmbeddedObjectEventHandler CreateEmbeddedObject;
		protected virtual void OnCreateEmbeddedObject(CreateEmbeddedObjectEventArgs e)
		{
			if (CreateEmbeddedObject != null)
			{
                // Without a synchronizing object the handler runs inline, so any Cancel, Url or
                // other values it sets are visible as soon as the call returns.
                if (_synchronizingObject != null)
				{
					_synchronizingObject.BeginInvoke(CreateEmbeddedObject, new object[]{e});
				}
				else
				{
					CreateEmbeddedObject(this, e);
				}
			}
		}
    
        [field: NonSerialized()]
		public event BeforeWebRequestEventHandler BeforeWebRequest;
		protected virtual void OnBeforeWebRequest(BeforeWebRequestEventArgs e)
		{
			if (BeforeWebRequest != null)
			{
                if (_synchronizingObject != null)
				{
					_synchronizingObject.BeginInvoke(BeforeWebRequest, new object[]{e});
				}
				else
				{
					BeforeWebRequest(this, e);
				}
			}
		}
    
        [field: NonSerialized()]
		public event CreateWebRequestEventHandler CreateWebRequest;
		protected virtual void OnCreateWebRequest(CreateWebRequestEventArgs e)
		{
			if (CreateWebRequest != null)
			{
                if (_synchronizingObject != null)
				{
					_synchronizingObject.BeginInvoke(CreateWebRequest, new object[]{e});
				}
				else
				{
					CreateWebRequest(this, e);
				}
			}
		}
    
        [field: NonSerialized()]
        public event ParseHtmlTagEventHandler ParseHtmlTag;
		protected virtual void OnParseHtmlTag(ParseHtmlTagEventArgs e)
		{
			if (ParseHtmlTag != null)
			{
                if (_synchronizingObject != null)
				{
					_synchronizingObject.BeginInvoke(ParseHtmlTag, new object[]{e});
				}
				else
				{
					ParseHtmlTag(this, e);
				}
			}
		}

        #endregion


		//-------------------
		// BEGIN CONSTRUCTORS
		//-------------------
		public HtmlUtility()
		{
            // Reset assigns every default before the instance is used, including the shared cookie
            // container and the default _baseUrl.
            Bootstrapper.Initialize(ref EmailMessage.SharedMimeHelper);
            email_parent_message = null;
            Reset();
		}
        public HtmlUtility(EmailMessage emailMessage)
            : this()
        {
            email_parent_message = emailMessage;
            // A null CharSet on the message throws NullReferenceException here, and an unknown
            // name throws from the CharSet setter. Both are swallowed, leaving the UTF-8 default.
            // The value "x-none" is skipped on purpose, as the condition shows.
            try
            {
                if (emailMessage.CharSet.ToLower(CultureInfo.CurrentCulture) != "x-none")
                {
                    CharSet = emailMessage.CharSet;
                }
            }
            catch
            {
            }
        }
		//-------------------
		// END CONSTRUCTORS
		//-------------------

        /// <summary>
        /// Removes all Embedded Objects from the HtmlUtilotiy.EmbeddedImages collection
        /// </summary>
        public void ClearEmbeddedImages()
		{
			// Replaces the list rather than clearing it, so EmbeddedImages afterwards returns an
			// empty array instead of null.
			_binaryResources = new System.Collections.ArrayList();
		}

        /// <summary>
        /// Downloads a web stream into an object
        /// </summary>
        /// <param name="filePathOrUrl">Valid Url or file path</param>
        /// <returns>EmbeddedObject</returns>
        public EmbeddedObject DownloadEmbeddedObject(string filePathOrUrl)
		{
			EmbeddedObject oRetEmbed = null;

			if ((filePathOrUrl == null) || (filePathOrUrl.Length == 0))
			{
                // With a ParentMessage the error is handed to it and null is returned. Without one
                // OnException throws, so the return is not reached.
                OnException(string.Empty, new EmailException("DownloadEmbeddedObject requires a valid web or file path"));
				oRetEmbed = null;
				return oRetEmbed;
			}

			if (filePathOrUrl.ToLower().StartsWith("www."))
			{
				filePathOrUrl = "http://" + filePathOrUrl;
			}

			oRetEmbed = new EmbeddedObject();

			if (filePathOrUrl.ToLower(CultureInfo.CurrentCulture).StartsWith("http://") || filePathOrUrl.ToLower(CultureInfo.CurrentCulture).StartsWith(StringDecoder.Decode("ᓑᓝᓝᓙᓜᒣᒘᒘ")))
			{
				//Internet Protocol
                try
                {
                    string dataType = null;

                    // DownloadBytes replaces the Referrer argument with _baseUrl whenever _baseUrl
                    // is set, which it is after Reset. A failed request yields an empty byte
                    // array, not an exception.
                    byte[] bytes = HttpData(filePathOrUrl, Referrer, out dataType);
                    oRetEmbed.ContentLocation = filePathOrUrl;
                    oRetEmbed.Load(bytes, dataType);
                    System.Uri uri = new System.Uri(filePathOrUrl);
                    string filePath = uri.AbsolutePath;
                    if (filePath.IndexOf(@"/") > -1 && filePath.Length > 1)
                    {
                        filePath = filePath.Substring(filePath.LastIndexOf(@"/") + 1);
                    }

                    oRetEmbed.Name = filePath;
                }
                catch (Exception ex)
                {
                    OnException("Failed to download embedded object at: " + filePathOrUrl + ".", ex);
                }

            }
			else
			{
				//Local File
				if (!AllowFileScheme)
				{
					// Unlike the download errors below, this is thrown directly and is not passed
					// to a ParentMessage.
					throw new EmailException("AllowFileScheme is off and cannot download content from " + System.Environment.NewLine + "\t" + filePathOrUrl);
                }
                try
                {
                    oRetEmbed = EmbeddedObject.ParseFile("MultiPart", filePathOrUrl);
                }
                catch (System.IO.FileNotFoundException ex)
                {
                    OnException("File not found: " + filePathOrUrl, ex);
                }
                catch (Exception ex)
                {
                    OnException("Failed to download embedded object at: " + filePathOrUrl + ".", ex);
                }
            }

			// Clears any content id set while loading, so the object carries none until the caller
			// or the message assigns one.
			oRetEmbed.ContentID = null;
            return oRetEmbed;
		}

        /// <summary>
        /// Pulls the text inside the <title></title> tag from the rawHtml
        /// </summary>
        /// <returns>String value inside <title></title> tag</returns>
        public string HtmlTitle()
		{
			return HtmlTitle(email_raw_html);
		}

        /// <summary>
        /// Gets the text inside the html title tag (ex <title>HtmlTitle</title>) from inputted html string.
        /// </summary>
        /// <param name="html">String value.</param>
        /// <returns>String value inside <title></title> tag</returns>
        public string HtmlTitle(string html)
		{
			// will match: <title>Title</title>
            if ((html == null) || (html.Trim().Length == 0))
			{
				return string.Empty;
			}

			// Only the first match is used, and its "title" group is returned as captured, without
			// trimming or decoding.
			Match textMatch = MailPatterns.TitleMatcher.Match(html);

			if (textMatch.Success)
			{
				return textMatch.Groups["title"].Value;
			}
			else
			{
				return string.Empty;
			}
		}

        /// <summary>
        /// Gets the string contents of a meta tag by the Name property
        /// </summary>
        /// <param name="name">The meta tag Name value to look for</param>
        /// <example>
        /// myHtmlUtility.MetaTag("keywords")
        /// </example>
        /// <returns>If found, returns the Content property of the meta tag, if not returns string.empty</returns>
        public string MetaTag(string name)
		{
			return MetaTag(name, email_raw_html);
		}

        /// <summary>
        /// Gets the string contents of a meta tag by the Name property
        /// </summary>
        /// <param name="name">The meta tag Name value to look for.</param>
        /// <param name="html">Html strip to look in.</param>
        /// <example>
        /// myHtmlUtility.MetaTag("keywords", "html to search...")
        /// </example>
        /// <returns>If found, returns the Content property of the meta tag, if not returns string.empty</returns>
        public string MetaTag(string name, string html)
		{
			if ((name == null) || (name.Trim().Length == 0))
			{
				return string.Empty;
			}

			if ((html == null) || (html.Trim().Length == 0))
			{
				return string.Empty;
			}

			string matchName = string.Empty;
			string matchValue = string.Empty;
			bool success = false;

			// Meta tags are checked in document order, and the first whose name matches wins.
			foreach (Match metaMatch in MailPatterns.MetaTagMatcher.Matches(html))
			{
				matchName = string.Empty;
				matchValue = string.Empty;

				// Captures of the first decoded group are compared with "name", "http-equiv" and
				// "content". The capture at the same index in the second decoded group supplies
				// that attribute's value, so both groups must capture in step.
				for (int i = 0; i < metaMatch.Groups[StringDecoder.Decode("ᓊᓝᓝᒷᓊᓖᓎ")].Captures.Count; i++)
				{
					string pAttrib = metaMatch.Groups[StringDecoder.Decode("ᓊᓝᓝᒷᓊᓖᓎ")].Captures[i].Value.Trim().ToLower(CultureInfo.CurrentCulture);
					if ((pAttrib == "name") || (pAttrib == "http-equiv"))
					{
						matchName = metaMatch.Groups[StringDecoder.Decode("ᓊᓝᓝᒿᓊᓕᓞᓎ")].Captures[i].Value;
					}
					else if (pAttrib == "content")
					{
						matchValue = metaMatch.Groups[StringDecoder.Decode("ᓊᓝᓝᒿᓊᓕᓞᓎ")].Captures[i].Value;
					}
				}

				// Quotes are trimmed before comparing. For example, MetaTag("keywords") on <meta
				// name="Keywords" content="a,b"> matches case-insensitively and returns a,b.
				matchName = ByteFormatter.TrimQuotes(matchName);
				matchValue = ByteFormatter.TrimQuotes(matchValue);

				if (matchName.ToLower(CultureInfo.CurrentCulture) == name.ToLower(CultureInfo.CurrentCulture))
				{
					success = true;
					break;
				}
			}

			// A tag that matched the name but had no content attribute still counts as found, and
			// returns an empty string.
			if (! success )
			{
				matchValue = string.Empty;
			}

			return matchValue;
        }

        /// <summary>
        /// Imports CSS from the web or file, and appends the CSS to the top of the RawHtmlContent property.
        /// </summary>
        /// <param name="cssUrl">Url location of CSS to import</param>
        /// <returns>Boolean whether it was successful in importing the CSS or not.</returns>
        public bool ImportCss(string cssUrl)
		{

			if ((cssUrl == null) || (cssUrl.Trim().Length == 0))
			{
				// A blank argument throws instead of returning false, unlike the failure cases
				// below.
				throw new System.ArgumentNullException("cssUrl", "cssUrl must be passed to method.");
			}

			bool success = true;

			if (cssUrl.ToLower().StartsWith("www."))
			{
				cssUrl = "http://" + cssUrl;
			}

			// Used only as the referrer for the download. The CSS URL itself is not resolved
			// against it, so a relative cssUrl is read as a local file.
			System.Uri baseUri = _baseUrl;
            if (baseUri == null)
            {
                baseUri = new System.Uri(@"http://www.mailcomponent.example/Default.aspx");
            }

			string cssContent = string.Empty;

			if (cssUrl.ToLower(CultureInfo.CurrentCulture).StartsWith("http://") || cssUrl.ToLower(CultureInfo.CurrentCulture).StartsWith(StringDecoder.Decode("ᓑᓝᓝᓙᓜᒣᒘᒘ")))
			{
                try
                {
                    // The web ServerFile overload follows Refresh meta redirects when that option
                    // is on. Without a ParentMessage, a request error is thrown by OnException and
                    // caught below. With one, ServerFile returns an empty string and the check
                    // further down returns false.
                    cssContent = ServerFile(cssUrl, baseUri.ToString());
                }
                catch (Exception ex)
                {
                    LogLine("Failed to download css compontent: " + System.Environment.NewLine + "cssUrl: " + cssUrl + ", baseUri: " + baseUri.ToString() + System.Environment.NewLine);

                    LogLine(ex.ToString());
                    success = false;
                    return success;
                }
			}
			else
			{
				if (!_allowFileScheme)
				{
					LogLine("AllowFileScheme is off and cannot download content from " + cssUrl + "\r\n");
					return false;
				}
				// The local read has no try block, so a missing file propagates as an IO exception
				// to the caller.
				cssContent = ServerFile(cssUrl);
			}

			if (cssContent == null)
			{
				return false;
			}

			if (cssContent.Trim().Length == 0)
			{
				return false;
			}

			// The CSS has already been downloaded at this point, so a call with no raw HTML still
			// costs the request before returning false.
			if (email_raw_html == null)
			{
				return false;
			}

			if (email_raw_html.Trim().Length == 0)
			{
				return false;
			}

			// Same wrapper that EmbedStyleSheets uses when it inlines linked sheets.
			string pFormat = "<style type=\"text/css\" id=\"ImportedStyleSheet\">{0}</style>";
			cssContent = string.Format(pFormat, cssContent);

			Match headMatch = MailPatterns.HeadTagMatcher.Match(email_raw_html);

			// Without a head match the style element is placed before all the raw HTML. Otherwise
			// it goes immediately before the matched text; String.Replace inserts it before every
			// identical occurrence of that text.
			if ((headMatch == null) || (headMatch.Value == null) || (headMatch.Value.Trim().Length == 0))
			{
				email_raw_html = cssContent + email_raw_html;
			}
			else
			{
				email_raw_html = email_raw_html.Replace(headMatch.Value, cssContent + headMatch.Value);
			}

			return success;
		}

        /// <summary>
        /// Checks whether a url answers a HEAD request.
        /// </summary>
        /// <param name="url">Url of the location to be checked</param>
        /// <returns>Boolean value whether the URL is alive and well or not.</returns>
        public bool IsAlive(string url)
		{
			if ((url == null) || (url.Trim().Length == 0))
			{
                throw new System.ArgumentNullException("url", "IsAlive requires a URL.");
			}

			url = url.Trim();
            if (url.ToLower().StartsWith("www"))
			{
				url = "http://" + url;
			}

			bool success = true;

			WebResponse resp = null;

			try
			{
				// A HEAD request through OpenUrl. Null means a handler cancelled it, a 404 or 500
				// was ignored, or an error was handed to ParentMessage. Without a ParentMessage
				// the error is thrown and caught below, so both paths give false.
				resp = OpenUrl(url, _referrer, "HEAD");
                if (resp == null) 
                {
                    return false;
                }
                resp.Close();
				success = true;
			}
			catch
			{
				success = false;
				try
				{
					if (resp != null)
					{
						resp.Close();
					}
				}
				catch
				{
				}
			}

			return success;

		}

        /// <summary>
        /// Loads HTML content from the passed Control.
        /// </summary>
        /// <param name="control">The control to pull html from.</param>
        public void LoadControl(Control control)
		{
			LoadControl(control, null);
		}

        /// <summary>
        /// Loads HTML content from the passed Control.
        /// </summary>
        /// <param name="control">The control to pull html from.</param>
        /// <param name="baseUrl">The URL the html came from.  This is used for content links.</param>
        public void LoadControl(Control control, string baseUrl)
		{
			LoadControl(control, baseUrl, false);
		}

        /// <summary>
        /// Loads HTML content from the passed Control.
        /// </summary>
        /// <param name="control">The control to pull html from.</param>
        /// <param name="baseUrl">The URL the html came from.  This is used for content links.</param>
        /// <param name="append">Whether to append the control to the RawHtmlContent</param>
        public void LoadControl(Control control, string baseUrl, bool append)
		{
            // The base Uri changes only when one is passed. Otherwise links resolve against
            // whatever _baseUrl already holds.
            if (baseUrl != null && baseUrl.Length > 0)
            {
                _baseUrl = new System.Uri(baseUrl);
            }

            // A null control leaves the raw HTML unchanged, but the content base is still filled
            // and pushed to ParentMessage below.
            if (control != null)
            {
                if (append)
                {
                    email_raw_html += ByteFormatter.ContentLoader.RenderControl(control);
                }
                else
                {
                    email_raw_html = ByteFormatter.ContentLoader.RenderControl(control);
                }
	        }

            // Set only while null, so a value from the UrlContentBase setter or an earlier load is
            // kept until Reset.
            if (_urlContentBase == null)
            {
                _urlContentBase = ByteFormatter.ContentLoader.BaseUrl(_baseUrl);
            }

            if (_setUrlContentBase && email_parent_message != null)
            {
                email_parent_message.UrlContentBase = _urlContentBase;
            }
		}

        /// <summary>
        /// Loads the content from a url.  Sets the UrlContentBase and RawHtmlContent properties.
        /// </summary>
        /// <param name="url">The Url to load HTML source content from.</param>
        public void LoadUrl(string url)
		{
			LoadUrl(url, false);
		}

        /// <summary>
        /// Loads the content from a url.  Sets the UrlContentBase and RawHtmlContent properties.
        /// </summary>
        /// <param name="url">The Url to load HTML source content from.</param>
        public void LoadUrl(string url, bool append)
		{
			// Each public call starts a new list of visited URLs, so loop detection covers one
			// redirect chain only.
			LoadUrl(url, append, new StringCollection());
		}

        private void LoadUrl(string url, bool append, StringCollection visitedUrls)
		{
			// Blank input returns without loading, logging or changing any state.
			if ((url == null) || (url.Trim().Length == 0))
			{
				return;
			}

			if (url.ToLower(CultureInfo.CurrentCulture).StartsWith("www."))
			{
				url = "http://" + url;
			}
			LogLine("  Downloading URL '" + url + "'");

			StreamReader reader = null;

            // The file branch needs AllowFileScheme. Backslashes become forward slashes,
            // LocalFilePath turns the URL into a path, and the file is read with _charEncoding.
            if (url.ToLower(CultureInfo.CurrentCulture).StartsWith("file:///"))
            {
                if (!_allowFileScheme)
                {
                    throw new EmailException("AllowFileScheme is false, but the url scheme is 'file:///'.  Enable AllowFileScheme to use content from the file:/// scheme.");
                }
                url = url.Replace(@"\", @"/");
                string file = ByteFormatter.ContentLoader.LocalFilePath(url);
                reader = new StreamReader(file, _charEncoding);
                file = System.IO.Path.GetFullPath(file);
                _baseUrl = new System.Uri(url);
            }
            else
            {
                // Without a ParentMessage, request errors are thrown from OpenWebRequest. Null
                // therefore means a cancel, an ignored 404 or 500, or an error already handed to
                // ParentMessage, and the raw HTML is left as it was.
                WebResponse resp = OpenUrl(url, _referrer);

                if ((resp == null))
                {
                    LogLine("  FAILED, invalid url: " + url + "\r\n");
                    return;
                }
                else
                {
                    LogLine("  Response Headers:");

                    string headerString = resp.Headers.ToString();

                    LogLine(StringDecoder.Decode("ᓄᒱᓎᓊᓍᓎᓛᓜᓆᑶᑳ") + headerString + StringDecoder.Decode("ᑶᑳᓄᒘᒱᓎᓊᓍᓎᓛᓜᓆᑶᑳ"));

                    // Each page's headers are appended rather than replacing earlier ones;
                    // RenderCore later parses this text for a charset.
                    _respHeader.Append(headerString.Trim());
                    _respHeader.Append("\r\n");

                    // ResponseUri is the address after any HTTP redirects, so relative links
                    // resolve against where the page actually came from.
                    _baseUrl = resp.ResponseUri;

                    if ((_baseUrl != null))
                    {
                        LogLine("  Response URI: " + _baseUrl.ToString() + "\r\n");
                        email_content_location = _baseUrl.ToString();
                    }

                    System.Text.Encoding curEncoding = _charEncoding;
                    // A charset in the Content-Type header overrides _charEncoding for this read
                    // only. A name that GetEncoding rejects falls back to _charEncoding.
                    string curCharSetStr = EncodingFromHeaders(headerString);
                    if ((curCharSetStr != null))
                    {
                        try
                        {
                            curEncoding = System.Text.Encoding.GetEncoding(curCharSetStr);
                        }
                        catch
                        {
                            curEncoding = _charEncoding;
                        }
                    }

                    reader = new StreamReader(resp.GetResponseStream(), curEncoding);
                }
            }

            // Unlike the other loaders, LoadUrl overwrites the content base every time, even when
            // UrlContentBase was set beforehand.
            _urlContentBase = ByteFormatter.ContentLoader.BaseUrl(_baseUrl);

			if ((_setUrlContentBase && email_parent_message != null))
			{
				email_parent_message.UrlContentBase = _urlContentBase;
			}

			// The read happens after the content base has been pushed to ParentMessage. A failure
			// while reading therefore leaves the message with the new base but no new HTML.
			if (append)
			{
				email_raw_html += reader.ReadToEnd();
			}
			else
			{
				email_raw_html = reader.ReadToEnd();
			}

			LogLine("  Succeeded reading url '" + url + "'");

			try
			{
				reader.Close();
			}
			catch
			{
			}

			LogLine("  Looking for Meta Tag Redirect...");

			if (_followMetaTagRedirects)
			{
				// The current page is recorded before the redirect is looked up, so a page that
				// refreshes to itself is detected. MetaTagUrlRedirect returns an absolute URL, or
				// the raw value when it resolves back to this page.
				visitedUrls.Add(_baseUrl.ToString());
				string newUrl = MetaTagUrlRedirect(email_raw_html, _baseUrl);

				// A redirect to a page already loaded in this chain is not followed.
				if (newUrl.Length > 0 && !visitedUrls.Contains(new System.Uri(_baseUrl, newUrl).ToString()))
				{
					LogLine("  ...Found one! redirecting to " + newUrl + "\r\n");
					// The recursive call passes append false, so the redirected page replaces the
					// content even when the caller asked to append. For a loop A to B to A: A is
					// recorded, B loads and is recorded, and B's target A is already visited, so
					// loading stops.
					LoadUrl(newUrl, false, visitedUrls);
				}
				else
				{
					LogLine("  ...Not found, continuing");
				}
			}
			LogLine("  ...Html loading complete");
            
        }

        /// <summary>
        /// Loads content from a text file path.
        /// </summary>
        /// <param name="path">Path to the text file where the html content resides.</param>
        public void LoadFile(string path)
		{
			LoadFile(path, null);
		}

        /// <summary>
        /// Loads content from a text file path.
        /// </summary>
        /// <param name="path">Path to the text file where the html content resides.</param>
        /// <param name="baseUrl">The base context of this file in case the file has content links.</param>
        public void LoadFile(string path, string baseUrl)
		{
			LoadFile(path, baseUrl, false);
		}

        /// <summary>
        /// Loads content from a text file path.
        /// </summary>
        /// <param name="path">Path to the text file where the html content resides.</param>
        /// <param name="baseUrl">The base context of this file in case the file has content links.</param>
        /// <param name="append">Append the file content to include RawHtmlContent.</param>
        public void LoadFile(string path, string baseUrl, bool append)
		{
			if ((path == null) || (path.Length == 0))
			{
				throw new System.ArgumentNullException("path", "LoadFile requires a path");
			}
            // A relative path is resolved against the process's current directory. The reader
            // below throws when the file is missing.
            path = System.IO.Path.GetFullPath(path);
            StreamReader reader = new StreamReader(path, _charEncoding);

			if (append)
			{
				email_raw_html += reader.ReadToEnd();
			}
			else
			{
				email_raw_html = reader.ReadToEnd();
			}

			reader.Close();

			if (!path.StartsWith("file://"))
			{
				path = "file:///" + path;
			}


			// A supplied baseUrl wins over the file location, so content links in the file can
			// point at a web site.
			if ((baseUrl == null) || (baseUrl.Trim().Length == 0))
			{
				_baseUrl = new System.Uri(path);
			}
			else
			{
				_baseUrl = new System.Uri(baseUrl);
			}

			if ((_urlContentBase == null))
			{
				_urlContentBase = ByteFormatter.ContentLoader.BaseUrl(_baseUrl);
			}

			if ((_setUrlContentBase && email_parent_message != null))
			{
				email_parent_message.UrlContentBase = _urlContentBase;
			}

            // Any non-null baseUrl is stored, even a blank one; a null baseUrl leaves the previous
            // content location.
            if (baseUrl != null)
            {
                email_content_location = baseUrl;
            }
        }

        /// <summary>
        /// Sets the HTML Content and URL Context of the life
        /// </summary>
        /// <param name="rawHtmlContent"></param>
        /// <param name="baseUrl">The base context of this block of html, typically the original location of the html content</param>
        public void LoadString(string rawHtmlContent, string baseUrl)
		{
			LoadString(rawHtmlContent, baseUrl, false);
		}

        /// <summary>
        /// Sets the HTML Content and URL Context of the life
        /// </summary>
        /// <param name="rawHtmlContent"></param>
        /// <param name="baseUrl">The base context of this block of html, typically the original location of the html content</param>
        /// <param name="append">Whether to append the passed rawHtmlContent to the current RawHtmlContent or not.</param>
        public void LoadString(string rawHtmlContent, string baseUrl, bool append)
		{
			// Empty input throws. Whitespace-only input is accepted.
			if ((rawHtmlContent == null) || (rawHtmlContent.Length == 0))
			{
				throw new System.ArgumentNullException("rawHtmlContent", "LoadString requires the rawHtmlContent as a string");
			}

			if (append)
			{
				email_raw_html += rawHtmlContent;
			}
			else
			{
				email_raw_html = rawHtmlContent;
			}

			if ((baseUrl != null) && (baseUrl.Trim().Length > 0))
			{
                baseUrl = baseUrl.Trim().ToLower(CultureInfo.CurrentCulture);
                if (!baseUrl.StartsWith("http://") && !baseUrl.StartsWith(StringDecoder.Decode("ᓑᓝᓝᓙᓜᒣᒘᒘ")))
                {
                    if (baseUrl.StartsWith("www."))
                    {
                        baseUrl = "http://" + baseUrl;
                    }
                    else if (!baseUrl.ToLower().StartsWith("file:///"))
                    {
                        baseUrl = "file:///" + baseUrl;
                    }
                }
                baseUrl = baseUrl.Replace(@"\", @"/");

				// Without a baseUrl none of the base state changes, and links keep resolving
				// against the previous _baseUrl.
				_baseUrl = new System.Uri(baseUrl);

				if ((_urlContentBase == null))
				{
					_urlContentBase = ByteFormatter.ContentLoader.BaseUrl(_baseUrl);
				}

				if ((_setUrlContentBase && email_parent_message != null))
				{
					email_parent_message.UrlContentBase = _urlContentBase;
				}
			}
		}

        /// <summary>
        /// Resets all private and internal class variables.  Effectively resets this class as if creating a new instance.
        /// </summary>
        public void Reset()
		{
			// Only the fields assigned here return to their defaults. The ignore flags,
			// AllowEmptyEmbeddedImages, OverrideScriptRemoval, Proxy, TimeOut, the CharSet string,
			// ContentLocation, SynchronizingObject and ParentMessage keep their values.
			_allowFileScheme = false;
			_credentials = null;
			_cookies = new CookieContainer ();
			_binaryResources = null;
			_embedImageOption = aspNetEmail.EmbedImageOption.None;
			_followFrameLinks = false;
			_cssOption = aspNetEmail.CssOption.None;
			_followHttpEquivRedirects = true;
			_followMetaTagRedirects = false;
			email_rendered_html = null;
            _htmlEncodeOption = aspNetEmail.HtmlEncodeOption.NamedCodes;
            _htmlRemovalOptions = aspNetEmail.HtmlRemovalOptions.Scripts | aspNetEmail.HtmlRemovalOptions.AppletTag | aspNetEmail.HtmlRemovalOptions.ParamTag | aspNetEmail.HtmlRemovalOptions.EmbedTag | aspNetEmail.HtmlRemovalOptions.ObjectTag | aspNetEmail.HtmlRemovalOptions.ViewState | aspNetEmail.HtmlRemovalOptions.NoScriptTag;
			_referrer = null;
            _setHtmlBaseTag = true;
            _setUrlContentBase = true;
            email_raw_html = null;
            _urlContentBase = null;
            _userAgent = null;

            // Reads go back to UTF-8 while the CharSet property keeps its previous string until it
            // is set again.
            _charEncoding = System.Text.Encoding.UTF8;

            pendingSheets = new LinkedResource[0];
            pendingImages = new LinkedResource[0];
            _encoding = Encoding.UTF8;
            // A fixed absolute Uri, so relative URLs can be resolved before any Load call supplies
            // a real base.
            _baseUrl = new System.Uri(@"http://www.mailcomponent.example/Default.aspx");
            _htmlBodyParsed = false;
            // A new builder drops headers collected from earlier LoadUrl calls.
            _respHeader = new System.Text.StringBuilder();
		}

        /// <summary>
        /// Renders the main html block with all objects downloaded and stored in the RenderedHtmlContent
        /// </summary>
        public void Render()
		{
			Render(_embedImageOption);
		}

        /// <summary>
        /// Renders the main html block with all objects downloaded and stored in the RenderedHtmlContent
        /// </summary>
        /// <param name="imageOption">EmbedImageOption of how to embed the images</param>
        public void Render(EmbedImageOption imageOption)
		{
			// Any real image option also embeds the resulting objects into ParentMessage. Use the
			// two-argument overload to keep them out.
			bool addToParent = false;
			if (imageOption != EmbedImageOption.None)
			{
				addToParent = true;
			}
			Render(imageOption, addToParent);
		}


        /// <summary>
        /// Writes the rendered html content to a file
        /// </summary>
        /// <param name="path">File or folder where the file will be written.  If a folder is passed, the filename is generated from the current time.</param>
        /// <param name="format">MailFormat of Html or PlainText</param>
        public void Save(string path, MailFormat format)
		{
			Save(path, format, false);
		}

        /// <summary>
        /// Writes the rendered html content to a file
        /// </summary>
        /// <param name="path">File or folder where the file will be written.  If a folder is passed, the filename is generated from the current time.</param>
        /// <param name="format">MailFormat of Html or PlainText</param>
        /// <param name="append">If the file already exists, specify whether to append to it or overwrite it.  Only applicable if the passed path is a file, not a folder</param>
        public void Save(string path, MailFormat format, bool append)
		{
			if ((path == null) || (path.Trim().Length == 0))
			{
                // Only null or blank paths are rejected here. A missing directory or a locked file
                // fails in the StreamWriter constructor.
                throw new System.ArgumentNullException("path", "Cannot writ rendered html to a null path.");
			}

			System.Text.Encoding curEncoding = System.Text.Encoding.Default;

			if (_charEncoding != null)
			{
				curEncoding = _charEncoding;
			}

			// A folder path gets a file name from the current time in the pattern
			// dd_MM_yyyy_HH_mm_ss, plus .htm or .txt. Two saves in the same second therefore
			// target the same file.
			if ((Directory.Exists(path)))
			{
                string customDateTime = System.DateTime.Now.ToString("dd_MM_yyyy_HH_mm_ss");
				path = System.IO.Path.Combine(path, customDateTime);
                if (format == MailFormat.Html)
                {
                    path += ".htm";
                }
                else
                {
                    path += ".txt";
                }
			}

			// The file is created or truncated (or opened for appending) before the content is
			// known. A null RenderedHtmlContent still leaves an empty file.
			StreamWriter writer = new StreamWriter(path, append, curEncoding);

			string toWrite = string.Empty;

			if (format == MailFormat.Html)
			{
				toWrite = RenderedHtmlContent;
			}
			else
			{
				// The plain-text branch renders first if needed. The Html branch writes
				// RenderedHtmlContent as it stands, which is null before any render.
				toWrite = ToPlainText();
            }

            if ((toWrite != null) && (toWrite.Length > 0))
			{
				writer.Write(toWrite);
				writer.Flush();
			}

			writer.Close();

		}


        /// <summary>
        /// Renders the downloaded HTML content as a MIME HTML message.
        /// </summary>
        /// <returns>Mime formatted version of the html content.</returns>
        public string ToMHTString()
		{
			// The MHT is built from the raw HTML, not the rendered HTML, so Render's removals,
			// encoding and base tag do not apply here.
			string orgHtmlText = email_raw_html;

			LogLine("  ToMHTString...");
			LogLine(StringDecoder.Decode("ᓄᒻᓊᓠᒱᓝᓖᓕᒬᓘᓗᓝᓎᓗᓝᓆᑶᑳ") + email_raw_html + StringDecoder.Decode("ᑶᑳᓄᒘᒻᓊᓠᒱᓝᓖᓕᒬᓘᓗᓝᓎᓗᓝᓆᑶᑳ"));

			// The charset name comes from a Content-Type meta tag, else from
			// ParentMessage.CharSet, else "us-ascii". A name GetEncoding rejects (including null)
			// falls back to _charEncoding.
			string charSetStr = CharSetFromContent(orgHtmlText);

			try
			{
				_encoding = System.Text.Encoding.GetEncoding(charSetStr);
			}
			catch
			{
				_encoding = _charEncoding;
			}

			//---
			// COLLECT ALL RESOURCES LINKED FROM THE HTML...
			//---
			System.Collections.ArrayList _resources = new System.Collections.ArrayList();

            RemoveHtml(orgHtmlText);

            // The main page's images, style sheets and, when scripts are not removed, its scripts
            // become parts in _resources. Their references in orgHtmlText are replaced with a
            // decoded prefix plus each part's id.
            EmbedMhtResources(_resources, ref orgHtmlText, _encoding, _baseUrl);

			System.Collections.ArrayList _frames = new System.Collections.ArrayList();

            // Inline frames are downloaded, processed recursively and added as HTML parts, and
            // their URLs in the page are replaced with the new part ids.
            EmbedInlineFrames(_resources, ref orgHtmlText, _baseUrl, _encoding);

            // Frameset frames are collected depth-first, each downloaded and held with its own
            // URL. Below, each frame gets inline-frame processing first and then resource
            // processing, the reverse of the main page's order.
            CollectFrames(_frames, orgHtmlText, _baseUrl);

            for (int idx = 0; idx < _frames.Count; idx++)
            {
                MhtPart frame = (MhtPart)_frames[idx];
                EmbedInlineFrames(_resources, ref frame.Html, frame.Url, _encoding);
            }

            for (int idx = 0; idx < _frames.Count; idx++)
            {
                MhtPart frame = (MhtPart)_frames[idx];
                EmbedMhtResources(_resources, ref frame.Html, _encoding, frame.Url);
            }

			//---
			// COMPILE THE FULL MIME BODY...
			//---
			System.Text.StringBuilder sb = new System.Text.StringBuilder();

            string bLine = StringDecoder.Decode("ᒻᒮᒵᓈᒶᒱᒽᓈᒙᒙᒙᓈᒦᓈᒫᒸᒾᒷᒭᒪᒻᓂ");
            string altLine = StringDecoder.Decode("ᒪᒵᒽᓈᒶᒱᒽᓈᒙᒙᒙᓈᒦᓈᒫᒸᒾᒷᒭᒪᒻᓂ");
            // The template takes the RFC 822 date as {0}, the outer boundary as {1} and the base
            // Uri as {2}.
            string fmt = UniqueBoundry();
			
            System.DateTime dt = DateTime.Now;
			string startType = StringDecoder.Decode("ᓝᓎᓡᓝᒘᓑᓝᓖᓕ");

			if (_frames.Count > 0)
			{
                startType = StringDecoder.Decode("ᓖᓞᓕᓝᓒᓙᓊᓛᓝᒘᓊᓕᓝᓎᓛᓗᓊᓝᓒᓟᓎ");
			}

			string boundaryID = string.Format(fmt, ByteFormatter.Rfc822Date(dt), bLine, _baseUrl, startType);

			sb.Append(boundaryID);

			string curbLine = bLine;
			// With frames, the main page and every frame are nested in an inner multipart whose
			// header comes from a decoded string. They are separated by altLine, and curbLine
			// switches to it. Without frames, the page sits directly under the outer boundary.
			if (_frames.Count > 0)
			{
				sb.Append("--");
				sb.Append(bLine);
				sb.Append("\r\n");
				sb.Append(StringDecoder.Decode("ᒬᓘᓗᓝᓎᓗᓝᒖᒽᓢᓙᓎᒣᒉᓖᓞᓕᓝᓒᓙᓊᓛᓝᒘᓊᓕᓝᓎᓛᓗᓊᓝᓒᓟᓎᒤᑲᑲᓋᓘᓞᓗᓍᓊᓛᓢᒦᒋ"));
				sb.Append(altLine);
				sb.Append(StringDecoder.Decode("ᒋᑶᑳᑶᑳ"));
				curbLine = altLine;
			}

			sb.Append("--");
			sb.Append(curbLine);
			sb.Append("\r\n");
		    // The part declares the detected charset name, while the body below is
		    // quoted-printable encoded with _encoding.
		    sb.Append("Content-type:text/html;charset=");	
		    sb.AppendFormat ("{0}\r\n", charSetStr);
			sb.Append(StringDecoder.Decode("ᒬᓘᓗᓝᓎᓗᓝᒖᒲᒭᒣᒉᒥᓜᓝᓊᓛᓝᓈᓑᓎᓛᓎᒧᑶᑳ"));
			sb.Append("Content-Transfer-Encoding: Quoted-Printable\r\n");
			sb.AppendFormat("Content-Location: {0}\r\n\r\n", _baseUrl.ToString());

			// Encoded with quoted-printable, lines limited to 72 characters.
			sb.Append(ConvertHtmlToQuotedPrintableEncoding(orgHtmlText, _encoding));
			sb.Append("\r\n");

			sb.Append("\r\n");

			if (_frames.Count > 0)
			{
				// Each frame becomes its own HTML part with its own Content-Location and the same
				// charset. The inner multipart is closed after the last frame.
				for (int j = 0; j < _frames.Count; j++)
				{
					MhtPart pIO = (MhtPart) _frames[j];

					sb.Append("--");
					sb.Append(curbLine);
					sb.Append("\r\n");

					sb.Append("Content-type:text/html;charset=");	
					sb.AppendFormat ("{0}\r\n", charSetStr);
					sb.Append("Content-Transfer-Encoding: Quoted-Printable\r\n");
					sb.AppendFormat("Content-Location: {0}\r\n\r\n", pIO.Url.ToString());
					sb.Append(ConvertHtmlToQuotedPrintableEncoding(pIO.Html, _encoding));
					sb.Append("\r\n");
					sb.Append("\r\n");
				}
				sb.Append("--");
				sb.Append(curbLine);
				sb.Append("--\r\n");
			}

			// Every collected resource, whether image, sheet, inline frame or script, follows the
			// outer boundary, and its ToString() output forms the part.
			for (int idx = 0; idx < _resources.Count; idx++)
			{
				sb.Append("--" + bLine + "\r\n");
				sb.Append(_resources[idx].ToString());
				sb.Append("\r\n\r\n");
			}

			// The closing delimiter, boundary followed by "--", ends the outer multipart.
			sb.Append("--");
			sb.Append(bLine);
			sb.Append("--\r\n");
		    
			return sb.ToString();


		}

        /// <summary>
        /// Renders the downloaded HTML content as a MIME HTML message.
        /// </summary>
        /// <returns>Byte array of the complete MHT content.</returns>
        public byte[] ToMHTBytes()
		{
			return ToMHTBytes(null);
		}

        /// <summary>
        /// Renders the downloaded HTML content as a MIME HTML message.
        /// </summary>
        /// <returns>Byte array of the complete MHT content.</returns>
        public byte[] ToMHTBytes(System.Text.Encoding encoding)
		{
			return ToMHTBytes(encoding, false, null);
		}

        /// <summary>
        /// Renders the downloaded HTML content as a MIME HTML message.
        /// </summary>
        /// <param name="encoding">Character encoding output of the body of the mime document.</param>
        /// <param name="compress">Whether to output a zipped MHT file.</param>
        /// <param name="compressedName">If zipping, the name inside the zip file (typically the FileNameWithoutExtension).</param>
        /// <returns>Byte array of the complete MHT content.</returns>
        public byte[] ToMHTBytes(System.Text.Encoding encoding, bool compress, string compressedName)
		{
			if (encoding == null)
			{
				// With ASCII the string is converted by Encoding.ASCII, which replaces any
				// non-ASCII character with '?'. The quoted-printable bodies are already ASCII.
				encoding = System.Text.Encoding.ASCII;
			}

			string s = ToMHTString();
			byte[] body = encoding.GetBytes(s);

			if (!compress)
			{
				return body;
			}

			// A name is required only when compressing; it is checked after the MHT has been
			// built.
			if ((compressedName == null) || (compressedName.Trim().Length == 0))
			{
				throw new System.ArgumentNullException("compressedName", "When compress = true, the compressedName argument cannot be null.");
			}

			// The full uncompressed bytes and the entry name are handed to MhtCompressor.Compress,
			// and its output is returned unchanged.
			byte[] compressedBody = MhtCompressor.Compress(body, compressedName);

			return compressedBody;
		}

        /// <summary>
        /// Renders the content as a real MHT file on disk.
        /// </summary>
        /// <param name="path">Complete path including the file name to create.</param>
		public void ToMHTFile(string path)
		{
			ToMHTFile(path, null);
		}

        /// <summary>
        /// Renders the content as a real MHT file on disk.
        /// </summary>
        /// <param name="path">Complete path including the file name to create.</param>                
        /// <param name="encoding">Character encoding to encode the content of the MHT file as.</param>
		public void ToMHTFile(string path, System.Text.Encoding encoding)
		{
			if ((path == null) || (path.Trim().Length == 0))
			{
				throw new System.ArgumentNullException("path", "Path of MHT file cannot be null.");
			}

			// ToMHTString must run before the default is read: it is what sets _encoding from the
			// detected charset.
			string s = ToMHTString();

			if (encoding == null)
			{
				encoding = _encoding;
			}

			StreamWriter sw = new StreamWriter(path, false, encoding);

			sw.Write(s);
			sw.Flush();
			sw.Close();
		}

        /// <summary>
        /// Renders the content as a real MHT file on disk.
        /// </summary>
        /// <param name="path">Complete path including the file name to create.</param>                
        /// <param name="encoding">Character encoding to encode the content of the MHT file as.</param>
        /// <param name="compress">Whether to output a zipped MHT file.</param>
        public void ToMHTFile(string path, System.Text.Encoding encoding, bool compress)
		{
			if ((path == null) || (path.Trim().Length == 0))
			{
               throw new System.ArgumentNullException("path", "Path of MHT file cannot be null.");

			}

            // The entry inside the archive is the file name without its extension plus ".mht", so
            // "out\page.zip" holds "page.mht". FileMode.CreateNew throws IOException if the file
            // exists, while the uncompressed branch overwrites.
            if (compress)
            {
                string compressedName = System.IO.Path.GetFileNameWithoutExtension(path);
                byte[] mhtContent = this.ToMHTBytes(encoding, true, compressedName + ".mht");

                System.IO.FileStream fs = System.IO.File.Open(path, System.IO.FileMode.CreateNew);
                fs.Write(mhtContent, 0, mhtContent.Length);
                fs.Flush();
                fs.Close();
            }
            else
            {
                this.ToMHTFile(path, encoding);
            }

		}


        /// <summary>
        /// Renders the html as a MimeHtml messagebody part.
        /// </summary>
        /// <returns>MimeBodyPart of the message BodyText</returns>
        /// <remarks>Calls HtmlUtility.Render if the content has not been rendered yet.</remarks>
        public MimeBodyPart ToHtmlPart()
		{
            // The first call renders with EmbedImageOption, which may also embed objects into
            // ParentMessage. Later calls reuse the stored result.
            if (!_htmlBodyParsed)
            {
                Render();
            }
			return ToHtmlPart(RenderedHtmlContent);
		}

        /// <summary>
        /// Renders the html as a MimeHtml messagebody part.
        /// </summary>
        /// <returns>MimeBodyPart of the message BodyText</returns>
        public MimeBodyPart ToHtmlPart(string htmlText)
		{
			if (htmlText == null)
			{
				htmlText = string.Empty;
			}
			// A null input becomes an empty HTML body instead of failing.
			MimeBodyPart curMimeBody = new MimeBodyPart(htmlText, MailFormat.Html);

			if ((_charSet != null))
			{
				curMimeBody.CharSet = _charSet;
			}

			// The current UrlContentBase, possibly null, is copied whenever SetUrlContentBase is
			// on.
			if ((_setUrlContentBase))
			{
				curMimeBody.UrlContentBase = UrlContentBase;
			}

			if ((email_content_location != null))
			{
				curMimeBody.ContentLocation = email_content_location;
			}

			return curMimeBody;
		}

        /// <summary>
        /// Renders the html as a PlainTextMessageBodyPart
        /// </summary>
        /// <returns>MimeBodyPart of the plain text content of the last html content</returns>
        /// <remarks>Calls HtmlUtility.Render if the content has not been rendered yet.</remarks>
        public MimeBodyPart ToPlainTextPart()
		{
            if (!_htmlBodyParsed)
            {
                Render();
            }
			return ToPlainTextPart(RenderedHtmlContent);
		}

        /// <summary>
        /// Renders the html as a PlainTextMessageBodyPart
        /// </summary>
        /// <returns>MimeBodyPart of the plain text content of the last html content</returns>
        public MimeBodyPart ToPlainTextPart(string htmlText)
		{
			// Blank or null HTML produces an empty plain-text part.
			string plainText = ToPlainText(htmlText);

			MimeBodyPart curMimeBody = new MimeBodyPart(plainText, MailFormat.Text);

			if ((_charSet != null))
			{
				curMimeBody.CharSet = _charSet;
			}

			return curMimeBody;
		}

        /// <summary>
        /// Renders the html content as a full EmailMessage.
        /// </summary>
        /// <returns>An aspNetEmail.EmailMessage with both textBody and body and any embedded images and resources.</returns>
        /// <remarks>Calls HtmlUtility.Render if the content has not been rendered yet.</remarks>
        public EmailMessage ToEmailMessage()
		{
            if (!_htmlBodyParsed)
            {
                Render();
            }
			return ToEmailMessage(RenderedHtmlContent);
		}

        /// <summary>
        /// Renders the html content as a full EmailMessage.
        /// </summary>
        /// <returns>An aspNetEmail.EmailMessage with both textBody and body and any embedded images and resources.</returns>
        /// <remarks>Calls HtmlUtility.Render if the content has not been rendered yet.</remarks>
        public EmailMessage ToEmailMessage(EmailMessage emailMessage)
        {
            if (!_htmlBodyParsed)
            {
                Render();
            }
			return ToEmailMessage(RenderedHtmlContent, emailMessage);
        }

        /// <summary>
        /// Renders the html content as a full EmailMessage.
        /// </summary>
        /// <returns>An aspNetEmail.EmailMessage with both textBody and body and any embedded images and resources.</returns>
        public EmailMessage ToEmailMessage(string htmlText)
		{
			return ToEmailMessage(htmlText, null);

		}

        /// <summary>
        /// Renders the html content as a full EmailMessage.
        /// </summary>
        /// <returns>An aspNetEmail.EmailMessage with both textBody and body and any embedded images and resources.</returns>
        public EmailMessage ToEmailMessage(string htmlText, EmailMessage emailMessage)
		{
            // Both parts are built from the same HTML. The plain-text part is added to the message
            // first.
            MimeBodyPart plainTextPart = ToPlainTextPart(htmlText);
			MimeBodyPart htmlPart = ToHtmlPart(htmlText);

			// The target is, in order: the passed message, else ParentMessage, else a new
			// EmailMessage.
			if (emailMessage == null)
			{
				if ((ParentMessage != null))
				{
					emailMessage = ParentMessage;
				}
				else
				{
					emailMessage = new EmailMessage();
				}
			}

			emailMessage.AddMimeBodyPart(plainTextPart);
			emailMessage.AddMimeBodyPart(htmlPart);

			// ParentMessage is skipped because RenderCore adds the objects to it when
			// addToParentMessage is true. After Render(option, false), the objects reach neither
			// message by this path.
			if ((_binaryResources != null) && (_binaryResources.Count > 0) && (!object.ReferenceEquals(ParentMessage, emailMessage)))
			{
				emailMessage.EmbedObject((EmbeddedObject[]) _binaryResources.ToArray(typeof(EmbeddedObject)));
			}

			// The message's charset header is set only when CharSet is set and is not "x-none".
			if ((_charSet != null) && (_charSet.Trim().ToLower() != "x-none"))
			{
				emailMessage.CharSetHeader = _charSet;
			}

			return emailMessage;

		}

        /// <summary>
        /// Renders the html as plain text by stripping all html markup tags and formatting the result as plain sentences and paragraphs.
        /// </summary>
        /// <returns>String of the plain text content of the last html content</returns>
        /// <remarks>Calls HtmlUtility.Render if the content has not been rendered yet.</remarks>
        public string ToPlainText()
		{
            if (!_htmlBodyParsed)
            {
                Render();
            }
			return ToPlainText(RenderedHtmlContent);
		}

        /// <summary>
        /// Renders the html as plain text by stripping all html markup tags and formatting the result as plain sentences and paragraphs.
        /// </summary>
        /// <returns>String of the plain text content of the passed html</returns>
        public string ToPlainText(string htmlText)
		{
            if (htmlText == null)
            {
                return string.Empty;
            }
            if (htmlText.Trim().Length == 0)
            {
                return string.Empty;
            }
            // HtmlTextCleaner.StripHtml receives this instance. This overload passes no removal
            // options or base Uri.
            return HtmlTextCleaner.StripHtml(htmlText, this);
		}

        /// <summary>
        /// Renders the html as plain text by stripping html markup using the supplied HtmlRemovalOptions.
        /// </summary>
        /// <returns>String of the plain text content of the passed html</returns>
        public string ToPlainText(string htmlText, HtmlRemovalOptions options)
		{
            if (htmlText == null)
            {
                return string.Empty;
            }
            if (htmlText.Trim().Length == 0)
            {
                return string.Empty;
            }
            // Unlike the one-argument overload, this passes the caller's removal options and the
            // current _baseUrl.
            return HtmlTextCleaner.StripHtml(htmlText, options, _baseUrl, this);
        }

        /// <summary>
        /// Writes the rendered html content as bytes to the specified stream.
        /// </summary>
        /// <param name="stream">Stream to write the mht content to.</param>
        public void WriteMHTStream(System.IO.Stream stream)
		{
			// The stream receives the uncompressed ASCII bytes of ToMHTString. It is neither
			// flushed nor closed here.
			byte[] b = this.ToMHTBytes();
			stream.Write(b, 0, b.Length);
		}

        /// <summary>
        /// Returns the raw data of a url
        /// </summary>
        /// <param name="url">url to site</param>
        /// <param name="referrer">the HTTP referrer</param>
        public byte[] HttpData(string url, string referrer)
		{
            string contentType = null;

			return HttpData(url, referrer, out contentType);
		}

        /// <summary>
        /// Returns the raw data of a url
        /// </summary>
        /// <param name="url">url to site</param>
        /// <param name="referrer">the HTTP referrer</param>
        /// <param name="contentType">the http headers content-type</param>
        public byte[] HttpData(string url, string referrer, out string contentType)
		{
			// Reset to null first, so the out value stays null when the download returns nothing.
			contentType = null;
			byte[] data = DownloadBytes(url, ref contentType, referrer);
			return data;

		}

        public static EmailMessage ParseFile(string path, string baseUrl, EmbedImageOption imageOption)
        {
            // The new message becomes the utility's ParentMessage, so logs, errors and embedded
            // objects go to it.
            EmailMessage message = new EmailMessage();
            ParseFile(path, baseUrl, imageOption, message);
            return message;
        }

        public static EmailMessage ParseUrl(string url, EmbedImageOption imageOption)
        {
            EmailMessage message = new EmailMessage();
            ParseUrl(url, imageOption, message);
            return message;
        }

        public static void ParseUrl(string url, EmbedImageOption imageOption, EmailMessage emailMessage)
        {
            // The message is both ParentMessage and ToEmailMessage's target. Render with a real
            // option embeds the objects into it, and ToEmailMessage then skips adding them a
            // second time.
            HtmlUtility utility = new HtmlUtility(emailMessage);
            utility.EmbedImageOption = imageOption;
            // The settings assigned after loading are all read by Render, so their order relative
            // to LoadUrl does not matter. ResolveHrefs set to true makes relative anchor hrefs
            // absolute.
            utility.LoadUrl(url);
            utility.SetHtmlBaseTag = true;
            utility.SetUrlContentBase = true;
            utility.ResolveHrefs = true;
            utility.Render();
            emailMessage = utility.ToEmailMessage(emailMessage);
        }

        public static void ParseFile(string path, string baseUrl, EmbedImageOption imageOption, EmailMessage emailMessage)
        {
            HtmlUtility utility = new HtmlUtility(emailMessage);
            utility.EmbedImageOption = imageOption;
            // Unlike ParseUrl, ResolveHrefs is left at its default here, so relative anchors stay
            // relative.
            utility.LoadFile(path, baseUrl);
            utility.Render();
            emailMessage = utility.ToEmailMessage(emailMessage);
        }


        /// <summary>
        /// Renders the main html block with all objects downloaded and stored in the RenderedHtmlContent
        /// </summary>
        /// <param name="imageOption">EmbedImageOption of how to embed the images</param>
        /// <param name="addToParentMessage">Whether to embed the downloaded objects in the ParentMessage</param>
        public void Render(EmbedImageOption imageOption, bool addToParentMessage)
        {
            RenderCore(imageOption, addToParentMessage);
        }


        private void RenderCore(EmbedImageOption imageOption, bool addToParentMessage)
        {
            // Empty raw HTML leaves RenderedHtmlContent and the parsed flag unchanged, so each To*
            // call tries to render again.
            if ((email_raw_html == null) || (email_raw_html.Length == 0))
            {
                return;
            }

            if (!_overrideScriptRemoval)
            {
                // Scripts are added back on every render unless overridden, and the flag stays set
                // on the instance afterwards.
                _htmlRemovalOptions |= HtmlRemovalOptions.Scripts;
            }

            string body = string.Empty;

			LogLine(StringDecoder.Decode("ᓄᒻᓊᓠᒱᓝᓖᓕᒬᓘᓗᓝᓎᓗᓝᓆᑶᑳ") + email_raw_html + StringDecoder.Decode("ᑶᑳᓄᒘᒻᓊᓠᒱᓝᓖᓕᒬᓘᓗᓝᓎᓗᓝᓆᑶᑳ"));

			// Markup removal runs first, then HTML encoding, then the base tag. Charset detection
			// and the tag pass therefore see the already-cleaned text.
			body = ByteFormatter.ContentLoader.RemoveHtml(email_raw_html, _htmlRemovalOptions);
			if (_htmlEncodeOption != aspNetEmail.HtmlEncodeOption.None)
			{
				body = ByteFormatter.HtmlEncode(body, _htmlEncodeOption);
			}

			if ((SetHtmlBaseTag && _baseUrl != null))
			{
				body = ByteFormatter.ContentLoader.InsertBaseTag(ByteFormatter.ContentLoader.BaseUrl(_baseUrl), body);
			}

			// Detection runs only while CharSet is unset or "x-none". It tries a Content-Type meta
			// tag first, then the collected response headers. A name GetEncoding rejects is
			// dropped; an accepted one also switches _charEncoding. For "text/html;
			// charset=iso-8859-1" the result is "iso-8859-1".
			if ((CharSet == null || CharSet.Length == 0 || CharSet == "x-none"))
			{
				string metaCharSet = CharSetFromMetaTags(body);

				if ((metaCharSet == null || metaCharSet.Length == 0 || metaCharSet == "x-none"))
				{
					metaCharSet = EncodingFromHeaders(_respHeader.ToString());
				}

				if ((metaCharSet != null) && metaCharSet.Length > 0)
				{
					try
					{
						System.Text.Encoding.GetEncoding(metaCharSet);
						CharSet = metaCharSet;
					}
					catch
					{
					}
				}
			}

			string exceptionMessage = string.Empty;
			// The tag pass runs only when images, anchors or linked sheets need work.
			// CssOption.ConvertToAbsoluteUrl alone does not trigger it.
			if ((imageOption != aspNetEmail.EmbedImageOption.None || _followFrameLinks || _cssOption == aspNetEmail.CssOption.EmbedLinkedSheets))
			{
				body = SetHtmlControlAttributes(body, _baseUrl, imageOption, ref exceptionMessage);

				if (addToParentMessage)
				{
					EmbedObjectsInParentMessage();
				}
			}

			// CleanHtml gets the removal options, a logging callback, the base Uri and this
			// instance. Its result is the rendered content.
			body = ByteFormatter.ContentLoader.CleanHtml(body, _htmlRemovalOptions, new EmailMessage.LogCallback(LogLine), _baseUrl, this);

			this.email_rendered_html = body;

			LogLine("  DONE SETTING HTML CONTENT");

			LogLine(StringDecoder.Decode("ᑶᑳᓄᒻᓎᓗᓍᓎᓛᓎᓍᒉᒬᓘᓗᓝᓎᓗᓝᓆᑶᑳ") + email_rendered_html + StringDecoder.Decode("ᑶᑳᓄᒘᒻᓎᓗᓍᓎᓛᓎᓍᒉᒬᓘᓗᓝᓎᓗᓝᓆᑶᑳ"));

			// Image errors gathered during the pass are reported only after the result is stored.
			// Without a ParentMessage this throws before the parsed flag is set, so the next To*
			// call renders again.
			if (exceptionMessage.Length > 0)
			{
                OnException(string.Empty, new EmailException(exceptionMessage));
			}

			_htmlBodyParsed = true;
        }

        private string SetHtmlControlAttributes(string rawHtmlString, System.Uri baseUrl, EmbedImageOption imageOption, ref string exceptionMessage)
        {
            LogLine("  Html: " + rawHtmlString + StringDecoder.Decode("ᑶᑳᓄᒘᒹᓛᓎᓙᓊᓛᓎᓍᒉᒱᓝᓖᓕᓆᑶᑳ"));

            System.Collections.ArrayList anchors = new System.Collections.ArrayList();
            System.Collections.ArrayList links = new System.Collections.ArrayList();
            System.Collections.ArrayList images = new System.Collections.ArrayList();

            exceptionMessage = string.Empty;

            //---
            // PROCESS RAW HTML STRING...
            //---
            MatchCollection controlMatches = MailPatterns.HtmlTagMatcher.Matches(rawHtmlString);
            // Each tag match is sorted into anchors, links or image-bearing tags. Only those lists
            // are processed later.
            foreach (Match m in controlMatches)
            {
                LogLine("\r\n");
                string controlHtml = m.Value;

                LogLine("  Control HTML: " + m.Value);

                if (controlHtml.Trim().Length == 0)
                {
                    continue;
                }

                // The tag name comes from a decoded group, lowercased and trimmed, so comparisons
                // below are case-insensitive.
                string controlName = m.Groups[StringDecoder.Decode("ᓝᓊᓐᓗᓊᓖᓎ")].Value.ToLower().Trim();
                LogLine("  Control Name: " + controlName);

                bool cancelParse = false;
                bool ignoreControl = false;
                // A ParseHtmlTag handler can stop the whole scan (Cancel) or skip just this tag
                // (Ignore).
                FireParseHtmlTag(controlHtml, controlName, ref cancelParse, ref ignoreControl);

                if (cancelParse)
                {
                    LogLine("!!! CANCELING FULL PARSE...");
                    break;
                }
                else if (ignoreControl)
                {
                    LogLine("?? Skipping Ignored Control");
                }
                else if (controlName == "a")
                {
                    if (!anchors.Contains(m))
                    {
                        anchors.Add(m);
                    }
                }
                else if (controlName == "link")
                {
                    if (!links.Contains(m))
                    {
                        links.Add(m);
                    }
                }
                else if (controlName == StringDecoder.Decode("ᓎᓖᓋᓎᓍ"))
                {
                }
                else if (controlName == "img"
                    || controlName == StringDecoder.Decode("ᓋᓘᓍᓢ")
                    || controlName == StringDecoder.Decode("ᓝᓍ")
                    || controlName == StringDecoder.Decode("ᓝᓑ")
                    || controlName == StringDecoder.Decode("ᓝᓊᓋᓕᓎ")
                    || controlName == StringDecoder.Decode("ᓒᓖᓊᓐᓎ")
                    || controlName == StringDecoder.Decode("ᓒᓗᓙᓞᓝ"))
                {
                    if (!images.Contains(m))
                    {
                        images.Add(m);
                    }
                }
                else if (controlName == "frame")
                {
                    // The first "frame" tag ends the scan, so no tags after it are collected.
                    break;
                }
                else if (controlName != "iframe")
                {
                    LogLine("Not looking for links in that!");
                }
            }

            // Created lazily here, so EmbeddedImages becomes non-null after the first pass that
            // reaches this point.
            if (_binaryResources == null)
            {
                _binaryResources = new System.Collections.ArrayList();
            }

            StyleSheetCollector collector = new StyleSheetCollector();

            if (imageOption != EmbedImageOption.None)
            {
                // Candidate image URLs and the tags that hold them go into the collector.
                // CollectImages then resolves them against baseUrl; isRelative is false only for
                // ConvertToAbsoluteUrl.
                CollectImageSources(collector, images, baseUrl);

                bool isRelative = true;
                if (imageOption == EmbedImageOption.ConvertToAbsoluteUrl)
                {
                    isRelative = false;
                }

                EmbedItem[] imgInfo = ByteFormatter.ContentLoader.CollectImages(collector, baseUrl, out exceptionMessage, isRelative, this);

                // ReplaceImages rewrites the tags and adds the objects to _binaryResources. Images
                // referenced from style blocks are handled next, against the page base.
                ReplaceImages(ref rawHtmlString, imgInfo, imageOption, ref _binaryResources);
                EmbedStyleTagImages(ref rawHtmlString, imageOption, ref exceptionMessage);
            }

            // Both CSS options collect sheets imported from style content as well as link tags.
            // Embedding downloads them; converting only rewrites their URLs.
            if ((_cssOption == aspNetEmail.CssOption.EmbedLinkedSheets) || _cssOption == aspNetEmail.CssOption.ConvertToAbsoluteUrl)
            {
                LogLine("  Changing css to absolute urls");

                System.Collections.ArrayList _ssheets = new System.Collections.ArrayList();

                // This second pattern finds sheets pulled in from style content rather than
                // through link tags. Its one capturing group is the only part used.
                controlMatches = MailPatterns.StyleImportMatcher.Matches(rawHtmlString);
                foreach (Match m in controlMatches)
                {
                    if (m.Groups[1].Value.Length > 0)
                    {
                        string sheetLink = m.Groups[1].Value;
                        LogLine("  Replacing links for style sheet at: " + sheetLink + "\r\n");
                        _ssheets.Add(m);
                    }
                }

                if (_cssOption == aspNetEmail.CssOption.EmbedLinkedSheets)
                {
                    System.Collections.ArrayList curResources = new System.Collections.ArrayList();
                    LogLine("  Embedding urls in style sheets");
                    DownloadStyleSheets(links, _ssheets, curResources, baseUrl);
                    EmbedStyleSheets(curResources, ref rawHtmlString, ref exceptionMessage, imageOption);
                }
                else
                {
                    LogLine("  Replacing css links");
                    rawHtmlString = ConvertStyleSheetLinks(rawHtmlString, links, _ssheets, baseUrl);
                }
            }
            else
            {
                LogLine("  Not changing css to absolute urls");
            }

            // Anchors are rewritten last, after the image and CSS replacements have already
            // changed the HTML text.
            if (_followFrameLinks)
            {
                rawHtmlString = ResolveAnchors(rawHtmlString, anchors, baseUrl);
            }

            return rawHtmlString;

        }

        private void DownloadStyleSheets(System.Collections.ArrayList links, System.Collections.ArrayList sheets, System.Collections.ArrayList resources, System.Uri baseUrl)
        {
            // With nothing to look for, no collection is built and nothing is requested.
            if (sheets.Count == 0 && links.Count == 0)
            {
                return;
            }

            NameValueCollection urlToContent = new NameValueCollection();

            foreach (Match m in links)
            {
                string fullTag = m.Value;
                string type = null;
                string href = null;
                bool isStyleSheet = false;

                // The test sits inside the attribute loop, so a tag is recorded once its href and
                // its stylesheet marker or matching type have both been seen. A later href capture
                // in the same tag overwrites the entry.
                for (int j = 0; j < m.Groups[StringDecoder.Decode("ᓊᓝᓝᒷᓊᓖᓎ")].Captures.Count; j++)
                {
                    string attribute = m.Groups[StringDecoder.Decode("ᓊᓝᓝᒷᓊᓖᓎ")].Captures[j].Value.ToLower();
                    string attValue = m.Groups[StringDecoder.Decode("ᓊᓝᓝᒿᓊᓕᓞᓎ")].Captures[j].Value.Trim();
                    attValue = ByteFormatter.TrimQuotes(attValue);

                    if (attribute == StringDecoder.Decode("ᓑᓛᓎᓏ"))
                    {
                        href = attValue;
                    }
                    else if (attribute == StringDecoder.Decode("ᓝᓢᓙᓎ"))
                    {
                        type = attValue;
                    }
                    else if (attribute == StringDecoder.Decode("ᓛᓎᓕ") && attValue == StringDecoder.Decode("ᓜᓝᓢᓕᓎᓜᓑᓎᓎᓝ"))
                    {
                        isStyleSheet = true;
                    }

                    if (isStyleSheet && href != null)
                    {
                        urlToContent[fullTag] = href;
                    }
                    else if (type != null && type.ToLower(CultureInfo.CurrentCulture) == StringDecoder.Decode("ᓝᓎᓡᓝᒘᓌᓜᓜ") && href != null)
                    {
                        urlToContent[fullTag] = href;
                    }
                }
            }

            // Each import is keyed by its whole matched text. That text is what EmbedStyleSheets
            // later replaces with the inline style element.
            foreach (Match m in sheets)
            {
                string sheetLink = m.Groups[1].Value;
                urlToContent[m.Value] = sheetLink;
            }

            try
            {
                // One failing sheet does not raise here: DownloadResources logs web errors per URL
                // and leaves that sheet's content empty. Only an error thrown outside that
                // handling reaches this catch.
                LinkedResource[] downloaded = DownloadResources(urlToContent, baseUrl);
                resources.AddRange(downloaded);
            }
            catch (Exception ex)
            {
                LogLine(StringDecoder.Decode("ᒽᓑᓎᒉᓏᓘᓕᓕᓘᓠᓒᓗᓐᒉᓎᓡᓌᓎᓙᓝᓒᓘᓗᒉᓘᓌᓌᓞᓛᓛᓎᓍᒉᓠᓑᓒᓕᓎᒉᓊᓝᓝᓎᓖᓙᓝᓎᓍᒉᓝᓘᒉᓍᓘᓠᓗᓕᓘᓊᓍᒉᓊᒉᓌᓜᓜᒗᑶᑳ"));
                LogLine(ex.ToString());
                LogLine("\r\n");
            }
        }

        private void EmbedStyleSheets(System.Collections.ArrayList resources, ref string rawHtmlString, ref string exceptionMessage, EmbedImageOption imageOption)
        {
            if (resources.Count == 0)
            {
                return;
            }

            string pFormat = "<style type=\"text/css\" id=\"ImportedStyleSheet\">{0}</style>";

            for (int i = 0; i < resources.Count; i++)
            {
                try
                {
                    LinkedResource sheet = (LinkedResource)resources[i];
                    string tag = sheet.Tag;
                    string content = sheet.Content;

                    LogLine(StringDecoder.Decode("ᓄᒬᓜᓜᒽᓊᓐᓆᑶᑳ") + tag + StringDecoder.Decode("ᑶᑳᓄᒘᒬᓜᓜᒽᓊᓐᓆᑶᑳ"));
                    LogLine(StringDecoder.Decode("ᓄᒬᓜᓜᒬᓘᓗᓝᓎᓗᓝᓆᑶᑳ") + content + StringDecoder.Decode("ᑶᑳᓄᒘᒬᓜᓜᒬᓘᓗᓝᓎᓗᓝᓆᑶᑳ"));

                    // A sheet without its original tag text cannot be located in the HTML, so it
                    // is skipped.
                    if (tag == null || tag.Length == 0)
                    {
                        LogLine(StringDecoder.Decode("ᒷᓘᒉᓕᓒᓗᓔᒽᓊᓐᒉᓟᓊᓕᓞᓎᒉᓏᓘᓛᒉᓙᓛᓘᓌᓎᓜᓜᓒᓗᓐᒗᑶᑳ"));
                        continue;
                    }

                    // A sheet whose download came back empty has its tag removed, so no dead link
                    // is left behind.
                    if (content == null || content.Length == 0)
                    {
                        LogLine(StringDecoder.Decode("ᒷᓘᒉᓌᓜᓜᒉᓌᓘᓗᓝᓎᓗᓝᒉᓝᓘᒉᓑᓊᓗᓍᓕᓎᒗᑶᑳ"));
                        rawHtmlString = rawHtmlString.Replace(tag, string.Empty);
                        continue;
                    }

                    if (imageOption != EmbedImageOption.None)
                    {
                        LogLine(StringDecoder.Decode("ᒭᓘᓠᓗᓕᓘᓊᓍᓒᓗᓐᒉᒲᓖᓊᓐᓎᓜᒉᓏᓘᓛᒉᒬᒼᒼᒉᓌᓘᓗᓝᓎᓗᓝᑶᑳ"));
                        EmbedImage(ref content, ref exceptionMessage, imageOption, ref _binaryResources, true, sheet.AbsoluteUrl);
                        LogLine(StringDecoder.Decode("ᒭᓘᓗᓎᒉᓍᓘᓠᓗᓕᓘᓊᓍᓒᓗᓐᒉᓒᓖᓊᓐᓎᓜᒉᓏᓘᓛᒉᓌᓜᓜᑶᑳ"));
                    }

                    if (tag != null && tag.Length > 0)
                    {
                        // Every occurrence of the original tag text is swapped for a style element
                        // holding the sheet's content.
                        rawHtmlString = rawHtmlString.Replace(tag, string.Format(pFormat, content));
                    }
                    else
                    {
                        LogLine(StringDecoder.Decode("ᒾᓗᓊᓋᓕᓎᒉᓝᓘᒉᓛᓎᓙᓕᓊᓌᓎᒉᓜᓝᓛᓒᓗᓐᒕᒉᓊᓜᒉᓕᓒᓗᓔᒽᓊᓐᒉᓒᓜᒉᓣᓎᓛᓘᒉᓕᓎᓗᓐᓝᓑᒗᑶᑳ"));
                    }
                }
                catch (Exception ex)
                {
                    // Without a ParentMessage, OnException throws out of this catch, so the sheets
                    // after the failing one are not processed.
                    OnException(StringDecoder.Decode("ᒮᓡᓌᓎᓙᓝᓒᓘᓗᒉᓒᓗᒉᒮᓖᓋᓎᓍᒵᓒᓗᓔᓎᓍᒬᓜᓜᒲᓗᒱᓝᓖᓕ"), ex);
                }
            }
        }

        private string ConvertStyleSheetLinks(string rawHtmlString, System.Collections.ArrayList links, System.Collections.ArrayList sheets, System.Uri baseUrl)
        {
            foreach (Match m in links)
            {
                string fullTag = m.Value;
                string type = null;
                string href = null;
                bool isStyleSheet = false;

                for (int j = 0; j < m.Groups[StringDecoder.Decode("ᓊᓝᓝᒷᓊᓖᓎ")].Captures.Count; j++)
                {
                    string attribute = m.Groups[StringDecoder.Decode("ᓊᓝᓝᒷᓊᓖᓎ")].Captures[j].Value.ToLower();
                    string attValue = m.Groups[StringDecoder.Decode("ᓊᓝᓝᒿᓊᓕᓞᓎ")].Captures[j].Value.Trim();
                    attValue = ByteFormatter.TrimQuotes(attValue);

                    if (attribute == StringDecoder.Decode("ᓑᓛᓎᓏ"))
                    {
                        href = attValue;
                    }
                    else if (attribute == StringDecoder.Decode("ᓝᓢᓙᓎ"))
                    {
                        type = attValue;
                    }
                    else if (attribute == StringDecoder.Decode("ᓛᓎᓕ") && attValue == StringDecoder.Decode("ᓜᓝᓢᓕᓎᓜᓑᓎᓎᓝ"))
                    {
                        isStyleSheet = true;
                    }

                    bool replace = false;
                    if (isStyleSheet && href != null)
                    {
                        replace = true;
                    }
                    else if (type != null && type.ToLower(CultureInfo.CurrentCulture) == StringDecoder.Decode("ᓝᓎᓡᓝᒘᓌᓜᓜ") && href != null)
                    {
                        replace = true;
                    }

                    if (replace && !href.ToLower().StartsWith(StringDecoder.Decode("ᓑᓝᓝᓙ")))
                    {
                        string absoluteUrl = new System.Uri(baseUrl, href).ToString();
                        // The href text is replaced inside the tag first, then the whole old tag
                        // text is replaced everywhere in the HTML.
                        string newTag = fullTag.Replace(href, absoluteUrl);
                        LogLine(StringDecoder.Decode("ᒻᓎᓙᓕᓊᓌᓒᓗᓐᒉ") + href + StringDecoder.Decode("ᒉᓠᓒᓝᓑᒉ") + newTag);
                        LogLine("\r\n");
                        rawHtmlString = rawHtmlString.Replace(fullTag, newTag);
                    }
                }
            }

            foreach (Match m in sheets)
            {
                string sheetLink = m.Groups[1].Value;
                // Imported sheets use the same prefix test and resolution. The replacement covers
                // the whole matched import text.
                if (!sheetLink.ToLower().StartsWith(StringDecoder.Decode("ᓑᓝᓝᓙ")))
                {
                    string absoluteUrl = new System.Uri(baseUrl, sheetLink).ToString();
                    string fullTag = m.Value;
                    string newTag = fullTag.Replace(sheetLink, absoluteUrl);
                    LogLine(StringDecoder.Decode("ᒻᓎᓙᓕᓊᓌᓒᓗᓐᒉ") + fullTag + StringDecoder.Decode("ᒉᓠᓒᓝᓑᒉ") + newTag);
                    LogLine("\r\n");
                    rawHtmlString = rawHtmlString.Replace(fullTag, newTag);
                }
            }

            return rawHtmlString;
        }

        private void CollectImageSources(StyleSheetCollector collector, System.Collections.ArrayList images, System.Uri baseUrl)
        {
            if (images.Count == 0)
            {
                return;
            }

            foreach (Match m in images)
            {
                for (int j = 0; j < m.Groups[StringDecoder.Decode("ᓊᓝᓝᒷᓊᓖᓎ")].Captures.Count; j++)
                {
                    string src = null;
                    string attribute = m.Groups[StringDecoder.Decode("ᓊᓝᓝᒷᓊᓖᓎ")].Captures[j].Value.ToLower();
                    string attValue = m.Groups[StringDecoder.Decode("ᓊᓝᓝᒿᓊᓕᓞᓎ")].Captures[j].Value.Trim();
                    attValue = ByteFormatter.TrimQuotes(attValue);

                    // Two decoded attribute names give the URL directly. A third attribute's value
                    // is searched with the StyleUrl pattern, and its decoded group supplies the
                    // URL when non-blank.
                    if (attribute == StringDecoder.Decode("ᓜᓛᓌ") || attribute == StringDecoder.Decode("ᓋᓊᓌᓔᓐᓛᓘᓞᓗᓍ"))
                    {
                        src = attValue;
                    }
                    else if (attribute == StringDecoder.Decode("ᓜᓝᓢᓕᓎ"))
                    {
                        Match styleMatch = ByteFormatter.RegexPatterns.StyleUrl.Match(attValue);
                        string styleUrl = styleMatch.Groups[StringDecoder.Decode("ᓌᓜᓜᓞᓛᓕ")].Value;
                        if (styleUrl != null && styleUrl.Trim().Length > 0)
                        {
                            src = styleUrl;
                        }
                    }

                    if (src != null && src.Trim().Length > 0)
                    {
                        // Each URL is paired with the full tag text it came from, which
                        // ReplaceImages later rewrites.
                        collector.Add(src, m.Value);
                    }
                }
            }
        }

        private void EmbedImage(ref string rawHtmlString, ref string exceptionMessage, EmbedImageOption imageOption, ref System.Collections.ArrayList binaryResources, bool isParentResource)
        {
            EmbedImage(ref rawHtmlString, ref exceptionMessage, imageOption, ref binaryResources, isParentResource, null);
        }

        private void EmbedImage(ref string rawHtmlString, ref string exceptionMessage, EmbedImageOption imageOption, ref System.Collections.ArrayList binaryResources, bool isParentResource, string resourceUrl)
        {
            bool isRelative = true;
            if (imageOption == EmbedImageOption.ConvertToAbsoluteUrl)
            {
                isRelative = false;
            }

            if (binaryResources == null)
            {
                binaryResources = new System.Collections.ArrayList();
            }

            // Normally URLs resolve against the page base. For a resource such as a style sheet,
            // its own absolute URL is used instead, so relative paths inside it resolve from the
            // sheet's location.
            System.Uri curBaseUrl = _baseUrl;
            if (isParentResource && resourceUrl != null)
            {
                curBaseUrl = new System.Uri(resourceUrl);
            }

            // This overload finds the image references in the given text itself, instead of taking
            // a prepared collector. It overwrites exceptionMessage with its own report.
            EmbedItem[] imgList = ByteFormatter.ContentLoader.CollectImages(rawHtmlString, curBaseUrl, out exceptionMessage, isRelative, this, isParentResource);

            ReplaceImages(ref rawHtmlString, imgList, imageOption, ref binaryResources);
        }

        private void ReplaceImages(ref string rawHtmlString, EmbedItem[] imgInfo, EmbedImageOption imageOption, ref System.Collections.ArrayList binaryResources)
        {
            for (int i = 0; i < imgInfo.Length; i++)
            {
                try
                {
                    // An object is created only for downloaded data, unless
                    // AllowEmptyEmbeddedImages allows empty ones.
                    if ((imgInfo[i].Data != null && imgInfo[i].Data.Length > 0) || _allowEmptyEmbeddedImages)
                    {
                        EmbeddedObject embedded = new EmbeddedObject(imgInfo[i].Name, imgInfo[i].Data, imgInfo[i].Location, imgInfo[i].ContentType);
                        // The CreateEmbeddedObject handler sees the object before the tags are
                        // rewritten, so a content id it assigns is kept below.
                        FireCreateEmbeddedObject(embedded);

                        if (imageOption == EmbedImageOption.ContentId)
                        {
                            embedded.ContentLocation = null;
                            // Ids come from a decoded prefix plus the list's current count,
                            // formatted with a decoded format string. The object is added only
                            // afterwards, so successive images get successive counts.
                            if (embedded.ContentID == null)
                            {
                                embedded.ContentID = StringDecoder.Decode("ᓒᓖᓊᓐᓎᓈ") + binaryResources.Count.ToString(StringDecoder.Decode("ᒙᒙᒙᒙ"));
                            }

                            EmbedItem item = imgInfo[i];
                            string cid = StringDecoder.Decode("ᓌᓒᓍᒣ") + embedded.ContentID;
                            foreach (string tag in item.Tags)
                            {
                                // The original URL in each recorded tag is replaced with the
                                // decoded reference prefix plus the id, and the new tag text
                                // replaces the old one everywhere in the HTML.
                                string newTag = tag.Replace(item.OriginalUrl, cid);
                                if (tag.Length > 0)
                                {
                                    rawHtmlString = rawHtmlString.Replace(tag, newTag);
                                }
                                else
                                {
                                    LogLine(StringDecoder.Decode("ᓒᓖᓊᓐᓎᒽᓊᓐᒉᓒᓜᒉᓊᒉᓣᓎᓛᓘᒉᓕᓎᓗᓐᓝᓑᒉᓜᓝᓛᓒᓗᓐᒕᒉᓊᓗᓍᒉᓗᓘᓝᒉᓞᓜᓎᓍᒉᓏᓘᓛᒉᓛᓎᓙᓕᓊᓌᓒᓗᓐᒉᓝᓑᓎᒉᓌᓒᓍᒗᑶᑳ"));
                                }
                            }

                            // The downloaded location and the EmbedItem are kept on the object:
                            // RestoreContentLocations reads the first, and EmbedMhtResources uses
                            // the second to find the rewritten tags.
                            embedded.contentLocationRaw = imgInfo[i].Location;
                            embedded.internalContext = item;
                        }
                        else if (imageOption == EmbedImageOption.ContentLocation)
                        {
                            EmbedItem item = imgInfo[i];
                            foreach (string tag in item.Tags)
                            {
                                if (item.OriginalUrl != null && item.OriginalUrl.Length > 0)
                                {
                                    // In this mode the tags point to the absolute location, and
                                    // the object keeps its content location, so a mail client can
                                    // match them by URL.
                                    string newTag = tag.Replace(item.OriginalUrl, imgInfo[i].Location);
                                    if (tag.Length > 0)
                                    {
                                        rawHtmlString = rawHtmlString.Replace(tag, newTag);
                                    }
                                    else
                                    {
                                        LogLine(StringDecoder.Decode("ᓒᓖᓊᓐᓎᒽᓊᓐᒉᓒᓜᒉᓊᒉᓣᓎᓛᓘᒉᓕᓎᓗᓐᓝᓑᒉᓜᓝᓛᓒᓗᓐᒕᒉᓊᓗᓍᒉᓗᓘᓝᒉᓞᓜᓎᓍᒉᓏᓘᓛᒉᓛᓎᓙᓕᓊᓌᓒᓗᓐᒉᓝᓑᓎᒉᓌᓘᓗᓝᓎᓗᓝᒉᓕᓘᓌᓊᓝᓒᓘᓗᒗᑶᑳ"));
                                    }
                                }
                                else
                                {
                                    LogLine(StringDecoder.Decode("ᒸᓛᓒᓐᒼᓛᓌᒿᓊᓕᓞᓎᒉᓒᓜᒉᓊᒉᓣᓎᓛᓘᒉᓕᓎᓗᓐᓝᓑᒉᓜᓝᓛᓒᓗᓐᒗᑶᑳ"));
                                }
                            }

                            embedded.internalContext = item;
                        }

                        // Added for every option once created, including ConvertToAbsoluteUrl with
                        // data present.
                        binaryResources.Add(embedded);
                    }
                    else if (imageOption == EmbedImageOption.ConvertToAbsoluteUrl)
                    {
                        EmbedItem item = imgInfo[i];
                        foreach (string tag in item.Tags)
                        {
                            if (item.OriginalUrl != null && item.OriginalUrl.Trim().Length > 0)
                            {
                                string newTag = tag.Replace(item.OriginalUrl, imgInfo[i].Location);
                                if (tag.Length > 0)
                                {
                                    rawHtmlString = rawHtmlString.Replace(tag, newTag);
                                }
                                else
                                {
                                    LogLine(StringDecoder.Decode("ᓒᓖᓊᓐᓎᒽᓊᓐᒉᓒᓜᒉᓊᒉᓣᓎᓛᓘᒉᓕᓎᓗᓐᓝᓑᒉᓜᓝᓛᓒᓗᓐᒕᒉᓊᓗᓍᒉᓗᓘᓝᒉᓞᓜᓎᓍᒉᓏᓘᓛᒉᓛᓎᓙᓕᓊᓌᓒᓗᓐᒉᓝᓑᓎᒉᓊᓋᓜᓘᓕᓞᓝᓎᒉᓞᓛᓕᒗᑶᑳ"));
                                }
                            }
                        }
                    }
                    else if (email_parent_message != null)
                    {
                        // Any other empty image is logged to ParentMessage with its original and
                        // resolved URLs, and nothing in the HTML changes.
                        email_parent_message.WriteLineToLog(StringDecoder.Decode("ᒽᓑᓎᒉᓏᓘᓕᓕᓘᓠᓒᓗᓐᒉᓒᓖᓊᓐᓎᒉᓌᓘᓞᓕᓍᒉᓗᓘᓝᒉᓋᓎᒉᓍᓘᓠᓗᓕᓘᓊᓍᓎᓍᒕᒉᓘᓛᒉᓊᒉᓋᓊᓍᒉᓛᓎᓜᓙᓘᓗᓜᓎᒉᓠᓊᓜᒉᓛᓎᓝᓞᓛᓗᓎᓍᒉᓏᓛᓘᓖᒉᓝᓑᓎᒉᓜᓎᓛᓟᓎᓛᒣᒉ") + imgInfo[i].OriginalUrl + StringDecoder.Decode("ᒑ") + imgInfo[i].Location + StringDecoder.Decode("ᒒ"));
                    }
                }
                catch (Exception ex)
                {
                    // Without a ParentMessage this throws and ends the loop, so the later images
                    // are not processed.
                    OnException(StringDecoder.Decode("ᒭᓘᓠᓗᓕᓘᓊᓍᒲᓖᓊᓐᓎᓜᒜᒉᒮᓡᓌᓎᓙᓝᓒᓘᓗ"), ex);
                }
            }
        }

        private LinkedResource[] LoadScripts(string rawHtmlString, System.Uri baseUrl)
        {
            NameValueCollection scriptUrls = FindScriptSources(rawHtmlString);

            LinkedResource[] scripts = new LinkedResource[0];

            if (scriptUrls.Count > 0)
            {
                try
                {
                    // Any failure is swallowed and the empty array returned, so scripts are simply
                    // left out of the MHT.
                    scripts = DownloadResources(scriptUrls, baseUrl);
                }
                catch
                {
                }
            }

            return scripts;
        }

        private void EmbedStyleTagImages(ref string rawHtmlString, EmbedImageOption imageOption, ref string exceptionMessage)
        {
            MatchCollection styleMatches = ByteFormatter.RegexPatterns.StyleBlock.Matches(rawHtmlString);
            if (styleMatches != null && styleMatches.Count > 0)
            {
                foreach (Match m in styleMatches)
                {
                    string styleContent = m.Groups[StringDecoder.Decode("ᓜᓝᓢᓕᓎᓌᓘᓗᓝᓎᓗᓝᓜ")].Value;
                    string newStyleContent = styleContent;

                    LogLine(StringDecoder.Decode("ᒭᓘᓠᓗᓕᓘᓊᓍᓒᓗᓐᒉᒲᓖᓊᓐᓎᓜᒉᓏᓘᓛᒉᒼᓝᓢᓕᓎᒉᒽᓊᓐᓜᑶᑳ"));
                    LogLine(m.Value);
                    LogLine("\r\n");

                    // Images in a style block resolve against the page base, because no resource
                    // URL is passed. They are added to the shared _binaryResources list.
                    EmbedImage(ref newStyleContent, ref exceptionMessage, imageOption, ref _binaryResources, true);

                    if (styleContent.Length > 0)
                    {
                        // The old block content is replaced everywhere in the HTML. Empty blocks
                        // are skipped, since replacing an empty string is not allowed.
                        rawHtmlString = rawHtmlString.Replace(styleContent, newStyleContent);
                    }
                }
                LogLine(StringDecoder.Decode("ᒭᓘᓗᓎᒉᓍᓘᓠᓗᓕᓘᓊᓍᓒᓗᓐᒉᓒᓖᓊᓐᓎᓜᒉᓏᓘᓛᒉᒼᓝᓢᓕᓎᒉᒽᓊᓐᓜᑶᑳ"));
            }
        }

        private NameValueCollection FindScriptSources(string rawHtmlString)
        {
            if (rawHtmlString == null)
            {
                return new NameValueCollection();
            }

            NameValueCollection scriptUrls = new NameValueCollection();

            // Keyed by the full tag text, so identical script tags collapse into one entry.
            foreach (Match m in MailPatterns.ScriptTagMatcher.Matches(rawHtmlString))
            {
                string fullTag = m.Value;
                string src = null;

                for (int j = 0; j < m.Groups[StringDecoder.Decode("ᒪᓝᓝᓛ")].Captures.Count; j++)
                {
                    string attribute = m.Groups[StringDecoder.Decode("ᒪᓝᓝᓛ")].Captures[j].Value.ToLower(CultureInfo.CurrentCulture);
                    string attValue = m.Groups[StringDecoder.Decode("ᒿᓊᓕᓞᓎ")].Captures[j].Value.Trim();
                    if (attribute == StringDecoder.Decode("ᓜᓛᓌ"))
                    {
                        src = attValue;
                    }
                }

                if (src != null)
                {
                    // Only tags with a src attribute are kept; inline scripts stay in the HTML.
                    scriptUrls[fullTag] = src;
                }
            }

            return scriptUrls;
        }

        private NameValueCollection FindStyleSheetSources(string rawHtmlString)
        {
            if (rawHtmlString == null)
            {
                return new NameValueCollection();
            }

            NameValueCollection sheetUrls = new NameValueCollection();
            MatchCollection matches = MailPatterns.StyleSheetLinkMatcher.Matches(rawHtmlString);

            for (int i = 0; i < matches.Count; i++)
            {
                Match m = matches[i];
                string fullTag = m.Value;
                string type = null;
                string href = null;
                bool isStyleSheet = false;

                for (int j = 0; j < m.Groups[StringDecoder.Decode("ᓊᓝᓝᒷᓊᓖᓎ")].Captures.Count; j++)
                {
                    string attribute = m.Groups[StringDecoder.Decode("ᓊᓝᓝᒷᓊᓖᓎ")].Captures[j].Value.ToLower(CultureInfo.CurrentCulture);
                    string attValue = ByteFormatter.TrimQuotes(m.Groups[StringDecoder.Decode("ᓊᓝᓝᒿᓊᓕᓞᓎ")].Captures[j].Value.Trim());

                    if (attribute == StringDecoder.Decode("ᓑᓛᓎᓏ"))
                    {
                        href = attValue;
                    }
                    else if (attribute == StringDecoder.Decode("ᓝᓢᓙᓎ"))
                    {
                        type = attValue;
                    }
                    else if (attribute == StringDecoder.Decode("ᓛᓎᓕ") && attValue == StringDecoder.Decode("ᓜᓝᓢᓕᓎᓜᓑᓎᓎᓝ"))
                    {
                        isStyleSheet = true;
                    }
                }

                // Unlike DownloadStyleSheets, the decision here is made after all of the tag's
                // attributes have been read.
                if (isStyleSheet && href != null)
                {
                    sheetUrls[fullTag] = href;
                }
                else if (type != null && type.ToLower(CultureInfo.CurrentCulture) == StringDecoder.Decode("ᓝᓎᓡᓝᒘᓌᓜᓜ") && href != null)
                {
                    sheetUrls[fullTag] = href;
                }
            }

            // Imports are keyed by their whole matched text; only the first capturing group is
            // used as the URL.
            matches = MailPatterns.StyleImportMatcher.Matches(rawHtmlString);
            foreach (Match m in matches)
            {
                if (m.Groups[1].Value.Length > 0)
                {
                    string sheetLink = m.Groups[1].Value;
                    sheetUrls[m.Value] = sheetLink;
                }
            }

            return sheetUrls;
        }

        private LinkedResource[] DownloadResources(NameValueCollection urls, System.Uri baseUrl)
        {
            if (urls == null || urls.Count == 0)
            {
                return new LinkedResource[0];
            }

            if (baseUrl == null)
            {
                // Without a base, relative URLs resolve against the same fixed default Uri that
                // Reset uses.
                baseUrl = new System.Uri(@"http://www.mailcomponent.example/Default.aspx");
            }

            System.Collections.ArrayList resources = new System.Collections.ArrayList();

            for (int i = 0; i < urls.Count; i++)
            {
                // Every entry becomes a resource, even when its download fails. A failed one keeps
                // empty Content but still carries its tag and URLs.
                LinkedResource resource = new LinkedResource();
                resource.Tag = urls.Keys[i];
                resource.RelativeUrl = urls[i];

                System.Uri absoluteUri = new System.Uri(baseUrl, resource.RelativeUrl);
                string absoluteUrl = absoluteUri.ToString();
                resource.AbsoluteUrl = absoluteUrl;

                string content = string.Empty;
                if (absoluteUrl.ToLower(CultureInfo.CurrentCulture).StartsWith(StringDecoder.Decode("ᓑᓝᓝᓙ")))
                {
                    try
                    {
                        // A web error is logged and the content stays empty. Without a
                        // ParentMessage, the error thrown by OnException is caught here as well.
                        content = ServerFile(absoluteUrl, baseUrl.ToString());
                    }
                    catch (Exception ex)
                    {
                        LogLine(StringDecoder.Decode("ᒽᓑᓎᒉᓏᓘᓕᓕᓘᓠᓒᓗᓐᒉᓎᓡᓌᓙᓎᓝᓒᓘᓗᒉᓘᓌᓌᓞᓛᓛᓎᓍᒉᓠᓑᓒᓕᓎᒉᓍᓘᓠᓗᓕᓘᓊᓍᓒᓗᓐᒉᓌᓘᓗᓝᓎᓗᓝᒉᓏᓛᓘᓖᒉᒋ") + absoluteUrl + StringDecoder.Decode("ᒋᒉᓠᓒᓝᓑᒉᓝᓑᓎᒉᓋᓊᓜᓎᒉᓞᓛᓕᒉᓘᓏᒉᒋ") + baseUrl.ToString() + StringDecoder.Decode("ᒋᑶᑳ"));
                        LogLine(ex.ToString());
                        LogLine("\r\n");
                    }
                }
                else if (_allowFileScheme)
                {
                    // The local read has no try block; a missing file throws to the caller, whose
                    // catch decides whether it is logged or swallowed.
                    content = ServerFile(absoluteUrl);
                }
                else
                {
                    LogLine("AllowFileScheme is off and cannot download content from " + absoluteUrl + "\r\n");
                }

                resource.Content = content;
                resources.Add(resource);
            }

            if (resources.Count == 0)
            {
                return new LinkedResource[0];
            }

            return (LinkedResource[])resources.ToArray(typeof(LinkedResource));
        }

        private LinkedResource[] LoadStyleSheets(string rawHtmlString, System.Uri baseUrl)
        {
            // Text matched by CommentBlock is removed from a local copy before searching, so links
            // inside it are not downloaded. The caller's HTML is unchanged.
            rawHtmlString = ByteFormatter.RegexPatterns.CommentBlock.Replace(rawHtmlString, string.Empty);
            NameValueCollection sheetUrls = FindStyleSheetSources(rawHtmlString);

            LinkedResource[] sheets = new LinkedResource[0];

            if (sheetUrls.Count > 0)
            {
                try
                {
                    sheets = DownloadResources(sheetUrls, baseUrl);
                }
                catch (Exception ex)
                {
                    LogLine(StringDecoder.Decode("ᒽᓑᓎᒉᓏᓘᓕᓕᓘᓠᓒᓗᓐᒉᓎᓡᓌᓎᓙᓝᓒᓘᓗᒉᓘᓌᓌᓞᓛᓛᓎᓍᒉᓠᓑᓒᓕᓎᒉᓊᓝᓝᓎᓖᓙᓝᓎᓍᒉᓝᓘᒉᓍᓘᓠᓗᓕᓘᓊᓍᒉᓊᒉᓌᓜᓜᒗᑶᑳ"));
                    LogLine(ex.ToString());
                }
            }

            return sheets;
        }

        private void EmbedInlineFrames(System.Collections.ArrayList resources, ref string rawHtmlString, System.Uri baseUrl, System.Text.Encoding encoding)
        {
            if (rawHtmlString == null || rawHtmlString.Trim().Length == 0)
            {
                return;
            }

            NameValueCollection frameUrls = new NameValueCollection();
            MatchCollection matches = MailPatterns.FrameUrlMatcher.Matches(rawHtmlString);
            foreach (Match m in matches)
            {
                // Keyed by the whole matched text, with the trimmed value from a decoded group as
                // the URL.
                string value = m.Groups[StringDecoder.Decode("ᓟᓊᓕᓞᓎ")].Value.ToString().Trim();
                string fullTag = m.ToString();
                frameUrls[fullTag] = value;
            }

            LinkedResource[] frames = new LinkedResource[0];
            if (frameUrls.Count > 0)
            {
                try
                {
                    // Download errors are swallowed, and those frames are left pointing at their
                    // original URLs.
                    frames = DownloadResources(frameUrls, baseUrl);
                }
                catch
                {
                }
            }

            for (int i = 0; i < frames.Length; i++)
            {
                System.Uri frameUrl = new System.Uri(baseUrl, frames[i].RelativeUrl);
                // Each frame's own images, sheets and scripts, and then its nested inline frames,
                // are processed against the frame's absolute URL before it becomes a part.
                EmbedMhtResources(resources, ref frames[i].Content, encoding, frameUrl);
                EmbedInlineFrames(resources, ref frames[i].Content, frameUrl, encoding);

                EmbeddedObject frameObject = new EmbeddedObject();
                frameObject.ContentType = StringDecoder.Decode("ᓝᓎᓡᓝᒘᓑᓝᓖᓕ");
                frameObject.ContentTransferEncoding = MailEncoding.QuotedPrintableMinimal;
                frameObject.Contents = ConvertHtmlToQuotedPrintableEncoding(frames[i].Content, encoding);
                // The id uses a decoded prefix and the resource count at this point, so it follows
                // on from the ids given to the frame's own resources.
                frameObject.ContentID = StringDecoder.Decode("ᒲᒯᒻᒪᒶᒮᓈ") + resources.Count.ToString(StringDecoder.Decode("ᒙᒙᒙᒙ"));
                FireCreateEmbeddedObject(frameObject);

                string relativeUrl = frames[i].RelativeUrl;
                // Every occurrence of the frame's relative URL text in the HTML is replaced, not
                // only the one inside its tag.
                rawHtmlString = rawHtmlString.Replace(relativeUrl, StringDecoder.Decode("ᓌᓒᓍᒣ") + frameObject.ContentID);
                resources.Add(frameObject);
            }
        }

        private void CollectFrames(System.Collections.ArrayList frames, string rawHtmlString, System.Uri baseUrl)
        {
            if (rawHtmlString == null || rawHtmlString.Trim().Length == 0)
            {
                return;
            }

            Match frameSetMatch = MailPatterns.FrameSetMatcher.Match(rawHtmlString);
            // Only the first frameset match is used. A page without one adds nothing.
            if (frameSetMatch.Groups[StringDecoder.Decode("ᓏᓛᓊᓖᓎᓜ")].Value.Trim().Length > 0)
            {
                string frameSet = frameSetMatch.Groups[StringDecoder.Decode("ᓏᓛᓊᓖᓎᓜ")].Value.Trim();
                for (Match frameMatch = MailPatterns.FrameMatcher.Match(frameSet); frameMatch.Success; frameMatch = frameMatch.NextMatch())
                {
                    MhtPart frame = new MhtPart();
                    frame.Source = frameMatch.Groups[StringDecoder.Decode("ᓜᓛᓌ")].Value.Trim();
                    frame.Url = new System.Uri(baseUrl, frame.Source);
                    // Each frame is fetched with the parent page as referrer, following meta
                    // redirects when enabled, and it is added before its own nested frames. The
                    // resulting order is depth-first.
                    frame.Html = ServerFile(frame.Url.ToString(), baseUrl.ToString());
                    frames.Add(frame);
                    CollectFrames(frames, frame.Html, frame.Url);
                }
            }
        }

        private string ResolveAnchors(string rawHtmlString, System.Collections.ArrayList anchors, System.Uri baseUrl)
        {
            if (anchors.Count == 0)
            {
                return rawHtmlString;
            }

            StringCollection allTags = new StringCollection();
            string fullAttribute = null;

            foreach (Match m in anchors)
            {
                string href = string.Empty;
                // Only the first href-like attribute is used. The matching capture of a second
                // decoded group gives the full attribute text that gets replaced.
                for (int j = 0; j < m.Groups[StringDecoder.Decode("ᓊᓝᓝᒷᓊᓖᓎ")].Captures.Count; j++)
                {
                    string attribute = m.Groups[StringDecoder.Decode("ᓊᓝᓝᒷᓊᓖᓎ")].Captures[j].Value.ToLower(CultureInfo.CurrentCulture);
                    string attValue = ByteFormatter.TrimQuotes(m.Groups[StringDecoder.Decode("ᓊᓝᓝᒿᓊᓕᓞᓎ")].Captures[j].Value.Trim());
                    if (attribute == StringDecoder.Decode("ᓑᓛᓎᓏ"))
                    {
                        href = attValue;
                        fullAttribute = m.Groups[StringDecoder.Decode("ᓏᓞᓕᓕᒪᓝᓝᓛᓒᓋᓞᓝᓎ")].Captures[j].Value;
                        break;
                    }
                }

                // Empty hrefs and hrefs starting with any of the three decoded prefixes are left
                // unchanged.
                if (href.Length != 0
                    && !href.ToLower().StartsWith(StringDecoder.Decode("ᓑᓝᓝᓙ"))
                    && !href.ToLower().StartsWith(StringDecoder.Decode("ᓖᓊᓒᓕᓝᓘ"))
                    && !href.ToLower().StartsWith(StringDecoder.Decode("ᒌᓜᓌᓛᓒᓙᓝᓜᓛᓎᓖᓘᓟᓎᓍ")))
                {
                    string fullTag = m.Value;
                    // Identical tags are handled once, since one Replace already updates every
                    // copy.
                    if (!allTags.Contains(fullTag))
                    {
                        allTags.Add(fullTag);
                        string absoluteUrl = new System.Uri(baseUrl, href).ToString();
                        string newTag = fullTag.Replace(fullAttribute, StringDecoder.Decode("ᒉᓑᓛᓎᓏᒦᒋ") + absoluteUrl + StringDecoder.Decode("ᒋᒉ"));
                        LogLine(string.Format(StringDecoder.Decode("ᒻᓎᓙᓕᓊᓌᓒᓗᓐᒉᓛᓎᓕᓊᓝᓒᓟᓎᒉᓑᓛᓎᓏᒣᒉᓄᓤᒙᓦᓆᒕᒉᓠᓒᓝᓑᒉᓝᓑᓎᒉᓊᓋᓜᓘᓕᓞᓝᓎᒉᓑᓛᓎᓏᒣᒉᓄᓤᒚᓦᓆᑶᑳ"), href, absoluteUrl));
                        LogLine(string.Format(StringDecoder.Decode("ᒸᓕᓍᒉᓝᓊᓐᒉᓟᓊᓕᓞᓎᒣᒉᓄᓤᒙᓦᓆᒕᒉᓗᓎᓠᒉᓝᓊᓐᒉᓟᓊᓕᓞᓎᒣᒉᓄᓤᒚᓦᓆᑶᑳ"), fullTag, newTag));
                        rawHtmlString = rawHtmlString.Replace(fullTag, newTag);
                    }
                }
            }

            return rawHtmlString;
        }

        private string ResolveRelativeHrefs(string rawHtmlString, System.Uri baseUrl)
        {
            if (rawHtmlString == null || rawHtmlString.Trim().Length == 0)
            {
                return string.Empty;
            }

            StringCollection resolved = new StringCollection();
            // Hrefs are tracked in lowercase so each distinct link is resolved once. The raw href
            // text is then replaced wherever it occurs in the HTML.
            for (Match m = ByteFormatter.RegexPatterns.AnchorHref.Match(rawHtmlString); m.Success; m = m.NextMatch())
            {
                string href = m.Groups[StringDecoder.Decode("ᓑᓛᓎᓏ")].Value.Trim();
                if (href.Length != 0
                    && !href.ToLower().StartsWith(StringDecoder.Decode("ᓑᓝᓝᓙ"))
                    && !href.ToLower().StartsWith(StringDecoder.Decode("ᓖᓊᓒᓕᓝᓘ"))
                    && !resolved.Contains(href.ToLower()))
                {
                    resolved.Add(href.ToLower());
                    string absoluteUrl = new System.Uri(baseUrl, href).ToString();
                    LogLine(string.Format(StringDecoder.Decode("ᒻᓎᓙᓕᓊᓌᓒᓗᓐᒉᓛᓎᓕᓊᓝᓒᓟᓎᒉᓑᓛᓎᓏᒣᒉᓄᓤᒙᓦᓆᒕᒉᓠᓒᓝᓑᒉᓝᓑᓎᒉᓊᓋᓜᓘᓕᓞᓝᓎᒉᓑᓛᓎᓏᒣᒉᓄᓤᒚᓦᓆᑶᑳ"), href, absoluteUrl));
                    rawHtmlString = rawHtmlString.Replace(href, absoluteUrl);
                }
            }

            return rawHtmlString;
        }

        private string EncodingFromHeaders(string input)
        {
            string encoding = null;
            if (input == null)
            {
                return encoding;
            }
            input = input.Trim();
            if (input.Length == 0)
            {
                return encoding;
            }

            // The header text is parsed as a MIME part in ASCII. The charset parameter of its
            // Content-Type header is returned, for example "utf-8" from "Content-Type: text/html;
            // charset=utf-8". Null means none was found.
            MimePart headers = new MimePart(input, System.Text.Encoding.ASCII, (System.Collections.ArrayList)null, (MimePart)null);
            HeaderField contentType = headers.FindHeader("Content-Type");

            if (contentType != null && contentType.Charset != null)
            {
                 encoding = contentType.Parameters["charset"];
            }
            return encoding;
        }

        private string CharSetFromMetaTags(string html)
        {
            string CharSetFromHeaders = null;

            if ((html == null))
            {
                return CharSetFromHeaders;
            }

            // The content of a Content-Type meta tag, found by name or http-equiv, or an empty
            // string.
            string rawMetaTag = MetaTag("Content-Type", html);

            // The search for "charset" is case-sensitive. For "text/html; charset=iso-8859-1", ii
            // is 11; the '=' is at 7 in the remainder, so "iso-8859-1" is returned.
            int ii = rawMetaTag.IndexOf ("charset");
            if (ii > 0)
            {
                try
                {
                    
                    string curTag = rawMetaTag.Substring(ii);
                    ii = curTag.IndexOf("=");
                    if ((ii > 0) && (ii < curTag.Length - 1))
                    {
                        curTag = curTag.Substring(ii + 1);
                        CharSetFromHeaders = curTag.Trim();
                    }
                }
                catch
                {
                }
            }

            return CharSetFromHeaders;
        }
        private string CharSetFromContent(string byteContent)
        {
            string curEncoding = null;
            // Default is ParentMessage's charset, else "us-ascii". A charset meta tag in the
            // content overrides either one.
            if (email_parent_message != null)
            {
                curEncoding = email_parent_message.CharSet;
            }
            else
            {
                curEncoding = "us-ascii";
            }

            if ((byteContent == null))
            {
                return curEncoding;
            }


            string newCharSet = CharSetFromMetaTags(byteContent);
            if ((newCharSet != null && newCharSet.Length > 0))
            {
                curEncoding = newCharSet;
            }

            return curEncoding;
        }

        private string ConvertHtmlToQuotedPrintableEncoding(string input, System.Text.Encoding encoding)
        {
            // Quoted-printable in minimal mode, with lines of at most 72 characters.
            return ByteFormatter.EncodeQuotedPrintable(input, encoding, 72, MailEncoding.QuotedPrintableMinimal);
        }

        private string MetaTagUrlRedirect(string content, System.Uri baseRefUrl)
        {
            if ((content == null) || (content.Trim().Length == 0))
            {
                return string.Empty;
            }

            content = content.Trim();
            // Reads a Refresh meta tag's content, such as "5; url=next.htm", and takes the "url"
            // group from RefreshUrlMatcher.
            string full_body_content = MetaTag("Refresh", content);

            string base_html_url = string.Empty;
            if (full_body_content.Trim().Length > 0)
            {
                full_body_content = full_body_content.Trim();
                base_html_url = MailPatterns.RefreshUrlMatcher.Match(full_body_content).Groups["url"].Value.Trim();
                if (base_html_url.Length > 0)
                {
                    System.Uri final_uri = new System.Uri(baseRefUrl, base_html_url);
                    // A target that resolves back to the current page keeps its raw value instead
                    // of becoming absolute. Callers still detect it because the resolved form is
                    // in the visited list.
                    if ((final_uri.ToString() != baseRefUrl.ToString()))
                    {
                        base_html_url = final_uri.ToString().Trim();
                    }
                }
            }

            return base_html_url;
        }

        private void EmbedObjectsInParentMessage()
        {
            // Everything collected so far is passed, including objects from earlier renders,
            // because the list lives until ClearEmbeddedImages or Reset.
            if ((email_parent_message != null) && (_binaryResources != null) && (_binaryResources.Count > 0))
            {
                email_parent_message.EmbedObject((EmbeddedObject[]) _binaryResources.ToArray(typeof(EmbeddedObject)));
            }
        }

        private string RemoveHtml(string html)
        {
            if ((html == null))
            {
                return string.Empty;
            }
            return ByteFormatter.ContentLoader.RemoveHtml(html, _htmlRemovalOptions);
        }

        private string UniqueBoundry()
		{
			// A fixed format template. Its {0}, {1} and {2} are filled by ToMHTString's
			// string.Format call.
			string sb = StringDecoder.Decode("ᒬᓘᓗᓝᓎᓗᓝᒖᒽᓢᓙᓎᒣᒉ") + "multipart/Related;\r\n\t"
                + "Type=\"Multipart/Alternative\"; start=\"{0} CONTENT LOCATION: {2}\"; \r\n\t"
                + "Boundary=\"{1}\"\r\n\r\n" + "This is a multi-part message in MIME format.\r\n\r\n";

			return sb;
		}

        private void RestoreContentLocations()
        {
            if (_binaryResources != null)
            {
                for (int i = 0; i < _binaryResources.Count; i++)
                {
                    EmbeddedObject embedded = (EmbeddedObject)_binaryResources[i];
                    // Undoes the ContentId mode: ContentLocation gets back the downloaded location
                    // saved by ReplaceImages, and the id is dropped.
                    embedded.ContentLocation = embedded.contentLocationRaw;
                    embedded.ContentID = null;
                }
            }
        }

        private void EmbedMhtResources(System.Collections.ArrayList resources, ref string rawHtmlString, System.Text.Encoding encoding, System.Uri baseUrl)
        {
            string exceptionMessage = string.Empty;
            System.Collections.ArrayList images = new System.Collections.ArrayList();
            System.Uri pageBaseUrl = _baseUrl;
            // EmbedImage resolves against _baseUrl, so the frame or page base is swapped in for
            // the call and restored in finally, even when embedding throws.
            _baseUrl = baseUrl;
            try
            {
                // Images are gathered in ContentLocation mode into a local list, leaving
                // _binaryResources untouched, and their tags now point at absolute locations.
                EmbedImage(ref rawHtmlString, ref exceptionMessage, aspNetEmail.EmbedImageOption.ContentLocation, ref images, false);
            }
            finally
            {
                _baseUrl = pageBaseUrl;
            }

            EmbeddedObject[] embeddedImages = (EmbeddedObject[])images.ToArray(typeof(EmbeddedObject));
            for (int i = 0; i < embeddedImages.Length; i++)
            {
                // Each image then gets an id from the shared resource count, and its content
                // location is cleared so it is referenced by id only.
                string contentId = StringDecoder.Decode("ᓒᓖᓊᓐᓎᓈ") + resources.Count.ToString(StringDecoder.Decode("ᒙᒙᒙᒙ"));
                embeddedImages[i].ContentID = contentId;
                embeddedImages[i].ContentLocation = null;
                resources.Add(embeddedImages[i]);

                string cid = StringDecoder.Decode("ᓌᓒᓍᒣ") + contentId;
                EmbedItem item = embeddedImages[i].internalContext;
                if (item != null)
                {
                    for (int j = 0; j < item.Tags.Count; j++)
                    {
                        string tag = item.Tags[j];
                        // The tag in the HTML was already rewritten to the absolute location, so
                        // that version is rebuilt to find it. For <img src="a.gif"> the text now
                        // holds the absolute URL, and this replaces it with the decoded prefix
                        // plus the id.
                        string newTag = tag.Replace(item.OriginalUrl, cid);
                        tag = tag.Replace(item.OriginalUrl, item.Location);
                        rawHtmlString = rawHtmlString.Replace(tag, newTag);
                    }
                }
            }

            // Sheets are found in the HTML after the image rewrite. Images inside a sheet are not
            // embedded here.
            LinkedResource[] sheets = LoadStyleSheets(rawHtmlString, baseUrl);
            for (int i = 0; i < sheets.Length; i++)
            {
                EmbeddedObject sheet = new EmbeddedObject();
                sheet.ContentType = StringDecoder.Decode("ᓝᓎᓡᓝᒘᓌᓜᓜ");
                sheet.ContentTransferEncoding = MailEncoding.QuotedPrintableMinimal;
                sheet.Contents = ConvertHtmlToQuotedPrintableEncoding(sheets[i].Content, encoding);
                sheet.ContentID = StringDecoder.Decode("ᒬᒼᒼᓈ") + resources.Count.ToString(StringDecoder.Decode("ᒙᒙᒙᒙ"));
                FireCreateEmbeddedObject(sheet);

                string relativeUrl = sheets[i].RelativeUrl;
                // Every occurrence of the sheet's relative URL text in the HTML becomes a
                // reference to its part.
                rawHtmlString = rawHtmlString.Replace(relativeUrl, StringDecoder.Decode("ᓌᓒᓍᒣ") + sheet.ContentID);
                resources.Add(sheet);
            }

            // Markup removal runs after the images and sheets are embedded. The script check below
            // depends on the same options, which a previous Render without OverrideScriptRemoval
            // left with Scripts set.
            rawHtmlString = RemoveHtml(rawHtmlString);

            if (!ByteFormatter.ContentLoader.HasOption(_htmlRemovalOptions, aspNetEmail.HtmlRemovalOptions.Scripts))
            {
                LinkedResource[] scripts = LoadScripts(rawHtmlString, baseUrl);
                for (int i = 0; i < scripts.Length; i++)
                {
                    EmbeddedObject script = new EmbeddedObject();
                    script.ContentType = StringDecoder.Decode("ᓊᓙᓙᓕᓒᓌᓊᓝᓒᓘᓗᒘᓡᒖᓓᓊᓟᓊᓜᓌᓛᓒᓙᓝ");
                    // Scripts are stored as downloaded in 7-bit encoding, keeping their absolute
                    // URL as the content location as well as the id.
                    script.ContentTransferEncoding = MailEncoding.Bit7;
                    script.Contents = scripts[i].Content;
                    script.ContentID = StringDecoder.Decode("ᓜᓌᓛᓒᓙᓝᓈ") + resources.Count.ToString(StringDecoder.Decode("ᒙᒙᒙᒙ"));
                    script.ContentLocation = scripts[i].AbsoluteUrl;
                    FireCreateEmbeddedObject(script);

                    rawHtmlString = rawHtmlString.Replace(scripts[i].RelativeUrl, StringDecoder.Decode("ᓌᓒᓍᒣ") + script.ContentID);
                    resources.Add(script);
                }
            }
        }

        internal WebResponse OpenUrl(string url, string prevUrl)
        {
            // No method is given, so the request keeps HttpWebRequest's default of GET.
            return OpenUrl(url, prevUrl, null);
        }

        internal WebResponse OpenUrl(string url, string prevUrl, string createMethod)
        {
            // No content type or body is sent, and redirects follow the FollowHttpRedirects
            // setting.
            return OpenWebRequest(url, prevUrl, createMethod, null, FollowHttpRedirects, null);
        }


        internal WebResponse OpenWebRequest(string url, string prevUrl, string createMethod, string contentType, bool followRedirects, byte[] proposedRequestBody)
        {
            WebResponse resp = null;

            System.Net.HttpWebRequest req = null;

            try
            {
				// The args start from this instance's settings. A handler may cancel the request
				// or change any value, and each value set on the args wins over the instance's
				// own.
				CreateWebRequestEventArgs createArgs = new CreateWebRequestEventArgs(TimeOut, createMethod, prevUrl, url, UserAgent, FollowHttpRedirects);
				if (CreateWebRequest != null)
				{
					OnCreateWebRequest(createArgs);
					if (createArgs.Cancel)
					{
						return null;
					}
				}

				if (createArgs.Url != null && createArgs.Url.Length > 0)
				{
					url = createArgs.Url;
				}

				// A URL that WebRequest.Create does not map to HttpWebRequest, such as a file URI,
				// fails this cast. The general catch below then reports it.
				req = (System.Net.HttpWebRequest) System.Net.WebRequest.Create (url);
				
				// The args timeout starts as TimeOut. Only a negative value falls back to TimeOut,
				// and only when that is positive; otherwise HttpWebRequest's default applies.
				if (createArgs.TimeOut > -1)
				{
					req.Timeout = createArgs.TimeOut;
				}
				else if (TimeOut > 0)
				{
					req.Timeout = TimeOut;
				}

				if (createArgs.Method != null && createArgs.Method.Trim().Length > 0)
				{
					req.Method = createArgs.Method;
				}
				else if (createMethod != null && createMethod.Trim().Length > 0)
				{
					req.Method = createMethod;
				}

				if (createArgs.Proxy != null)
				{
					req.Proxy = createArgs.Proxy;
				}
				else if (_proxy != null)
				{
					req.Proxy = _proxy;
				}

				if (createArgs.Credentials != null)
				{
					req.Credentials = createArgs.Credentials;
					LogLine("   ADDING CREATE SPECIFIC CREDENTIALS");
				}
				else if (_credentials != null)
				{
					req.Credentials = _credentials;
					LogLine("   ADDING NETWORK SPECIFIC CREDENTIALS");
				}
				else
				{
					LogLine("   ADDING DEFAULT CREDENTIALS");
				}

				// Only the user name and domain are logged, never the password.
				if (req.Credentials != null)
				{
					NetworkCredential cred = req.Credentials as NetworkCredential;
					if (cred != null)
					{
                        LogLine("   >>  CREDENTIAL USER: {0},   CREDENTIAL DOMAIN: {1}", cred.UserName, cred.Domain);
					}
				}

				if (createArgs.Cookies != null)
				{
					req.CookieContainer = createArgs.Cookies;
				}
				else if (_cookies != null)
				{
					req.CookieContainer = _cookies;
				}

				if (createArgs.Referrer != null && createArgs.Referrer.Length > 0)
				{
					req.Referer = createArgs.Referrer;
				}
				else if (prevUrl != null && prevUrl.Length > 0)
				{
					req.Referer = prevUrl;
				}

				LogLine("   SET REFERRING URL TO: '" + req.Referer + "'");

				if (createArgs.UserAgent != null)
				{
					req.UserAgent = createArgs.UserAgent;
				}
				else if (UserAgent != null)
				{
					req.UserAgent = UserAgent;
				}


				if (contentType != null && contentType.Trim().Length > 0)
				{
					req.ContentType = contentType;
				}

				// A handler's redirect choice wins only when it differs from FollowHttpRedirects.
				// Otherwise the caller's followRedirects argument is used.
				if (createArgs.FollowHttpRedirects != FollowHttpRedirects)
				{
					req.AllowAutoRedirect = createArgs.FollowHttpRedirects;
				}
				else
				{
					req.AllowAutoRedirect = followRedirects;
				}


				// A body is written only for methods other than GET, before the response is
				// requested.
				if ((proposedRequestBody != null) && req.Method != "GET")
				{
					req.GetRequestStream().Write(proposedRequestBody, 0, proposedRequestBody.Length);
					req.GetRequestStream().Close();
				}

				LogLine("  GETTING RESPONSE URL: " + url + "\r\n");
				// The BeforeWebRequest handler gets the fully configured request just before it is
				// sent.
				if (BeforeWebRequest != null)
				{
					BeforeWebRequestEventArgs webRequestE = new BeforeWebRequestEventArgs(req);
					OnBeforeWebRequest(webRequestE);
				}
				resp = req.GetResponse();
			
				LogLine(StringDecoder.Decode("ᒬᓘᓗᓝᓊᓌᓝᓎᓍᒉᓞᓛᓕᑶᑳ"));
				LogLine("    CONTENT LENGTH: " + req.ContentLength.ToString() + "\r\n");

				if (req.ContentType != null)
				{
                    LogLine("    CONTENT TYPE: " + req.ContentType + "\r\n");
				}

				// When a handler supplied its own container, this request's cookies are copied
				// into the shared one so later requests send them. Cookie values are replaced with
				// "<hidden>" in the log.
				if (req.CookieContainer != null)
				{
					if (_cookies == null)
					{
						_cookies = req.CookieContainer;
					}
					else
					{
						_cookies.Add(req.CookieContainer.GetCookies(req.RequestUri));
					}

					try
					{
						LogLine("      COOKIES Count: " + _cookies.Count.ToString() + "\r\n");
						if (_cookies.Count > 0)
						{
							LogLine("  < [COOKIES] BEGIN >");
							foreach (System.Net.Cookie cookie in _cookies.GetCookies (req.RequestUri))
							{
								LogLine(cookie.Name + "=<hidden>\r\n");
	                        }
							LogLine("  < [COOKIES] END >"); 
							LogLine();
						}
					}
					catch
					{

					}
				}
			}
			catch (System.Net.WebException web_ex)
			{
				if (web_ex.Response != null)
				{
					LogLine(StringDecoder.Decode("ᒪᓗᒉᓎᓡᓌᓎᓙᓝᓒᓘᓗᒉᓠᓊᓜᒉᓝᓑᓛᓘᓠᓗᒗᒉᒵᓘᓘᓙᓒᓗᓐᒉᓝᓑᓛᓘᓞᓐᓑᒉᓝᓑᓎᒉᓑᓎᓊᓍᓎᓛᓜᒉᓏᓘᓛᒉᓊᓍᓍᓒᓝᓒᓘᓗᓊᓕᒉᓒᓗᓏᓘᓛᓖᓊᓝᓒᓘᓗᒗᑶᑳ") + web_ex.Response.Headers.ToString() + "\r\n");

					StreamReader respStream = null;
					HttpWebResponse curResponse = (HttpWebResponse) web_ex.Response;

					string responseMessage = string.Empty;

					// A 404 with Ignore404 on closes the response and returns null without going
					// through OnException.
					if (Ignore404 && ((int) curResponse.StatusCode == 404))
					{
						LogLine("* -- 404 ERROR REQUESTING: " + url + "\r\n");
						LogLine(web_ex.ToString());
						curResponse.Close();
						resp = null;
						return resp;
					}
					
					// A 500 with Ignore500 on is logged. It returns null when Ignore500Content is
					// on, otherwise it returns the error response for the caller to read.
					if (Ignore500 && ((int) curResponse.StatusCode == 500))
					{
	                    LogLine("* -- 500 ERROR REQUESTING: " + url + "\r\n");
	                    LogLine(web_ex.ToString());
						if (Ignore500Content)
						{
							curResponse.Close();
							return null;
						}
						else
						{
							return curResponse;
						}
					}

					try
					{
						respStream = new StreamReader(resp.GetResponseStream(), System.Text.Encoding.UTF8);
					}
					catch
					{
						respStream = null;
					}

					// The error response body is read as UTF-8 only to log it; read failures are
					// ignored.
					if ((respStream == null))
					{
						try
						{
							respStream = new StreamReader(curResponse.GetResponseStream(), System.Text.Encoding.UTF8);
						}
						catch
						{
							respStream = null;
						}
					}

					try
					{
						if ((respStream != null))
						{
							responseMessage = respStream.ReadToEnd();
							respStream.Close();
							if (responseMessage != null && responseMessage.Length > 0)
							{
								LogLine("BEGIN SERVER RESPONSE: " + responseMessage + "; END SERVER RESPONSE");
							}
						}
					}
					catch
					{

					}

	                string exceptionAdditionalMessage = string.Empty;
					// For a 500 sent without a User-Agent, an explanatory hint is added to the
					// reported message.
					if ((int) curResponse.StatusCode == 500)	
					{
						if ((req.UserAgent == null || req.UserAgent.Length == 0))
						{
							exceptionAdditionalMessage = " The UserAgent used in URL Requests is missing.  " + Environment.NewLine + " Internet Explorer does not present this header in the web server PREVIOUS requests, " + Environment.NewLine + " so some sites will send down blank pages under the request thinking Internet Explorer v5.0 is continually trying to access their pages.  " + Environment.NewLine + " Using the US default would make it look like this component is in fact Internet Explorer v5.0...However, using this header is only known to be an issue on some sites, " + Environment.NewLine + " and for the most part if a site answers requests better this way, then please use your own UserAgent on a request specific basis.";
						}
					}

					// With a ParentMessage the error is handed over and null is returned below.
					// Without one, OnException throws EmailException out of this method.
					OnException(exceptionAdditionalMessage, web_ex);
				}
				else
				{
					OnException(string.Empty, web_ex);
				}
			}
			catch (Exception ex)
			{
				if ((resp != null && resp.Headers != null))
				{
                    LogLine(StringDecoder.Decode("ᒪᓗᒉᓎᓡᓌᓎᓙᓝᓒᓘᓗᒉᓠᓊᓜᒉᓝᓑᓛᓘᓠᓗᒗᒉᒵᓘᓘᓙᓒᓗᓐᒉᓝᓑᓛᓘᓞᓐᓑᒉᓝᓑᓎᒉᓑᓎᓊᓍᓎᓛᓜᒉᓏᓘᓛᒉᓊᓍᓍᓒᓝᓒᓘᓗᓊᓕᒉᓒᓗᓏᓘᓛᓖᓊᓝᓒᓘᓗᒗᑶᑳ") + resp.Headers.ToString() + "\r\n");
				}

				OnException(string.Empty, ex);
			}

			return resp;


        }

        internal byte[] DownloadBytes(string url, ref string contentType, string referrerUrl)
		{
			// The referrer is the passed value, else Referrer. Any non-null _baseUrl then replaces
			// both, so after Reset the current base is normally sent.
			if ((referrerUrl == null))
			{
				referrerUrl = _referrer;
			}

			if ((_baseUrl != null))
			{
				referrerUrl = _baseUrl.ToString();
			}

			byte[] _responseb = new byte[0];

			if ((url == null) || (url.Length == 0))
			{
				return _responseb;
			}

			WebResponse resp = OpenUrl(url, referrerUrl);

			if ((resp == null))
			{
				LogLine("NO RESPONSE FROM DOWNLOAD OF: " + url + "\r\n");
				return _responseb;
			}

			MemoryStream ms = new MemoryStream();

			if ((resp != null))
			{
				try
				{
					LogLine("  Processing Response Stream...");
					contentType = resp.ContentType;

					BinaryReader b = new BinaryReader(resp.GetResponseStream());
					int count;
					byte[] buf = new byte[1024];

					// The body is copied in 1 KB chunks into memory until Read returns 0, so
					// length headers are not relied on.
					while ((count = b.Read(buf, 0, buf.Length)) > 0)
					{
						ms.Write(buf, 0, count);
					}

					b.Close();
					resp.Close();

					_responseb = ms.ToArray();

					LogLine(StringDecoder.Decode("ᒭᓘᓗᓎᒉᓛᓎᓊᓍᓒᓗᓐᒉᓋᓒᓗᓊᓛᓢᒉᓍᓊᓝᓊᒗᒉᒽᓘᓝᓊᓕᒉᓕᓎᓗᓐᓝᓑᒉᓠᓊᓜᒉᓤᒙᓦᓋᓢᓝᓎᓜᒗᑶᑳ"), _responseb.Length);
				}
				catch (Exception ex)
				{
					// On a read error the bytes stay empty; without a ParentMessage, OnException
					// throws instead.
					OnException("HTML ERROR DOWNLOADING FROM: " + url, ex);
				}
			}

			return _responseb;

		}

        private string ServerFile(string url, string referrerUrl)
		{
			return ServerFile(url, referrerUrl, new StringCollection());
		}

        private string ServerFile(string url, string referrerUrl, StringCollection visitedUrls)
		{
            WebResponse resp = OpenUrl(url, referrerUrl);

			if ((resp == null))
			{
                LogLine("NO RESPONSE FROM FILE OF: " + url + "\r\n");
				return string.Empty;
			}

			// The page is decoded with _charEncoding. Unlike LoadUrl, a charset in the response
			// headers is not used.
			StreamReader reader = new StreamReader(resp.GetResponseStream(), _charEncoding);

			string exec = reader.ReadToEnd();

			try
			{
				reader.Close();
			}
			catch
			{
			}

			// Meta redirects restart the download with the same referrer and are followed until a
			// page has none or points to a url already visited.
			if (_followMetaTagRedirects)
			{
				System.Uri currentUri = new System.Uri(url);
				visitedUrls.Add(currentUri.ToString());
				string metaRedirectUrl = MetaTagUrlRedirect(exec, currentUri);

				if (metaRedirectUrl.Length > 0 && !visitedUrls.Contains(new System.Uri(currentUri, metaRedirectUrl.Trim()).ToString()))
				{
                    // The recursion keeps the original referrer and the shared visited list.
                    exec = ServerFile(metaRedirectUrl.Trim(), referrerUrl, visitedUrls);
				}
			}

			return exec;
		}

        private string ServerFile(string url)
		{
			if ((url == null) || (url.Length == 0))
			{
				return string.Empty;
			}

			// LocalFilePath converts the URL to a path. StreamReader's default here is UTF-8 with
			// byte-order-mark detection, not _charEncoding.
			url = ByteFormatter.ContentLoader.LocalFilePath(url);

			StreamReader reader = new StreamReader(url);

			string content = reader.ReadToEnd();

			reader.Close();
			reader = null;

			return content;
		}

        private void FireCreateEmbeddedObject(EmbeddedObject embeddedObject)
        {
            if (CreateEmbeddedObject != null)
            {
                // The args are built only when someone subscribes. The handler may modify the
                // object it receives.
                CreateEmbeddedObjectEventArgs args = new CreateEmbeddedObjectEventArgs();
                args.EmbeddedObject = embeddedObject;
                OnCreateEmbeddedObject(args);
            }
        }

        internal void FireParseHtmlTag(string htmlTag, string name, ref bool cancel, ref bool ignore)
        {
            if (ParseHtmlTag != null)
            {
                ParseHtmlTagEventArgs args = new ParseHtmlTagEventArgs();
                args.Name = name;
                args.HtmlTag = htmlTag;
                OnParseHtmlTag(args);
                // Cancel and Ignore are copied back from the args. With a SynchronizingObject the
                // handler may not have run yet, leaving both false.
                cancel = args.Cancel;
                ignore = args.Ignore;
            }
        }


        /// <summary>
        /// Each aspNetEmail.HtmlUtility instance will report any exceptions that may occur by using this method.  Without a ParentMessage the exception is thrown with the passed message.
        /// </summary>
        /// <param name="message">The message to describe the situation where the exception occured.</param>
        /// <param name="ex">The exception to report.  If null, nothing is added.</param>
        private void OnException(string message, System.Exception ex)
        {
            // With a ParentMessage the error goes to its HandleError and the caller carries on.
            // Callers therefore need to handle null or empty results after calling this.
            if (email_parent_message != null)
            {
                email_parent_message.HandleError(message, ex);
                return;
            }

            string curMessageKey = string.Empty;
            if (message.Length > 0)
            {
                curMessageKey = message;
            }

            if (ex != null)
            {
                // The thrown EmailException carries the message, the full text of the original
                // exception and a closing marker line. The original exception's type is not kept.
                curMessageKey += ex.ToString();
            }

            string throwException = Environment.NewLine + "THROW EXCEPTION: HtmlUtility";

            curMessageKey += throwException;

            throw new EmailException(curMessageKey);
        }

        internal void LogLine(string message)
		{
        	// Without a ParentMessage every log line is discarded.
        	if (email_parent_message != null)
        	{
                email_parent_message.WriteToLog(message);
			}
		}

        private void LogLine()
        {
            LogLine(String.Empty);
        }

        private void LogLine(string message, params object[] args)
        {
            // The message is a String.Format pattern, so any literal braces in it must be doubled.
            LogLine(String.Format(message, args));
        }
	}
}
