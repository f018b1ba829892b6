using System;
using System.Collections;
using System.IO;
using System.Text;

namespace aspNetEmailInternal
{
	/// <summary>
	/// Reads a raw message line by line for the MIME parser.
	/// </summary>
	internal class MimeReader
	{
		private TextReader reader;
		private Encoding encoding;
		private string pushedLine;
		private ArrayList boundaries = new ArrayList();

		internal MimeReader(string text, Encoding encoding)
		{
			this.reader = new StringReader(text);
			this.encoding = encoding;
		}

		internal MimeReader(byte[] data, Encoding encoding) : this(new MemoryStream(data), encoding)
		{
		}

		/// <summary>
		/// The stream is never closed here; its owner closes it.
		/// </summary>
		internal MimeReader(Stream stream, Encoding encoding)
		{
			this.reader = new StreamReader(stream, encoding);
			this.encoding = encoding;
		}

		internal Encoding Encoding
		{
			get { return encoding; }
		}

		/// <summary>
		/// Returns the next line without its line break, or null at the end.
		/// </summary>
		internal string ReadLine()
		{
			string line = PeekLine();
			pushedLine = null;
			return line;
		}

		internal string PeekLine()
		{
			if (pushedLine == null)
			{
				pushedLine = reader.ReadLine();
			}
			return pushedLine;
		}

		internal void PushBack(string line)
		{
			pushedLine = line;
		}

		internal void PushBoundary(string boundary)
		{
			boundaries.Add(StringDecoder.Decode("ᒖᒖ") + boundary);
		}

		internal void PopBoundary()
		{
			boundaries.RemoveAt(boundaries.Count - 1);
		}

		/// <summary>
		/// True when the line opens or closes a part of any active multipart, the innermost
		/// included.
		/// </summary>
		internal bool IsBoundary(string line)
		{
			line = line.TrimEnd();
			foreach (string boundary in boundaries)
			{
				if (line == boundary || line == boundary + StringDecoder.Decode("ᒖᒖ"))
				{
					return true;
				}
			}
			return false;
		}
	}
}
