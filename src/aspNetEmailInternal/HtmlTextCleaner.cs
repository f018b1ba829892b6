/*
 * Converts an HTML string into plain text by running it through a fixed chain of regex passes.
 * StripHtml rejects blank input, then hands the text in turn to RemoveIgnoredContent,
 * MarkTextSections, ByteFormatter.ContentLoader.ProcessTags, ApplyMarkers (which calls
 * ReplaceBlockTags in the middle) and DecodeEntities, each step taking the previous step's output.
 * Patterns come either from static MailPatterns matchers or from literals turned into strings by
 * StringDecoder.Decode at the moment of use. The class has no fields, so every call works only on
 * its arguments and calls do not affect one another. DecodeEntities sends each match to
 * ReplaceEntity, which tries a numeric conversion, then an exact-match table, then a lowercased
 * table.
 */
using System;
using System.Text;
using System.Globalization;
using System.Text.RegularExpressions;

namespace aspNetEmailInternal
{
	/// <summary>
	/// This class is used internally by aspNetEmail to extract
	/// plain text from HTML code.
	/// </summary>
	internal class HtmlTextCleaner
	{
		/// <summary>
		/// Converts HTML code into plain text
		/// </summary>
		/// <param name="html">HTML code to convert to text</param>
		/// <returns>Plain text equivalent of the HTML code</returns>
		internal static string StripHtml(string html, aspNetEmail.HtmlUtility utility)
		{
			// Short form of the full overload: it passes HtmlRemovalOptions.All and a null base
			// URI, and forwards the utility object unchanged, so callers that need neither a
			// custom option set nor a base address get the same pipeline.
			return StripHtml(html, aspNetEmail.HtmlRemovalOptions.All, null, utility);
		}

		/// <summary>
		/// Converts HTML code into plain text
		/// </summary>
		/// <param name="html">HTML code to convert to text</param>
		/// <param name="options">Options used to control how the conversion is to occur</param>
		/// <returns>Plain text equivalent of the HTML code</returns>
		internal static string StripHtml(string html, aspNetEmail.HtmlRemovalOptions options, Uri baseUri, aspNetEmail.HtmlUtility utility)
		{
			// Null, empty and whitespace-only input all return an empty string before any regex
			// runs, so later passes never see null. For example "  \r\n " gives "". Trim is used
			// only for this test; the text passed on keeps its outer whitespace until the final
			// Trim.
			if (html == null || html.Trim().Length == 0) { return string.Empty; }
			// The pipeline reassigns this local after each pass, so the caller's string reference
			// is never replaced and each pass sees only the result of the one before it.
			string text = html;

			// Removal of ignored content runs first so that the later passes, including section
			// marking and tag processing, never see the text these patterns strip out.
			text = RemoveIgnoredContent(text);
			// Section marking runs before tag processing, so control characters inside matched
			// sections are already replaced by the time tags are handled.
			text = MarkTextSections(text);
			// Tag handling is delegated to ContentLoader.ProcessTags, which receives the caller's
			// options, a null third argument, the base URI and the utility; its returned string
			// becomes the input of the marker pass.
			text = ByteFormatter.ContentLoader.ProcessTags(text, options, null, baseUri, utility);
			// Marker application runs after tag processing, so its regexes work on the text
			// ProcessTags returned rather than on the original markup.
			text = ApplyMarkers(text);
			// Entity decoding is the last transforming pass, so characters produced by decoding
			// are not examined again by any of the earlier regex passes.
			text = DecodeEntities(text);

			// The final Trim removes whitespace left at either end by the removals and
			// replacements; whitespace inside the text is not touched here.
			return text.Trim();
		}

		/// <summary>
		/// Deletes every match of three MailPatterns matchers in a fixed order. Each Replace works
		/// on the output of the one before, so deleting text for one pattern can bring together
		/// characters that a later pattern then matches and deletes as well.
		/// </summary>
		private static string RemoveIgnoredContent(string html)
		{
			// Regex.Replace removes all non-overlapping matches in one call, not only the first.
			string result = MailPatterns.SubjectMatcher.Replace(html, string.Empty);
			// Works on the text already stripped of SubjectMatcher matches.
			result = MailPatterns.WhitespaceMatcher.Replace(result, string.Empty);
			// Last of the three removals; it sees the text after both earlier deletions.
			result = MailPatterns.MimeHeaderMatcher.Replace(result, string.Empty);
			return result;
		}

		/// <summary>
		/// Walks the input with a cursor and rebuilds it in a StringBuilder. On each round it first
		/// looks for a ValidationMatcher section, whose control characters are replaced, and then
		/// for a LineBreakMatcher match, which is copied unchanged. Once no line-break match is
		/// left, the rest of the input is copied verbatim and the loop ends.
		/// </summary>
		private static string MarkTextSections(string html)
		{
			// A null argument gives an empty string here instead of a NullReferenceException on
			// html.Length below.
			if (html == null) { return string.Empty; }
			StringBuilder builder = new StringBuilder();
			// Index of the first input character that has not been handled yet; the loop runs
			// until this reaches html.Length.
			int position = 0;
			while (position < html.Length)
			{
				// Regex.Match(string, int) starts searching at the cursor. A failed match has
				// Length 0, so it falls through to the line-break step without appending anything.
				Match match = MailPatterns.ValidationMatcher.Match(html, position);
				// Requiring a non-zero length also skips successful empty matches. In that case
				// nothing is appended in this branch and only the second step can move the cursor.
				if (match.Length > 0)
				{
					string section = match.Value;
					// Inside a matched section, every ControlCharMatcher hit is replaced by the
					// same decoded string. Text copied by the other two branches never goes
					// through this replacement.
					builder.Append(MailPatterns.ControlCharMatcher.Replace(section, StringDecoder.Decode("ᒉ")));
					// Moves the cursor forward by the section's length. For example, a
					// 12-character section found at cursor 0 moves the cursor to 12.
					position += section.Length;
				}
				// Checked again because the section just appended may have reached the end of the
				// input. In that case the second step is skipped and the loop condition ends the
				// walk.
				if (position < html.Length)
				{
					// Searches for the next LineBreakMatcher match starting at the current cursor.
					match = MailPatterns.LineBreakMatcher.Match(html, position);
					if (match.Success)
					{
						string matched = match.Value;
						// The matched text is copied unchanged; only ValidationMatcher sections
						// receive the control-character replacement.
						builder.Append(matched);
						// Moves the cursor by the match length, so the next round resumes at the
						// position this step has reached.
						position += match.Length;
					}
					else
					{
						// With no further line-break match, everything from the cursor on is
						// copied unchanged. For example, a 10-character input with the cursor at 4
						// appends the last 6 characters.
						string rest = html.Substring(position);
						builder.Append(rest);
						// Setting the cursor to the length ends the while loop on its next check,
						// since nothing is left to scan.
						position = html.Length;
					}
				}
			}
			// The rebuilt string is the input with only the section replacements applied.
			return builder.ToString();
		}

		/// <summary>
		/// Applies thirteen MailPatterns replacements in a fixed order, and each one sees the
		/// result of the previous one. Eight of them insert the same decoded string, one inserts a
		/// different, longer literal, and four delete their matches. Its only caller is
		/// ApplyMarkers, between that method's two regex calls.
		/// </summary>
		private static string ReplaceBlockTags(string html)
		{
			// Every DateMatcher match is replaced by the decoded string that most of the later
			// steps also insert.
			string result = MailPatterns.DateMatcher.Replace(html, StringDecoder.Decode("ᑶᑳ"));
			// This is the only step whose replacement literal differs from the common one used by
			// the other inserting steps.
			result = MailPatterns.ReplyToMatcher.Replace(result, StringDecoder.Decode("ᑶᑳᑶᑳ"));
			// ForwardMatcher matches are deleted; the text around them is joined directly.
			result = MailPatterns.ForwardMatcher.Replace(result, String.Empty);
			// Runs after the deletion above, so it can match text that the deletion brought
			// together.
			result = MailPatterns.CharsetMatcher.Replace(result, StringDecoder.Decode("ᑶᑳ"));
			result = MailPatterns.EncodingMatcher.Replace(result, StringDecoder.Decode("ᑶᑳ"));
			result = MailPatterns.DisplayNameMatcher.Replace(result, StringDecoder.Decode("ᑶᑳ"));
			result = MailPatterns.CommentMatcher.Replace(result, StringDecoder.Decode("ᑶᑳ"));
			result = MailPatterns.PhraseMatcher.Replace(result, StringDecoder.Decode("ᑶᑳ"));
			// TokenMatcher matches are deleted rather than replaced.
			result = MailPatterns.TokenMatcher.Replace(result, String.Empty);
			result = MailPatterns.FileNameMatcher.Replace(result, StringDecoder.Decode("ᑶᑳ"));
			// MediaTypeMatcher matches are deleted, after the file-name replacement has run.
			result = MailPatterns.MediaTypeMatcher.Replace(result, String.Empty);
			result = MailPatterns.ParameterMatcher.Replace(result, StringDecoder.Decode("ᑶᑳ"));
			// The last step deletes LanguageMatcher matches; its result is what ApplyMarkers
			// receives back.
			result = MailPatterns.LanguageMatcher.Replace(result, String.Empty);
			return result;
		}

