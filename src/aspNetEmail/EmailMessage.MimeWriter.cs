/*
 * Serializes an EmailMessage into MIME text and supplies the helpers that step needs.
 * WriteMimeHeaders writes the top-level header lines. WriteBody then chooses a layout from the
 * message's flags: a bare text body, a multipart body with the text first followed by inline
 * objects and attachments, or a layout built from the MimeBodyPart list. Every boundary is derived
 * from the single value GetBoundary caches in the boundary field, with prefixes added for the
 * nested levels. The remaining helpers encode and fold header values, format individual parts,
 * load mail-merge attachments from a DataRow, read a config switch, write event-log entries and
 * read values from web controls or the current request.
 */
namespace aspNetEmail
{
    using System;
    using System.Collections.Specialized;
    using System.Configuration;
    using System.Data;
    using System.Diagnostics;
    using System.Globalization;
    using System.Reflection;
    using System.Text;
    using System.Web;
    using System.Web.UI;
    using aspNetEmailInternal;

    public partial class EmailMessage : IDisposable
    {
        #region Private, Internal, and Protected Methods
        /// <summary>
        /// This method serializes the message to a format to be posted on an email server.
        /// </summary>
        private void WriteBody(MessageBodyWriter tw) 
        {
            // NormalizeLineBreaks follows checkNewLinesEnabled, the same flag EncodeHeader uses to
            // strip line-break characters, so body and header handling switch together.
            tw.NormalizeLineBreaks = checkNewLinesEnabled;

            // These four flags choose the layout. isMixedContent holds HasAltText() and
            // hasAlternateText holds HasBodyParts(), and the main branch below tests
            // HasBodyParts().
            bool hasAttachments = HasAttachmentContent();
            bool hasEmbeddedObjects = HasInlines();
            bool hasAlternateText = HasBodyParts();
            bool isMixedContent = HasAltText();
            
            // When HasAltText() is true, ReplyTo2 goes on its own line ahead of every boundary and
            // part.
            if(isMixedContent)
            {
                tw.Append(lineBreak);
                tw.Append(ReplyTo2);
                tw.Append(lineBreak);
            }

            // With no MimeBodyPart entries, bodyText is the only text content and is written
            // either bare or as the first part of a multipart body.
            if(!hasAlternateText)
            {
                
                string relatedBoundary = string.Empty;
                string altBoundary = string.Empty;

                // Attachments, inline objects or HasAltText() make the body multipart. Otherwise
                // bodyText follows the headers with no boundary at all.
                if(hasAttachments || hasEmbeddedObjects || isMixedContent)
                {
                    // top is the delimiter line of the outer level. It is built from the cached
                    // boundary, so it matches the closing line written after the attachments.
                    string top = StringDecoder.Decode("ᒖᒖ") + GetBoundary();
                    string bodyEntity = string.Empty;
                    if(hasEmbeddedObjects)
                    {
                        // GetBoundary returns its cached value, so both calls give the same
                        // string. Only the prefixes added next tell relatedBoundary and
                        // altBoundary apart.
                        relatedBoundary = GetBoundary();
                        altBoundary = GetBoundary();
                        
                        relatedBoundary = StringDecoder.Decode("ᓈᒦᒪᒵᒽ") + relatedBoundary;
                        altBoundary = StringDecoder.Decode("ᓈᒦᒻᒮᒵ") + altBoundary;
                        
                        // Builds two nested levels. The outer delimiter comes first, then a header
                        // naming altBoundary, then a delimiter on altBoundary with a header naming
                        // relatedBoundary, and finally the opening relatedBoundary line. The text
                        // written next is therefore the first part at the innermost level.
                        bodyEntity = bodyEntity + top + lineBreak;
                        bodyEntity = bodyEntity + ConfigStrings.Text11 + StringDecoder.Decode("ᒉ") + ConfigStrings.Text18 + StringDecoder.Decode("ᒤ") + lineBreak;
                        bodyEntity = bodyEntity + contentCharset + StringDecoder.Decode("ᓝᓢᓙᓎᒦᒋ") + ConfigStrings.Text17 + StringDecoder.Decode("ᒋᒤ") + ConfigStrings.LineBreak;
                        bodyEntity = bodyEntity + contentCharset + StringDecoder.Decode("ᓋᓘᓞᓗᓍᓊᓛᓢᒦᒋ") + altBoundary + StringDecoder.Decode("ᒋ") + lineBreak;
                        bodyEntity = bodyEntity + ConfigStrings.LineBreak;
                        bodyEntity = bodyEntity + ConfigStrings.BoundaryDelimiter + altBoundary + lineBreak;
                        bodyEntity = bodyEntity + ConfigStrings.Text11 + StringDecoder.Decode("ᒉ") + ConfigStrings.Text17 + StringDecoder.Decode("ᒤ") + lineBreak;
                        bodyEntity = bodyEntity + contentCharset + StringDecoder.Decode("ᓋᓘᓞᓗᓍᓊᓛᓢᒦᒋ") + relatedBoundary + StringDecoder.Decode("ᒋ") + lineBreak;
                        bodyEntity = bodyEntity + lineBreak;
                        bodyEntity = bodyEntity + StringDecoder.Decode("ᒖᒖ") + relatedBoundary + lineBreak;
                    }
                    else
                    {
                        // Without inline objects, the text is simply the first part under the
                        // outer boundary.
                        bodyEntity = top + lineBreak;
                    }
                    // The text part's own Content-Type and transfer-encoding headers end the
                    // entity, and the whole entity is appended after one leading line break.
                    bodyEntity = bodyEntity + GetContentTypeHeader();
                    bodyEntity = bodyEntity + ByteFormatter.GetTransferEncodingHeader(bodyEncoding);
                    tw.Append(lineBreak + bodyEntity);
                }
                // A null or empty bodyText writes no text here, but the boundaries and parts below
                // are still written.
                if(bodyText != null && bodyText.Length > 0)
                {
                    // All three quoted-printable modes are passed to EncodeQuotedPrintable
                    // together with the mode. A wordWrapLength of zero or less falls back to 72,
                    // so 0 wraps at 72 and 100 wraps at 100.
                    if(bodyEncoding == MailEncoding.QuotedPrintable || 
                        bodyEncoding == MailEncoding.QuotedPrintableMinimal 
                        || bodyEncoding == MailEncoding.QuotedPrintableRelaxed)
                    {
                        if(wordWrapLength > 0)
                        {
                            tw.Append(lineBreak + ByteFormatter.EncodeQuotedPrintable(bodyText, encoding, wordWrapLength, bodyEncoding) + lineBreak);
                        }
                        else
                        {
                            tw.Append(lineBreak + ByteFormatter.EncodeQuotedPrintable(bodyText, encoding, 72, bodyEncoding) + lineBreak);
                        }
                        
                    }
                    else if(wordWrapLength > 0)
                    {
                        // Other encodings wrap only when a positive length is set. Otherwise
                        // bodyText is written unchanged.
                        tw.Append(lineBreak + WrapLines(bodyText, wordWrapLength) + lineBreak);
                    }
                    else
                    {
                        tw.Append(lineBreak + bodyText + lineBreak);
                    }
                }
                // Levels close from the inside out. The related level closes first, then the
                // embedded objects are written on altBoundary and that level closes, then the
                // attachments follow on the outer boundary, and the outer level closes last.
                if(hasAttachments || hasEmbeddedObjects || isMixedContent)
                {
                    if(hasEmbeddedObjects)
                    {
                        //embedded/related
                        tw.Append(ConfigStrings.LineBreak + ConfigStrings.BoundaryDelimiter + relatedBoundary + ConfigStrings.BoundaryCloser + ConfigStrings.LineBreak);
                        // Entries that are not EmbeddedObject become null through the as cast and
                        // are skipped without output.
                        for(int i = 0; i < embeddedObjectList.Count; i++) 
                        {
                            EmbeddedObject eo = embeddedObjectList[i] as EmbeddedObject;
                            if(eo != null)
                            {
                                tw.Append(lineBreak);
                                // FormatEmbeddedObject writes the delimiter line itself, using
                                // altBoundary here.
                                tw.Append(FormatEmbeddedObject(eo,altBoundary));
                                tw.Append(lineBreak);
                            }
                        }
                        tw.Append(ConfigStrings.LineBreak + ConfigStrings.BoundaryDelimiter + altBoundary + ConfigStrings.BoundaryCloser + ConfigStrings.LineBreak);
                    }
                    if(hasAttachments)
                    {
                        // Non-Attachment entries are skipped the same way. WriteAttachment opens
                        // each attachment with the unprefixed boundary, which is the outer level.
                        for(int i = 0; i < attachmentList.Count; i++) 
                        {
                            Attachment att = attachmentList[i] as Attachment;
                            if(att != null)
                            {
                                tw.Append(lineBreak);
                                WriteAttachment(att,tw);
                                tw.Append(lineBreak);
                            }
                        }
                    }
                    tw.Append(lineBreak);
                    // GetBoundary returns the cached value here, so this closing line pairs with
                    // top.
                    tw.Append(ConfigStrings.BoundaryDelimiter + GetBoundary() + ConfigStrings.BoundaryCloser);
                    tw.Append(lineBreak);
                    return;
                }
            }
            else
            {
                
                // vb is top followed by a decoded suffix. It is written only at the very end, and
                // only when attachments exist.
                string top = StringDecoder.Decode("ᒖᒖ") + GetBoundary();
                string vb = top + StringDecoder.Decode("ᒖᒖ");
                string mixedEntity = string.Empty;
                // Both boundaries start as the same cached value. If there are neither inline
                // objects nor attachments, mixedEntity stays empty and the body parts are
                // delimited by the bare boundary.
                string relatedBoundary = GetBoundary();
                string altBoundary = GetBoundary();
                
                // With both inline objects and attachments, both boundaries get prefixes and two
                // nested levels are opened. Unlike the branch above, the relatedBoundary delimiter
                // line is not written here, because FormatBodyPart writes one before each part.
                if(hasEmbeddedObjects && hasAttachments)
                {
                    relatedBoundary = StringDecoder.Decode("ᓈᒦᒪᒵᒽ") + relatedBoundary;
                    altBoundary = StringDecoder.Decode("ᓈᒦᒻᒮᒵ") + altBoundary;
                    
                    mixedEntity = lineBreak;
                    mixedEntity = mixedEntity + top + lineBreak;
                    mixedEntity = mixedEntity + ConfigStrings.Text11 + StringDecoder.Decode("ᒉ") + ConfigStrings.Text18 + StringDecoder.Decode("ᒤ") + lineBreak;
                    mixedEntity = mixedEntity + contentCharset + StringDecoder.Decode("ᓝᓢᓙᓎᒦᒋ") + ConfigStrings.Text17 + StringDecoder.Decode("ᒋᒤ") + ConfigStrings.LineBreak;
                    mixedEntity = mixedEntity + contentCharset + StringDecoder.Decode("ᓋᓘᓞᓗᓍᓊᓛᓢᒦᒋ") + altBoundary + StringDecoder.Decode("ᒋ") + lineBreak;
                    mixedEntity = mixedEntity + ConfigStrings.LineBreak + ConfigStrings.LineBreak;
                    mixedEntity = mixedEntity + ConfigStrings.BoundaryDelimiter + altBoundary + lineBreak;
                    mixedEntity = mixedEntity + ConfigStrings.Text11 + StringDecoder.Decode("ᒉ") + ConfigStrings.Text17 + StringDecoder.Decode("ᒤ") + lineBreak;
                    mixedEntity = mixedEntity + contentCharset + StringDecoder.Decode("ᓋᓘᓞᓗᓍᓊᓛᓢᒦᒋ") + relatedBoundary + StringDecoder.Decode("ᒋ") + lineBreak;
                    mixedEntity = mixedEntity + lineBreak;
                }
                else if(hasEmbeddedObjects || hasAttachments)
                {
                    relatedBoundary = StringDecoder.Decode("ᓈᒦᒪᒵᒽ") + relatedBoundary;
                    
                    mixedEntity = lineBreak;
                    mixedEntity = mixedEntity + top + lineBreak;
                    mixedEntity = mixedEntity + ConfigStrings.Text11 + StringDecoder.Decode("ᒉ") + ConfigStrings.Text17 + StringDecoder.Decode("ᒤ") + lineBreak;
                    mixedEntity = mixedEntity + contentCharset + StringDecoder.Decode("ᓋᓘᓞᓗᓍᓊᓛᓢᒦᒋ") + relatedBoundary + StringDecoder.Decode("ᒋ") + lineBreak;
                    mixedEntity = mixedEntity + lineBreak;
                }

                tw.Append(mixedEntity);

                // The body parts are copied to an array in list order. Each one becomes a part
                // opened by its own relatedBoundary delimiter.
                MimeBodyPart[] messageParts = (MimeBodyPart[])mimeParts.ToArray(typeof(MimeBodyPart));
                for(int i = 0; i < messageParts.Length; i++)
                {
                    tw.Append(lineBreak);
                    tw.Append(FormatBodyPart(messageParts[i],relatedBoundary));
                }
                // When there are neither inline objects nor attachments, relatedBoundary is the
                // bare boundary, so this is the only closing line the body gets.
                tw.Append(ConfigStrings.LineBreak + ConfigStrings.BoundaryDelimiter + relatedBoundary + ConfigStrings.BoundaryCloser + ConfigStrings.LineBreak);

                // The embedded objects follow the body parts on altBoundary, and that level is
                // closed immediately after them.
                if(hasEmbeddedObjects)
                {
                    //embedded/related
                    for(int i = 0; i < embeddedObjectList.Count; i++) 
                    {
                        EmbeddedObject eo = embeddedObjectList[i] as EmbeddedObject;
                        if(eo != null)
                        {
                            tw.Append(lineBreak);
                            tw.Append(FormatEmbeddedObject(eo,altBoundary));
                            tw.Append(lineBreak);
                        }
                    }
                    tw.Append(ConfigStrings.LineBreak + ConfigStrings.BoundaryDelimiter + altBoundary + ConfigStrings.BoundaryCloser + ConfigStrings.LineBreak);
                }

                // The attachments use WriteAttachment's bare boundary. vb is appended after them,
                // so messages without attachments never get it.
                if(hasAttachments)
                {
                    for(int i = 0; i < attachmentList.Count; i++) 
                    {
                        Attachment att = attachmentList[i] as Attachment;
                        if(att != null)
                        {
                            tw.Append(lineBreak);
                            WriteAttachment(att,tw);
                            tw.Append(lineBreak);
                        }
                    }
                    tw.Append(lineBreak + vb + lineBreak);
                }
            }
        }
        
