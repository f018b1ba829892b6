/*
 * Holds shared regular expressions, a buffer that collects message body text and hands it to an
 * EmailMessage, and a plain holder for header fields and body. Every regex is static, built once
 * from a string decoded by StringDecoder.Decode. All of them but ControlCharMatcher ignore case. A
 * pattern that fails to decode or compile throws in the type initializer and makes MailPatterns
 * unusable for the rest of the process. MessageBodyWriter is the only stateful part: Append
 * rewrites text and adds it to a StringBuilder, and SendBuffered or Flush pass that text to
 * EmailMessage.SendCommand only when a message was given to the constructor and CanFlush has been
 * set to true. MessageHeader stores values and does no parsing.
 */
using System;
using System.Data.SqlClient;
using System.Xml.XPath;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.RegularExpressions;

using System.Net.Sockets;
using System.Web;
using System.Security.Cryptography;

namespace aspNetEmailInternal
{
    // The MailPatterns class provides the regular expressions that
    // are used by aspNetEMail
    internal class MailPatterns
    {
        /// <summary>
        /// Every member is static, so an instance carries no state and this constructor has nothing
        /// to set up.
        /// </summary>
        internal MailPatterns()
        {
        }

        /// <summary>
        /// With IgnorePatternWhitespace, unescaped whitespace in a decoded pattern is ignored and #
        /// starts a comment, so literal spaces must be escaped when a pattern here is edited.
        /// </summary>
        internal static Regex StyleSheetLinkMatcher = new Regex(StringDecoder.Decode("ᒥᓕᓒᓗᓔᓅᓜᒔᒉᑶᑳᒑᒨᒣᑶᑳᒑᒨᒥᓊᓝᓝᒷᓊᓖᓎᒧᓄᓅᓠᒖᓆᒔᒒᒉᓅᓜᒓᒉᒦᒉᓅᓜᒓᒉᒉᑶᑳᒑᒨᒥᓊᓝᓝᒿᓊᓕᓞᓎᒧᓄᓇᓅᓜᒋᒐᒧᓆᒔᒉᓥᒉᒋᓄᓇᒋᓆᒓᒋᒉᓥᒉᒐᓄᓇᒐᓆᒓᒐᒒᑶᑳᓅᓜᒓᒉᒉᒒᒓᒉᑶᑳᒘᒨᒧ"), RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.Singleline | RegexOptions.IgnorePatternWhitespace);
        /// <summary>
        /// ExplicitCapture makes unnamed parentheses non-capturing, so only named groups and group
        /// 0 hold values for callers of this regex.
        /// </summary>
        internal static Regex ScriptTagMatcher = new Regex(StringDecoder.Decode("ᒥᓜᓌᓛᓒᓙᓝᒉᓅᓜᒔᒉᒑᒉᒉᒑᒨᒐᒪᓝᓝᓛᒐᓅᓠᒔᒒᒉᓅᓜᒓᒉᒦᒉᓅᓜᒓᒉᒉᓄᒋᒐᓆᒨᑶᑳᒑᒨᒐᒿᓊᓕᓞᓎᒐᓄᓇᓅᓜᒋᒐᒧᓆᒔᒉᓥᒉᒋᓄᓇᒋᓆᒓᒉᓥᒉᒐᓄᓇᒐᓆᒓᒒᑶᑳᓄᒋᒐᓆᒨᒉᓅᓜᒓᒉᒉᒒᒓᒉᒘᒨᒧᓅᓜᒓᒑᒥᒘᓜᓌᓛᓒᓙᓝᓄᓇᒧᓆᒓᒧᒒᒨ"), RegexOptions.IgnoreCase | RegexOptions.ExplicitCapture | RegexOptions.Compiled | RegexOptions.IgnorePatternWhitespace);
        internal static Regex MetaTagMatcher = new Regex(StringDecoder.Decode("ᒥᓖᓎᓝᓊᓅᓜᒔᒉᑶᑳᒑᒨᒣᑶᑳᒑᒨᒥᓊᓝᓝᒷᓊᓖᓎᒧᓄᓅᓠᒖᓆᒔᒒᒉᓅᓜᒓᒉᒦᒉᓅᓜᒓᒉᒉᑶᑳᒑᒨᒥᓊᓝᓝᒿᓊᓕᓞᓎᒧᓄᓇᓅᓜᒋᒐᒧᓆᒔᒉᓥᒉᒋᓄᓇᒋᓆᒓᒋᒉᓥᒉᒐᓄᓇᒐᓆᒓᒐᒒᑶᑳᓅᓜᒓᒉᒉᒒᒓᒉᑶᑳᒘᒨᒧ"), RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.Singleline | RegexOptions.IgnorePatternWhitespace);
        internal static Regex FrameSetMatcher = new Regex(StringDecoder.Decode("ᒥᓏᓛᓊᓖᓎᓜᓎᓝᓄᓇᒧᓆᒓᒧᑶᑳᒑᒨᒥᓏᓛᓊᓖᓎᓜᒧᒗᒔᒒᑶᑳᒥᒘᓏᓛᓊᓖᓎᓜᓎᓝᓄᓇᒧᓆᒓᒧ"), RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.Singleline | RegexOptions.IgnorePatternWhitespace);
        internal static Regex FrameMatcher = new Regex(StringDecoder.Decode("ᓜᓛᓌᓅᓜᒓᒦᓅᓜᒓᑶᑳᒑᒨᒣᑶᑳᓅᒋᒑᒨᒥᓜᓛᓌᒧᓄᓇᓅᒋᓆᒓᒒᓅᒋᓥᑶᑳᒐᒑᒨᒥᓜᓛᓌᒧᓄᓇᒐᓆᒓᒒᒐᓥᑶᑳᒑᒨᒥᓜᓛᓌᒧᓅᒼᒔᒒᑶᑳᒒ"), RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.Singleline | RegexOptions.IgnorePatternWhitespace);
        /// <summary>
        /// Multiline without Singleline lets ^ and $ match at every line boundary while . still
        /// stops at a newline.
        /// </summary>
        internal static Regex FrameUrlMatcher = new Regex(StringDecoder.Decode("ᒥᓒᓏᓛᓊᓖᓎᓄᓇᒧᓆᒓᓜᓛᓌᓄᓅᓜᓆᒓᒦᓄᓅᓜᓆᒓᒉᒑᒨᒣᒉᒋᒑᒨᒥᓟᓊᓕᓞᓎᒧᓄᓇᒋᓆᒓᒒᒋᒉᓥᒉᒐᒑᒨᒥᓟᓊᓕᓞᓎᒧᓄᓇᒐᓆᒓᒒᒐᒉᓥᒉᒑᒨᒥᓟᓊᓕᓞᓎᒧᓅᒼᒔᒒᒒᓄᓇᒧᓆᒓᒧ"), RegexOptions.IgnoreCase | RegexOptions.Multiline | RegexOptions.Compiled | RegexOptions.IgnorePatternWhitespace);
        /// <summary>
        /// Multiline and Singleline together make ^ and $ match per line and let . cross newlines.
        /// </summary>
        internal static Regex TitleMatcher = new Regex(StringDecoder.Decode("ᒥᓝᓒᓝᓕᓎᓄᓇᒧᓆᒓᒧᒑᒨᒥᓝᓒᓝᓕᓎᒧᒗᒓᒨᒒᒥᒘᓝᓒᓝᓕᓎᓄᓇᒧᓆᒓᒧᒗᒓᒥᓋᓘᓍᓢ"), RegexOptions.IgnoreCase | RegexOptions.Multiline | RegexOptions.Compiled | RegexOptions.Singleline | RegexOptions.IgnorePatternWhitespace);
        internal static Regex RefreshUrlMatcher = new Regex(StringDecoder.Decode("ᓞᓛᓕᓅᓜᒓᒦᓅᓜᒓᒑᒨᒥᓞᓛᓕᒧᒗᒔᒒᑶᑳ"), RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.IgnorePatternWhitespace);
        internal static Regex StyleImportMatcher = new Regex(StringDecoder.Decode("ᒥᓜᓝᓢᓕᓎᓄᓇᒧᓆᒓᒧᓅᓜᒓᒉᒩᓒᓖᓙᓘᓛᓝᒉᒉᓅᓜᒓᒑᒨᒣᒐᓥᒋᒒᒨᒑᒨᒥᓒᓖᓙᓘᓛᓝᓜᒧᓄᓇᓅᓜᓆᒓᒨᒒᒑᒨᒣᒐᓥᒋᒒᒨᒤᒨᓅᓜᒓᒥᒘᓜᓝᓢᓕᓎᓄᓇᒧᓆᒓᒧ"), RegexOptions.IgnoreCase | RegexOptions.Multiline | RegexOptions.Compiled | RegexOptions.IgnorePatternWhitespace);
        internal static Regex HtmlTagMatcher = new Regex(StringDecoder.Decode("ᒥᒑᒨᒥᓝᓊᓐᓗᓊᓖᓎᒧᓄᒊᓊᒖᓣᓆᒓᒒᓅᓜᒔᒉᑶᑳᑲᑲᑲᑲᑲᑲᒑᒨᒣᑶᑳᑲᑲᑲᑲᑲᑲᑲᒑᒨᒥᓏᓞᓕᓕᒪᓝᓝᓛᓒᓋᓞᓝᓎᒧᒉᒉᒑᒨᒥᓊᓝᓝᒷᓊᓖᓎᒧᓄᓇᓅᓜᒦᒧᓆᒔᒒᒉᓅᓜᒓᒉᒉᒦᒉᓅᓜᒓᒉᒉᑶᑳᑲᑲᑲᑲᑲᑲᑲᑲᒑᒨᒣᑶᑳᑲᑲᑲᑲᑲᑲᑲᑲᑲᒑᒨᒥᓊᓝᓝᒿᓊᓕᓞᓎᒧᓄᓅᓠᒘᓆᒔᒒᒉᒉᓥᑶᑳᑲᑲᑲᑲᑲᑲᑲᑲᑲᒑᒨᒥᓊᓝᓝᒿᓊᓕᓞᓎᒧᒋᓄᓇᒋᓆᒓᒋᒉᒒᒉᒉᒉᒉᓥᒉᑶᑳᑲᑲᑲᑲᑲᑲᑲᑲᑲᒑᒨᒥᓊᓝᓝᒿᓊᓕᓞᓎᒧᒐᓄᓇᒐᓆᒓᒉᒐᒒᒉᒉᒉᒉᒉᓥᑶᑳᑲᑲᑲᑲᑲᑲᑲᑲᑲᒑᒨᒥᓊᓝᓝᒿᓊᓕᓞᓎᒧᓤᓄᓇᓦᓆᒓᒉᓦᒒᒉᒉᒉᒉᒉᓥᑶᑳᑲᑲᑲᑲᑲᑲᑲᑲᑲᒑᒨᒥᓊᓝᓝᒿᓊᓕᓞᓎᒧᓄᓇᓅᓜᒋᒐᒧᓆᒔᒐᒉᒒᒉᓥᑶᑳᑲᑲᑲᑲᑲᑲᑲᑲᑲᒑᒨᒥᓊᓝᓝᒿᓊᓕᓞᓎᒧᓄᓇᓅᓜᒋᒐᒧᓆᒔᒋᒉᒒᒉᓥᑶᑳᑲᑲᑲᑲᑲᑲᑲᑲᑲᒑᒨᒥᓊᓝᓝᒿᓊᓕᓞᓎᒧᓄᓇᓅᓜᒋᒐᒧᓆᒓᒨᒉᒒᒉᑶᑳᑲᑲᑲᑲᑲᑲᑲᑲᒒᓅᓜᒓᑶᑳᑲᑲᑲᑲᑲᑲᑲᒒᒓᒨᑶᑳᑲᑲᑲᑲᑲᑲᑲᓥᑶᑳᑲᑲᑲᑲᑲᑲᑲᒑᒨᒥᓏᓞᓕᓕᒪᓝᓝᓛᓒᓋᓞᓝᓎᒧᑶᑳᑲᑲᑲᑲᑲᑲᑲᑲᒑᒨᒥᓊᓝᓝᒷᓊᓖᓎᒧᑶᑳᑲᑲᑲᑲᑲᑲᑲᑲᑲᒑᒨᒥᓊᓝᓝᒿᓊᓕᓞᓎᒧᓄᓇᒦᒧᓆᒔᒉᒒᑶᑳᑲᑲᑲᑲᑲᑲᑲᑲᒒᒉᑶᑳᑲᑲᑲᑲᑲᑲᑲᒒᓅᓜᒓᑶᑳᑲᑲᑲᑲᑲᑲᒒᒓᑶᑳᑲᑲᑲᒉᒘᒨᒧ"), RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.Singleline | RegexOptions.IgnorePatternWhitespace);
        internal static Regex SubjectMatcher = new Regex(StringDecoder.Decode("ᒥᓜᓌᓛᓒᓙᓝᓄᓇᒧᓆᒓᒨᒧᒗᒓᒨᒥᒘᓜᓌᓛᓒᓙᓝᒧ"), RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.Singleline | RegexOptions.IgnorePatternWhitespace);
        internal static Regex WhitespaceMatcher = new Regex(StringDecoder.Decode("ᒥᓜᓝᓢᓕᓎᓄᓇᒧᓆᒓᒨᒧᒗᒓᒨᒥᒘᓜᓝᓢᓕᓎᒧ"), RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.Singleline | RegexOptions.IgnorePatternWhitespace);
        internal static Regex MimeHeaderMatcher = new Regex(StringDecoder.Decode("ᒥᓑᓎᓊᓍᓄᓇᒧᓆᒓᒨᒧᒗᒓᒨᒥᒘᓑᓎᓊᓍᒧ"), RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.Singleline | RegexOptions.IgnorePatternWhitespace);
        internal static Regex DateMatcher = new Regex(StringDecoder.Decode("ᒥᓋᓛᓄᓇᒧᓆᒓᒧ"), RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.IgnorePatternWhitespace);
        internal static Regex ReplyToMatcher = new Regex(StringDecoder.Decode("ᒥᓙᒑᒉᒑᓅᓜᒓᒘᒨᒒᒉᓥᒉᒑᓅᓜᒔᓄᓇᒧᓆᒓᒒᒉᒒᒧ"), RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.IgnorePatternWhitespace);
        internal static Regex ForwardMatcher = new Regex(StringDecoder.Decode("ᒥᒘᓙᒑᒉᒑᓅᓜᒓᒘᒨᒒᒉᓥᒉᒑᓅᓜᒔᓄᓇᒧᓆᒓᒒᒉᒒᒧ"), RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.IgnorePatternWhitespace);
        internal static Regex PrependPointMatcher = new Regex(StringDecoder.Decode("ᒥᓋᓘᓍᓢᓄᓇᒧᓆᒓᒧ"), RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.IgnorePatternWhitespace);
        internal static Regex AppendPointMatcher = new Regex(StringDecoder.Decode("ᒥᒘᓋᓘᓍᓢᓄᓇᒧᓆᒓᒧ"), RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.IgnorePatternWhitespace);
        internal static Regex HeadTagMatcher = new Regex(StringDecoder.Decode("ᒥᒘᓑᓎᓊᓍᓄᓇᒧᓆᒓᒧ"), RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.IgnorePatternWhitespace);
        internal static Regex CharsetMatcher = new Regex(StringDecoder.Decode("ᒥᓑᓅᓍᓄᓇᒧᓆᒓᒧ"), RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.IgnorePatternWhitespace);
        internal static Regex EncodingMatcher = new Regex(StringDecoder.Decode("ᒥᒘᓑᓅᓍᓄᓇᒧᓆᒓᒧ"), RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.IgnorePatternWhitespace);
        internal static Regex FileNameMatcher = new Regex(StringDecoder.Decode("ᒥᒑᓘᓕᓥᓞᓕᒒᓄᓇᒧᓆᒓᒧ"), RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.IgnorePatternWhitespace);
        internal static Regex MediaTypeMatcher = new Regex(StringDecoder.Decode("ᒥᒘᒑᓘᓕᓥᓞᓕᒒᓄᓇᒧᓆᒓᒧ"), RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.IgnorePatternWhitespace);
        internal static Regex ParameterMatcher = new Regex(StringDecoder.Decode("ᒥᓕᓒᓄᓇᒧᓆᒓᒧ"), RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.IgnorePatternWhitespace);
        internal static Regex LanguageMatcher = new Regex(StringDecoder.Decode("ᒥᒘᓕᓒᓄᓇᒧᓆᒓᒧ"), RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.IgnorePatternWhitespace);
        internal static Regex UrlMatcher = new Regex(StringDecoder.Decode("ᒥᓊᓄᓇᒧᓆᒓᒧ"), RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.IgnorePatternWhitespace);
        internal static Regex EmailAddressMatcher = new Regex(StringDecoder.Decode("ᒥᒘᓊᓄᓇᒧᓆᒓᒧ"), RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.IgnorePatternWhitespace);
        internal static Regex DisplayNameMatcher = new Regex(StringDecoder.Decode("ᒥᓝᓊᓋᓕᓎᓄᓇᒧᓆᒓᒧ"), RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.IgnorePatternWhitespace);
        internal static Regex CommentMatcher = new Regex(StringDecoder.Decode("ᒥᒘᓝᓊᓋᓕᓎᓄᓇᒧᓆᒓᒧ"), RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.IgnorePatternWhitespace);
        internal static Regex PhraseMatcher = new Regex(StringDecoder.Decode("ᒥᓝᓛᓄᓇᒧᓆᒓᒧ"), RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.IgnorePatternWhitespace);
        internal static Regex TokenMatcher = new Regex(StringDecoder.Decode("ᒥᒘᓝᓛᓄᓇᒧᓆᒓᒧ"), RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.IgnorePatternWhitespace);
        internal static Regex ValidationMatcher = new Regex(StringDecoder.Decode("ᒑᒉᒑᒨᒊᒥᓙᓛᓎᒒᒗᒉᓄᓇᒥᓆᒓᒉᒒᒓ"), RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.Singleline | RegexOptions.IgnorePatternWhitespace);
        /// <summary>
        /// This one lacks IgnorePatternWhitespace, so any whitespace in its decoded pattern is
        /// matched literally.
        /// </summary>
        internal static Regex LineBreakMatcher = new Regex(StringDecoder.Decode("ᒥᓙᓛᓎᓄᓇᒧᓆᒓᒨᒧᒗᒓᒨᒥᒘᓙᓛᓎᒧ"), RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.Singleline);
        /// <summary>
        /// Only Compiled is set: matching is case-sensitive and whitespace in the pattern is
        /// literal.
        /// </summary>
        internal static Regex ControlCharMatcher = new Regex(StringDecoder.Decode("ᓅᓜᒔ"), RegexOptions.Compiled);
        internal static Regex FormMatcher = new Regex(StringDecoder.Decode("ᒥᓏᓘᓛᓖᓄᓇᒧᓆᒓᒧᒑᒨᒥᓏᓘᓛᓖᒧᒗᒓᒨᒒᒥᒘᓏᓘᓛᓖᓄᓇᒧᓆᒓᒧ"), RegexOptions.IgnoreCase | RegexOptions.Multiline | RegexOptions.Compiled | RegexOptions.Singleline | RegexOptions.IgnorePatternWhitespace);
    }

