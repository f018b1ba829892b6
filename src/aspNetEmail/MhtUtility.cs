    /*
     * Turns an MHTML web archive into a mail message with a plain-text part and an HTML part. A
     * load call parses the archive from a URL, a byte array, a file, a string or a stream into a
     * message that is kept in emailMessageParser, and it clears the rendered flag. Render then
     * picks the HTML part and removes duplicate, empty, script and stylesheet parts. It inlines
     * linked stylesheets, can drop embedded objects that nothing references, and can rewrite
     * references to cid: links; it edits the parsed message in place. ToEmailMessage renders on
     * first use and returns that message. The option properties must be set before Render runs;
     * the separate EmailMessage property only receives log lines and errors.
     */
    using System;
    using System.Text;
    using System.Text.RegularExpressions;
    using System.IO;
    using System.Net;
    using System.Collections;
    using System.Web;
    using System.Collections.Specialized;
    using System.Globalization;
    using aspNetEmailInternal;

    namespace aspNetEmail
    {
        /// <summary>
        /// Holds one parsed archive at a time, so each load call replaces the message that the
        /// previous load produced and any rendering done on it.
        /// </summary>
        public class MhtUtility
        {
            #region Public Methods

            /// <summary>
            /// Message produced by the last successful load call; Render edits its part lists in
            /// place and ToEmailMessage returns this same instance. It stays null until a load
            /// succeeds, and Render does nothing while it is null.
            /// </summary>
            private EmailMessage emailMessageParser;

            /// <summary>
            /// Set only at the end of a full Render pass and cleared by every load call, so
            /// ToEmailMessage renders a newly loaded archive once and then reuses the result.
            /// </summary>
            private bool hasRendered = false;
            /// <summary>
            /// The default inlines linked stylesheets into style blocks during Render; the
            /// CssOption setter refuses ConvertToAbsoluteUrl, so any other value leaves link tags
            /// as they are.
            /// </summary>
            private CssOption cssOption = CssOption.EmbedLinkedSheets;
            /// <summary>
            /// Copied onto both body parts that Render creates; the original parts of the archive
            /// are discarded, so their own transfer encodings do not carry over.
            /// </summary>
            private MailEncoding contentTransferEncoding = MailEncoding.QuotedPrintableMinimal;
            /// <summary>
            /// Separate from the parsed message: it only serves WriteLog and HandleError, and the
            /// EmailMessage getter creates it on demand when none was supplied.
            /// </summary>
            private EmailMessage emailMessage;

            /// <summary>
            /// With the default None, Render leaves image and style references as they are; only
            /// ContentId turns on ID assignment and cid: rewriting.
            /// </summary>
            private EmbedImageOption embedImageOption = EmbedImageOption.None;

            /// <summary>
            /// Passed to the parser at load time and also used by GetHtmlText as the fallback
            /// charset for a base64 HTML part that names no charset.
            /// </summary>
            private Encoding encoding = Encoding.Default;

            /// <summary>
            /// Flags for ByteFormatter.ContentLoader.RemoveHtml; the Scripts flag also makes Render
            /// drop embedded objects that script tags point to.
            /// </summary>
            private HtmlRemovalOptions htmlRemovalOptions;

            /// <summary>
            /// When true, Render drops later attachments that repeat an earlier one by name or file
            /// name and by identical bytes.
            /// </summary>
            private bool removeDuplicateAttachments = true;
            /// <summary>
            /// When true, Render drops later embedded objects that repeat an earlier one by content
            /// ID or location and by identical contents.
            /// </summary>
            private bool removeDuplicateEmbededObjects = true;
            /// <summary>
            /// When true, Render drops attachments with no bytes and embedded objects whose
            /// contents are null or only whitespace.
            /// </summary>
            private bool removeEmptyParts = true;
            /// <summary>
            /// Off by default; when on, Render keeps only the embedded objects of the
            /// prefix-matched content type that the HTML or its stylesheets reference.
            /// </summary>
            private bool removeUnreferencedImages = false;

            /// <summary>
            /// Passed to EmailMessage.Parse and ParseStream at load time, so changing it afterwards
            /// does not affect a message that is already parsed.
            /// </summary>
            private bool throwException = true;

            /// <summary>
            /// Sets the default tag classes that RemoveHtml strips from the rendered HTML; every
            /// other field keeps its initializer.
            /// </summary>
            public MhtUtility()
            {
                // Including Scripts here means that by default Render also removes embedded
                // objects referenced from script tags, not only the tags themselves.
                htmlRemovalOptions = HtmlRemovalOptions.Scripts | HtmlRemovalOptions.AppletTag |
                  HtmlRemovalOptions.ParamTag | HtmlRemovalOptions.EmbedTag |
                  HtmlRemovalOptions.ObjectTag | HtmlRemovalOptions.ViewState |
                  HtmlRemovalOptions.NoScriptTag | HtmlRemovalOptions.InputHiddenTag;
            }

            /// <summary>
            /// Chains to the parameterless constructor so the removal defaults are set before the
            /// logging message is stored.
            /// </summary>
            public MhtUtility(EmailMessage emailMessage) : this()
            {
                // This message only receives log output and errors; the archive is still supplied
                // by a later load call.
                this.EmailMessage = emailMessage;
            }

            /// <summary>
            /// Downloads the whole response into memory and hands the bytes to LoadData, so the
            /// rendered flag and the parsed message are replaced in the same way as for local data.
            /// </summary>
            public void LoadUrl(string url)
            {
                // A null, empty or whitespace-only URL is rejected before any network access.
                if (url == null || url.Trim().Length == 0)
                {
                    throw new ArgumentNullException("url", "The url is invalid.");
                }
                if (url.ToLower(CultureInfo.CurrentCulture).StartsWith("www."))
                {
                    url = "http://" + url;
                }
                this.WriteLog("Downloading " + url + "... ");
                WebClient webClient = new WebClient();
                // DownloadData blocks until the body has been read, and any network or HTTP error
                // from WebClient propagates to the caller unchanged.
                byte[] data = webClient.DownloadData(url);
                LoadData(data);
            }

            /// <summary>
            ///   Loads MHTML Data from array of bytes into the utility
            /// </summary>
            public void LoadData(byte[] data)
            {
                // Cleared before the argument check, so even a call that throws on empty data
                // marks any earlier render as stale.
                this.hasRendered = false;

                // Both null and a zero-length array count as no data.
                if (data == null || data.Length == 0)
                {
                    throw new ArgumentNullException("data", "The data is invalid.");
                }
                MemoryStream ms = new MemoryStream(data);

                // LoadStream replaces emailMessageParser and clears the rendered flag again after
                // a successful parse.
                LoadStream(ms);

                // The memory stream is closed only after parsing has finished reading it.
                ms.Close();
            }

            /// <summary>
            /// Opens the file read-only, parses it through LoadStream and closes the file stream
            /// after the parse returns.
            /// </summary>
            public void LoadFile(string path)
            {
                // A null or blank path is rejected before the file system is touched.
                if (path == null || path.Trim().Length == 0)
                {
                    throw new ArgumentNullException("data", "The path is invalid.");
                }
                FileStream fs = System.IO.File.OpenRead(path);

                LoadStream(fs);

                fs.Close();
            }

            /// <summary>
            /// Parses MHTML text that is already in memory; the rendered flag is cleared only after
            /// the parse returns, so a parse that throws leaves the flag unchanged.
            /// </summary>
            public void LoadString(string contents)
            {
                this.emailMessageParser = EmailMessage.Parse(contents, Encoding, ThrowException);
                this.hasRendered = false;
            }

            /// <summary>
            /// The caller keeps ownership of the stream: it is read here but neither closed nor
            /// rewound.
            /// </summary>
            public void LoadStream(Stream stream)
            {
                this.emailMessageParser = EmailMessage.ParseStream(stream, Encoding, ThrowException);
                this.hasRendered = false;
            }

            /// <summary>
            /// Rewrites the loaded message into a plain-text part and an HTML part. It first finds
            /// an HTML source, then cleans the attachment and embedded-object lists, inlines
            /// stylesheets, optionally removes unreferenced objects and rewrites references to cid:
            /// links. The order matters because several steps remove embedded objects that later
            /// steps look up by location.
            /// </summary>
            public void Render()
            {
                // With nothing loaded there is nothing to render, and hasRendered stays false.
                if (this.emailMessageParser == null)
                {
                    return;
                }

                // First fallback when the archive has no body parts: every attachment whose
                // content type is text/html and whose disposition is missing or equals one fixed
                // value becomes a body part. The attachments stay in the Attachments list as well.
                if (this.emailMessageParser.MimeBodyParts == null || this.emailMessageParser.MimeBodyParts.Count == 0)
                {
                    if (this.emailMessageParser.Attachments != null && this.emailMessageParser.Attachments.Count > 0)
                    {
                        for (int i = 0; i < this.emailMessageParser.Attachments.Count; i++)
                        {
                            Attachment att = this.emailMessageParser.Attachments[i] as Attachment;
                            if (att != null)
                            {
                                if (att.ContentDisposition == null || att.ContentDisposition.Trim().ToLower() == StringDecoder.Decode("ᓒᓗᓕᓒᓗᓎ"))
                                {
                                    if (att.ContentType != null && att.ContentType.Trim().ToLower() == "text/html")
                                    {
                                        if (this.emailMessageParser.MimeBodyParts == null)
                                        {
                                            this.emailMessageParser.MimeBodyParts = new ArrayList();
                                        }
                                        MimeBodyPart mbp = att.GetMimeBodyPart();
                                        this.emailMessageParser.MimeBodyParts.Add(mbp);
                                    }
                                }
                            }
                        }
                    }
                }


                // Second fallback when there are still no body parts: the first embedded object
                // with a text/html content type is moved into the body parts.
                if (this.emailMessageParser.MimeBodyParts == null || this.emailMessageParser.MimeBodyParts.Count == 0)
                {
                    if (this.emailMessageParser.EmbeddedObjects != null && this.emailMessageParser.EmbeddedObjects.Count > 0)
                    {
                        for (int i = 0; i < this.emailMessageParser.EmbeddedObjects.Count; i++)
                        {
                            EmbeddedObject eo = this.emailMessageParser.EmbeddedObjects[i] as EmbeddedObject;
                            if (eo != null)
                            {
                                if (eo.ContentType != null && eo.ContentType.Trim().ToLower() == "text/html")
                                {
                                    if (this.emailMessageParser.MimeBodyParts == null)
                                    {
                                        this.emailMessageParser.MimeBodyParts = new ArrayList();
                                    }
                                    MimeBodyPart mbp = eo.ToMimeBodyPart();
                                    this.emailMessageParser.MimeBodyParts.Add(mbp);
                                    // Removing inside the forward loop is harmless only because
                                    // the break right after it ends the loop before the index
                                    // shift matters.
                                    this.emailMessageParser.EmbeddedObjects.RemoveAt(i);
                                    break;
                                }
                            }

                        }
                    }
                }


                // A message that already has a non-blank Body is returned untouched: none of the
                // cleanup runs and hasRendered stays false, so each ToEmailMessage call enters
                // Render again and returns here.
                if (this.emailMessageParser.Body != null && this.emailMessageParser.Body.Trim().Length > 0)
                {
                    return;
                }

                // The body parts list can still be null or empty here when the archive held no
                // HTML part at all; a null list is replaced by an empty one. htmlMimeBodyPart stays
                // null when no part is HTML.
                ArrayList mimeBodyParts = this.emailMessageParser.MimeBodyParts;
                if (mimeBodyParts == null)
                {
                    mimeBodyParts = new ArrayList();
                    this.emailMessageParser.MimeBodyParts = mimeBodyParts;
                }
                MimeBodyPart htmlMimeBodyPart = null;
                // Only the first part with Html format is used as the source; any other HTML parts
                // are lost when the part list is cleared near the end.
                foreach (MimeBodyPart part in mimeBodyParts)
                {
                    if (part.BodyFormat == MailFormat.Html)
                    {
                        htmlMimeBodyPart = part;
                        break;
                    }
                }

                // Duplicates are removed before content locations are filled in and content ids
                // are assigned. Script and style parts are removed once the stylesheets were read.
                if (RemoveDuplicateAttachments)
                {
                    RemoveDuplicatedAttachmentsFromList(emailMessageParser.Attachments);
                }
                if (RemoveDuplicateEmbededObjects)
                {
                    RemoveDuplicatedEmbededObjectsFromList(emailMessageParser.EmbeddedObjects);
                }


                // Remove script and etc. attachments

                RemoveScriptOrStyleAttachments(emailMessageParser.Attachments);



                // Both lists go through the same helper, which tells attachments from embedded
                // objects by their runtime type.
                if (RemoveEmptyParts)
                {
                    RemoveEmptyAttachments(emailMessageParser.Attachments);
                    RemoveEmptyAttachments(emailMessageParser.EmbeddedObjects);
                }


                // Name and FileName are filled in from the content location before the script and
                // stylesheet filters run, so those filters can also match the file extension of an
                // object that arrived without a name.
                AddMissingContentLocations(emailMessageParser.EmbeddedObjects);

                // IDs are given only when cid: rewriting is on, because the later rewrite turns
                // each matched reference into "cid:" plus the object's ContentID.
                if (this.EmbedImageOption == EmbedImageOption.ContentId && emailMessageParser.EmbeddedObjects != null)
                {
                    for (int i = 0; i < emailMessageParser.EmbeddedObjects.Count; i++)
                    {
                        EmbeddedObject eo = emailMessageParser.EmbeddedObjects[i] as EmbeddedObject;
                        if (eo != null)
                        {
                            if (eo.ContentID == null || eo.ContentID.Trim().Length == 0)
                            {
                                // The index is zero-padded to three digits and followed by the
                                // current file time. For example, the object at index 2 gets
                                // "002_" and then that time, so objects in one pass get different
                                // IDs even when the clock reads the same.
                                eo.ContentID = i.ToString("000") + "_" + DateTime.Now.ToFileTime().ToString();
                            }
                        }
                    }
                }

                // Left empty when unreferenced removal is off. When it is on, the URLs are read
                // from the CSS objects here, before RenderEachAttribute inlines the stylesheets
                // and removes them from EmbeddedObjects.
                StringCollection cssReferencedFiles = new StringCollection();
                if (RemoveUnreferencedImages)
                {
                    cssReferencedFiles = AllCssUrlsReferenced();
                }

                // Empty string when no HTML part was found; the remaining steps still run and
                // produce empty text and HTML parts.
                string htmlContents = GetHtmlText(htmlMimeBodyPart);

                ArrayList images = new ArrayList();
                // Default base for resolving relative references when the HTML part has no usable
                // Content-Location.
                string baseFileUri = "http://tempuri.org/resources/";
                Uri baseUri = new Uri(baseFileUri);
                if (htmlMimeBodyPart != null)
                {
                    // The Uri constructor throws on a relative or malformed Content-Location; the
                    // catch then restores both the string and the Uri to the default so they stay
                    // consistent.
                    try
                    {
                        if (htmlMimeBodyPart.ContentLocation != null)
                        {
                            baseFileUri = htmlMimeBodyPart.ContentLocation;
                            baseUri = new Uri(baseFileUri);
                        }
                    }
                    catch
                    {
                        baseFileUri = "http://tempuri.org/resources/";
                        baseUri = new Uri(baseFileUri);
                    }

                    // Collects the script tag matches that RenderEachAttribute finds; they are
                    // only used when the Scripts removal flag is set.
                    ArrayList allFileReferences = new ArrayList();


                    // Sorts the tags into image-like matches and script matches and inlines linked
                    // stylesheets. This must run before RemoveHtml, because the stylesheet link
                    // tags are replaced by exact text match.
                    htmlContents = RenderEachAttribute(htmlContents, baseUri, images, allFileReferences);
                    htmlContents = ByteFormatter.ContentLoader.RemoveHtml(htmlContents, this.HtmlRemovalOptions);

                    // The script matches were taken before RemoveHtml ran, so their attribute
                    // values are still available even though the tags may now be gone from the
                    // HTML.
                    if (ByteFormatter.ContentLoader.HasOption(this.HtmlRemovalOptions, HtmlRemovalOptions.Scripts))
                    {
                        RemoveScriptReference(baseUri, allFileReferences);
                    }
                }

                // Second filter pass, now on embedded objects: stylesheets that were inlined were
                // already removed by CreateLinkedSheets, so any .css, .js or script objects still
                // present here are discarded.
                RemoveScriptOrStyleAttachments(emailMessageParser.EmbeddedObjects);

                // References inside style blocks are taken from the final HTML, which also covers
                // stylesheets that were inlined above, and are merged with the URLs from the CSS
                // objects before any object is removed.
                if (RemoveUnreferencedImages)
                {
                    AddStyleBlockUrls(cssReferencedFiles, htmlContents);

                    RemoveHtmlContentReferences(images, baseUri, cssReferencedFiles);
                }

                // The cid: rewrite runs after unreferenced objects were removed, so a reference is
                // rewritten only when its target object is still in the list.
                if (EmbedImageOption == EmbedImageOption.ContentId)
                {
                    htmlContents = EmbedImagesRenderedByContentId(htmlContents, images, baseUri);
                }

                // The original parts are cleared only after the HTML was read from them. Moving
                // this line above GetHtmlText would leave nothing to render.
                emailMessageParser.MimeBodyParts.Clear();

                // The plain-text alternative is derived from the final HTML after stripping and
                // rewriting, and it is added before the HTML part.
                MimeBodyPart textMimeBodyPart = new MimeBodyPart(EmailMessage.HtmlToPlainText(htmlContents), MailFormat.Text);
                textMimeBodyPart.ContentTransferEncoding = this.ContentTransferEncoding;
                emailMessageParser.MimeBodyParts.Add(textMimeBodyPart);

                MimeBodyPart htmlMimeBodyParts = new MimeBodyPart(htmlContents, MailFormat.Html);
                htmlMimeBodyParts.ContentTransferEncoding = this.ContentTransferEncoding;
                // The new HTML part keeps the base that every relative reference was resolved
                // against, which is the default base when the source part had none or an invalid
                // one.
                if (baseFileUri != null)
                {
                    htmlMimeBodyParts.ContentLocation = baseFileUri;
                }
                // htmlMimeBodyPart is null for a message with no HTML part. GetHtmlText returned an empty
                // string for that case, and the charset is then left unset.
                if (htmlMimeBodyPart != null && htmlMimeBodyPart.CharSet != null)
                {
                    htmlMimeBodyParts.CharSet = htmlMimeBodyPart.CharSet;
                }
                emailMessageParser.MimeBodyParts.Add(htmlMimeBodyParts);
                // Set only when this full path completes; the early returns above leave the flag
                // false.
                hasRendered = true;
            }

            /// <summary>
            /// Renders on the first call after a load and returns the same parsed instance on later
            /// calls, or null when nothing has been loaded.
            /// </summary>
            public EmailMessage ToEmailMessage()
            {
                if (!hasRendered)
                {
                    Render();
                }
                return emailMessageParser;
            }
            #endregion

            /// <summary>
            /// Forwards the error to the logging message when there is one; otherwise it builds a
            /// message from msg and the inner exception text and throws an EmailException.
            /// </summary>
            private void HandleError(string msg, Exception innerException)
            {
                if (this.EmailMessage != null)
                {
                    this.EmailMessage.HandleError(msg, innerException);
                    return;
                }
                string message = string.Empty;
                if (msg.Length > 0)
                {
                    message = msg;
                }
                if (innerException != null)
                {
                    message += innerException.ToString();
                }
                message += " This exception may not appear if EmailMessage.ThrowException property is false. If this property is true," +
                             "and you don't see this exception please contact support@mailcomponent.example with details about the file that is not supported.";
                throw new EmailException(message);
            }

            /// <summary>
            /// Log lines go to the utility's own EmailMessage, never to the parsed message; the
            /// getter creates that message on demand, so the call always has a target.
            /// </summary>
            internal void WriteLog(string s)
            {
                if (this.EmailMessage != null)
                {
                    this.EmailMessage.WriteToLog(s);
                }
            }

            private void WriteLog()
            {
                WriteLog(string.Empty);
            }

            /// <summary>
            /// msg is used as a composite format string, so arguments are substituted into its
            /// placeholders, and any literal braces in msg itself would have to be doubled.
            /// </summary>
            private void WriteLog(string msg, params object[] arg)
            {
                WriteLog(string.Format(msg, arg));
            }

            /// <summary>
            /// Walks every tag that MailPatterns.HtmlTagMatcher finds and sorts it by its tag name:
            /// one name marks a stylesheet link candidate, a fixed set of seven names marks
            /// image-like tags, and "script" marks script tags. Image-like and script matches go
            /// into the caller's lists. With EmbedLinkedSheets, link candidates and
            /// StyleImportMatcher hits are resolved to stylesheet contents and replace the original
            /// tag text, and the rewritten HTML is returned.
            /// </summary>
            private string RenderEachAttribute(string s, Uri uri, ArrayList images, ArrayList allFileReferences)
            {
                WriteLog("The chain of the attributions for matching: '" + s + "'");

                ArrayList embeddedCssConverted = new ArrayList();
                MatchCollection matchCollection = MailPatterns.HtmlTagMatcher.Matches(s);
                foreach (Match match in matchCollection)
                {
                    WriteLog("A complex match has been found");
                    string capture = match.Value;
                    WriteLog("A fragment: '{0}'", match.Value);

                    // Blank matches carry no tag name and are skipped.
                    if (capture.Trim().Length == 0)
                    {
                        continue;
                    }

                    // The tag name comes from a named group and is lowercased and trimmed, so the
                    // comparisons below ignore case and surrounding spaces.
                    string tagId = match.Groups[StringDecoder.Decode("ᓝᓊᓐᓗᓊᓖᓎ")].Value.ToLower().Trim();

                    WriteLog("-------HtmlElement tagId: '{0}'", tagId);

                    if (tagId == StringDecoder.Decode("ᓕᓒᓗᓔ"))
                    {
                        // Contains compares Match objects, and each Match from one Matches call is
                        // a separate object, so every tag is added once.
                        if (!embeddedCssConverted.Contains(match))
                        {
                            embeddedCssConverted.Add(match);
                        }
                    }
                    else if (tagId == StringDecoder.Decode("ᓒᓖᓐ") ||
                                 tagId == StringDecoder.Decode("ᓋᓘᓍᓢ") ||
                                 tagId == StringDecoder.Decode("ᓝᓍ") ||
                                 tagId == StringDecoder.Decode("ᓝᓑ") ||
                                 tagId == StringDecoder.Decode("ᓝᓊᓋᓕᓎ") ||
                                 tagId == StringDecoder.Decode("ᓒᓖᓊᓐᓎ") ||
                                 tagId == StringDecoder.Decode("ᓒᓗᓙᓞᓝ"))
                    {
                        if (!images.Contains(match))
                        {
                            images.Add(match);
                        }
                    }
                    else if (tagId == "script")
                    {
                        if (!allFileReferences.Contains(match))
                        {
                            allFileReferences.Add(match);
                        }
                    }
                    else
                    {
                        WriteLog("Unsupported Tag is found.");
                    }
                }

                if (this.CssOption == CssOption.EmbedLinkedSheets)
                {
                    WriteLog("Converting external css to inline css");

                    ArrayList localCssReferences = new ArrayList();
                    // Group matches from this second pattern are also treated as possible
                    // stylesheet references. They are resolved together with the link tags.
                    matchCollection = MailPatterns.StyleImportMatcher.Matches(s);

                    foreach (Match match in matchCollection)
                    {
                        // Group 1 holds the referenced URL; matches where that group is empty are
                        // not treated as stylesheet references.
                        if (match.Groups[1].Value.Length > 0)
                        {
                            // It might be a CSS link reference
                            string url = match.Groups[1].Value;
                            WriteLog("- found candidate for CSS Link: '" + url + "'");
                            localCssReferences.Add(match);
                        }
                    }

                    if (this.cssOption == CssOption.EmbedLinkedSheets)
                    {
                        ArrayList values = new ArrayList();
                        WriteLog(StringDecoder.Decode("ᒹᓛᓘᓌᓎᓜᓜᓒᓗᓐᒉᒩᓒᓖᓙᓘᓛᓝᒉᓜᓝᓢᓕᓎᓜᒉᓊᓗᓍᒉᓕᓒᓗᓔᓎᓍᒉᓌᓜᓜᒉᓜᓑᓎᓎᓝᓜᒉᓏᓘᓛᒉᓎᓖᓋᓎᓍᓍᓒᓗᓐᑶᑳ"));
                        // Fills values with one LinkedResource per distinct tag text.
                        // CreateLinkedSheets removes the embedded stylesheet objects it reads, so
                        // they do not also survive as parts.
                        RenderAllCssReferencedObjects(embeddedCssConverted, localCssReferences, values, uri);
                        // The HTML is passed by reference so that each link tag replaced in
                        // EmbedStyleSheets shows up in the string this method returns.
                        EmbedStyleSheets(values, ref s);
                    }
                }
                else
                {
                    WriteLog("Css will be saved as is");
                }

                return s;
            }

            /// <summary>
            /// For each image-like tag, takes the first of two attribute names, or a url() inside a
            /// style attribute, and rewrites that reference to the matching object's cid: link
            /// within that tag's text. Then it does the same for every url() inside style blocks.
            /// References already beginning with "cid:" are left as they are.
            /// </summary>
            private string EmbedImagesRenderedByContentId(string s, ArrayList images, Uri uri)
            {
                foreach (Match attribute in images)
                {
                    string attributeValue = attribute.Value;

                    string fileId = string.Empty;
                    // Attribute names and values are parallel captures of two named groups, so
                    // index i pairs each name with its own value.
                    for (int i = 0; i < attribute.Groups[StringDecoder.Decode("ᓊᓝᓝᒷᓊᓖᓎ")].Captures.Count; i++)
                    {
                        string tagType = attribute.Groups[StringDecoder.Decode("ᓊᓝᓝᒷᓊᓖᓎ")].Captures[i].Value.ToLower();
                        string value = attribute.Groups[StringDecoder.Decode("ᓊᓝᓝᒿᓊᓕᓞᓎ")].Captures[i].Value.Trim();
                        value = ByteFormatter.TrimQuotes(value);
                        // The first attribute that yields a reference wins; the break stops any
                        // later attribute of the same tag from being considered.
                        if (tagType == StringDecoder.Decode("ᓜᓛᓌ") || tagType == StringDecoder.Decode("ᓋᓊᓌᓔᓐᓛᓘᓞᓗᓍ"))
                        {
                            fileId = value;
                            break;
                        }
                        else if (tagType == StringDecoder.Decode("ᓜᓝᓢᓕᓎ"))
                        {
                            // A style attribute counts only if the Url pattern finds a non-empty
                            // "Url" group in it; otherwise the search moves on to the next
                            // attribute.
                            Match m = ByteFormatter.RegexPatterns.Url.Match(value);

                            string url = m.Groups["Url"].Value;
                            if (url != null && url.Trim().Length > 0)
                            {
                                fileId = url;
                                break;
                            }
                        }
                    }
                    if (fileId.Length > 0 && !(fileId.ToLower().StartsWith("cid:")))
                    {
                        // Passing the whole tag text confines the replacement to that tag. For
                        // example, if a tag contains the value "a.gif" and an object's location
                        // resolves to the same absolute URL with ContentID "001_5", the tag text
                        // gets "cid:001_5" in place of "a.gif".
                        s = ConvertTheContentLocation(s, fileId, attributeValue, uri);
                    }
                } // Repeat foreach attribute

                MatchCollection cssLinks = ByteFormatter.RegexPatterns.HtmlCss.Matches(s);
                if (cssLinks != null && cssLinks.Count > 0)
                {
                    foreach (Match m in cssLinks)
                    {
                        // The named group holds only the contents of the style block, so the
                        // replacement below changes the CSS and leaves the surrounding tag
                        // untouched.
                        string capture = m.Groups[StringDecoder.Decode("ᓜᓝᓢᓕᓎᓌᓘᓗᓝᓎᓗᓝᓜ")].Value;
                        string matchValue = capture;

                        StyleSheetCollector matches = ByteFormatter.ContentLoader.GetUrlsFromCss(capture);
                        if (matches.Count > 0)
                        {
                            foreach (EmbedItem item in matches)
                            {
                                string url = item.Url;
                                if (url != null && !(url.ToLower().StartsWith("cid:")))
                                {
                                    // With no tag text, every occurrence of the URL inside the
                                    // block is replaced.
                                    matchValue = ConvertTheContentLocation(matchValue, url, null, uri);
                                }
                            }
                        }
                        // Replacing by the original block text also updates any identical copies
                        // of the block elsewhere in the HTML.
                        s = s.Replace(capture, matchValue);
                    }
                }

                return s;
            }


            /// <summary>
            /// Resolves fileId against the base and lowercases it, then compares it with each
            /// embedded object's ContentLocation resolved the same way, so relative and absolute
            /// spellings of one file match regardless of case. The first matching object supplies
            /// the cid: link; when nothing matches, the content comes back unchanged.
            /// </summary>
            private string ConvertTheContentLocation(
                  string content, string fileId, string attributeValue, Uri uri)
            {
                if (fileId.Length > 0 && !(fileId.ToLower().StartsWith("cid:")))
                {
                    // Lowercasing the whole resolved URI makes path comparison case-insensitive
                    // too; for example, "Img/A.GIF" and "img/a.gif" under one base compare equal.
                    string fileUri = new Uri(uri, fileId).ToString().ToLower();
                    foreach (EmbeddedObject eo in this.emailMessageParser.EmbeddedObjects)
                    {
                        if (eo.ContentLocation != null)
                        {
                            string checkLocation = eo.ContentLocation.Trim().ToLower();
                            string checkFileLocation = new Uri(uri, checkLocation).ToString().ToLower();
                            if (checkFileLocation == fileUri)
                            {
                                string contentId = eo.ContentID;
                                string cl = "cid:" + contentId;
                                if (attributeValue != null)
                                {
                                    // The raw fileId is replaced inside the tag text, so it must
                                    // appear there exactly as captured, with the quotes already
                                    // trimmed off.
                                    string newAttribute = attributeValue.Replace(fileId, cl);
                                    // String.Replace changes every occurrence of the tag text, so
                                    // identical tags elsewhere are rewritten together.
                                    content = content.Replace(attributeValue, newAttribute);
                                    break;
                                }
                                else
                                {
                                    content = content.Replace(fileId, cl);
                                    break;
                                }
                            }
                        }
                    }
                }
                return content;
            }

            /// <summary>
            /// Adds each url() reference found in the HTML's style blocks to the set, trimmed,
            /// lowercased and without duplicates. Because inlined stylesheets are style blocks by
            /// now, their references are included.
            /// </summary>
            private void AddStyleBlockUrls(StringCollection cssReferencedFiles, string htmlContents)
            {
                MatchCollection styleBlocks = ByteFormatter.RegexPatterns.HtmlCss.Matches(htmlContents);
                if (styleBlocks != null && styleBlocks.Count > 0)
                {
                    foreach (Match block in styleBlocks)
                    {
                        string styleContents = block.Groups[StringDecoder.Decode("ᓜᓝᓢᓕᓎᓌᓘᓗᓝᓎᓗᓝᓜ")].Value;
                        StyleSheetCollector urls = ByteFormatter.ContentLoader.GetUrlsFromCss(styleContents);
                        if (urls.Count > 0)
                        {
                            foreach (EmbedItem item in urls)
                            {
                                string url = item.Url;
                                if (url != null)
                                {
                                    url = url.Trim().ToLower();
                                    if (!cssReferencedFiles.Contains(url))
                                    {
                                        cssReferencedFiles.Add(url);
                                    }
                                }
                            }
                        }
                    }
                }
            }

            /// <summary>
            /// Maps each stylesheet source to its tag text. A link tag qualifies when one attribute
            /// matches a fixed value or its type is text/css, and it has a value in hrefValue.
            /// Every StyleImportMatcher hit qualifies with its group 1 value. Errors while building
            /// the sheets are logged and swallowed, so on failure no sheets are added and the tags
            /// stay as they were.
            /// </summary>
            private void RenderAllCssReferencedObjects(ArrayList attributes, ArrayList cssRefs, ArrayList l, Uri uri)
            {
                if (cssRefs.Count == 0 && attributes.Count == 0)
                {
                    return;
                }
                NameValueCollection nameValues = new NameValueCollection();

                foreach (Match attribute in attributes)
                {
                    string matchValue = attribute.Value;

                    string typeValue = null;
                    string hrefValue = null;
                    bool embed = false;
                    // The entry is written after each attribute, so attribute order does not
                    // matter: once hrefValue and either condition are known, the remaining
                    // attributes write the same key again.
                    for (int i = 0; i < attribute.Groups[StringDecoder.Decode("ᓊᓝᓝᒷᓊᓖᓎ")].Captures.Count; i++)
                    {
                        string tagType = attribute.Groups[StringDecoder.Decode("ᓊᓝᓝᒷᓊᓖᓎ")].Captures[i].Value.ToLower();
                        string value = attribute.Groups[StringDecoder.Decode("ᓊᓝᓝᒿᓊᓕᓞᓎ")].Captures[i].Value.Trim();
                        value = ByteFormatter.TrimQuotes(value);
                        if (tagType == StringDecoder.Decode("ᓑᓛᓎᓏ"))
                        {
                            hrefValue = value;
                        }
                        else if (tagType == StringDecoder.Decode("ᓝᓢᓙᓎ"))
                        {
                            typeValue = value;
                        }
                        else if (tagType == StringDecoder.Decode("ᓛᓎᓕ"))
                        {
                            if (value == StringDecoder.Decode("ᓜᓝᓢᓕᓎᓜᓑᓎᓎᓝ"))
                            {
                                embed = true;
                            }
                        }

                        if (embed && hrefValue != null)
                        {
                            // Keying by the full tag text means identical tags share one entry,
                            // and the indexer's set replaces the value rather than adding a second
                            // one.
                            nameValues[matchValue] = hrefValue;
                        }
                        else if (typeValue != null && typeValue.ToLower(CultureInfo.CurrentCulture) == "text/css" && hrefValue != null)
                        {
                            nameValues[matchValue] = hrefValue;
                        }
                    }// next attribute i
                } // next match

                foreach (Match href in cssRefs)
                {
                    string value = href.Groups[1].Value;
                    // The whole matched text is the key because EmbedStyleSheets replaces exactly
                    // that text in the HTML.
                    nameValues[href.Value] = value;
                }

                try
                {
                    LinkedResource[] items = CreateLinkedSheets(nameValues, uri);
                    l.AddRange(items);
                }
                catch (Exception ex)
                {
                    WriteLog("MbelUtility RenderAllCssReferencedObjects - One more cssCollection caused failure.");
                    WriteLog(ex.ToString());
                }
            }

            /// <summary>
            /// Replaces each sheet's original tag text with a marker comment that contains its
            /// RelativeUrl, followed by a style element that holds its content inside HTML comment
            /// markers. A sheet with no matching object still produces an empty style block. An
            /// error for one sheet goes to the parsed message's HandleError and the loop continues
            /// with the next sheet.
            /// </summary>
            private void EmbedStyleSheets(ArrayList sheets, ref string htmlContents)
            {
                if (sheets.Count == 0)
                {
                    return;
                }
                // The content is passed as a format argument, so the braces in CSS rules reach the
                // output unchanged and are not read as format placeholders.
                string replaceString = "<style type=\"text/css\">\r\n" +
                           "<!--\r\n{0}-->\r\n" +
                          "</style>\r\n";

                for (int i = 0; i < sheets.Count; i++)
                {
                    try
                    {
                        LinkedResource sheet = (LinkedResource)sheets[i];

                        string contentValue = sheet.Content;
                        WriteLog("Reading content for '" + contentValue + "'");

                        string linkTag = sheet.Tag;
                        WriteLog("Reading content for '" + linkTag + "'");

                        string inlineStyle = StringDecoder.Decode("ᒥᒊᒖᒖᒉᓛᓎᓙᓕᓊᓌᓒᓗᓐᒉ") + sheet.RelativeUrl + StringDecoder.Decode("ᒖᒖᒧᑶᑳ") + String.Format(replaceString, contentValue);
                        // Every occurrence of the tag text is replaced, which covers the same link
                        // tag repeated in the document.
                        htmlContents = htmlContents.Replace(linkTag, inlineStyle);
                    }
                    catch (Exception ex)
                    {
                        if (emailMessageParser != null)
                        {
                            emailMessageParser.HandleError(string.Empty, ex);
                        }
                        else
                        {
                            throw ex;
                        }
                    }
                }
            }

            /// <summary>
            /// Builds one LinkedResource per entry: the key is the tag text, the value is the
            /// relative URL, and the resolved, lowercased URL is looked up among the embedded
            /// objects. A matching object supplies the content and is removed from the list; an
            /// entry without a match gets empty content. A Uri constructor error propagates to the
            /// caller.
            /// </summary>
            private LinkedResource[] CreateLinkedSheets(NameValueCollection nameValues, Uri baseFileUri)
            {
                if (nameValues == null || nameValues.Count == 0)
                {
                    return new LinkedResource[0];
                }

                if (baseFileUri == null)
                {
                    baseFileUri = new Uri("http://tempuri.org/resources/");
                }

                ArrayList l = new ArrayList();
                // Position-based access to keys and values is reliable here because the indexer
                // set stores only one value per key.
                for (int i = 0; i < nameValues.Count; i++)
                {
                    LinkedResource sheet = new LinkedResource();
                    sheet.Tag = nameValues.Keys[i];
                    sheet.RelativeUrl = nameValues[i];
                    Uri uriValue = new Uri(baseFileUri, sheet.RelativeUrl);
                    string stringValue = uriValue.ToString().ToLower();

                    sheet.AbsoluteUrl = stringValue;

                    string contents = String.Empty;
                    if (emailMessageParser.EmbeddedObjects != null)
                    {
                        // Searching from the end keeps RemoveAt from shifting objects not yet
                        // visited, and the last object in the list with the matching location is
                        // the one used.
                        for (int j = emailMessageParser.EmbeddedObjects.Count - 1; j >= 0; j--)
                        {
                            EmbeddedObject eo = emailMessageParser.EmbeddedObjects[j] as EmbeddedObject;
                            if (eo != null && eo.ContentType != null && eo.ContentLocation != null)
                            {
                                string checkLocation = eo.ContentLocation.Trim().ToLower();
                                // ContentLocation is compared as stored, only trimmed and
                                // lowercased and not resolved against the base, so only objects
                                // whose location is already the absolute URL match. Once an object
                                // is removed, a second entry for the same sheet finds nothing and
                                // gets empty content.
                                if (stringValue == checkLocation)
                                {
                                    contents = eo.Contents;
                                    emailMessageParser.EmbeddedObjects.RemoveAt(j);
                                    break;
                                }

                            }

                        }
                    }
                    sheet.Content = contents;
                    l.Add(sheet);
                }

                if (l.Count == 0)
                {
                    return new LinkedResource[0];
                }
                return (LinkedResource[])l.ToArray(typeof(LinkedResource));
            }

            /// <summary>
            /// Returns the HTML source text: the Body as it is for any encoding other than base64,
            /// or the Body converted by AddressParser2.GetStringByEncoding using the part's
            /// charset. A null part yields an empty string.
            /// </summary>
            private string GetHtmlText(MimeBodyPart htmlBodyPart)
            {
                if (htmlBodyPart == null)
                {
                    return string.Empty;
                }
                string htmlBodyContents = string.Empty;
                if (htmlBodyPart.ContentTransferEncoding != MailEncoding.Base64)
                {
                    htmlBodyContents = htmlBodyPart.Body;
                }
                else if (htmlBodyPart.Body != null)
                {
                    htmlBodyContents = htmlBodyPart.Body;
                    string enc = htmlBodyPart.CharSet;
                    if (enc == null || enc.Trim().Length == 0)
                    {
                        // A base64 part with no charset falls back to the BodyName of the
                        // utility's Encoding, the charset name meant for mail bodies.
                        enc = Encoding.BodyName;
                    }

                    htmlBodyContents = AddressParser2.GetStringByEncoding(htmlBodyContents, enc);
                }

                return htmlBodyContents;
            }

            /// <summary>
            /// Removes later attachments that repeat an earlier one, keeping the earliest copy.
            /// Walking i downward means RemoveAt(i) never shifts an index still to be visited, and
            /// i stops at 1 because index 0 has nothing before it. For example, in [A, B, A2] where
            /// A2 has A's name and bytes, i=2 finds A at j=0 and is removed, and then i=1 compares
            /// B with A, so the result is [A, B].
            /// </summary>
            private void RemoveDuplicatedAttachmentsFromList(ArrayList attachments)
            {
                if (attachments == null || attachments.Count == 0)
                {
                    return;
                }
                for (int i = attachments.Count - 1; i > 0; i--)
                {
                    Attachment currectAttachment = attachments[i] as Attachment;
                    bool deleteCurrentObject = false;
                    if (currectAttachment != null)
                    {
                        for (int j = i - 1; j >= 0; j--)
                        {
                            Attachment compare = attachments[j] as Attachment;
                            if (compare != null)
                            {
                                bool nameCompare = false;
                                // Name is checked first; when the names are missing or differ,
                                // matching file names are enough to count as the same attachment.
                                if ((currectAttachment.Name != null && compare.Name != null) && (currectAttachment.Name.Trim().ToLower() == compare.Name.Trim().ToLower()))
                                {
                                    nameCompare = true;
                                }
                                else if (currectAttachment.FileName != null && compare.FileName != null && currectAttachment.FileName.Trim().ToLower() == compare.FileName.Trim().ToLower())
                                {
                                    nameCompare = true;
                                }
                                if (nameCompare)
                                {
                                    // Two same-named attachments that both have null data count as
                                    // duplicates.
                                    if (currectAttachment.Data == null && compare.Data == null)
                                    {
                                        deleteCurrentObject = true;
                                        break;
                                    }
                                    // Same length is required before the byte-by-byte comparison,
                                    // and any single differing byte keeps both attachments.
                                    if (currectAttachment.Data.Length == compare.Data.Length)
                                    {
                                        bool ok = true;
                                        int s = 0;
                                        while (s < currectAttachment.Data.Length)
                                        {
                                            if (currectAttachment.Data[s] != compare.Data[s])
                                            {
                                                ok = false;
                                                break;
                                            }
                                            s++;
                                        }
                                        if (ok)
                                        {
                                            deleteCurrentObject = true;
                                            break;
                                        }
                                    }
                                }
                                if (deleteCurrentObject)
                                {
                                    break;
                                }
                            }
                        }
                        if (deleteCurrentObject)
                        {
                            attachments.RemoveAt(i);
                        }
                    }
                }
            }

            /// <summary>
            /// Same walk as for attachments: a later embedded object is removed when an earlier one
            /// has the same content ID, or otherwise the same location, and identical contents. A
            /// same-named object whose contents differ is kept.
            /// </summary>
            private void RemoveDuplicatedEmbededObjectsFromList(ArrayList embededObjects)
            {
                if (embededObjects == null || embededObjects.Count == 0)
                {
                    return;
                }
                for (int i = embededObjects.Count - 1; i > 0; i--)
                {
                    EmbeddedObject currentEmbededObject = embededObjects[i] as EmbeddedObject;
                    bool deleteCurrentObject = false;
                    if (currentEmbededObject != null)
                    {
                        for (int j = i - 1; j >= 0; j--)
                        {
                            EmbeddedObject compare = embededObjects[j] as EmbeddedObject;
                            if (compare != null)
                            {
                                bool contentCompare = false;

                                // Content IDs are compared trimmed and lowercased, so they match
                                // regardless of case and surrounding spaces.
                                if (currentEmbededObject.ContentID != null && compare.ContentID != null &&
                                     currentEmbededObject.ContentID.Trim().ToLower() == compare.ContentID.Trim().ToLower())
                                {
                                    contentCompare = true;
                                }
                                else if (currentEmbededObject.ContentLocation != null && compare.ContentLocation != null &&
                                           currentEmbededObject.ContentLocation.Trim().ToLower() == compare.ContentLocation.Trim().ToLower())
                                {
                                    contentCompare = true;
                                }

                                if (contentCompare)
                                {
                                    if (currentEmbededObject.Contents == null && compare.Contents == null)
                                    {
                                        deleteCurrentObject = true;
                                        break;
                                    }
                                    if (currentEmbededObject.Contents.Length == compare.Contents.Length)
                                    {
                                        bool ok = true;
                                        for (int s = 0; s < currentEmbededObject.Contents.Length; s++)
                                        {
                                            if (currentEmbededObject.Contents[s] != compare.Contents[s])
                                            {
                                                ok = false;
                                                break;
                                            }
                                        }
                                        if (ok)
                                        {
                                            deleteCurrentObject = true;
                                            break;
                                        }
                                    }
                                }
                                if (deleteCurrentObject)
                                {
                                    break;
                                }
                            }
                        }
                        if (deleteCurrentObject)
                        {
                            embededObjects.RemoveAt(i);
                        }
                    }
                }
            }

            /// <summary>
            /// Used for both lists; each item is tested as an Attachment first and otherwise
            /// treated as an EmbeddedObject. An attachment is empty only with no bytes, while an
            /// embedded object whose contents are only whitespace also counts as empty. Walking
            /// downward keeps RemoveAt safe.
            /// </summary>
            private void RemoveEmptyAttachments(ArrayList embededObjects)
            {
                if (embededObjects == null)
                {
                    return;
                }
                if (embededObjects.Count == 0)
                {
                    return;
                }
                for (int i = embededObjects.Count - 1; i >= 0; i--)
                {
                    bool deleteCurrentObject = false;
                    Attachment att = embededObjects[i] as Attachment;
                    if (att != null)
                    {
                        if (att.Data == null || att.Data.Length == 0)
                        {
                            deleteCurrentObject = true;
                        }
                    }
                    else
                    {
                        EmbeddedObject eo = embededObjects[i] as EmbeddedObject;
                        if (eo.Contents == null || eo.Contents.Trim().Length == 0)
                        {
                            deleteCurrentObject = true;
                        }
                    }
                    if (deleteCurrentObject)
                    {
                        embededObjects.RemoveAt(i);
                    }
                }
            }

            /// <summary>
            /// Collects the first value of one particular attribute from each script tag,
            /// lowercased, HTML-decoded and without duplicates. Each value is resolved against the
            /// base, and the first embedded object found from the end of the list whose
            /// ContentLocation resolves to the same URL is removed. Script tags without that value
            /// are skipped.
            /// </summary>
            private void RemoveScriptReference(Uri baseFileUri, ArrayList refs)
            {
                if (refs.Count == 0)
                {
                    return;
                }

                StringCollection checkList = new StringCollection();
                foreach (Match scriptMatch in refs)
                {
                    for (int s = 0; s < scriptMatch.Groups[StringDecoder.Decode("ᓊᓝᓝᒷᓊᓖᓎ")].Captures.Count; s++)
                    {
                        string tagType = scriptMatch.Groups[StringDecoder.Decode("ᓊᓝᓝᒷᓊᓖᓎ")].Captures[s].Value.ToLower();
                        string value = scriptMatch.Groups[StringDecoder.Decode("ᓊᓝᓝᒿᓊᓕᓞᓎ")].Captures[s].Value.Trim();

                        value = ByteFormatter.TrimQuotes(value);
                        if (tagType == StringDecoder.Decode("ᓜᓛᓌ"))
                        {
                            string attVal = value.Trim().ToLower();
                            if (attVal.Length <= 0)
                            {
                                // An empty value ends the search for this tag, so a later
                                // attribute with the same name is not looked at.
                                break;
                            }

                            try
                            {
                                // HtmlDecode turns entities such as "&amp;" into characters, so a
                                // value written with entities still compares equal to the stored
                                // location; if decoding fails, the lowercased value is used as it
                                // is.
                                attVal = HttpUtility.HtmlDecode(attVal);
                            }
                            catch
                            {
                                // ignore
                            }

                            if (checkList.Contains(attVal))
                            {
                                break;
                            }

                            checkList.Add(attVal);
                            break;
                        }
                    }
                }

                for (int i = 0; i < checkList.Count; i++)
                {
                    string sixtyFour = checkList[i];
                    // Both sides are resolved against the same base and lowercased, so a relative
                    // "js/a.js" in the tag matches an object stored under the full URL.
                    string fullFilePath = new Uri(baseFileUri, sixtyFour).ToString().ToLower();
                    for (int j = emailMessageParser.EmbeddedObjects.Count - 1; j >= 0; j--)
                    {
                        EmbeddedObject obj = emailMessageParser.EmbeddedObjects[j] as EmbeddedObject;
                        if (obj != null && obj.ContentLocation != null)
                        {
                            string sixtyFive = obj.ContentLocation.Trim().ToLower();
                            if (sixtyFive.Length > 0)
                            {
                                string fileLocation = new Uri(baseFileUri, sixtyFive).ToString().ToLower();
                                if (fileLocation == fullFilePath)
                                {
                                    emailMessageParser.EmbeddedObjects.RemoveAt(j);
                                    break;
                                }
                            }
                        }
                    }
                }
            }

            /// <summary>
            /// Removes an item when its content type contains "script" or its name or file name
            /// ends in ".js" or ".css"; for embedded objects the content location is checked the
            /// same way. A text/css type on its own does not trigger removal, because only the name
            /// and location checks look for ".css". Render runs this on attachments before inlining
            /// and on embedded objects after it, so inlined sheets are gone by the second pass.
            /// </summary>
            private void RemoveScriptOrStyleAttachments(ArrayList attachments)
            {
                if (attachments == null)
                {
                    return;
                }
                if (attachments.Count == 0)
                {
                    return;
                }
                for (int i = attachments.Count - 1; i >= 0; i--)
                {
                    bool deleteCurrentObject = false;
                    Attachment currectAttachment = attachments[i] as Attachment;
                    if (currectAttachment != null)
                    {
                        string val = currectAttachment.ContentType;
                        if (val != null)
                        {
                            if (val.ToLower().IndexOf("script") > -1)
                            {
                                deleteCurrentObject = true;
                            }
                        }
                        if (currectAttachment.Name != null)
                        {
                            string name = currectAttachment.Name.Trim().ToLower();
                            if (name.EndsWith(".js") || name.EndsWith(".css"))
                            {
                                deleteCurrentObject = true;
                            }
                        }
                        if (currectAttachment.FileName != null)
                        {
                            string fileName = currectAttachment.FileName.Trim().ToLower();
                            if (fileName.EndsWith(".js") || fileName.EndsWith(".css"))
                            {
                                deleteCurrentObject = true;
                            }
                        }
                    }
                    else
                    {
                        EmbeddedObject embedded = attachments[i] as EmbeddedObject;
                        if (embedded != null)
                        {
                            string val = embedded.ContentType;
                            if (val != null)
                            {
                                if (val.ToLower().IndexOf("script") > -1)
                                {
                                    deleteCurrentObject = true;
                                }
                            }
                            if (embedded.Name != null)
                            {
                                string name = embedded.Name.Trim().ToLower();
                                if (name.EndsWith(".js") || name.EndsWith(".css"))
                                {
                                    deleteCurrentObject = true;
                                }
                            }
                            if (embedded.FileName != null)
                            {
                                string fileName = embedded.FileName.Trim().ToLower();
                                if (fileName.EndsWith(".js") || fileName.EndsWith(".css"))
                                {
                                    deleteCurrentObject = true;
                                }
                            }
                            if (embedded.ContentLocation != null)
                            {
                                string contentLocation = embedded.ContentLocation.Trim().ToLower();
                                if (contentLocation.EndsWith(".js") || contentLocation.EndsWith(".css"))
                                {
                                    deleteCurrentObject = true;
                                }
                            }
                        }
                    }

                    if (deleteCurrentObject)
                    {
                        attachments.RemoveAt(i);
                    }
                }
            }

            /// <summary>
            /// Keeps only the embedded objects of the prefix-matched content type that something
            /// references. The reference list is the CSS and style-block URLs plus one reference
            /// per image-like tag, all resolved to absolute lowercase URLs. Objects that fail
            /// MatchesContentTypePrefix are never removed here. With no references at all, every
            /// prefix-matching object is removed.
            /// </summary>
            private void RemoveHtmlContentReferences(ArrayList files, Uri baseFileUri, StringCollection cssReferencedFiles)
            {
                if (this.emailMessageParser.EmbeddedObjects == null)
                {
                    return;
                }

                int i;
                EmbeddedObject eo;

                // files holds every image-like tag match, so this branch is taken only when the
                // HTML has no such tags and no stylesheet refers to anything.
                if (files.Count == 0 && cssReferencedFiles.Count == 0)
                {
                    WriteLog("No Html references found. Removing All Css and css emedded objects");

                    for (i = this.emailMessageParser.EmbeddedObjects.Count - 1; i >= 0; i--)
                    {
                        eo = this.emailMessageParser.EmbeddedObjects[i] as EmbeddedObject;
                        if (eo != null)
                        {
                            if (eo.MatchesContentTypePrefix())
                            {
                                this.emailMessageParser.EmbeddedObjects.RemoveAt(i);
                                continue;
                            }
                        }
                    }
                    return;
                }

                foreach (string item in cssReferencedFiles)
                {
                    WriteLog("\t" + item);
                }


                foreach (Match fileMatch in files)
                {
                    // Only the first usable attribute of each tag is taken, either one of two
                    // attribute names or a url() inside a style attribute; the break after it
                    // skips the rest of that tag.
                    for (int i2 = 0; i2 < fileMatch.Groups[StringDecoder.Decode("ᓊᓝᓝᒷᓊᓖᓎ")].Captures.Count; i2++)
                    {
                        string refId = null;
                        string tagType = fileMatch.Groups[StringDecoder.Decode("ᓊᓝᓝᒷᓊᓖᓎ")].Captures[i2].Value.ToLower();
                        string match = fileMatch.Groups[StringDecoder.Decode("ᓊᓝᓝᒿᓊᓕᓞᓎ")].Captures[i2].Value.Trim();

                        match = ByteFormatter.TrimQuotes(match);
                        if (tagType == StringDecoder.Decode("ᓜᓛᓌ") ||
                           tagType == StringDecoder.Decode("ᓋᓊᓌᓔᓐᓛᓘᓞᓗᓍ"))
                        {
                            refId = match;
                            refId = refId.Trim().ToLower();
                            // cssReferencedFiles serves as a set: values are trimmed and
                            // lowercased before the duplicate check.
                            if (cssReferencedFiles.Contains(refId))
                            {
                                break;
                            }

                            cssReferencedFiles.Add(refId);
                            WriteLog("<added url> '" + refId + "'");

                            break;
                        }
                        else if (tagType == StringDecoder.Decode("ᓜᓝᓢᓕᓎ"))
                        {
                            Match m = ByteFormatter.RegexPatterns.Url.Match(match);
                            string url = m.Groups["Url"].Value;
                            if (url != null && url.Trim().Length > 0)
                            {
                                refId = url;
                                refId = refId.Trim().ToLower();
                                if (cssReferencedFiles.Contains(refId))
                                {
                                    break;
                                }

                                cssReferencedFiles.Add(refId);

                                WriteLog("<added url> '" + refId + "'");

                                break;
                            }
                        }
                    }
                }


                // Resolution happens in place. A relative "img/a.gif" becomes the base path
                // followed by "img/a.gif", while "cid:abc" stays "cid:abc" because it already has
                // a scheme and the base does not apply to it.
                for (i = 0; i < cssReferencedFiles.Count; i++)
                {
                    string value = cssReferencedFiles[i];
                    value = new Uri(baseFileUri, value).ToString().ToLower();
                    cssReferencedFiles[i] = value;
                }

                // Walking downward keeps RemoveAt on EmbeddedObjects from shifting objects that
                // have not been checked yet.
                for (i = this.emailMessageParser.EmbeddedObjects.Count - 1; i >= 0; i--)
                {
                    eo = this.emailMessageParser.EmbeddedObjects[i] as EmbeddedObject;

                    if (eo != null)
                    {
                        if (eo.MatchesContentTypePrefix())
                        {
                            // This holds once every reference has been consumed by an earlier
                            // object, so any further prefix-matching object is removed.
                            if (cssReferencedFiles.Count == 0)
                            {
                                this.emailMessageParser.EmbeddedObjects.RemoveAt(i);
                            }
                            else
                            {
                                bool localMatch = false;
                                for (int j = 0; j < cssReferencedFiles.Count; j++)
                                {
                                    string value = cssReferencedFiles[j];
                                    // A "cid:" reference is matched against the object's ContentID
                                    // with the four-character prefix stripped; when the object has
                                    // no ContentID, the location branch runs instead and cannot
                                    // match a cid: value.
                                    if (value.StartsWith("cid:") && eo.ContentID != null)
                                    {
                                        value = value.Remove(0, 4);
                                        if (value != eo.ContentID.ToLower())
                                        {
                                            continue;
                                        }
                                        else
                                        {
                                            localMatch = true;
                                            // A matched reference is taken out of the list, so
                                            // each reference keeps exactly one object and a second
                                            // object matching the same reference is removed.
                                            cssReferencedFiles.RemoveAt(j);
                                            break;
                                        }
                                    }
                                    else if (eo.ContentLocation != null)
                                    {
                                        // This branch runs only when ContentLocation is set.
                                        string allPaths = eo.ContentLocation.Trim().ToLower();
                                        string qualifiedPath = new Uri(baseFileUri, allPaths).ToString().ToLower();
                                        if (qualifiedPath == value)
                                        {
                                            localMatch = true;
                                            cssReferencedFiles.RemoveAt(j);
                                            break;
                                        }
                                    }
                                }
                                if (!localMatch)
                                {
                                    this.emailMessageParser.EmbeddedObjects.RemoveAt(i);
                                }
                            }
                        }
                    }
                }
            }


            /// <summary>
            ///   Collects the image references found within the embedded stylesheets, so they can be
            ///   checked upon use.
            /// </summary>
            private StringCollection AllCssUrlsReferenced()
            {
                // Only objects whose content type is exactly text/css, ignoring case and spaces,
                // are read; their url() references are returned trimmed, lowercased and without
                // duplicates. Render calls this before CreateLinkedSheets removes those objects.
                StringCollection cssReferencedFile = new StringCollection();

                if (emailMessageParser.EmbeddedObjects != null && emailMessageParser.EmbeddedObjects.Count > 0)
                {
                    for (int i = 0; i < emailMessageParser.EmbeddedObjects.Count; i++)
                    {
                        EmbeddedObject eo = emailMessageParser.EmbeddedObjects[i] as EmbeddedObject;
                        if (eo != null)
                        {
                            if (eo.ContentType != null)
                            {
                                string ct = eo.ContentType.Trim().ToLower();
                                if (ct == "text/css")
                                {
                                    string contents = eo.Contents;
                                    StyleSheetCollector matchCollection = ByteFormatter.ContentLoader.GetUrlsFromCss(contents);
                                    if (matchCollection.Count > 0)
                                    {
                                        foreach (EmbedItem item in matchCollection)
                                        {
                                            string url = item.Url;
                                            if (url != null)
                                            {
                                                string checkit = url.Trim().ToLower();
                                                if (!cssReferencedFile.Contains(checkit))
                                                {
                                                    cssReferencedFile.Add(checkit);
                                                }
                                            }
                                        }
                                    }
                                } // Meets content type criteria
                            }
                        }
                    } // go to next embedded object
                }
                return cssReferencedFile;
            }

            /// <summary>
            /// Fills in blank Name and FileName values from the file name that
            /// ByteFormatter.GetFileName takes out of the content location; values that are already
            /// set are kept, and objects without a location are skipped.
            /// </summary>
            private void AddMissingContentLocations(ArrayList embeddedObjects)
            {
                if (embeddedObjects == null)
                {
                    return;
                }
                if (embeddedObjects.Count == 0)
                {
                    return;
                }
                for (int i = 0; i < embeddedObjects.Count; i++)
                {
                    EmbeddedObject obj = embeddedObjects[i] as EmbeddedObject;
                    if (obj != null)
                    {
                        string contentLocation = obj.ContentLocation;
                        if (contentLocation != null && contentLocation.Length > 0)
                        {
                            string fileName = ByteFormatter.GetFileName(contentLocation);
                            if (fileName.Length > 0)
                            {
                                if (obj.Name == null || obj.Name.Trim().Length == 0)
                                {
                                    obj.Name = fileName;
                                }
                                if (obj.FileName == null || obj.FileName.Trim().Length == 0)
                                {
                                    obj.FileName = fileName;
                                }
                            }
                        }
                    }
                }
            }

            /// <summary>
            /// Never returns null: when no message was supplied, or null was assigned, the getter
            /// creates a new one, which then receives logging and errors.
            /// </summary>
            public EmailMessage EmailMessage
            {
                get
                {
                    if (emailMessage == null)
                    {
                        emailMessage = new EmailMessage();
                    }
                    return emailMessage;
                }
                set
                {
                    this.emailMessage = value;
                }
            }

            /// <summary>
            /// Only None and ContentId can be stored; ConvertToAbsoluteUrl and ContentLocation
            /// throw IndexOutOfRangeException and leave the current value unchanged.
            /// </summary>
            public EmbedImageOption EmbedImageOption
            {
                get
                {
                    return embedImageOption;
                }
                set
                {
                    if (value == EmbedImageOption.ConvertToAbsoluteUrl ||
                        value == EmbedImageOption.ContentLocation)
                    {
                        throw new IndexOutOfRangeException(
                                    "Currently ConvertToAbsoluteUrl is not supported while creating MHT files. The attached files can be saved only as content ids,"
                                    + "and this may limit compatibility with certain mail clients.");
                    }
                    else
                    {
                        embedImageOption = value;
                    }
                }
            }

            /// <summary>
            /// A null assignment is allowed; the getter then falls back to Encoding.Default and
            /// stores it.
            /// </summary>
            public Encoding Encoding
            {
                get
                {
                    if (encoding == null)
                    {
                        encoding = Encoding.Default;
                    }
                    if (encoding == null)
                    {
                        encoding = Encoding.UTF8;
                    }
                    return encoding;
                }
                set
                {
                    encoding = value;
                }
            }

            /// <summary>
            /// Read during Render, both for RemoveHtml and to decide whether script-referenced
            /// objects are removed, so changes take effect on the next Render.
            /// </summary>
            public HtmlRemovalOptions HtmlRemovalOptions
            {
                get
                {
                    return htmlRemovalOptions;
                }
                set
                {
                    htmlRemovalOptions = value;
                }
            }

            /// <summary>
            /// Read once per Render, before content locations are filled in and IDs are given.
            /// </summary>
            public bool RemoveDuplicateAttachments
            {
                get
                {
                    return removeDuplicateAttachments;
                }
                set
                {
                    removeDuplicateAttachments = value;
                }
            }

            /// <summary>
            /// Duplicates are detected by content ID or location together with identical contents;
            /// see RemoveDuplicatedEmbededObjectsFromList.
            /// </summary>
            public bool RemoveDuplicateEmbededObjects
            {
                get
                {
                    return removeDuplicateEmbededObjects;
                }
                set
                {
                    removeDuplicateEmbededObjects = value;
                }
            }

            /// <summary>
            /// Applies to both attachments and embedded objects during Render.
            /// </summary>
            public bool RemoveEmptyParts
            {
                get
                {
                    return removeEmptyParts;
                }
                set
                {
                    removeEmptyParts = value;
                }
            }

            /// <summary>
            ///   Only images with references would be saved within the resulting stream
            /// </summary>
            public bool RemoveUnreferencedImages
            {
                // When true, Render reads stylesheet URLs before inlining consumes the CSS
                // objects, and later removes prefix-matched embedded objects that nothing
                // references.
                get
                {
                    return removeUnreferencedImages;
                }
                set
                {
                    removeUnreferencedImages = value;
                }
            }

            /// <summary>
            /// Takes effect only for later load calls, where it is passed to the parser.
            /// </summary>
            public bool ThrowException
            {
                get
                {
                    return throwException;
                }
                set
                {
                    throwException = value;
                }
            }

            /// <summary>
            /// ConvertToAbsoluteUrl is refused with ArgumentOutOfRangeException; EmbedLinkedSheets
            /// inlines linked sheets, and any other accepted value leaves link tags unchanged.
            /// </summary>
            public CssOption CssOption
            {
                get
                {
                    return this.cssOption;
                }
                set
                {
                    if (value == CssOption.ConvertToAbsoluteUrl)
                    {
                        throw new ArgumentOutOfRangeException(StringDecoder.Decode("ᒬᓜᓜᒸᓙᓝᓒᓘᓗ"), "The CssOption Type " +
                              "\"ConvertToAbsoluteUrl\" is not supported while working with Files. This option is only supported" +
                              " while working with urls.");
                    }
                    this.cssOption = value;
                }
            }

            /// <summary>
            /// Applied to the text and HTML parts when Render creates them, so the value must be
            /// set before rendering.
            /// </summary>
            public MailEncoding ContentTransferEncoding
            {
                get
                {
                    return contentTransferEncoding;
                }
                set
                {
                    contentTransferEncoding = value;
                }
            }
        }
    }