        /// <summary>
        /// This method serializes the header object based on current settings.
        /// </summary>
        private void WriteMimeHeaders(MessageBodyWriter tw) 
        {
            // Header order is the base header, an optional transfer-encoding line, the mailer
            // line, customHeader2, additionalHeaders, CustomHeaders, the raw extraHeaders and,
            // last of all, the message id.
            tw.Append(BuildMessageHeader());
            // The top-level transfer-encoding line is written only when there are no body parts
            // and no attachment content. In every other case this method leaves it out.
            if(!HasBodyParts() && !HasAttachmentContent())
            {
                tw.Append(ByteFormatter.GetTransferEncodingHeader(bodyEncoding));
            }
            tw.Append(BuildXMailerHeader()); 
            
            // customHeader2 has its line breaks replaced so it stays on one line. Unlike the
            // collections below, it is neither encoded nor folded.
            if(customHeader2 != null && customHeader2.Length > 0)
            {
                tw.Append(StringDecoder.Decode("ᓁᒖᒻᒬᒹᒽᒖᒽᒸᒣᒉᒥ") + RemoveLineBreaks(customHeader2) + StringDecoder.Decode("ᒧ") + lineBreak);
            }
            
            // Each value has its line breaks replaced and is then encoded. key.Length+2 tells
            // EncodeHeader how much of the first line the key and its two-character separator
            // already use, so a 10-character key gives an offset of 12.
            if(additionalHeaders != null && additionalHeaders.Count > 0)
            {
                foreach (string key in additionalHeaders) 
                {
                    tw.Append(StringDecoder.Decode("ᓁᒖ") + key + StringDecoder.Decode("ᒣᒉ") + EncodeHeader(RemoveLineBreaks(additionalHeaders[key]), key.Length+2, MaximumHeaderLength) + lineBreak);
                }
            }
            // CustomHeaders keys are written without the prefix used for additionalHeaders, and
            // null keys are skipped.
            if(CustomHeaders != null && CustomHeaders.Count > 0)
            {
                foreach (string key in CustomHeaders) 
                {
                    if (key != null)
                    {
                        tw.Append(key + StringDecoder.Decode("ᒣᒉ") + EncodeHeader(RemoveLineBreaks(CustomHeaders[key]), key.Length+2, MaximumHeaderLength) + lineBreak);
                    }
                }
            }

            // extraHeaders is appended verbatim with no line-break replacement or encoding, so any
            // line endings it needs must already be in it.
            if(extraHeaders != null && extraHeaders.Length > 0)
            {
                tw.Append(extraHeaders);
            }
            
            // The message id always comes last, formatted through ConfigStrings.Text15.
            tw.Append(string.Format(ConfigStrings.Text15, GenerateMessageId()));
        }