		/// <summary>
		/// Runs three replacement passes in order: a case-sensitive regex pass with decoded pattern
		/// and replacement, the ReplaceBlockTags sequence, and a case-insensitive pass that deletes
		/// matches of a second decoded pattern. Each pass works on the result of the one before.
		/// </summary>
		private static string ApplyMarkers(string html)
		{
			// The pattern is produced by StringDecoder.Decode on every call rather than stored in
			// a field; the static Regex.Replace method keeps its own cache of recently used
			// patterns.
			string markerPattern = StringDecoder.Decode("ᒧᓅᓜᒔᒥ");
			// RegexOptions.None makes this pass case-sensitive, unlike the deleting pass below.
			string result = Regex.Replace(html, markerPattern, StringDecoder.Decode("ᒧᒥ"), RegexOptions.None);
			// Runs between the two regex passes, so the block replacements see the marker pass's
			// output and the deletion then sees the output of both.
			result = ReplaceBlockTags(result);

			string cleanupPattern = StringDecoder.Decode("ᒥᓄᓇᒧᓆᒓᒧ");
			// IgnoreCase lets this pattern match regardless of letter case; every match is
			// replaced with an empty string.
			result = Regex.Replace(result, cleanupPattern, string.Empty, RegexOptions.IgnoreCase);

			return result;
		}

		/// <summary>
		/// Finds entity-like matches with a decoded, case-insensitive pattern and replaces each one
		/// with whatever ReplaceEntity returns for it.
		/// </summary>
		private static string DecodeEntities(string html)
		{
			string pattern = StringDecoder.Decode("ᒏᓄᓇᒤᒉᓅᓛᓅᓗᓆᒓᒗ");
			// Using the MatchEvaluator overload, Regex.Replace calls ReplaceEntity once per
			// non-overlapping match, left to right. Text between matches is copied unchanged.
			return Regex.Replace(html, pattern, ReplaceEntity, RegexOptions.IgnoreCase);
		}

