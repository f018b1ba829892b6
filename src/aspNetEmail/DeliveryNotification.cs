/*
 * Holds delivery-notification settings and turns them into two parameter strings:
 * BuildEnvelopeParameter for the envelope id and the full-message choice, and BuildNotifyParameter
 * for the chosen conditions plus an optional original recipient. Both return an empty string while
 * Condition is None. Otherwise the result starts with a fixed leading string, so a caller can
 * append it straight onto a command line. Condition is read as a flag set through HasCondition.
 */
namespace aspNetEmail;
using System;
using aspNetEmailInternal;

[Serializable]
[CLSCompliant(true)]
public class DeliveryNotification {
		/// <summary>
		/// A null envelope id makes BuildEnvelopeParameter generate a new one on each call.
		/// </summary>
		private String envelopeId;

    public DeliveryNotificationCondition Condition {
        get { return this.condition; }
        set { this.condition = value; }
    }

    public Boolean ReturnFullMessage {
        get { return this.returnFullMessage; }
        set { this.returnFullMessage = value; }
    }

    public String EnvelopeId {
        get { return this.envelopeId; }
        set { this.envelopeId = value; }
    }

    public Boolean IncludeORcpt {
        get { return this.includeORcpt; }
        set { this.includeORcpt = value; }
    }

    /// <summary>
    /// Starting at None keeps both builders returning empty until a condition is set.
    /// </summary>
    private DeliveryNotificationCondition condition = DeliveryNotificationCondition.None;

    private Boolean returnFullMessage = false;

    /// <summary>
    /// On by default, so any non-blank recipient passed to BuildNotifyParameter is appended unless
    /// this is turned off.
    /// </summary>
    private Boolean includeORcpt = true;

    public DeliveryNotification() {
    }

    internal String GetEnvelopeParameter() {
        return this.BuildEnvelopeParameter(this.EnvelopeId);
    }

    internal String BuildEnvelopeParameter(String enid) {

        if (this.Condition == DeliveryNotificationCondition.None) {
            return String.Empty;
        }

        // A null id gets freshly generated GUID text, so two calls give different ids.
        if (enid == null) {
            // for case where no envelope id is given
            enid = Guid.NewGuid().ToString().Replace(StringDecoder.Decode("ᒖ"), String.Empty);
        }
        else {
            // Control characters are stripped first, and the empty and length checks apply to the
            // cleaned id; for example, a 120-character id is cut to its first 100 characters.
            enid = MailPatterns.ControlCharMatcher.Replace(enid, String.Empty);
            if (enid.Length == 0) {
                // for the case where the envelope id given is empty or consists solely of
                // invalid printable characters
                enid = Guid.NewGuid().ToString().Replace(StringDecoder.Decode("ᒖ"), String.Empty);
            }
            else if (enid.Length > 100) {
                // an envelope id that is too long is truncated
                enid = enid.Substring(0, 100);
            }
        }

        String retVal = StringDecoder.Decode("ᒻᒮᒽᒦ");

        if (this.ReturnFullMessage) {
            retVal = retVal + StringDecoder.Decode("ᒯᒾᒵᒵ");
        }
        else {
            retVal = retVal + StringDecoder.Decode("ᒱᒭᒻᒼ");
        }

        retVal = retVal + StringDecoder.Decode("ᒉᒮᒷᒿᒲᒭᒦ") + enid;

        if (retVal.Length > 0) {
            retVal = StringDecoder.Decode("ᒉ") + retVal;
        }
        return retVal;
    }

    internal String BuildNotifyParameter(String orcpt) {
        if (this.Condition == DeliveryNotificationCondition.None) {
            // if there is no Notification, then return an empty string
            return String.Empty;
        }

        String retVal = StringDecoder.Decode("ᒷᒸᒽᒲᒯᓂᒦ");

        // Never takes precedence: once its bits are set, Delay, Failure and Success are ignored.
        if (this.HasCondition(DeliveryNotificationCondition.Never)) {
            retVal = retVal + StringDecoder.Decode("ᒷᒮᒿᒮᒻ"); // "NEVER"
        }
        else {
            // Tracks whether a token has already been written, so the separator goes only between
            // tokens; Delay plus Success gives the Delay token, the separator, then the Success
            // token.
            Boolean needsComma = false;
            if (this.HasCondition(DeliveryNotificationCondition.Delay)) {
                needsComma = true;
                retVal = retVal + StringDecoder.Decode("ᒭᒮᒵᒪᓂ"); // "DELAY"
            }

            if (this.HasCondition(DeliveryNotificationCondition.Failure)) {
                if (needsComma) {
                    retVal = retVal + StringDecoder.Decode("ᒕ");
                }
                else {
                    needsComma = true;
                }

                retVal = retVal + StringDecoder.Decode("ᒯᒪᒲᒵᒾᒻᒮ"); // "FAILURE"
            }

            if (this.HasCondition(DeliveryNotificationCondition.Success)) {
                if (needsComma) {
                    retVal = retVal + StringDecoder.Decode("ᒕ");
                }
                retVal = retVal + StringDecoder.Decode("ᒼᒾᒬᒬᒮᒼᒼ"); // "SUCCESS"
            }
        }

        // A whitespace-only recipient trims to empty and is treated as absent.
        orcpt = (orcpt != null) ? orcpt.Trim() : null;
        if (this.IncludeORcpt && orcpt != null && orcpt.Length > 0) {
            // we then add the original recipient
            retVal = retVal + StringDecoder.Decode("ᒉᒸᒻᒬᒹᒽᒦᓛᓏᓌᒡᒛᒛᒤ") + orcpt;
        }

        if (retVal.Length > 0) {
            retVal = StringDecoder.Decode("ᒉ") + retVal; // this must be preceded by a space
        }

        return retVal;
    }

    /// <summary>
    /// True only when every bit of test is also set in Condition, so combined flags match only if
    /// all their parts are present.
    /// </summary>
    private Boolean HasCondition(DeliveryNotificationCondition test) {
        if ((this.Condition & test) == test) {
            return true;
        }

        return false;
    }
}