        private string RemoveLineBreaks(string strIn)
        {
            // A null input returns null, not an empty string.
            if(strIn == null)
            {
                return null;
            }
            // The two-character sequence is replaced before its single characters, so each pair
            // becomes one replacement character rather than two.
            strIn = strIn.Replace(StringDecoder.Decode("ᑶᑳ"),StringDecoder.Decode("ᒉ"));
            strIn = strIn.Replace(StringDecoder.Decode("ᑶ"),StringDecoder.Decode("ᒉ"));
            strIn = strIn.Replace(StringDecoder.Decode("ᑳ"),StringDecoder.Decode("ᒉ"));

            return strIn;
        }

        internal void TraceLine (string msg)
        {
            // Nothing is written unless logDebugEnabled is set. When it is, msg is wrapped in a
            // fixed prefix and line ending and passed to WriteLog.
            if (logDebugEnabled)
            {
                WriteLog (StringDecoder.Decode("ᓄᒉᒭᒮᒫᒾᒰᒉᒼᒽᒪᒽᒮᒶᒮᒷᒽᒉᓆᒉ") + msg + StringDecoder.Decode("ᑶᑳ"));
            }
        }

        private string GetDeliveryNotificationText()
        {
            string text = string.Empty;
            // Both delivery-notification helpers return an empty string unless
            // DeliveryNotification is set and disposed2 is true.
            if(this.DeliveryNotification != null && disposed2)
            {
                text = this.DeliveryNotification.GetEnvelopeParameter();
            }
            return text;
        }