    /// <summary>
    /// Buffers body text until SendBuffered hands it over. The target message is fixed by the
    /// constructor and can't be changed later.
    /// </summary>
    internal class MessageBodyWriter
    {
        /// <summary>
        /// Replaced by a new builder, not cleared, after each send and on ResetBuffer.
        /// </summary>
        private StringBuilder messageContent = new StringBuilder();
        private aspNetEmail.EmailMessage _emailMessage;
        /// <summary>
        /// Default for Append's normalizeLineBreaks argument; starts off.
        /// </summary>
        private bool _normalizeLineBreaks = false;
        /// <summary>
        /// Default for Append's escapeLeadingDots argument; starts on.
        /// </summary>
        private bool _escapeLeadingDots = true;
        /// <summary>
        /// Passed unchanged as the third argument of SendCommand.
        /// </summary>
        private bool _logContent = false;
        /// <summary>
        /// Starts false, so nothing is sent until a caller sets CanFlush to true.
        /// </summary>
        private bool _canFlush = false;


        /// <summary>
        /// With no message attached, SendBuffered never sends, and ToString is the only way to read
        /// the text.
        /// </summary>
        public MessageBodyWriter()
        { 
        }

        /// <summary>
        /// A null message is accepted and behaves like the parameterless constructor.
        /// </summary>
        public MessageBodyWriter (aspNetEmail.EmailMessage emailMessage)
        {
            _emailMessage = emailMessage;
        }

