using System;
using System.IO;
using System.Text;
using System.Data;
using aspNetEmailInternal;

namespace aspNetEmail {
  
  /// <summary>
  /// Turns a separated text file into a DataTable whose first line gives the column names and whose
  /// columns are all strings.
  /// </summary>
  public class CsvUtility {

    public Char Separator {
      get { return this.separator; }
      set { this.separator = value; }
    }
    private Char separator = ',';

    ///<summary>Read in a CSV file from the given filename and return a DataTable with its
    /// contents.
    ///</summary>
    ///<param name="filename">Filename of CSV file to read from</param>
    ///<remarks>If the filename passed in is empty/null, empty / null, or if the file does not
    /// exist, the method will throw an exception.
    ///</remarks>
    public DataTable ReadFile(String filename) {
      return this.ReadFile(filename, Encoding.UTF8);
    }

    ///<summary>Read in a CSV file from the given filename and return a DataTable with its
    /// contents using the specified encoding.
    ///</summary>
    ///<param name="filename">Filename of CSV file to read from</param>
    ///<param name="encoding">Encoding used to open the CSV file</param>
    ///<remarks>
    ///If the filename passed in is empty/null, empty / null, or if the file does not
    /// exist, the method will throw an exception.
    ///</remarks>
    public DataTable ReadFile(String filename,
      Encoding encoding) {
      if (filename == null || filename.Trim().Length == 0) {
        throw new ArgumentNullException(StringDecoder.Decode("ᓏᓒᓕᓎᓗᓊᓖᓎ"), StringDecoder.Decode("ᓏᓒᓕᓎᓗᓊᓖᓎᒉᓌᓊᓗᓗᓘᓝᒉᓋᓎᒉᓗᓞᓕᓕᒉᓘᓛᒉᓊᒉᓣᓎᓛᓘᒉᓕᓎᓗᓐᓝᓑᒉᓜᓝᓛᓒᓗᓐᒗ"));
      }
      if (!File.Exists(filename)) {
        throw new FileNotFoundException(StringDecoder.Decode("ᒾᓗᓊᓋᓕᓎᒉᓝᓘᒉᓕᓘᓌᓊᓝᓎᒉᓏᓒᓕᓎᒉᓄ") +
          filename + StringDecoder.Decode("ᓆ"), filename);
      }
      if (encoding == null) {
        encoding = Encoding.UTF8;
      }

      // The reader is closed at the end of the method, whether or not parsing succeeds.
      StreamReader sr = new StreamReader(filename, encoding);
      try {

      // Used to read in the CSV lines.
      String l = sr.ReadLine();
      String[] actualData;
      
      // Initialize our DataTable and set the columns
      actualData = this.ParseLine(l);
      // An empty file gives a null header and a table with no columns; a blank first line also
      // gives no columns.
      DataTable csvData = CreateTable(actualData, filename);
      
      // Each later line becomes one row, blank lines included as rows with no values.
      while ((l = sr.ReadLine()) != null) {
        actualData = this.ParseLine(l);
        DataRow r = csvData.NewRow();

        for (Int32 i = 0; i < actualData.Length; i++) {
          String d = actualData[i];
          // Fields beyond the header's column count are dropped; missing trailing fields stay
          // DBNull.
          if (i < csvData.Columns.Count) {
            r[i] = d;
          }
        }
        csvData.Rows.Add(r);
      }

      return csvData;
      } finally {
        sr.Close();
      }
    }

    ///<summary>Given a filename, this static method will open the file and parse its contents and return
    /// a DataTable with its contents
    ///</summary>
    ///<param name="filename">CSV file to parse</param>
    public static DataTable ParseFile(String filename) {
      return ParseFile(filename, null);
    }

    ///<summary>Given a filename and encoding, this static method will open the file and parse its contents and return
    /// a DataTable with its contents
    ///</summary>
    ///<param name="filename">CSV file to parse</param>
    ///<param name="encoding">Encoding used to open the CSV file</param>
    public static DataTable ParseFile(String filename, Encoding encoding) {
      CsvUtility c = new CsvUtility();
      return c.ReadFile(filename, encoding);
    }

    /// <summary>
    /// Returns null for null input and an empty array for a blank line, so callers can tell end of
    /// file from an empty line.
    /// </summary>
    private String[] ParseLine(String line) {
      if (line == null) {
        return null;
      }

      String[] retVal = new String[0];
      if (line.Trim().Length == 0) {
        return retVal;
      }

      // The position starts one before the line because ReadField always reads from the character
      // after the current position, which is the separator just consumed.
      Int32 s = -1;
      System.Collections.ArrayList ar = new System.Collections.ArrayList();
      while (s < line.Length) {
        ar.Add(this.ReadField(line, ref s));
      }

      return (String[])ar.ToArray(typeof(String));
    }

    /// <summary>
    /// On return, curPos sits on the separator that ends the field, or at or past the line's end.
    /// For example, a,"b""c", yields a, then b"c, then an empty last field.
    /// </summary>
    private String ReadField(String line, ref Int32 curPos) {
      // A separator as the last character means one more empty field follows it.
      if (curPos == line.Length - 1) {
        curPos += 1;
        return "";
      }

      Int32 ns = curPos + 1;
      if (line[ns] == '"') {
        // A lone quote as the final character is returned as a literal quote.
        if (ns == line.Length - 1) {
          curPos = ns + 1;
          return "\"";
        }
        Int32 nf = FindClosingQuote(line, ns + 1);
        // Skips past the closing quote; any text between it and the next separator is not read
        // into this field.
        curPos = nf + 1;
        // Doubled quotes inside a quoted field collapse to one.
        return line.Substring(ns + 1, nf - ns - 1).Replace("\"\"", "\"");
      }
      else {
        Int32 nc = line.IndexOf(this.Separator, ns);
        if (nc == -1) {
          curPos = line.Length;
          return line.Substring(ns);
        }
        else {
          curPos = nc;
          return line.Substring(ns, nc - ns);
        }
      }
	  }

    /// <summary>
    /// Returns the index of the quote that closes the field, skipping doubled quotes; an unclosed
    /// field returns the line length, so the rest of the line becomes the field.
    /// </summary>
    private static Int32 FindClosingQuote(String line, Int32 ns) {
      Int32 nf = ns - 1;
      while((nf = nf + 1) < line.Length) {
        if (line[nf] == '"') {
          if ((nf < line.Length - 1) && (line[nf + 1] == '"')) {
            nf++;
          }
          else {
            return nf;
          }
        }
      }
      return nf;
    }

    private static DataTable CreateTable(String[] colNames, String p) {
      String fileName = Path.GetFileName(p);
      // A path with no file part still needs a non-empty table name.
      if (fileName.Length == 0) {
        fileName = StringDecoder.Decode("ᒭᓊᓝᓊᒽᓊᓋᓕᓎᒚ");
      }

      DataTable retVal = new DataTable(fileName);
      if (colNames == null) {
        return retVal;
      }

      // Duplicate or empty header names are passed to DataColumnCollection.Add unchanged.
      foreach (String n in colNames) {
        Type t = Type.GetType("System.String");
        DataColumn col = new DataColumn(n, t);
        retVal.Columns.Add(col);
      }

      return retVal;
    }
  }
}