        private string FormatDeliveryNotification(string address)
        {
            string text = string.Empty;
            if(this.DeliveryNotification != null && disposed2)
            {
                text = this.DeliveryNotification.BuildNotifyParameter(address);
            }
            return text;
        }

        private string EncodeText(string strIn, string charSet, Encoding textEncoding, int maximumHeaderLength, int firstLineOffset)
        {
            // The wrapper adds forceHeaderEncodingEnabled, so the quoted-printable header path
            // obeys the same forcing switch as the Base64 path.
            return ByteFormatter.EncodeQuotedPrintable(strIn, charSet, textEncoding, maximumHeaderLength, forceHeaderEncodingEnabled, firstLineOffset);
        }
        
        internal string EncodeHeader(string strIn, int firstLineOffset, int maximumHeaderLength) 
        {

            // A null value becomes an empty string, so callers can concatenate the result
            // directly.
            if(strIn == null)
            {
                return string.Empty;
            }

            string strOut = strIn;

            // check sanity for maximumHeaderLength
            if(maximumHeaderLength < firstLineOffset || maximumHeaderLength < 1)
            {
                // A maximum below the first-line offset, or below 1, is replaced by
                // ConfigStrings.NumberOne before any encoding or folding.
                maximumHeaderLength = ConfigStrings.NumberOne;
            }

            // The branches below encode from strIn, so this stripped copy is what gets returned
            // only when none of them reassigns strOut.
            if(checkNewLinesEnabled && strOut != null)
            {
                strOut = strOut.Replace(StringDecoder.Decode("ᑶ"),string.Empty).Replace(StringDecoder.Decode("ᑳ"),string.Empty);
            }

            // Charsets are compared by upper-casing both sides with the current culture. A charset
            // other than Text20 is handled by headerEncoding: Base64 encodes, Bit7 leaves the
            // value as it is, Bit8 only folds, and any other mode goes through quoted-printable
            // EncodeText.
            if(charSetHeaderValue != null && charSetHeaderValue.ToUpper(CultureInfo.CurrentCulture) != ConfigStrings.Text20.ToUpper(CultureInfo.CurrentCulture))
            {
                if(headerEncoding == MailEncoding.Base64)
                {
                    strOut = ByteFormatter.EncodeBase64(strIn, charSetHeaderValue, headerEncoding2, maximumHeaderLength, forceHeaderEncodingEnabled, firstLineOffset);
                }
                else if (headerEncoding != MailEncoding.Bit7)
                {
                    if (headerEncoding == MailEncoding.Bit8)
                    {
                        strOut = ByteFormatter.FoldLines(strIn, maximumHeaderLength, StringDecoder.Decode("ᑶᑳᑲ"), firstLineOffset);
                    }
                    else
                    {
                        strOut = EncodeText(strIn, charSetHeaderValue, headerEncoding2, maximumHeaderLength, firstLineOffset);
                    }
                }
            }
            else if(charSetHeaderValue != null && strOut.Length > ConfigStrings.NumberOne)
            {
                // A charset equal to Text20 only folds values longer than NumberOne. A null
                // charSetHeaderValue returns strOut as it is.
                strOut = ByteFormatter.FoldLines(strIn, maximumHeaderLength, StringDecoder.Decode("ᑶᑳᑲ"), firstLineOffset);
            }
            return strOut;
        }

