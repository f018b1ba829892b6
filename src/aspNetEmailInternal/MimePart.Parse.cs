namespace aspNetEmailInternal
{
	using System;
	using System.Collections;

	internal partial class MimePart
	{
		/// <summary>
		/// Reads the headers, then either the child parts of a multipart or the still encoded
		/// content, up to the boundary of an enclosing part or the end of input. Leaf parts are
		/// added to mimeParts, when it is given.
		/// </summary>
		private void Parse(MimeReader reader, ArrayList mimeParts)
		{
			string line;
			ArrayList lines = new ArrayList();
			headers = new ArrayList();
			encoding = reader.Encoding;

			while ((line = reader.ReadLine()) != null && line.Length > 0 && !reader.IsBoundary(line))
			{
				// A folded header goes on in lines that start with a space or a tab.
				string next;
				while ((next = reader.PeekLine()) != null && next.Length > 0 && (next[0] == ' ' || next[0] == '\t'))
				{
					line += reader.ReadLine();
				}

				HeaderField header = new HeaderField(line);
				headers.Add(header);
				ApplyHeader(header);
			}

			DecodeUtf7Headers();

			if (line != null && line.Length > 0)
			{
				reader.PushBack(line);
			}

			if (IsMultipart())
			{
				// The parameter name is the writer's parameter text without its "=" and quote.
				string boundary = FindHeader(StringDecoder.Decode("ᓌᓘᓗᓝᓎᓗᓝᒖᓝᓢᓙᓎ")).Parameters[StringDecoder.Decode("ᓋᓘᓞᓗᓍᓊᓛᓢᒦᒋ").TrimEnd('=', '"')];
				string open = StringDecoder.Decode("ᒖᒖ") + boundary;
				reader.PushBoundary(boundary);

				while ((line = reader.ReadLine()) != null && !reader.IsBoundary(line))
				{
					lines.Add(line);
				}
				preamble = String.Join("\r\n", (string[])lines.ToArray(typeof(string)));

				while (line != null && line.TrimEnd() == open)
				{
					MimePart part = new MimePart(reader, mimeParts, this);
					if (mimeParts != null && !part.IsMultipart())
					{
						mimeParts.Add(part);
					}
					line = reader.ReadLine();
				}

				// Whatever follows the closing boundary is skipped up to an enclosing boundary.
				reader.PopBoundary();
				while (line != null && !reader.IsBoundary(line))
				{
					line = reader.ReadLine();
				}
			}
			else
			{
				while ((line = reader.ReadLine()) != null && !reader.IsBoundary(line))
				{
					lines.Add(line);
				}
				content = String.Join("\r\n", (string[])lines.ToArray(typeof(string)));
				rawData = TextEncoding.GetBytes(content);
			}

			reader.PushBack(line);
		}

		private bool IsMultipart()
		{
			return contentType.ToLower(System.Globalization.CultureInfo.CurrentCulture).StartsWith(StringDecoder.Decode("ᓖᓞᓕᓝᓒᓙᓊᓛᓝ"));
		}
	}
}
