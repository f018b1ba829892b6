using System;
using System.Globalization;
using System.IO;
using System.Xml;

using aspNetEmail;

namespace aspNetEmailInternal
{
	/// <summary>
	/// Loads and checks the licence header held in EmailMessage.SharedMimeHelper.
	/// </summary>
	internal static class Bootstrapper
	{
		/// <summary>
		/// Reads a licence file; null means the default licence file in the application folder.
		/// </summary>
		internal static MessageHeader LoadFromFile(string path)
		{
			if (path == null)
				path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, ResourceStrings.EncodedText04);
			return LoadFromString(File.ReadAllText(path), path);
		}

		/// <summary>
		/// Parses licence text. No key ships with the library to verify a licence's signature,
		/// so every licence is refused.
		/// </summary>
		internal static MessageHeader LoadFromString(string xml, string source)
		{
			XmlDocument doc = new XmlDocument();
			doc.LoadXml(xml);
			throw new Exception(StringDecoder.Decode("ᒾᓗᓊᓋᓕᓎᒉᓝᓘᒉᓕᓘᓊᓍᒉᓕᓒᓌᓎᓗᓜᓎᒉᓌᓘᓗᓝᓎᓗᓝᓜᒗ"));
		}

		/// <summary>
		/// The flag field (Id) holds the licence's bit values as hexadecimal digits.
		/// </summary>
		internal static void ParseBitValues(MessageHeader h)
		{
			long bits;
			if (h == null || h.Id == null || !long.TryParse(h.Id, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out bits))
				throw new Exception(StringDecoder.Decode("ᒾᓗᓊᓋᓕᓎᒉᓝᓘᒉᓕᓘᓌᓊᓝᓎᒉᓁᓖᓕᒉᒵᓒᓌᓎᓗᓜᓎᒉᓏᓒᓕᓎᒗ"));
		}

		/// <summary>
		/// Refuses a header with no licensee, with no expiry or with an expiry that has passed.
		/// </summary>
		internal static void Verify(MessageHeader h)
		{
			if (h == null || h.From == null || h.From.Trim().Length == 0 || h.Date == DateTime.MinValue || h.Date < DateTime.Now)
				throw new Exception(StringDecoder.Decode("ᒾᓗᓊᓋᓕᓎᒉᓝᓘᒉᓕᓘᓌᓊᓝᓎᒉᓁᓖᓕᒉᒵᓒᓌᓎᓗᓜᓎᒉᓏᓒᓕᓎᒗ"));
		}

		internal static string GetExpirationDateAsString(MessageHeader h)
		{
			if (h == null || h.Date == DateTime.MinValue)
				return String.Empty;
			return h.Date.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// The licence gate of HtmlUtility: loads a licence when none is held, then checks it.
		/// </summary>
		internal static void Initialize(ref MessageHeader h)
		{
			EmailMessage.ValidateLicense();
			h = EmailMessage.SharedMimeHelper;
		}

		/// <summary>
		/// The licence gate of MimeBodyPart.
		/// </summary>
		internal static void EnsureSmtpMailProperties(ref MessageHeader h)
		{
			Initialize(ref h);
		}
	}
}