        private void LogError(string entry, Exception e) 
        {
            // Each call opens an EventLog on eventLogMachineName under eventLogSource. The entry
            // holds a fixed lead-in, the exception message and one level of inner-exception
            // message, but not the stack trace.
            EventLog el = new EventLog(eventLogMachineName);
            el.Source = eventLogSource;
            string msg = StringDecoder.Decode("ᒪᓗᒉᓎᓛᓛᓘᓛᒉᓘᓌᓌᓞᓛᓛᓎᓍᒉᓙᓛᓘᓌᓎᓜᓜᓒᓗᓐᒉᓒᓗᒉᓊᓜᓙᒷᓎᓝᒮᓖᓊᓒᓕᒉ") + Environment.NewLine;
            msg = msg + e.Message + Environment.NewLine;
            if(e.InnerException != null)
            {
                msg = msg + e.InnerException.Message + Environment.NewLine;
            }
            el.WriteEntry(msg, eventLogEntryType, eventLogId);
        }

        private bool ReadAutoLoadSetting()
        {
            bool ret = false;

            // A missing or blank setting returns false without parsing.
            string tAppSet = (string) ConfigurationSettings.AppSettings[AutoLoadFromConfigKey];
            if(tAppSet != null && tAppSet.Trim().Length > 0 )
            {
                try
                {
                    // bool.Parse accepts True or False in any letter case once trimmed, so " TRUE
                    // " gives true. Any other text, such as "yes", throws and is caught as false.
                    ret = bool.Parse(tAppSet.Trim());
                }
                catch
                {
                    ret = false;
                }
            }
            return ret;
        }