        public void Append( string content)
        {
            // Uses the instance defaults: line-break normalising off and dot escaping on unless
            // changed through the setters.
            this.Append(content, _normalizeLineBreaks, _escapeLeadingDots);
        }

        public void Append( string content, bool normalizeLineBreaks, bool escapeLeadingDots)
        {
            // Null content is ignored, so the buffer and the flags are left as they were.
            if (content == null)
                return;

            // The first two replacements fold the first and third strings into the second, and the
            // last one expands every second string into the first. Each occurrence of any of the
            // three therefore ends as the first string, and running all three keeps an
            // already-correct form from being counted twice.
            if (normalizeLineBreaks)
                content = content.Replace(StringDecoder.Decode("ᑶᑳ"), StringDecoder.Decode("ᑳ")).Replace(StringDecoder.Decode("ᑶ"), StringDecoder.Decode("ᑳ")).Replace(StringDecoder.Decode("ᑳ"), StringDecoder.Decode("ᑶᑳ"));


            // Runs after the step above, so it sees the rewritten text. A marker is only matched
            // after ConfigStrings.LineBreak, so one at the very start of content, or split across two
            // Append calls, is left unchanged.
            if (escapeLeadingDots)
                content = content.Replace(ConfigStrings.LineBreak + StringDecoder.Decode("ᒗ"), ConfigStrings.LineBreak + StringDecoder.Decode("ᒗᒗ")).ToString();

            // Content is appended after both rewrites; nothing is sent here, however large the
            // buffer grows.
            messageContent.Append (content);
        }

