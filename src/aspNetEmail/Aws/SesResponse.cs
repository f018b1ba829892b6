namespace aspNetEmail.Aws;

using System;
using System.Text.RegularExpressions;
using System.Xml.Serialization;
using aspNetEmail;
using aspNetEmailInternal;

/// <summary>
/// SesResponse represent Amazon's Web Services response returned by the Amazon SES service
/// </summary>
[Serializable]
[CLSCompliant(true)]
public class SesResponse {
    /// <summary>
    /// Kept alongside the raw strings so a failed call can carry the exception to the caller.
    /// </summary>
    private Exception exception;
    private String errorString;
    private String resultString;

    #region public properties

    /// <summary>
    /// Gets / sets an exception returned by Amazon SES
    /// </summary>
    public Exception Exception {
        get { return this.exception; }
        set { this.exception = value; }
    }

    /// <summary>
    /// Gets / sets the error information from Amazon SES
    /// </summary>
    public String ErrorString {
        get { return this.errorString; }
        set { this.errorString = value; }
    }

    /// <summary>
    /// Get / sets the result from Amazon SES
    /// </summary>
    public String ResultString {
        get { return this.resultString; }
        set { this.resultString = value; }
    }

    #endregion

    /// <summary>
    /// Instantiate an empty SesResponse
    /// </summary>
    public SesResponse() {}

    /// <summary>
    /// Instantiate a SesResponse object with the specified result and error
    /// </summary>
    /// <param name="resultString"></param>
    /// <param name="errorString"></param>
    public SesResponse(String resultString, String errorString) {
        this.ErrorString = errorString;
        this.ResultString = resultString;
    }

    /// <summary>
    /// This method extracts from the raw XML response returned by Amazon SES and returns
    /// the Message ID returned by Amazon SES for this request 
    /// </summary>
    /// <returns>the Message ID returned by Amazon SES for this request</returns>
    public String MessageId() {
        String messageId = String.Empty;

        if (this.ResultString == null) {
            return messageId;
        }

        // Only the first match in the response is used.
        Match m = MessageIdRegex.Match(this.ResultString);
        messageId = m.Groups[StringDecoder.Decode("ᓖᓎᓜᓜᓊᓐᓎᒲᓍ")].Value;

        return messageId;
    }

    /// <summary>
    /// Gets the request id for the send mail operation from the raw XML response returned by Amazon SES 
    /// </summary>
    /// <returns>The request id for the send operation</returns>
    public String RequestId() {
        String requestId = String.Empty;

        if (this.ResultString == null) {
            return requestId;
        }

        Match m = RequestIdRegex.Match(this.ResultString);
        requestId = m.Groups[StringDecoder.Decode("ᓛᓎᓚᓞᓎᓜᓝᒲᓍ")].Value;

        return requestId;
    }

    /// <summary>
    /// Static and compiled once per type, then shared by every instance; IgnoreCase lets the
    /// element names match in any casing.
    /// </summary>
    private static Regex RequestIdRegex = new Regex(StringDecoder.Decode("ᒥᒻᓎᓚᓞᓎᓜᓝᒲᓍᒧᒑᒨᒥᓛᓎᓚᓞᓎᓜᓝᒲᓍᒧᓄᓇᒥᓆᒔᒒᒥᒘᒻᓎᓚᓞᓎᓜᓝᒲᓍᒧ"), RegexOptions.Compiled | RegexOptions.IgnoreCase | RegexOptions.Multiline | RegexOptions.IgnorePatternWhitespace);

    private static Regex MessageIdRegex = new Regex(StringDecoder.Decode("ᒥᒶᓎᓜᓜᓊᓐᓎᒲᓍᒧᒑᒨᒥᓖᓎᓜᓜᓊᓐᓎᒲᓍᒧᓄᓇᒥᓆᒔᒒᒥᒘᒶᓎᓜᓜᓊᓐᓎᒲᓍᒧ"), RegexOptions.Compiled | RegexOptions.IgnoreCase | RegexOptions.Multiline | RegexOptions.IgnorePatternWhitespace);
}