        private void WriteAttachment(Attachment att, MessageBodyWriter tw) 
        {
            // The attachment is opened on the outer boundary, and Attachment.WriteTo then writes
            // its own headers and content through the same writer.
            tw.Append(ConfigStrings.BoundaryDelimiter + GetBoundary());
            tw.Append(ConfigStrings.LineBreak);
            att.WriteTo(this,tw);
        }

        private string FormatBodyPart(MimeBodyPart alt, string outerBoundary) 
        {
            StringBuilder sb = new StringBuilder();

            // The delimiter uses the boundary passed in, and WriteBody passes relatedBoundary. A
            // null part yields only that delimiter line.
            sb.Append(ConfigStrings.BoundaryDelimiter + outerBoundary + ConfigStrings.LineBreak);
            if(alt != null) 
            {
                // A part with no explicit encoding takes the message's ContentTransferEncoding
                // unless that is Bit7. If both are Bit7, the part instead takes the message's
                // positive WordWrapLen, but only when its own is negative and therefore unset.
                if(!alt.encodingSpecified)
                {
                    if(ContentTransferEncoding != MailEncoding.Bit7)
                    {
                        alt.ContentTransferEncoding = ContentTransferEncoding;
                    }
                    else if(alt.ContentTransferEncoding == MailEncoding.Bit7 && WordWrapLen > 0 && alt.WordWrapLen < 0)
                    {
                        alt.WordWrapLen = WordWrapLen;
                    }
                }
                else if(WordWrapLen > 0 && alt.WordWrapLen < 0)
                {
                    alt.WordWrapLen = WordWrapLen; 
                }
                // The changes above are made on the part object itself, so they remain after
                // serialization. The part is rendered with the message's CharSet.
                sb.Append(alt.ToString(CharSet));
            }
            return sb.ToString();
        }

        private string FormatEmbeddedObject(EmbeddedObject eo, string relatedBoundary) 
        {
            StringBuilder sb = new StringBuilder();

            // The delimiter uses whichever boundary the caller passes, and WriteBody passes
            // altBoundary. EmbeddedObject.ToString supplies the headers and content.
            sb.Append(ConfigStrings.BoundaryDelimiter + relatedBoundary);
            sb.Append(ConfigStrings.LineBreak);
            sb.Append(eo.ToString());

            return sb.ToString();
        }

        private string JoinKeys(NameValueCollection nvc)
        {
            // A null collection returns null, while an empty one returns an empty string.
            if(nvc == null)
            {
                return null;
            }
            if(nvc.Count == 0)
            {
                return string.Empty;
            }

            StringBuilder sb = new StringBuilder();

            for(int i=0; i < nvc.Count; i++)
            {
                // Each key is followed by a one-character separator and the trailing one is then
                // removed. Keys A and B give A, separator, B.
                sb.Append(nvc.GetKey(i) + StringDecoder.Decode("ᒕ"));
            }

            string strOut = sb.ToString();
            if(strOut.EndsWith(StringDecoder.Decode("ᒕ"))) 
            {
                strOut = strOut.Remove(strOut.Length-1, 1);
            }

            return strOut;
        }

