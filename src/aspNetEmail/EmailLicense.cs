/*
 * Wraps the static license loading on EmailMessage. Both load methods hand their input to
 * EmailMessage, then throw if EmailMessage.SharedMimeHelper is still null, so a load that leaves
 * no shared helper fails at the call site. CreateEmailMessage only constructs a new EmailMessage.
 */
using System;
using System.Net.Sockets;
using System.Security.Permissions;
using System.Security.Cryptography;
using System.Web.UI.WebControls;
using System.Web;
using System.Xml.Serialization;

using aspNetEmailInternal;

namespace aspNetEmail {
    public class EmailLicense {
        public EmailLicense() {
        }

        public void LoadLicenseFile(string path) {
            // A null or empty path throws ArgumentNullException before EmailMessage is touched.
            if (path == null || path.Length == 0) {
                throw new ArgumentNullException(StringDecoder.Decode("ᓙᓊᓝᓑ"), StringDecoder.Decode("ᓙᓊᓝᓑᒉᓌᓊᓗᓗᓘᓝᒉᓋᓎᒉᓗᓞᓕᓕᒉᓘᓛᒉᓊᒉᓣᓎᓛᓘᒉᓕᓎᓗᓐᓝᓑᒉᓜᓝᓛᓒᓗᓐᒗ"));
            }

            EmailMessage.LoadLicenseFile(path);

            // After loading, a null SharedMimeHelper counts as failure; the exception message ends
            // with the path.
            if (EmailMessage.SharedMimeHelper == null) {
                throw new Exception(StringDecoder.Decode("ᒲᓗᓟᓊᓕᓒᓍᒉᓕᓒᓌᓎᓗᓜᓎᒉᓏᓘᓞᓗᓍᒉᓊᓝᒉ") + path);
            }
        }

        /// <summary>
        /// Unlike the file variant, this does no null or empty check of its own and passes the
        /// contents straight to EmailMessage.
        /// </summary>
        public void LoadLicenseString(string licenseContents) {
            EmailMessage.LoadLicenseString(licenseContents);

            if (EmailMessage.SharedMimeHelper == null) {
                throw new Exception(StringDecoder.Decode("ᒾᓗᓊᓋᓕᓎᒉᓝᓘᒉᓕᓘᓊᓍᒉᓕᓒᓌᓎᓗᓜᓎᒉᓌᓘᓗᓝᓎᓗᓝᓜᒗ"));
            }
        }

        public EmailMessage CreateEmailMessage() {
            return new EmailMessage();
        }
    }
}