        /// <summary>
        /// Discards buffered text without sending it, whether or not a message is attached or
        /// CanFlush is set.
        /// </summary>
        public void ResetBuffer()
        {
            messageContent = new StringBuilder();
        }

        /// <summary>
        /// Always passes false for forceDataEnd; a caller that needs true must call SendBuffered
        /// directly.
        /// </summary>
        public void Flush()
        {
            this.SendBuffered(false);
        }

        /// <summary>
        /// Sends only when a message is attached and CanFlush is true. Otherwise
        /// nothing is sent and the buffer keeps growing. An empty buffer sends no command but is
        /// still replaced.
        /// </summary>
        public void SendBuffered(bool forceDataEnd)
        {
            if (_emailMessage != null && _canFlush)
            {
                string content = messageContent.ToString();
                if (content.Length > 0)
                    _emailMessage.SendCommand(content, forceDataEnd, _logContent, aspNetEmail.SmtpState.DataEnd);
                // The builder is replaced only inside the gate, so text appended while CanFlush is
                // false stays and goes out with the first allowed send.
                messageContent = new StringBuilder();

            }
        }


        /// <summary>
        /// Reads the buffer without clearing it, so repeated calls return the same text until a
        /// send or reset.
        /// </summary>
        public override string ToString()
        {
            return messageContent.ToString();
        }