        private string GetControlOrRequestValue(Control parent, string name)
        {
            // HandleError is called when there is no HTTP context or request, before the request
            // is read.
            if(HttpContext.Current == null)
            {
                HandleError(string.Empty, new EmailException(StringDecoder.Decode("ᒾᓗᓊᓋᓕᓎᒉᓝᓘᒉᓕᓘᓌᓊᓝᓎᒉᒱᓝᓝᓙᒬᓘᓗᓝᓎᓡᓝᒉ")));
            }
            HttpRequest req = HttpContext.Current.Request;
            if(req == null)
            {
                HandleError(string.Empty, new EmailException(StringDecoder.Decode("ᒾᓗᓊᓋᓕᓎᒉᓝᓘᒉᓕᓘᓌᓊᓝᓎᒉᒻᓎᓚᓞᓎᓜᓝᒉᓘᓋᓓᓎᓌᓝᒗᒉ")));
            }

            string val = null;
            // A control found under name takes precedence, and the request is consulted only when
            // FindControl returns null.
            Control ctl = parent.FindControl(name);
            if(ctl != null)
            {
                // The first reflected property wins and the second is the fallback. If the control
                // has neither, the result is null and the request is not checked. Control values
                // are not trimmed.
                PropertyInfo pi = ctl.GetType().GetProperty(StringDecoder.Decode("ᒽᓎᓡᓝ"));
                if(pi != null)
                {
                    val = pi.GetValue(ctl, null).ToString();
                }
                else if((pi = ctl.GetType().GetProperty(StringDecoder.Decode("ᒿᓊᓕᓞᓎ"))) != null)
                {
                    val = pi.GetValue(ctl, null).ToString();
                }
            }
            else if(req[name] != null)
            {
                // HttpRequest's indexer looks through the query string, form, cookies and server
                // variables. Values from the request are trimmed.
                val = req[name].Trim();
            }
            return val;
        }

        private string GetSensitivityHeader()
        {
            string header = null;
            // Sensitivity values of 1 or less give no header. Only the three listed members
            // produce a line, and anything else returns null.
            if((int)sensitivity > 1)
            {
                if(sensitivity == MailSensitivity.Personal)
                {
                    header = StringDecoder.Decode("ᒼᓎᓗᓜᓒᓝᓒᓟᓒᓝᓢᒣᒉᒹᓎᓛᓜᓘᓗᓊᓕ") + ConfigStrings.LineBreak;
                }
                else if(sensitivity == MailSensitivity.Private)
                {
                    header = StringDecoder.Decode("ᒼᓎᓗᓜᓒᓝᓒᓟᓒᓝᓢᒣᒉᒹᓛᓒᓟᓊᓝᓎ") + ConfigStrings.LineBreak;
                }
                else if(sensitivity == MailSensitivity.CompanyConfidential)
                {
                    header = StringDecoder.Decode("ᒼᓎᓗᓜᓒᓝᓒᓟᓒᓝᓢᒣᒉᒬᓘᓖᓙᓊᓗᓢᒖᒬᓘᓗᓏᓒᓍᓎᓗᓝᓒᓊᓕ") + ConfigStrings.LineBreak;
                }
            }
            return header;
        }