		/// <summary>
		/// Maps one matched entity to its replacement in three steps: a numeric conversion when the
		/// named group captured digits, then a case-sensitive table, and finally the lowercasing
		/// table in ReplaceEntityIgnoreCase if the first table left the value unchanged.
		/// </summary>
		private static string ReplaceEntity(Match match)
		{
			// Trimming means comparisons use the value without surrounding whitespace. Any
			// whitespace the regex match included is also dropped from the output, even when
			// nothing maps.
			string entity = match.Value.Trim();

			//if no change then return the original string
			string result = entity;

			// This decoded pattern carries a named group; later lookups use that group name, also
			// produced by StringDecoder.Decode.
			string numberPattern = StringDecoder.Decode("ᒏᒌᒑᒨᒥᓗᓞᓖᓋᓎᓛᒧᓅᓍᒔᒒ");
			// Int32.Parse throws on values above Int32.MaxValue, and Char.ConvertFromUtf32 throws
			// on values above 0x10FFFF. Either exception is swallowed, and the entity then goes
			// through the tables below.
			try
			{
				Match numberMatch = Regex.Match(entity, numberPattern);
				if (numberMatch != null)
				{
					// A group that took no part in the match has an empty Value, which fails the
					// length test. Such entities skip the numeric path and go straight to the
					// tables.
					if (numberMatch.Groups[StringDecoder.Decode("ᓗᓞᓖᓋᓎᓛ")].Value != null && numberMatch.Groups[StringDecoder.Decode("ᓗᓞᓖᓋᓎᓛ")].Value.Trim().Length > 0)
					{
						string number = numberMatch.Groups[StringDecoder.Decode("ᓗᓞᓖᓋᓎᓛ")].Value;
						// Int32.Parse uses the current culture. A captured "233" gives 233, while
						// a value with too many digits throws OverflowException and is caught
						// above.
						int code = Int32.Parse(number);

						// Codes of 8 or less do not convert here and continue to the tables. For
						// example, 65 becomes (char)65, "A". 128512 (0x1F600) exceeds 0xFFFF and
						// becomes a two-char surrogate pair. 0x110000 makes ConvertFromUtf32
						// throw, and the entity falls through. Values from 0xD800 to 0xDFFF are
						// cast directly to a single char without an exception.
						if (code > 8)
						{
							// Codes above the basic plane become a surrogate pair, others a single
							// char, and the result is returned without consulting the tables.
							result = code > 0xFFFF ? Char.ConvertFromUtf32(code) : ((char) code).ToString();
							return result;
						}
					}
				}
			}
			catch
			{
				//just keep going, something went wrong so don't error out, just continue
			}

			// A case-sensitive if/else chain: the first key equal to the trimmed entity sets the
			// result, and later keys are not tested. Several different keys share a replacement.
			// Every comparison decodes its literal anew, so an entity matching no key decodes
			// every key before reaching the final else, which leaves the entity unchanged.
			if (entity == StringDecoder.Decode("ᒏᓚᓞᓘᓝᒤ")) { result = StringDecoder.Decode("ᒋ"); }
			else if (entity == StringDecoder.Decode("ᒏᓊᓖᓙᒤ")) { result = StringDecoder.Decode("ᒏ"); }
			else if (entity == StringDecoder.Decode("ᒏᓏᓛᓊᓜᓕᒤ")) { result = StringDecoder.Decode("ᒘ"); }
			else if (entity == StringDecoder.Decode("ᒏᓕᓝᒤ")) { result = StringDecoder.Decode("ᒥ"); }
			else if (entity == StringDecoder.Decode("ᒏᓐᓝᒤ")) { result = StringDecoder.Decode("ᒧ"); }
			else if (entity == StringDecoder.Decode("ᒏᓕᓜᓚᓞᓘᒤ")) { result = StringDecoder.Decode("㒁"); }
			else if (entity == StringDecoder.Decode("ᒏᓛᓜᓚᓞᓘᒤ")) { result = StringDecoder.Decode("㒂"); }
			else if (entity == StringDecoder.Decode("ᒏᓜᓋᓚᓞᓘᒤ")) { result = StringDecoder.Decode(""); }
			else if (entity == StringDecoder.Decode("ᒏᓕᓍᓚᓞᓘᒤ")) { result = StringDecoder.Decode("㒅"); }
			else if (entity == StringDecoder.Decode("ᒏᓛᓍᓚᓞᓘᒤ")) { result = StringDecoder.Decode("㒆"); }
			else if (entity == StringDecoder.Decode("ᒏᓋᓍᓚᓞᓘᒤ")) { result = StringDecoder.Decode("㒇"); }
			else if (entity == StringDecoder.Decode("ᒏᓍᓊᓐᓐᓎᓛᒤ")) { result = StringDecoder.Decode("㒉"); }
			else if (entity == StringDecoder.Decode("ᒏᒭᓊᓐᓐᓎᓛᒤ")) { result = StringDecoder.Decode("㒊"); }
			else if (entity == StringDecoder.Decode("ᒏᓙᓎᓛᓖᓒᓕᒤ")) { result = StringDecoder.Decode("㒙"); }
			else if (entity == StringDecoder.Decode("ᒏᓕᓜᓊᓚᓞᓘᒤ")) { result = StringDecoder.Decode("㒢"); }
			else if (entity == StringDecoder.Decode("ᒏᓛᓜᓊᓚᓞᓘᒤ")) { result = StringDecoder.Decode("㒣"); }
			else if (entity == StringDecoder.Decode("ᒏᓜᓙᓊᓍᓎᓜᒤ")) { result = StringDecoder.Decode("㫉"); }
			else if (entity == StringDecoder.Decode("ᒏᓌᓕᓞᓋᓜᒤ")) { result = StringDecoder.Decode("㫌"); }
			else if (entity == StringDecoder.Decode("ᒏᓑᓎᓊᓛᓝᓜᒤ")) { result = StringDecoder.Decode("㫎"); }
			else if (entity == StringDecoder.Decode("ᒏᓍᓒᓊᓖᓜᒤ")) { result = StringDecoder.Decode("㫏"); }
			else if (entity == StringDecoder.Decode("ᒏᓘᓕᓒᓗᓎᒤ")) { result = StringDecoder.Decode("㒧"); }
			else if (entity == StringDecoder.Decode("ᒏᓕᓊᓛᓛᒤ")) { result = StringDecoder.Decode("㗹"); }
			else if (entity == StringDecoder.Decode("ᒏᓞᓊᓛᓛᒤ")) { result = StringDecoder.Decode("㗺"); }
			else if (entity == StringDecoder.Decode("ᒏᓛᓊᓛᓛᒤ")) { result = StringDecoder.Decode("㗻"); }
			else if (entity == StringDecoder.Decode("ᒏᓍᓊᓛᓛᒤ")) { result = StringDecoder.Decode("㗼"); }
			else if (entity == StringDecoder.Decode("ᒏᓝᓛᓊᓍᓎᒤ")) { result = StringDecoder.Decode("㖋"); }
			else if (entity == StringDecoder.Decode("ᒏᓗᓍᓊᓜᓑᒤ")) { result = StringDecoder.Decode("㑼"); }
			else if (entity == StringDecoder.Decode("ᒏᒌᒚᒞᒙᒤ")) { result = StringDecoder.Decode("㑼"); }
			else if (entity == StringDecoder.Decode("ᒏᓖᓍᓊᓜᓑᒤ")) { result = StringDecoder.Decode("㑽"); }
			else if (entity == StringDecoder.Decode("ᒏᒌᒚᒞᒚᒤ")) { result = StringDecoder.Decode("㑽"); }
			else if (entity == StringDecoder.Decode("ᒏᓗᓋᓜᓙᒤ")) { result = StringDecoder.Decode("ᒉ"); }
			else if (entity == StringDecoder.Decode("ᒏᒌᒚᒟᒙᒤ")) { result = StringDecoder.Decode("ᒉ"); }
			else if (entity == StringDecoder.Decode("ᒏᓒᓎᓡᓌᓕᒤ")) { result = StringDecoder.Decode("ᔊ"); }
			else if (entity == StringDecoder.Decode("ᒏᒌᒚᒟᒚᒤ")) { result = StringDecoder.Decode("ᔊ"); }
			else if (entity == StringDecoder.Decode("ᒏᓌᓎᓗᓝᒤ")) { result = StringDecoder.Decode("ᔋ"); }
			else if (entity == StringDecoder.Decode("ᒏᒌᒚᒟᒛᒤ")) { result = StringDecoder.Decode("ᔋ"); }
			else if (entity == StringDecoder.Decode("ᒏᓙᓘᓞᓗᓍᒤ")) { result = StringDecoder.Decode("ᔌ"); }
			else if (entity == StringDecoder.Decode("ᒏᒌᒚᒟᒜᒤ")) { result = StringDecoder.Decode("ᔌ"); }
			else if (entity == StringDecoder.Decode("ᒏᓌᓞᓛᓛᓎᓗᒤ")) { result = StringDecoder.Decode("ᔍ"); }
			else if (entity == StringDecoder.Decode("ᒏᒌᒚᒟᒝᒤ")) { result = StringDecoder.Decode("ᔍ"); }
			else if (entity == StringDecoder.Decode("ᒏᓢᓎᓗᒤ")) { result = StringDecoder.Decode("ᔎ"); }
			else if (entity == StringDecoder.Decode("ᒏᒌᒚᒟᒞᒤ")) { result = StringDecoder.Decode("ᔎ"); }
			else if (entity == StringDecoder.Decode("ᒏᓋᓛᓟᓋᓊᓛᒤ")) { result = StringDecoder.Decode("ᔏ"); }
			else if (entity == StringDecoder.Decode("ᒏᓋᓛᓔᓋᓊᓛᒤ")) { result = StringDecoder.Decode("ᔏ"); }
			else if (entity == StringDecoder.Decode("ᒏᒌᒚᒟᒟ")) { result = StringDecoder.Decode("ᔏ"); }
			else if (entity == StringDecoder.Decode("ᒏᓜᓎᓌᓝᒤ")) { result = StringDecoder.Decode("ᔐ"); }
			else if (entity == StringDecoder.Decode("ᒏᒌᒚᒟᒠᒤ")) { result = StringDecoder.Decode("ᔐ"); }
			else if (entity == StringDecoder.Decode("ᒏᓞᓖᓕᒤ")) { result = StringDecoder.Decode("ᔑ"); }
			else if (entity == StringDecoder.Decode("ᒏᓍᓒᓎᒤ")) { result = StringDecoder.Decode("ᔑ"); }
			else if (entity == StringDecoder.Decode("ᒏᒌᒚᒟᒡᒤ")) { result = StringDecoder.Decode("ᔑ"); }
			else if (entity == StringDecoder.Decode("ᒏᓌᓘᓙᓢᒤ")) { result = StringDecoder.Decode("ᔒ"); }
			else if (entity == StringDecoder.Decode("ᒏᒌᒚᒟᒢᒤ")) { result = StringDecoder.Decode("ᔒ"); }
			else if (entity == StringDecoder.Decode("ᒏᓘᓛᓍᓏᒤ")) { result = StringDecoder.Decode("ᔓ"); }
			else if (entity == StringDecoder.Decode("ᒏᒌᒚᒠᒙᒤ")) { result = StringDecoder.Decode("ᔓ"); }
			else if (entity == StringDecoder.Decode("ᒏᓕᓊᓚᓞᓘᒤ")) { result = StringDecoder.Decode("ᔔ"); }
			else if (entity == StringDecoder.Decode("ᒏᒌᒚᒠᒚᒤ")) { result = StringDecoder.Decode("ᔔ"); }
			else if (entity == StringDecoder.Decode("ᒏᓗᓘᓝᒤ")) { result = StringDecoder.Decode("ᔕ"); }
			else if (entity == StringDecoder.Decode("ᒏᒌᒚᒠᒛᒤ")) { result = StringDecoder.Decode("ᔕ"); }
			else if (entity == StringDecoder.Decode("ᒏᓜᓑᓢᒤ")) { result = StringDecoder.Decode("ᔖ"); }
			else if (entity == StringDecoder.Decode("ᒏᒌᒚᒠᒜᒤ")) { result = StringDecoder.Decode("ᔖ"); }
			else if (entity == StringDecoder.Decode("ᒏᓛᓎᓐᒤ")) { result = StringDecoder.Decode("ᔗ"); }
			else if (entity == StringDecoder.Decode("ᒏᒌᒚᒠᒝᒤ")) { result = StringDecoder.Decode("ᔗ"); }
			else if (entity == StringDecoder.Decode("ᒏᓖᓊᓌᓛᒤ")) { result = StringDecoder.Decode("ᒏᓑᓒᓋᓊᓛᒤ"); }
			else if (entity == StringDecoder.Decode("ᒏᓑᓒᓋᓊᓛᒤ")) { result = StringDecoder.Decode("ᒏᓑᓒᓋᓊᓛᒤ"); }
			else if (entity == StringDecoder.Decode("ᒏᒌᒚᒠᒞᒤ")) { result = StringDecoder.Decode("ᒏᓑᓒᓋᓊᓛᒤ"); }
			else if (entity == StringDecoder.Decode("ᒏᓍᓎᓐᒤ")) { result = StringDecoder.Decode("ᔙ"); }
			else if (entity == StringDecoder.Decode("ᒏᒌᒚᒠᒟᒤ")) { result = StringDecoder.Decode("ᔙ"); }
			else if (entity == StringDecoder.Decode("ᒏᓙᓕᓞᓜᓖᓗᒤ")) { result = StringDecoder.Decode("ᔚ"); }
			else if (entity == StringDecoder.Decode("ᒏᒌᒚᒠᒠᒤ")) { result = StringDecoder.Decode("ᔚ"); }
			else if (entity == StringDecoder.Decode("ᒏᓜᓞᓙᒛᒤ")) { result = StringDecoder.Decode("ᔛ"); }
			else if (entity == StringDecoder.Decode("ᒏᒌᒚᒠᒡᒤ")) { result = StringDecoder.Decode("ᔛ"); }
			else if (entity == StringDecoder.Decode("ᒏᓜᓞᓙᒜᒤ")) { result = StringDecoder.Decode("ᔜ"); }
			else if (entity == StringDecoder.Decode("ᒏᒌᒚᒠᒢᒤ")) { result = StringDecoder.Decode("ᔜ"); }
			else if (entity == StringDecoder.Decode("ᒏᓊᓌᓞᓝᓎᒤ")) { result = StringDecoder.Decode("ᔝ"); }
			else if (entity == StringDecoder.Decode("ᒏᒌᒚᒡᒙᒤ")) { result = StringDecoder.Decode("ᔝ"); }
			else if (entity == StringDecoder.Decode("ᒏᓖᓒᓌᓛᓘᒤ")) { result = StringDecoder.Decode("ᔞ"); }
			else if (entity == StringDecoder.Decode("ᒏᒌᒚᒡᒚᒤ")) { result = StringDecoder.Decode("ᔞ"); }
			else if (entity == StringDecoder.Decode("ᒏᓙᓊᓛᓊᒤ")) { result = StringDecoder.Decode("ᔟ"); }
			else if (entity == StringDecoder.Decode("ᒏᒌᒚᒡᒛᒤ")) { result = StringDecoder.Decode("ᔟ"); }
			else if (entity == StringDecoder.Decode("ᒏᓖᓒᓍᓍᓘᓝᒤ")) { result = StringDecoder.Decode("ᔠ"); }
			else if (entity == StringDecoder.Decode("ᒏᒌᒚᒡᒜᒤ")) { result = StringDecoder.Decode("ᔠ"); }
			else if (entity == StringDecoder.Decode("ᒏᓌᓎᓍᓒᓕᒤ")) { result = StringDecoder.Decode("ᔡ"); }
			else if (entity == StringDecoder.Decode("ᒏᒌᒚᒡᒝᒤ")) { result = StringDecoder.Decode("ᔡ"); }
			else if (entity == StringDecoder.Decode("ᒏᓜᓞᓙᒚᒤ")) { result = StringDecoder.Decode("ᔢ"); }
			else if (entity == StringDecoder.Decode("ᒏᒌᒚᒡᒞᒤ")) { result = StringDecoder.Decode("ᔢ"); }
			else if (entity == StringDecoder.Decode("ᒏᓘᓛᓍᓖᒤ")) { result = StringDecoder.Decode("ᔣ"); }
			else if (entity == StringDecoder.Decode("ᒏᒌᒚᒡᒟᒤ")) { result = StringDecoder.Decode("ᔣ"); }
			else if (entity == StringDecoder.Decode("ᒏᓛᓊᓚᓞᓘᒤ")) { result = StringDecoder.Decode("ᔤ"); }
			else if (entity == StringDecoder.Decode("ᒏᒌᒚᒡᒠᒤ")) { result = StringDecoder.Decode("ᔤ"); }
			else if (entity == StringDecoder.Decode("ᒏᓏᓛᓊᓌᒚᒝᒤ")) { result = StringDecoder.Decode("ᔥ"); }
			else if (entity == StringDecoder.Decode("ᒏᒌᒚᒡᒡᒤ")) { result = StringDecoder.Decode("ᔥ"); }
			else if (entity == StringDecoder.Decode("ᒏᓏᓛᓊᓌᒚᒛᒤ")) { result = StringDecoder.Decode("ᔦ"); }
			else if (entity == StringDecoder.Decode("ᒏᒌᒚᒡᒢᒤ")) { result = StringDecoder.Decode("ᔦ"); }
			else if (entity == StringDecoder.Decode("ᒏᓏᓛᓊᓌᒜᒝᒤ")) { result = StringDecoder.Decode("ᔧ"); }
			else if (entity == StringDecoder.Decode("ᒏᒌᒚᒢᒙᒤ")) { result = StringDecoder.Decode("ᔧ"); }
			else if (entity == StringDecoder.Decode("ᒏᓒᓚᓞᓎᓜᓝᒤ")) { result = StringDecoder.Decode("ᔨ"); }
			else if (entity == StringDecoder.Decode("ᒏᒌᒚᒢᒚᒤ")) { result = StringDecoder.Decode("ᔨ"); }
			else if (entity == StringDecoder.Decode("ᒏᒪᓐᓛᓊᓟᓎᒤ")) { result = StringDecoder.Decode("ᔩ"); }
			else if (entity == StringDecoder.Decode("ᒏᒌᒚᒢᒛᒤ")) { result = StringDecoder.Decode("ᔩ"); }
			else if (entity == StringDecoder.Decode("ᒏᒪᓊᓌᓞᓝᓎᒤ")) { result = StringDecoder.Decode("ᔪ"); }
			else if (entity == StringDecoder.Decode("ᒏᒌᒚᒢᒜᒤ")) { result = StringDecoder.Decode("ᔪ"); }
			else if (entity == StringDecoder.Decode("ᒏᒪᓌᓒᓛᓌᒤ")) { result = StringDecoder.Decode("ᔫ"); }
			else if (entity == StringDecoder.Decode("ᒏᒌᒚᒢᒝᒤ")) { result = StringDecoder.Decode("ᔫ"); }
			else if (entity == StringDecoder.Decode("ᒪᓝᓒᓕᓍᓎᒤ")) { result = StringDecoder.Decode("ᔬ"); }
			else if (entity == StringDecoder.Decode("ᒏᒌᒚᒢᒞᒤ")) { result = StringDecoder.Decode("ᔬ"); }
			else if (entity == StringDecoder.Decode("ᒏᒪᓞᓖᓕᒤ")) { result = StringDecoder.Decode("ᔭ"); }
			else if (entity == StringDecoder.Decode("ᒏᒌᒚᒢᒟᒤ")) { result = StringDecoder.Decode("ᔭ"); }
			else if (entity == StringDecoder.Decode("ᒏᒪᓛᓒᓗᓐᒤ")) { result = StringDecoder.Decode("ᔮ"); }
			else if (entity == StringDecoder.Decode("ᒏᒌᒚᒢᒠᒤ")) { result = StringDecoder.Decode("ᔮ"); }
			else if (entity == StringDecoder.Decode("ᒏᒪᒮᓕᓒᓐᒤ")) { result = StringDecoder.Decode("ᔯ"); }
			else if (entity == StringDecoder.Decode("ᒏᒌᒚᒢᒡᒤ")) { result = StringDecoder.Decode("ᔯ"); }
			else if (entity == StringDecoder.Decode("ᒏᒬᓌᓎᓍᓒᓕᒤ")) { result = StringDecoder.Decode("ᔰ"); }
			else if (entity == StringDecoder.Decode("ᒏᒌᒚᒢᒢᒤ")) { result = StringDecoder.Decode("ᔰ"); }
			else if (entity == StringDecoder.Decode("ᒏᒮᓐᓛᓊᓟᓎᒤ")) { result = StringDecoder.Decode("ᔱ"); }
			else if (entity == StringDecoder.Decode("ᒏᒌᒛᒙᒙᒤ")) { result = StringDecoder.Decode("ᔱ"); }
			else if (entity == StringDecoder.Decode("ᒏᒮᓊᓌᓞᓝᓎᒤ")) { result = StringDecoder.Decode("ᔲ"); }
			else if (entity == StringDecoder.Decode("ᒏᒌᒛᒙᒚᒤ")) { result = StringDecoder.Decode("ᔲ"); }
			else if (entity == StringDecoder.Decode("ᒏᒮᓌᓒᓛᓌᒤ")) { result = StringDecoder.Decode("ᔳ"); }
			else if (entity == StringDecoder.Decode("ᒏᒌᒛᒙᒛᒤ")) { result = StringDecoder.Decode("ᔳ"); }
			else if (entity == StringDecoder.Decode("ᒏᒮᓞᓖᓕᒤ")) { result = StringDecoder.Decode("ᔴ"); }
			else if (entity == StringDecoder.Decode("ᒏᒌᒛᒙᒜᒤ")) { result = StringDecoder.Decode("ᔴ"); }
			else if (entity == StringDecoder.Decode("ᒏᒲᓐᓛᓊᓟᓎᒤ")) { result = StringDecoder.Decode("ᔵ"); }
			else if (entity == StringDecoder.Decode("ᒏᒌᒛᒙᒝᒤ")) { result = StringDecoder.Decode("ᔵ"); }
			else if (entity == StringDecoder.Decode("ᒏᒲᓊᓌᓞᓝᓎᒤ")) { result = StringDecoder.Decode("ᔶ"); }
			else if (entity == StringDecoder.Decode("ᒏᒌᒛᒙᒞᒤ")) { result = StringDecoder.Decode("ᔶ"); }
			else if (entity == StringDecoder.Decode("ᒏᒲᓌᓒᓛᓌᒤ")) { result = StringDecoder.Decode("ᔷ"); }
			else if (entity == StringDecoder.Decode("ᒏᒌᒛᒙᒟᒤ")) { result = StringDecoder.Decode("ᔷ"); }
			else if (entity == StringDecoder.Decode("ᒏᒲᓞᓖᓕᒤ")) { result = StringDecoder.Decode("ᔸ"); }
			else if (entity == StringDecoder.Decode("ᒏᒌᒛᒙᒠᒤ")) { result = StringDecoder.Decode("ᔸ"); }
			else if (entity == StringDecoder.Decode("ᒏᒮᒽᒱᒤ")) { result = StringDecoder.Decode("ᔹ"); }
			else if (entity == StringDecoder.Decode("ᒏᒌᒛᒙᒡᒤ")) { result = StringDecoder.Decode("ᔹ"); }
			else if (entity == StringDecoder.Decode("ᒏᒷᓝᓒᓕᓍᓎᒤ")) { result = StringDecoder.Decode("ᔺ"); }
			else if (entity == StringDecoder.Decode("ᒏᒌᒛᒙᒢᒤ")) { result = StringDecoder.Decode("ᔺ"); }
			else if (entity == StringDecoder.Decode("ᒏᒸᓐᓛᓊᓟᓎᒤ")) { result = StringDecoder.Decode("ᔻ"); }
			else if (entity == StringDecoder.Decode("ᒏᒌᒛᒚᒙᒤ")) { result = StringDecoder.Decode("ᔻ"); }
			else if (entity == StringDecoder.Decode("ᒏᒸᓊᓌᓞᓝᓎᒤ")) { result = StringDecoder.Decode("ᔼ"); }
			else if (entity == StringDecoder.Decode("ᒏᒌᒛᒚᒚᒤ")) { result = StringDecoder.Decode("ᔼ"); }
			else if (entity == StringDecoder.Decode("ᒏᒸᓌᓒᓛᓌᒤ")) { result = StringDecoder.Decode("ᔽ"); }
			else if (entity == StringDecoder.Decode("ᒏᒌᒛᒚᒛᒤ")) { result = StringDecoder.Decode("ᔽ"); }
			else if (entity == StringDecoder.Decode("ᒏᒸᓝᓒᓕᓍᓎᒤ")) { result = StringDecoder.Decode("ᔾ"); }
			else if (entity == StringDecoder.Decode("ᒏᒌᒛᒚᒜᒤ")) { result = StringDecoder.Decode("ᔾ"); }
			else if (entity == StringDecoder.Decode("ᒏᒸᓞᓖᓕᒤ")) { result = StringDecoder.Decode("ᔿ"); }
			else if (entity == StringDecoder.Decode("ᒏᒌᒛᒚᒝᒤ")) { result = StringDecoder.Decode("ᔿ"); }
			else if (entity == StringDecoder.Decode("ᒏᓝᓒᓖᓎᓜᒤ")) { result = StringDecoder.Decode("ᕀ"); }
			else if (entity == StringDecoder.Decode("ᒏᒌᒛᒚᒞᒤ")) { result = StringDecoder.Decode("ᕀ"); }
			else if (entity == StringDecoder.Decode("ᒏᒸᓜᓕᓊᓜᓑᒤ")) { result = StringDecoder.Decode("ᕁ"); }
			else if (entity == StringDecoder.Decode("ᒏᒌᒛᒚᒟᒤ")) { result = StringDecoder.Decode("ᕁ"); }
			else if (entity == StringDecoder.Decode("ᒏᒾᓐᓛᓊᓟᓎᒤ")) { result = StringDecoder.Decode("ᕂ"); }
			else if (entity == StringDecoder.Decode("ᒏᒌᒛᒚᒠᒤ")) { result = StringDecoder.Decode("ᕂ"); }
			else if (entity == StringDecoder.Decode("ᒏᒾᓊᓌᓞᓝᓎᒤ")) { result = StringDecoder.Decode("ᕃ"); }
			else if (entity == StringDecoder.Decode("ᒏᒌᒛᒚᒡᒤ")) { result = StringDecoder.Decode("ᕃ"); }
			else if (entity == StringDecoder.Decode("ᒏᒾᓌᓒᓛᓌᒤ")) { result = StringDecoder.Decode("ᕄ"); }
			else if (entity == StringDecoder.Decode("ᒏᒌᒛᒚᒢᒤ")) { result = StringDecoder.Decode("ᕄ"); }
			else if (entity == StringDecoder.Decode("ᒏᒾᓞᓖᓕᒤ")) { result = StringDecoder.Decode("ᕅ"); }
			else if (entity == StringDecoder.Decode("ᒏᒌᒛᒛᒙᒤ")) { result = StringDecoder.Decode("ᕅ"); }
			else if (entity == StringDecoder.Decode("ᒏᓂᓊᓌᓞᓝᓎᒤ")) { result = StringDecoder.Decode("ᕆ"); }
			else if (entity == StringDecoder.Decode("ᒏᒌᒛᒛᒚᒤ")) { result = StringDecoder.Decode("ᕆ"); }
			else if (entity == StringDecoder.Decode("ᒏᒽᒱᒸᒻᒷᒤ")) { result = StringDecoder.Decode("ᕇ"); }
			else if (entity == StringDecoder.Decode("ᒏᒌᒛᒛᒛᒤ")) { result = StringDecoder.Decode("ᕇ"); }
			else if (entity == StringDecoder.Decode("ᒏᓜᓣᓕᓒᓐᒤ")) { result = StringDecoder.Decode("ᕈ"); }
			else if (entity == StringDecoder.Decode("ᒏᒌᒛᒛᒜᒤ")) { result = StringDecoder.Decode("ᕈ"); }
			else if (entity == StringDecoder.Decode("ᒏᓊᓐᓛᓊᓟᓎᒤ")) { result = StringDecoder.Decode("ᕉ"); }
			else if (entity == StringDecoder.Decode("ᒏᒌᒛᒛᒝᒤ")) { result = StringDecoder.Decode("ᕉ"); }
			else if (entity == StringDecoder.Decode("ᒏᓊᓊᓌᓞᓝᓎᒤ")) { result = StringDecoder.Decode("ᕊ"); }
			else if (entity == StringDecoder.Decode("ᒏᒌᒛᒛᒞᒤ")) { result = StringDecoder.Decode("ᕊ"); }
			else if (entity == StringDecoder.Decode("ᒏᓊᓌᓒᓛᓌᒤ")) { result = StringDecoder.Decode("ᕋ"); }
			else if (entity == StringDecoder.Decode("ᒏᒌᒛᒛᒟᒤ")) { result = StringDecoder.Decode("ᕋ"); }
			else if (entity == StringDecoder.Decode("ᒏᓊᓝᓒᓕᓍᓎᒤ")) { result = StringDecoder.Decode("ᕌ"); }
			else if (entity == StringDecoder.Decode("ᒏᒌᒛᒛᒠᒤ")) { result = StringDecoder.Decode("ᕌ"); }
			else if (entity == StringDecoder.Decode("ᒏᓊᓞᓖᓕᒤ")) { result = StringDecoder.Decode("ᕍ"); }
			else if (entity == StringDecoder.Decode("ᒏᒌᒛᒛᒡᒤ")) { result = StringDecoder.Decode("ᕍ"); }
			else if (entity == StringDecoder.Decode("ᒏᓊᓛᓒᓗᓐᒤ")) { result = StringDecoder.Decode("ᕎ"); }
			else if (entity == StringDecoder.Decode("ᒏᒌᒛᒛᒢᒤ")) { result = StringDecoder.Decode("ᕎ"); }
			else if (entity == StringDecoder.Decode("ᒏᓊᓎᓕᓒᓐᒤ")) { result = StringDecoder.Decode("ᕏ"); }
			else if (entity == StringDecoder.Decode("ᒏᒌᒛᒜᒙᒤ")) { result = StringDecoder.Decode("ᕏ"); }
			else if (entity == StringDecoder.Decode("ᒏᓌᓌᓎᓍᓒᓕᒤ")) { result = StringDecoder.Decode("ᕐ"); }
			else if (entity == StringDecoder.Decode("ᒏᒌᒛᒜᒚᒤ")) { result = StringDecoder.Decode("ᕐ"); }
			else if (entity == StringDecoder.Decode("ᒏᓎᓐᓛᓊᓟᓎᒤ")) { result = StringDecoder.Decode("ᕑ"); }
			else if (entity == StringDecoder.Decode("ᒏᒌᒛᒜᒛᒤ")) { result = StringDecoder.Decode("ᕑ"); }
			else if (entity == StringDecoder.Decode("ᒏᓎᓊᓌᓞᓝᓎᒤ")) { result = StringDecoder.Decode("ᕒ"); }
			else if (entity == StringDecoder.Decode("ᒏᒌᒛᒜᒜᒤ")) { result = StringDecoder.Decode("ᕒ"); }
			else if (entity == StringDecoder.Decode("ᒏᓎᓌᓒᓛᓌᒤ")) { result = StringDecoder.Decode("ᕓ"); }
			else if (entity == StringDecoder.Decode("ᒏᒌᒛᒜᒝᒤ")) { result = StringDecoder.Decode("ᕓ"); }
			else if (entity == StringDecoder.Decode("ᒏᓎᓞᓖᓕᒤ")) { result = StringDecoder.Decode("ᕔ"); }
			else if (entity == StringDecoder.Decode("ᒏᒌᒛᒜᒞᒤ")) { result = StringDecoder.Decode("ᕔ"); }
			else if (entity == StringDecoder.Decode("ᒏᓒᓐᓛᓊᓟᓎᒤ")) { result = StringDecoder.Decode("ᕕ"); }
			else if (entity == StringDecoder.Decode("ᒏᒌᒛᒜᒟᒤ")) { result = StringDecoder.Decode("ᕕ"); }
			else if (entity == StringDecoder.Decode("ᒏᓒᓊᓌᓞᓝᓎᒤ")) { result = StringDecoder.Decode("ᕖ"); }
			else if (entity == StringDecoder.Decode("ᒏᒌᒛᒜᒠᒤ")) { result = StringDecoder.Decode("ᕖ"); }
			else if (entity == StringDecoder.Decode("ᒏᓒᓌᓒᓛᓌᒤ")) { result = StringDecoder.Decode("ᕗ"); }
			else if (entity == StringDecoder.Decode("ᒏᒌᒛᒜᒡᒤ")) { result = StringDecoder.Decode("ᕗ"); }
			else if (entity == StringDecoder.Decode("ᒏᓒᓞᓖᓕᒤ")) { result = StringDecoder.Decode("ᕘ"); }
			else if (entity == StringDecoder.Decode("ᒏᒌᒛᒜᒢᒤ")) { result = StringDecoder.Decode("ᕘ"); }
			else if (entity == StringDecoder.Decode("ᒏᓎᓝᓑᒤ")) { result = StringDecoder.Decode("ᕙ"); }
			else if (entity == StringDecoder.Decode("ᒏᒌᒛᒝᒙᒤ")) { result = StringDecoder.Decode("ᕙ"); }
			else if (entity == StringDecoder.Decode("ᒏᓗᓝᓒᓕᓍᓎᒤ")) { result = StringDecoder.Decode("ᕚ"); }
			else if (entity == StringDecoder.Decode("ᒏᒌᒛᒝᒚᒤ")) { result = StringDecoder.Decode("ᕚ"); }
			else if (entity == StringDecoder.Decode("ᒏᓘᓐᓛᓊᓟᓎᒤ")) { result = StringDecoder.Decode("ᕛ"); }
			else if (entity == StringDecoder.Decode("ᒏᒌᒛᒝᒛᒤ")) { result = StringDecoder.Decode("ᕛ"); }
			else if (entity == StringDecoder.Decode("ᒏᓘᓊᓌᓞᓝᓎᒤ")) { result = StringDecoder.Decode("ᕜ"); }
			else if (entity == StringDecoder.Decode("ᒏᒌᒛᒝᒜᒤ")) { result = StringDecoder.Decode("ᕜ"); }
			else if (entity == StringDecoder.Decode("ᒏᓘᓌᓒᓛᓌᒤ")) { result = StringDecoder.Decode("ᕝ"); }
			else if (entity == StringDecoder.Decode("ᒏᒌᒛᒝᒝᒤ")) { result = StringDecoder.Decode("ᕝ"); }
			else if (entity == StringDecoder.Decode("ᒏᓘᓝᓒᓕᓍᓎᒤ")) { result = StringDecoder.Decode("ᕞ"); }
			else if (entity == StringDecoder.Decode("ᒏᒌᒛᒝᒞᒤ")) { result = StringDecoder.Decode("ᕞ"); }
			else if (entity == StringDecoder.Decode("ᒏᓘᓞᓖᓕᒤ")) { result = StringDecoder.Decode("ᕟ"); }
			else if (entity == StringDecoder.Decode("ᒏᒌᒛᒝᒟᒤ")) { result = StringDecoder.Decode("ᕟ"); }
			else if (entity == StringDecoder.Decode("ᒏᓍᓒᓟᓒᓍᓎᒤ")) { result = StringDecoder.Decode("ᕠ"); }
			else if (entity == StringDecoder.Decode("ᒏᒌᒛᒝᒠᒤ")) { result = StringDecoder.Decode("ᕠ"); }
			else if (entity == StringDecoder.Decode("ᒏᓘᓜᓕᓊᓜᓑᒤ")) { result = StringDecoder.Decode("ᕡ"); }
			else if (entity == StringDecoder.Decode("ᒏᒌᒛᒝᒡᒤ")) { result = StringDecoder.Decode("ᕡ"); }
			else if (entity == StringDecoder.Decode("ᒏᓞᓐᓛᓊᓟᓎᒤ")) { result = StringDecoder.Decode("ᕢ"); }
			else if (entity == StringDecoder.Decode("ᒏᒌᒛᒝᒢᒤ")) { result = StringDecoder.Decode("ᕢ"); }
			else if (entity == StringDecoder.Decode("ᒏᓞᓊᓌᓞᓝᓎᒤ")) { result = StringDecoder.Decode("ᕣ"); }
			else if (entity == StringDecoder.Decode("ᒏᒌᒛᒞᒙᒤ")) { result = StringDecoder.Decode("ᕣ"); }
			else if (entity == StringDecoder.Decode("ᒏᓞᓌᓒᓛᓌᒤ")) { result = StringDecoder.Decode("ᕤ"); }
			else if (entity == StringDecoder.Decode("ᒏᒌᒛᒞᒚᒤ")) { result = StringDecoder.Decode("ᕤ"); }
			else if (entity == StringDecoder.Decode("ᒏᓞᓞᓖᓕᒤ")) { result = StringDecoder.Decode("ᕥ"); }
			else if (entity == StringDecoder.Decode("ᒏᒌᒛᒞᒛᒤ")) { result = StringDecoder.Decode("ᕥ"); }
			else if (entity == StringDecoder.Decode("ᒏᓢᓊᓌᓞᓝᓎᒤ")) { result = StringDecoder.Decode("ᕦ"); }
			else if (entity == StringDecoder.Decode("ᒏᒌᒛᒞᒜᒤ")) { result = StringDecoder.Decode("ᕦ"); }
			else if (entity == StringDecoder.Decode("ᒏᓝᓑᓘᓛᓗᒤ")) { result = StringDecoder.Decode("ᕧ"); }
			else if (entity == StringDecoder.Decode("ᒏᒌᒛᒞᒝᒤ")) { result = StringDecoder.Decode("ᕧ"); }
			else if (entity == StringDecoder.Decode("ᒏᓢᓞᓖᓕᒤ")) { result = StringDecoder.Decode("ᕨ"); }
			else if (entity == StringDecoder.Decode("ᒏᒌᒛᒞᒞᒤ")) { result = StringDecoder.Decode("ᕨ"); }
			else if (entity == StringDecoder.Decode("ᒏᓎᓞᓛᓘᒤ")) { result = StringDecoder.Decode("㔕"); }
			else if (entity == StringDecoder.Decode("ᒏᒌᒡᒜᒟᒝᒤ")) { result = StringDecoder.Decode("㔕"); }
			else { result = entity; }

			//nothing matched exactly, so try again ignoring case
			if (result == entity) { result = ReplaceEntityIgnoreCase(entity); }
			// At this point the value is either a table replacement or the fallback's result. When
			// neither table matched, it is the trimmed entity, so unknown entities pass through
			// unchanged apart from trimming.
			return result;
		}