        public bool NormalizeLineBreaks
        {
            // Sets the default for Append's normalizeLineBreaks argument.
            set { _normalizeLineBreaks = value; }
        }
        /// <summary>
        /// Unlike the other flags, this one can be read back.
        /// </summary>
        public bool DotStuffing
        {
            get { return _escapeLeadingDots; }
            set { _escapeLeadingDots = value; }
        }
        /// <summary>
        /// Write-only; affects only sends made after it is set.
        /// </summary>
        public bool LogContent
        {
            set { _logContent = value; }
        }
        /// <summary>
        /// Write-only gate checked on every SendBuffered call.
        /// </summary>
        public bool CanFlush
        {
            set { _canFlush = value; }
        }
    }

    // MessageHeader contains the header fields and the body of an email
    // message.
    internal class MessageHeader
    {
        /// <summary>
        /// Plain fields with no validation. Date stays at default(DateTime), which is
        /// DateTime.MinValue, until assigned.
        /// </summary>
        internal string Id;
        internal string Subject;
        internal DateTime Date;
        internal string From;
        internal string To;
        internal string Cc;
        internal string Body;
        
        /// <summary>
        /// An ordinary method marked SpecialName that returns the field unchanged. Id, Subject and
        /// Date have no matching method.
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName]
        public string get_From()
        {
            return From;
        }
        
        [System.Runtime.CompilerServices.SpecialName]
        public string get_To()
        {
            return To;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public string get_Cc()
        {
            return this.Cc;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public string get_Body()
        {
            return this.Body;
        }

        /// <summary>
        /// Leaves every string field null and Date at its default.
        /// </summary>
        internal MessageHeader()
        {
        }
   }
}