        internal bool LoadAttachmentData(DataRow row)
        {
            // send starts true and becomes false only under the DoNotSend or ThrowException
            // policies. The loop keeps going after DoNotSend, so every failing attachment is
            // logged.
            bool send = true;
            if(attachmentList != null && attachmentList.Count > 0)
            {
                for(int i = 0; i < attachmentList.Count; i++)
                {
                    Attachment att = attachmentList[i] as Attachment;
                    if(att != null && att.MailMergePath != null)
                    {
                        // Contents and Data are cleared before loading, so a file from a previous
                        // row cannot carry over when this row's load fails.
                        att.Contents = null;
                        att.Data = null;
                        string column = ExtractBetweenDelimiters(att.MailMergePath);
                        // The column name comes from between the delimiters in MailMergePath.
                        // DataRow throws for an unknown column, and a DBNull value's ToString is
                        // empty, which takes the blank-path branch.
                        string path = row[column].ToString();
                        if(path == null || path.Trim().Length == 0)
                        {
                            string msg = StringDecoder.Decode("ᒽᓑᓎᒉᓟᓊᓕᓞᓎᒉᓘᓏᒉᓝᓑᓎᒉᓌᓘᓕᓞᓖᓗᒉᓄ") + column + StringDecoder.Decode("ᓆᒉᓒᓜᒉᓗᓞᓕᓕᒉᓘᓛᒉᓊᒉᓣᓎᓛᓘᒉᓕᓎᓗᓐᓝᓑᒉᓜᓝᓛᓒᓗᓐᒕᒉᓊᓗᓍᒉᓌᓊᓗᓗᓘᓝᒉᓋᓎᒉᓞᓜᓎᓍᒉᓏᓘᓛᒉᓊᓗᒉᓊᓝᓝᓊᓌᓑᓖᓎᓗᓝᒉᓙᓊᓝᓑᒗᑶᑳ");
                            // ThrowException stops the whole merge. DoNotSend logs and marks the
                            // message unsent, and SendWithoutAttachment only logs.
                            if(att.mergeBehavior == AttachmentMMBehavior.ThrowException)
                            {
                                send = false;
                                throw new EmailException(msg);
                            }
                            if(att.mergeBehavior == AttachmentMMBehavior.DoNotSend)
                            {
                                WriteLog(msg);
                                send = false;
                            }
                            else if(att.mergeBehavior == AttachmentMMBehavior.SendWithoutAttachment)
                            {
                                WriteLog(msg);
                            }
                        }
                        else
                        {
                            try
                            {
                                // Any load failure is caught, the attachment is cleared again, and
                                // the same three policies are applied with a message that includes
                                // the path and the exception text.
                                att.LoadFromFile(path);
                            }
                            catch(Exception ex)
                            {
                                att.Contents = null;
                                att.Data = null;
                                if(att.mergeBehavior == AttachmentMMBehavior.ThrowException)
                                {
                                    send = false;
                                    throw ex;
                                }
                                if(att.mergeBehavior == AttachmentMMBehavior.DoNotSend)
                                {
                                    WriteLog(StringDecoder.Decode("ᒽᓑᓎᒉᓎᓖᓊᓒᓕᒉᓠᓊᓜᒉᓗᓘᓝᒉᓜᓎᓗᓝᒉᓋᓎᓌᓊᓞᓜᓎᒉᓝᓑᓎᒉᓏᓘᓕᓕᓘᓠᓒᓗᓐᒉᓎᓡᓌᓎᓙᓝᓒᓘᓗᒉᓘᓌᓌᓞᓛᓛᓎᓍᒉᓠᓑᓒᓕᓎᒉᓝᓛᓢᓒᓗᓐᒉᓝᓘᒉᓏᓒᓗᓍᒉ") + path + StringDecoder.Decode("ᒉᓏᓘᓛᒉᓝᓑᓎᒉᒶᓊᓒᓕᒶᓎᓛᓐᓎᒉᓊᓝᓝᓊᓌᓑᓖᓎᓗᓝᒉᓙᓊᓝᓑᒉᓄ") + att.MailMergePath + StringDecoder.Decode("ᓆᒗᒉ") + ex.Message + StringDecoder.Decode("ᑶᑳ"));
                                    send = false;
                                }
                                else if(att.mergeBehavior == AttachmentMMBehavior.SendWithoutAttachment)
                                {
                                    WriteLog(StringDecoder.Decode("ᒽᓑᓎᒉᓏᓘᓕᓕᓘᓠᓒᓗᓐᒉᓊᓝᓝᓊᓌᓑᓖᓎᓗᓝᒉᓖᓊᓒᓕᒶᓎᓛᓐᓎᒹᓊᓝᓑᒉᓄ") + att.MailMergePath + StringDecoder.Decode("ᓆᒉᓌᓘᓞᓕᓍᒉᓗᓘᓝᒉᓋᓎᒉᓏᓘᓞᓗᓍᒉ") + path + StringDecoder.Decode("ᒗᒉᑶᑳ"));
                                }
                            }
                        }
                    }
                }
            }
            return send;
        }

        private string GetBoundary()
        {
            // The boundary is created once per message and reused on later calls. Only a null or
            // empty field makes a new one from the prefix and a new GUID's text.
            if(boundary == null || boundary.Length < 1) 
            {
                boundary = StringDecoder.Decode("ᓈᒦᓊᓜᓙᒷᓎᓝᒮᓖᓊᓒᓕᒦᓈ") + Guid.NewGuid().ToString().Replace(StringDecoder.Decode("ᒖ"), string.Empty);
            }
            return boundary;
        }

        private string GetContentTypeHeader()
        {
            string header = string.Empty;

            // With an explicit contentType, the value is trimmed and the charset parameter is
            // added only when charsetName is not null. The separator is added first unless the
            // value already ends with it.
            if(contentType != null && contentType.Length > 0)
            {
                header = StringDecoder.Decode("ᒬᓘᓗᓝᓎᓗᓝᒖᒽᓢᓙᓎᒣᒉ") + contentType.Trim();
                if(charsetName != null)
                {
                    if(!header.EndsWith(StringDecoder.Decode("ᒤ")))
                    {
                        header = header + StringDecoder.Decode("ᒤ"); 
                    }
                    header = header + StringDecoder.Decode("ᒉᓌᓑᓊᓛᓜᓎᓝᒦ") + charsetName;
                }
            }
            else
            {
                // Without a contentType, the MIME type comes from bodyFormatValue and the charset
                // parameter is always appended, even when charsetName is null.
                header = StringDecoder.Decode("ᒬᓘᓗᓝᓎᓗᓝᒖᒽᓢᓙᓎᒣᒉ") + ByteFormatter.GetMimeType(bodyFormatValue) + StringDecoder.Decode("ᒤᒉᓌᓑᓊᓛᓜᓎᓝᒦ") + charsetName;
            }

            // Every result ends with ConfigStrings.LineBreak, so the caller can append it directly
            // as a complete header line.
            return header + ConfigStrings.LineBreak;
        }

        #endregion
    }
}