		/// <summary>
		/// Called only when the exact table left the entity unchanged. It repeats the lookup
		/// against a similar table, comparing the lowercased text in most branches, and returns the
		/// entity itself when nothing matches.
		/// </summary>
		private static string ReplaceEntityIgnoreCase(string entity)
		{
			// ToLower with CurrentCulture follows the running culture's casing rules, so how an
			// uppercase letter lowers, and therefore which key matches, can differ from one
			// culture setting to another.
			string lower = entity.ToLower(CultureInfo.CurrentCulture);
			// Starting from the unchanged entity means a miss returns exactly what ReplaceEntity
			// passed in, and ReplaceEntity's caller sees no difference.
			string result = entity;

			// Same first-match-wins structure as the exact table. The trailing else resets the
			// result to the entity, so only a matching key changes the value.
			if (lower == StringDecoder.Decode("ᒏᓚᓞᓘᓝᒤ")) { result = StringDecoder.Decode("ᒋ"); }
			else if (lower == StringDecoder.Decode("ᒏᓊᓖᓙᒤ")) { result = StringDecoder.Decode("ᒏ"); }
			else if (lower == StringDecoder.Decode("ᒏᓏᓛᓊᓜᓕᒤ")) { result = StringDecoder.Decode("ᒘ"); }
			else if (lower == StringDecoder.Decode("ᒏᓕᓝᒤ")) { result = StringDecoder.Decode("ᒥ"); }
			else if (lower == StringDecoder.Decode("ᒏᓐᓝᒤ")) { result = StringDecoder.Decode("ᒧ"); }
			else if (lower == StringDecoder.Decode("ᒏᓕᓜᓚᓞᓘᒤ")) { result = StringDecoder.Decode("㒁"); }
			else if (lower == StringDecoder.Decode("ᒏᓛᓜᓚᓞᓘᒤ")) { result = StringDecoder.Decode("㒂"); }
			else if (lower == StringDecoder.Decode("ᒏᓜᓋᓚᓞᓘᒤ")) { result = StringDecoder.Decode(""); }
			else if (lower == StringDecoder.Decode("ᒏᓕᓍᓚᓞᓘᒤ")) { result = StringDecoder.Decode("㒅"); }
			else if (lower == StringDecoder.Decode("ᒏᓛᓍᓚᓞᓘᒤ")) { result = StringDecoder.Decode("㒆"); }
			else if (lower == StringDecoder.Decode("ᒏᓋᓍᓚᓞᓘᒤ")) { result = StringDecoder.Decode("㒇"); }
			else if (lower == StringDecoder.Decode("ᒏᓍᓊᓐᓐᓎᓛᒤ")) { result = StringDecoder.Decode("㒉"); }
			else if (lower == StringDecoder.Decode("ᒏᓙᓎᓛᓖᓒᓕᒤ")) { result = StringDecoder.Decode("㒙"); }
			else if (lower == StringDecoder.Decode("ᒏᓕᓜᓊᓚᓞᓘᒤ")) { result = StringDecoder.Decode("㒢"); }
			else if (lower == StringDecoder.Decode("ᒏᓛᓜᓊᓚᓞᓘᒤ")) { result = StringDecoder.Decode("㒣"); }
			else if (entity == StringDecoder.Decode("ᒏᓜᓙᓊᓍᓎᓜᒤ")) { result = StringDecoder.Decode("㫉"); }
			else if (entity == StringDecoder.Decode("ᒏᓌᓕᓞᓋᓜᒤ")) { result = StringDecoder.Decode("㫌"); }
			else if (entity == StringDecoder.Decode("ᒏᓑᓎᓊᓛᓝᓜᒤ")) { result = StringDecoder.Decode("㫎"); }
			else if (entity == StringDecoder.Decode("ᒏᓍᓒᓊᓖᓜᒤ")) { result = StringDecoder.Decode("㫏"); }
			else if (entity == StringDecoder.Decode("ᒏᓘᓕᓒᓗᓎᒤ")) { result = StringDecoder.Decode("㒧"); }
			else if (entity == StringDecoder.Decode("ᒏᓕᓊᓛᓛᒤ")) { result = StringDecoder.Decode("㗹"); }
			else if (entity == StringDecoder.Decode("ᒏᓞᓊᓛᓛᒤ")) { result = StringDecoder.Decode("㗺"); }
			else if (entity == StringDecoder.Decode("ᒏᓛᓊᓛᓛᒤ")) { result = StringDecoder.Decode("㗻"); }
			else if (entity == StringDecoder.Decode("ᒏᓍᓊᓛᓛᒤ")) { result = StringDecoder.Decode("㗼"); }
			else if (lower == StringDecoder.Decode("ᒏᓝᓛᓊᓍᓎᒤ")) { result = StringDecoder.Decode("㖋"); }
			else if (lower == StringDecoder.Decode("ᒏᓗᓍᓊᓜᓑᒤ")) { result = StringDecoder.Decode("㑼"); }
			else if (lower == StringDecoder.Decode("ᒏᒌᒚᒞᒙᒤ")) { result = StringDecoder.Decode("㑼"); }
			else if (lower == StringDecoder.Decode("ᒏᓖᓍᓊᓜᓑᒤ")) { result = StringDecoder.Decode("㑽"); }
			else if (lower == StringDecoder.Decode("ᒏᒌᒚᒞᒚᒤ")) { result = StringDecoder.Decode("㑽"); }
			else if (lower == StringDecoder.Decode("ᒏᓗᓋᓜᓙᒤ")) { result = StringDecoder.Decode("ᒉ"); }
			else if (lower == StringDecoder.Decode("ᒏᒌᒚᒟᒙᒤ")) { result = StringDecoder.Decode("ᒉ"); }
			else if (lower == StringDecoder.Decode("ᒏᓒᓎᓡᓌᓕᒤ")) { result = StringDecoder.Decode("ᔊ"); }
			else if (lower == StringDecoder.Decode("ᒏᒌᒚᒟᒚᒤ")) { result = StringDecoder.Decode("ᔊ"); }
			else if (lower == StringDecoder.Decode("ᒏᓌᓎᓗᓝᒤ")) { result = StringDecoder.Decode("ᔋ"); }
			else if (lower == StringDecoder.Decode("ᒏᒌᒚᒟᒛᒤ")) { result = StringDecoder.Decode("ᔋ"); }
			else if (lower == StringDecoder.Decode("ᒏᓙᓘᓞᓗᓍᒤ")) { result = StringDecoder.Decode("ᔌ"); }
			else if (lower == StringDecoder.Decode("ᒏᒌᒚᒟᒜᒤ")) { result = StringDecoder.Decode("ᔌ"); }
			else if (lower == StringDecoder.Decode("ᒏᓌᓞᓛᓛᓎᓗᒤ")) { result = StringDecoder.Decode("ᔍ"); }
			else if (lower == StringDecoder.Decode("ᒏᒌᒚᒟᒝᒤ")) { result = StringDecoder.Decode("ᔍ"); }
			else if (lower == StringDecoder.Decode("ᒏᓢᓎᓗᒤ")) { result = StringDecoder.Decode("ᔎ"); }
			else if (lower == StringDecoder.Decode("ᒏᒌᒚᒟᒞᒤ")) { result = StringDecoder.Decode("ᔎ"); }
			else if (lower == StringDecoder.Decode("ᒏᓋᓛᓟᓋᓊᓛᒤ")) { result = StringDecoder.Decode("ᔏ"); }
			else if (lower == StringDecoder.Decode("ᒏᓋᓛᓔᓋᓊᓛᒤ")) { result = StringDecoder.Decode("ᔏ"); }
			else if (lower == StringDecoder.Decode("ᒏᒌᒚᒟᒟ")) { result = StringDecoder.Decode("ᔏ"); }
			else if (lower == StringDecoder.Decode("ᒏᓜᓎᓌᓝᒤ")) { result = StringDecoder.Decode("ᔐ"); }
			else if (lower == StringDecoder.Decode("ᒏᒌᒚᒟᒠᒤ")) { result = StringDecoder.Decode("ᔐ"); }
			else if (lower == StringDecoder.Decode("ᒏᓞᓖᓕᒤ")) { result = StringDecoder.Decode("ᔑ"); }
			else if (lower == StringDecoder.Decode("ᒏᓍᓒᓎᒤ")) { result = StringDecoder.Decode("ᔑ"); }
			else if (lower == StringDecoder.Decode("ᒏᒌᒚᒟᒡᒤ")) { result = StringDecoder.Decode("ᔑ"); }
			else if (lower == StringDecoder.Decode("ᒏᓌᓘᓙᓢᒤ")) { result = StringDecoder.Decode("ᔒ"); }
			else if (lower == StringDecoder.Decode("ᒏᒌᒚᒟᒢᒤ")) { result = StringDecoder.Decode("ᔒ"); }
			else if (lower == StringDecoder.Decode("ᒏᓘᓛᓍᓏᒤ")) { result = StringDecoder.Decode("ᔓ"); }
			else if (lower == StringDecoder.Decode("ᒏᒌᒚᒠᒙᒤ")) { result = StringDecoder.Decode("ᔓ"); }
			else if (lower == StringDecoder.Decode("ᒏᓕᓊᓚᓞᓘᒤ")) { result = StringDecoder.Decode("ᔔ"); }
			else if (lower == StringDecoder.Decode("ᒏᒌᒚᒠᒚᒤ")) { result = StringDecoder.Decode("ᔔ"); }
			else if (lower == StringDecoder.Decode("ᒏᓗᓘᓝᒤ")) { result = StringDecoder.Decode("ᔕ"); }
			else if (lower == StringDecoder.Decode("ᒏᒌᒚᒠᒛᒤ")) { result = StringDecoder.Decode("ᔕ"); }
			else if (lower == StringDecoder.Decode("ᒏᓜᓑᓢᒤ")) { result = StringDecoder.Decode("ᔖ"); }
			else if (lower == StringDecoder.Decode("ᒏᒌᒚᒠᒜᒤ")) { result = StringDecoder.Decode("ᔖ"); }
			else if (lower == StringDecoder.Decode("ᒏᓛᓎᓐᒤ")) { result = StringDecoder.Decode("ᔗ"); }
			else if (lower == StringDecoder.Decode("ᒏᒌᒚᒠᒝᒤ")) { result = StringDecoder.Decode("ᔗ"); }
			else if (lower == StringDecoder.Decode("ᒏᓖᓊᓌᓛᒤ")) { result = StringDecoder.Decode("ᒏᓑᓒᓋᓊᓛᒤ"); }
			else if (lower == StringDecoder.Decode("ᒏᓑᓒᓋᓊᓛᒤ")) { result = StringDecoder.Decode("ᒏᓑᓒᓋᓊᓛᒤ"); }
			else if (lower == StringDecoder.Decode("ᒏᒌᒚᒠᒞᒤ")) { result = StringDecoder.Decode("ᒏᓑᓒᓋᓊᓛᒤ"); }
			else if (lower == StringDecoder.Decode("ᒏᓍᓎᓐᒤ")) { result = StringDecoder.Decode("ᔙ"); }
			else if (lower == StringDecoder.Decode("ᒏᒌᒚᒠᒟᒤ")) { result = StringDecoder.Decode("ᔙ"); }
			else if (lower == StringDecoder.Decode("ᒏᓙᓕᓞᓜᓖᓗᒤ")) { result = StringDecoder.Decode("ᔚ"); }
			else if (lower == StringDecoder.Decode("ᒏᒌᒚᒠᒠᒤ")) { result = StringDecoder.Decode("ᔚ"); }
			else if (lower == StringDecoder.Decode("ᒏᓜᓞᓙᒛᒤ")) { result = StringDecoder.Decode("ᔛ"); }
			else if (lower == StringDecoder.Decode("ᒏᒌᒚᒠᒡᒤ")) { result = StringDecoder.Decode("ᔛ"); }
			else if (lower == StringDecoder.Decode("ᒏᓜᓞᓙᒜᒤ")) { result = StringDecoder.Decode("ᔜ"); }
			else if (lower == StringDecoder.Decode("ᒏᒌᒚᒠᒢᒤ")) { result = StringDecoder.Decode("ᔜ"); }
			else if (lower == StringDecoder.Decode("ᒏᓊᓌᓞᓝᓎᒤ")) { result = StringDecoder.Decode("ᔝ"); }
			else if (lower == StringDecoder.Decode("ᒏᒌᒚᒡᒙᒤ")) { result = StringDecoder.Decode("ᔝ"); }
			else if (lower == StringDecoder.Decode("ᒏᓖᓒᓌᓛᓘᒤ")) { result = StringDecoder.Decode("ᔞ"); }
			else if (lower == StringDecoder.Decode("ᒏᒌᒚᒡᒚᒤ")) { result = StringDecoder.Decode("ᔞ"); }
			else if (lower == StringDecoder.Decode("ᒏᓙᓊᓛᓊᒤ")) { result = StringDecoder.Decode("ᔟ"); }
			else if (lower == StringDecoder.Decode("ᒏᒌᒚᒡᒛᒤ")) { result = StringDecoder.Decode("ᔟ"); }
			else if (lower == StringDecoder.Decode("ᒏᓖᓒᓍᓍᓘᓝᒤ")) { result = StringDecoder.Decode("ᔠ"); }
			else if (lower == StringDecoder.Decode("ᒏᒌᒚᒡᒜᒤ")) { result = StringDecoder.Decode("ᔠ"); }
			else if (lower == StringDecoder.Decode("ᒏᓌᓎᓍᓒᓕᒤ")) { result = StringDecoder.Decode("ᔡ"); }
			else if (lower == StringDecoder.Decode("ᒏᒌᒚᒡᒝᒤ")) { result = StringDecoder.Decode("ᔡ"); }
			else if (lower == StringDecoder.Decode("ᒏᓜᓞᓙᒚᒤ")) { result = StringDecoder.Decode("ᔢ"); }
			else if (lower == StringDecoder.Decode("ᒏᒌᒚᒡᒞᒤ")) { result = StringDecoder.Decode("ᔢ"); }
			else if (lower == StringDecoder.Decode("ᒏᓘᓛᓍᓖᒤ")) { result = StringDecoder.Decode("ᔣ"); }
			else if (lower == StringDecoder.Decode("ᒏᒌᒚᒡᒟᒤ")) { result = StringDecoder.Decode("ᔣ"); }
			else if (lower == StringDecoder.Decode("ᒏᓛᓊᓚᓞᓘᒤ")) { result = StringDecoder.Decode("ᔤ"); }
			else if (lower == StringDecoder.Decode("ᒏᒌᒚᒡᒠᒤ")) { result = StringDecoder.Decode("ᔤ"); }
			else if (lower == StringDecoder.Decode("ᒏᓏᓛᓊᓌᒚᒝᒤ")) { result = StringDecoder.Decode("ᔥ"); }
			else if (lower == StringDecoder.Decode("ᒏᒌᒚᒡᒡᒤ")) { result = StringDecoder.Decode("ᔥ"); }
			else if (lower == StringDecoder.Decode("ᒏᓏᓛᓊᓌᒚᒛᒤ")) { result = StringDecoder.Decode("ᔦ"); }
			else if (lower == StringDecoder.Decode("ᒏᒌᒚᒡᒢᒤ")) { result = StringDecoder.Decode("ᔦ"); }
			else if (lower == StringDecoder.Decode("ᒏᓏᓛᓊᓌᒜᒝᒤ")) { result = StringDecoder.Decode("ᔧ"); }
			else if (lower == StringDecoder.Decode("ᒏᒌᒚᒢᒙᒤ")) { result = StringDecoder.Decode("ᔧ"); }
			else if (lower == StringDecoder.Decode("ᒏᓒᓚᓞᓎᓜᓝᒤ")) { result = StringDecoder.Decode("ᔨ"); }
			else if (lower == StringDecoder.Decode("ᒏᒌᒚᒢᒚᒤ")) { result = StringDecoder.Decode("ᔨ"); }
			else if (lower == StringDecoder.Decode("ᒏᓊᓐᓛᓊᓟᓎᒤ")) { result = StringDecoder.Decode("ᔩ"); }
			else if (lower == StringDecoder.Decode("ᒏᒌᒚᒢᒛᒤ")) { result = StringDecoder.Decode("ᔩ"); }
			else if (lower == StringDecoder.Decode("ᒏᓊᓊᓌᓞᓝᓎᒤ")) { result = StringDecoder.Decode("ᔪ"); }
			else if (lower == StringDecoder.Decode("ᒏᒌᒚᒢᒜᒤ")) { result = StringDecoder.Decode("ᔪ"); }
			else if (lower == StringDecoder.Decode("ᒏᓊᓌᓒᓛᓌᒤ")) { result = StringDecoder.Decode("ᔫ"); }
			else if (lower == StringDecoder.Decode("ᒏᒌᒚᒢᒝᒤ")) { result = StringDecoder.Decode("ᔫ"); }
			else if (lower == StringDecoder.Decode("ᓊᓝᓒᓕᓍᓎᒤ")) { result = StringDecoder.Decode("ᔬ"); }
			else if (lower == StringDecoder.Decode("ᒏᒌᒚᒢᒞᒤ")) { result = StringDecoder.Decode("ᔬ"); }
			else if (lower == StringDecoder.Decode("ᒏᓊᓞᓖᓕᒤ")) { result = StringDecoder.Decode("ᔭ"); }
			else if (lower == StringDecoder.Decode("ᒏᒌᒚᒢᒟᒤ")) { result = StringDecoder.Decode("ᔭ"); }
			else if (lower == StringDecoder.Decode("ᒏᓊᓛᓒᓗᓐᒤ")) { result = StringDecoder.Decode("ᔮ"); }
			else if (lower == StringDecoder.Decode("ᒏᒌᒚᒢᒠᒤ")) { result = StringDecoder.Decode("ᔮ"); }
			else if (lower == StringDecoder.Decode("ᒏᓊᓎᓕᓒᓐᒤ")) { result = StringDecoder.Decode("ᔯ"); }
			else if (lower == StringDecoder.Decode("ᒏᒌᒚᒢᒡᒤ")) { result = StringDecoder.Decode("ᔯ"); }
			else if (lower == StringDecoder.Decode("ᒏᓌᓌᓎᓍᓒᓕᒤ")) { result = StringDecoder.Decode("ᔰ"); }
			else if (lower == StringDecoder.Decode("ᒏᒌᒚᒢᒢᒤ")) { result = StringDecoder.Decode("ᔰ"); }
			else if (lower == StringDecoder.Decode("ᒏᓎᓐᓛᓊᓟᓎᒤ")) { result = StringDecoder.Decode("ᔱ"); }
			else if (lower == StringDecoder.Decode("ᒏᒌᒛᒙᒙᒤ")) { result = StringDecoder.Decode("ᔱ"); }
			else if (lower == StringDecoder.Decode("ᒏᓎᓊᓌᓞᓝᓎᒤ")) { result = StringDecoder.Decode("ᔲ"); }
			else if (lower == StringDecoder.Decode("ᒏᒌᒛᒙᒚᒤ")) { result = StringDecoder.Decode("ᔲ"); }
			else if (lower == StringDecoder.Decode("ᒏᓎᓌᓒᓛᓌᒤ")) { result = StringDecoder.Decode("ᔳ"); }
			else if (lower == StringDecoder.Decode("ᒏᒌᒛᒙᒛᒤ")) { result = StringDecoder.Decode("ᔳ"); }
			else if (lower == StringDecoder.Decode("ᒏᓎᓞᓖᓕᒤ")) { result = StringDecoder.Decode("ᔴ"); }
			else if (lower == StringDecoder.Decode("ᒏᒌᒛᒙᒜᒤ")) { result = StringDecoder.Decode("ᔴ"); }
			else if (lower == StringDecoder.Decode("ᒏᓒᓐᓛᓊᓟᓎᒤ")) { result = StringDecoder.Decode("ᔵ"); }
			else if (lower == StringDecoder.Decode("ᒏᒌᒛᒙᒝᒤ")) { result = StringDecoder.Decode("ᔵ"); }
			else if (lower == StringDecoder.Decode("ᒏᓒᓊᓌᓞᓝᓎᒤ")) { result = StringDecoder.Decode("ᔶ"); }
			else if (lower == StringDecoder.Decode("ᒏᒌᒛᒙᒞᒤ")) { result = StringDecoder.Decode("ᔶ"); }
			else if (lower == StringDecoder.Decode("ᒏᓒᓌᓒᓛᓌᒤ")) { result = StringDecoder.Decode("ᔷ"); }
			else if (lower == StringDecoder.Decode("ᒏᒌᒛᒙᒟᒤ")) { result = StringDecoder.Decode("ᔷ"); }
			else if (lower == StringDecoder.Decode("ᒏᓒᓞᓖᓕᒤ")) { result = StringDecoder.Decode("ᔸ"); }
			else if (lower == StringDecoder.Decode("ᒏᒌᒛᒙᒠᒤ")) { result = StringDecoder.Decode("ᔸ"); }
			else if (lower == StringDecoder.Decode("ᒏᓎᓝᓑᒤ")) { result = StringDecoder.Decode("ᔹ"); }
			else if (lower == StringDecoder.Decode("ᒏᒌᒛᒙᒡᒤ")) { result = StringDecoder.Decode("ᔹ"); }
			else if (lower == StringDecoder.Decode("ᒏᓗᓝᓒᓕᓍᓎᒤ")) { result = StringDecoder.Decode("ᔺ"); }
			else if (lower == StringDecoder.Decode("ᒏᒌᒛᒙᒢᒤ")) { result = StringDecoder.Decode("ᔺ"); }
			else if (lower == StringDecoder.Decode("ᒏᓘᓐᓛᓊᓟᓎᒤ")) { result = StringDecoder.Decode("ᔻ"); }
			else if (lower == StringDecoder.Decode("ᒏᒌᒛᒚᒙᒤ")) { result = StringDecoder.Decode("ᔻ"); }
			else if (lower == StringDecoder.Decode("ᒏᓘᓊᓌᓞᓝᓎᒤ")) { result = StringDecoder.Decode("ᔼ"); }
			else if (lower == StringDecoder.Decode("ᒏᒌᒛᒚᒚᒤ")) { result = StringDecoder.Decode("ᔼ"); }
			else if (lower == StringDecoder.Decode("ᒏᓘᓌᓒᓛᓌᒤ")) { result = StringDecoder.Decode("ᔽ"); }
			else if (lower == StringDecoder.Decode("ᒏᒌᒛᒚᒛᒤ")) { result = StringDecoder.Decode("ᔽ"); }
			else if (lower == StringDecoder.Decode("ᒏᓘᓝᓒᓕᓍᓎᒤ")) { result = StringDecoder.Decode("ᔾ"); }
			else if (lower == StringDecoder.Decode("ᒏᒌᒛᒚᒜᒤ")) { result = StringDecoder.Decode("ᔾ"); }
			else if (lower == StringDecoder.Decode("ᒏᓘᓞᓖᓕᒤ")) { result = StringDecoder.Decode("ᔿ"); }
			else if (lower == StringDecoder.Decode("ᒏᒌᒛᒚᒝᒤ")) { result = StringDecoder.Decode("ᔿ"); }
			else if (lower == StringDecoder.Decode("ᒏᓝᓒᓖᓎᓜᒤ")) { result = StringDecoder.Decode("ᕀ"); }
			else if (lower == StringDecoder.Decode("ᒏᒌᒛᒚᒞᒤ")) { result = StringDecoder.Decode("ᕀ"); }
			else if (lower == StringDecoder.Decode("ᒏᓘᓜᓕᓊᓜᓑᒤ")) { result = StringDecoder.Decode("ᕁ"); }
			else if (lower == StringDecoder.Decode("ᒏᒌᒛᒚᒟᒤ")) { result = StringDecoder.Decode("ᕁ"); }
			else if (lower == StringDecoder.Decode("ᒏᓞᓐᓛᓊᓟᓎᒤ")) { result = StringDecoder.Decode("ᕂ"); }
			else if (lower == StringDecoder.Decode("ᒏᒌᒛᒚᒠᒤ")) { result = StringDecoder.Decode("ᕂ"); }
			else if (lower == StringDecoder.Decode("ᒏᓞᓊᓌᓞᓝᓎᒤ")) { result = StringDecoder.Decode("ᕃ"); }
			else if (lower == StringDecoder.Decode("ᒏᒌᒛᒚᒡᒤ")) { result = StringDecoder.Decode("ᕃ"); }
			else if (lower == StringDecoder.Decode("ᒏᓞᓌᓒᓛᓌᒤ")) { result = StringDecoder.Decode("ᕄ"); }
			else if (lower == StringDecoder.Decode("ᒏᒌᒛᒚᒢᒤ")) { result = StringDecoder.Decode("ᕄ"); }
			else if (lower == StringDecoder.Decode("ᒏᓞᓞᓖᓕᒤ")) { result = StringDecoder.Decode("ᕅ"); }
			else if (lower == StringDecoder.Decode("ᒏᒌᒛᒛᒙᒤ")) { result = StringDecoder.Decode("ᕅ"); }
			else if (lower == StringDecoder.Decode("ᒏᓢᓊᓌᓞᓝᓎᒤ")) { result = StringDecoder.Decode("ᕆ"); }
			else if (lower == StringDecoder.Decode("ᒏᒌᒛᒛᒚᒤ")) { result = StringDecoder.Decode("ᕆ"); }
			else if (lower == StringDecoder.Decode("ᒏᓝᓑᓘᓛᓗᒤ")) { result = StringDecoder.Decode("ᕇ"); }
			else if (lower == StringDecoder.Decode("ᒏᒌᒛᒛᒛᒤ")) { result = StringDecoder.Decode("ᕇ"); }
			else if (lower == StringDecoder.Decode("ᒏᓜᓣᓕᓒᓐᒤ")) { result = StringDecoder.Decode("ᕈ"); }
			else if (lower == StringDecoder.Decode("ᒏᒌᒛᒛᒜᒤ")) { result = StringDecoder.Decode("ᕈ"); }
			else if (lower == StringDecoder.Decode("ᒏᓍᓒᓟᓒᓍᓎᒤ")) { result = StringDecoder.Decode("ᕠ"); }
			else if (lower == StringDecoder.Decode("ᒏᒌᒛᒝᒠᒤ")) { result = StringDecoder.Decode("ᕠ"); }
			else if (lower == StringDecoder.Decode("ᒏᓢᓞᓖᓕᒤ")) { result = StringDecoder.Decode("ᕨ"); }
			else if (lower == StringDecoder.Decode("ᒏᒌᒛᒞᒞᒤ")) { result = StringDecoder.Decode("ᕨ"); }
			else if (lower == StringDecoder.Decode("ᒏᓎᓞᓛᓘᒤ")) { result = StringDecoder.Decode("㔕"); }
			else if (lower == StringDecoder.Decode("ᒏᒌᒡᒜᒟᒝᒤ")) { result = StringDecoder.Decode("㔕"); }
			else { result = entity; }

			// Returns a table replacement or the trimmed entity, and ReplaceEntity returns this
			// value as it is.
			return result;
		}
	}
}
