/*
 * Resolves MX records for a name by sending one hand-built DNS query over UDP and parsing the
 * reply, and finds name servers in the Windows registry. ResolveRecords is the entry point: it
 * creates a private instance, writes the header and question into the instance's 8192-byte buffer,
 * and calls Query, which sends the first length bytes to each server in turn until one replies.
 * The reply overwrites that same buffer, which ResolveRecords then parses in place. A name made
 * only of allowed characters with three dots is first rewritten with its segments reversed and a
 * fixed suffix appended. Progress goes to the EmailMessage log when one is given.
 */
using System;
using System.Collections;
using System.Net.Sockets;
using System.Net;
using System.Text;

namespace aspNetEmailInternal
{
  internal class DnsServerDefaults:IDisposable
  {

    #region Private Instance Variables
    /// <summary>
    /// Log target; when null, Log writes nothing.
    /// </summary>
    private aspNetEmail.EmailMessage message;
    private Socket socket;
    /// <summary>
    /// Holds the outgoing query in its first bytes and is then overwritten by the reply. Parsing
    /// reads it after Query returns, so building, sending and parsing must run in that order on one
    /// instance.
    /// </summary>
    private byte[] buffer = new byte[8192];
    /// <summary>
    /// Keyed by the 1-based answer index and cleared before each resolution.
    /// </summary>
    private SortedList answers = new SortedList();
    public static int Timeout = 30000;
    #endregion

    #region Constructor / Dispose
    private DnsServerDefaults()
    {

    }

    ~DnsServerDefaults()
    {
      Dispose();
    }
    #endregion

    #region Methods and Functions

    /// <summary>
    /// Tries servers in array order and stops at the first that completes a send and receive. Null
    /// entries are skipped without counting as attempts. Each failure's message is appended to
    /// errors, and the exception thrown at the end carries them all.
    /// </summary>
    private void SendQuery(string[] nameServers, int timeout, int length)
    {
      bool sent = false;
      Log(nameServers.Length.ToString() + StringDecoder.Decode("ᒉᓍᓗᓜᒉᓜᓎᓛᓟᓎᓛᒑᓜᒒᒉᓒᓗᒉᓝᓘᓝᓊᓕᒉᓠᓒᓕᓕᒉᓋᓎᒉᓚᓞᓎᓛᓒᓎᓍᒗ"));
      for(int i=0; i < nameServers.Length; i = i + 1)
      {
        Log(nameServers[i] + StringDecoder.Decode("ᒉᓠᓒᓕᓕᒉᓋᓎᒉᓞᓜᓎᓍᒉᓊᓜᒉᓊᒉᒭᒷᒼᒉᓜᓎᓛᓟᓎᓛᒗ"));
      }
      string errors = string.Empty;
      for(int index=0; index < nameServers.Length; index = index + 1)
      {
        string server = nameServers[index];
        if(server != null)
        {
          try
          {
            Log(StringDecoder.Decode("ᒬᓘᓗᓗᓎᓌᓝᓒᓗᓐᒉᓝᓘᒉᒭᒷᒼᒉᓜᓎᓛᓟᓎᓛᒣᒉ") + server);
            // A new socket is created per attempt. Connect on UDP only fixes the remote endpoint.
            // IPAddress.Parse throws on anything that is not an address literal, which lands in
            // the catch like a network failure.
            socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
            socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReceiveTimeout, timeout);
            socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.SendTimeout, timeout);
            socket.Connect(new IPEndPoint(IPAddress.Parse(server), 53));
            socket.Send(buffer, length, SocketFlags.None);
            // The reply is written from index 0 over the query. Bytes past received keep whatever
            // was there before.
            int received = socket.Receive(buffer, buffer.Length, SocketFlags.None);
            Log(received.ToString() + StringDecoder.Decode("ᒉᓋᓢᓝᓎᒑᓜᒒᒉᓛᓎᓌᓎᓒᓟᓎᓍᒉᓏᓛᓘᓖᒉᓝᓑᓎᒉᓜᓎᓛᓟᓎᓛᒗ"));
            if(received > 0)
            {
              StringBuilder dump = new StringBuilder();
              // For each received byte, appends its decimal value, then the character inside
              // delimiters when it is printable ASCII (32 to 126) or an empty delimiter pair
              // otherwise, then a separator.
              for(int position=0; position < received; position = position + 1)
              {
                byte value = buffer[position];
                dump.Append(value);
                if((value > 31) && (value < 127))
                {
                  dump.Append(StringDecoder.Decode("ᓄ") + (char) value + StringDecoder.Decode("ᓆ"));
                }
                else
                {
                  dump.Append(StringDecoder.Decode("ᓄᓆ"));
                }
                dump.Append(StringDecoder.Decode("ᒉ"));
              }
              Log(dump.ToString());
            }
            sent = true;
          }
          catch(Exception ex)
          {
            errors = errors + StringDecoder.Decode("ᒽᓑᓎᒉᓏᓘᓕᓕᓘᓠᓒᓗᓐᒉᓎᓡᓌᓎᓙᓝᓒᓘᓗᒉᓘᓌᓌᓞᓛᓛᓎᓍᒉᓊᓝᓝᓎᓖᓙᓝᓒᓗᓐᒉᓝᓘᒉᓌᓘᓗᓗᓎᓌᓝᒉᓝᓘᒉᒭᒷᒼᒉᒼᓎᓛᓟᓎᓛᒐ") + server + StringDecoder.Decode("ᒐᒗᒉᒑ") + ex.Message + StringDecoder.Decode("ᒒᒗᒉᒉ");
            // Moves on to the next server; the break below runs only after a successful exchange.
            continue;
          }
          break;
        }
      }
      if(!(sent))
      {
        throw new System.Exception(StringDecoder.Decode("ᒪᓗᒉᓎᓛᓛᓘᓛᒉᓘᓌᓌᓞᓛᓛᓎᓍᒉᓊᓝᓝᓎᓖᓙᓝᓒᓗᓐᒉᓝᓘᒉᓌᓘᓗᓗᓎᓌᓝᒉᓝᓘᒉᓝᓑᓎᒉᒭᒷᒼᒉᒼᓎᓛᓟᓎᓛᒑᓜᒒᒗᒉᒪᓍᓍᓒᓝᓒᓘᓗᓊᓕᒉᓎᓛᓛᓘᓛᒉᓒᓗᓏᓘᓛᓖᓊᓝᓒᓘᓗᒣᒉ") + errors);
      }
    }
    /// <summary>
    /// The returned array is freshly allocated; the reply itself stays in buffer, which is where
    /// ResolveRecords reads it.
    /// </summary>
    public byte[] Query(int length, int timeout, string[] nameServers)
    {
      byte[] result = new byte[8192];
      SendQuery(nameServers, timeout, length);
      CloseSocket();
      return result;
    }
    public void Dispose()
    {
      CloseSocket();
      GC.SuppressFinalize(this);
    }
    /// <summary>
    /// Shuts down and closes only a connected socket, swallows any exception, and always clears the
    /// field.
    /// </summary>
    private void CloseSocket()
    {
      try
      {
        if(socket.Connected)
        {
          socket.Shutdown(SocketShutdown.Both);
          socket.Close();
        }
      }
      catch
      {
      }
      socket = null;
    }
    /// <summary>
    /// Reads the owner name, the type, skips 6 bytes (2 for class, 4 for TTL), then reads the data
    /// length. position is moved past the data whether or not the record matches, so the next
    /// answer starts in the right place. Returns an empty string when name or type differ.
    /// </summary>
    private string ReadAnswer(byte[] data, ref int position, string name, ushort queryType)
    {
      string result = "";
      // 8192 matches the buffer size and is passed as the read bound.
      string answerName = DnsWireFormat.ReadDomainName(data, ref position, 8192);
      ushort answerType = DnsWireFormat.ReadUInt16Bounded(data, ref position);
      position = position + 6;
      int dataLength = DnsWireFormat.ReadUInt16Bounded(data, ref position);
      int dataStart = position;
      position = position + dataLength;
      if(((name == answerName) && (answerType == queryType)))
      {
        result = DnsRecordReader.ReadMxRecordData(data, dataStart, position);
      }
      return result;
    }
    /// <summary>
    /// True only when every character is in the allowed set and there are exactly three dots. An
    /// empty string has no dots and returns false, as does "1.2.3".
    /// </summary>
    private bool IsIPAddress(string address)
    {
      int dots = 0;
      string allowed = StringDecoder.Decode("ᒙᒚᒛᒜᒝᒞᒟᒠᒡᒢᒗ");
      bool result = true;
      for(int i=0; i < address.Length; i = i + 1)
      {
        if(allowed.IndexOf(address[i]) == -1)
        {
          result = false;
          break;
        }
        if(address[i] == '.')
        {
          dots = dots + 1;
        }
      }
      if(dots != 3)
      {
        result = false;
      }
      return result;
    }
    /// <summary>
    /// The separator is prefixed so the first segment also gets one. Each pass cuts the text from
    /// the last separator to the end and appends it, so segments come out last to first. A leading
    /// separator on the result is removed.
    /// </summary>
    private string ReverseAddress(string address)
    {
      string reversed = "";
      address = StringDecoder.Decode("ᒗ") + address;
      for(int position = address.LastIndexOf(StringDecoder.Decode("ᒗ")); position >= 0; position = address.LastIndexOf(StringDecoder.Decode("ᒗ")))
      {
        reversed = reversed + address.Substring(position, address.Length - position);
        address = address.Remove(position, address.Length - position);
      }
      if((reversed.Length > 0) && (reversed[0] == '.'))
      {
        reversed = reversed.Remove(0, 1);
      }
      return reversed;
    }
    private void Log(string text)
    {
      if((message != null))
      {
        message.WriteLineToLog(text);
      }
    }
    #endregion
    #region Support Routines
    /// <summary>
    /// Removes every occurrence of one string, then splits on either of two characters. Empty
    /// entries are kept.
    /// </summary>
    internal static string[] SplitList(string list)
    {
      char[] separators;
      string[] items;
      char[] quotes = new char[2];
      quotes[0] = System.Convert.ToChar(StringDecoder.Decode("ᒕ"));
      quotes[1] = System.Convert.ToChar(StringDecoder.Decode("ᒤ"));
      separators = quotes;
      list = list.Replace(StringDecoder.Decode("ᒉ"), string.Empty);
      items = list.Split(separators);
      return items;
    }

    /// <summary>
    /// Returns null, not an empty array, when the response code is nonzero or no answer matches the
    /// queried name and type.
    /// </summary>
    internal static DnsAnswer[] ResolveRecords(string name, int timeout, string[] nameServers, aspNetEmail.EmailMessage message)
    {
      DnsServerDefaults resolver = new DnsServerDefaults();
      resolver.message = message;
      // 15 is the MX record type in DNS.
      int queryType = 15;
      ArrayList records = new ArrayList();
      ArrayList ttls = new ArrayList();
      ArrayList dataLengths = new ArrayList();
      ArrayList results = new ArrayList();
      resolver.answers.Clear();
      if(resolver.IsIPAddress(name))
      {
        name = resolver.ReverseAddress(name) + StringDecoder.Decode("ᒗᓒᓗᒖᓊᓍᓍᓛᒗᓊᓛᓙᓊ");
      }
      // The header fills bytes 0 to 11, so the question is copied in at 12, and length ends as the
      // total query size.
      DnsQueryBuilder.BuildQueryHeader().CopyTo(resolver.buffer, 0);
      byte[] question;
      int length = 12;
      int questionLength = DnsQueryBuilder.BuildQuestionSection(name, queryType, out question);
      question.CopyTo(resolver.buffer, length);
      length = length + questionLength;
      resolver.Query(length, timeout, nameServers);
      // Skips the 2-byte ID. The low 4 bits of the flags are the response code, where 0 means no
      // error.
      int position = 2;
      int flags = DnsWireFormat.ReadUInt16Bounded(resolver.buffer, ref position);
      byte responseCode = (byte) (flags & 15);
      int offset;
      if((responseCode == 0))
      {
        int questionCount = DnsWireFormat.ReadUInt16Bounded(resolver.buffer, ref position);
        int answerCount = DnsWireFormat.ReadUInt16Bounded(resolver.buffer, ref position);
        // Authority and additional counts are read only to advance position.
        DnsWireFormat.ReadUInt16Bounded(resolver.buffer, ref position);
        DnsWireFormat.ReadUInt16Bounded(resolver.buffer, ref position);
        // Starts one byte past the first label length at 12. Each question is scanned to a zero
        // byte or a byte with both top bits set (a compression pointer). The extra 5 then skips
        // that byte plus the 2-byte type and 2-byte class.
        offset = 13;
        if((questionCount > 0))
        {
          for(int i=1; i <= questionCount; i = i + 1)
          {
            while((resolver.buffer[offset] != 0) && ((resolver.buffer[offset] & 192) != 192))
            {
              offset = offset + 1;
            }
            offset = offset + 5;
          }
        }
        if((answerCount > 0))
        {
          for(int i=1; i <= answerCount; i = i + 1)
          {
            // TTL and data length are read at the answer's start, before ReadAnswer advances
            // offset past it.
            int ttl = DnsRecordReader.ReadTtl(resolver.buffer, offset);
            ttls.Add(ttl);
            int dataLength = DnsRecordReader.ReadDataLength(resolver.buffer, offset);
            dataLengths.Add(dataLength);
            string record = resolver.ReadAnswer(resolver.buffer, ref offset, name, ((ushort) (queryType)));
            if(((record != null) && (record.Length > 0)))
            {
              resolver.answers.Add(i, record);
              records.Add(record);
            }
          }
        }
      }
      if((records.Count == 0))
      {
        return null;
      }
      string[] recordTexts = new string[records.Count];
      for(offset = 0; offset < records.Count; offset = offset + 1)
      {
        recordTexts[offset] = System.Convert.ToString(records[offset]);
      }
      for(offset = 0; offset < records.Count; offset = offset + 1)
      {
        results.Add(new DnsAnswer(name, resolver.buffer, recordTexts[offset], (int) dataLengths[offset]));
      }
      DnsAnswer[] answerArray = new DnsAnswer[results.Count];
      for(offset = 0; offset < results.Count; offset = offset + 1)
      {
        answerArray[offset] = ((DnsAnswer) results[offset]);
      }
      return answerArray;
    }

    /// <summary>
    /// Looks in three places in order: one value of a LocalMachine key, then a second value of the
    /// same key, then the same-named value under each subkey of a second path. Each value is split
    /// into a list, and the first non-empty result is returned. Throws when all three yield
    /// nothing.
    /// </summary>
    internal static string[] GetDnsServers(aspNetEmail.EmailMessage message)
    {
      string keyPath = StringDecoder.Decode("ᒼᓢᓜᓝᓎᓖᓅᒬᓞᓛᓛᓎᓗᓝᒬᓘᓗᓝᓛᓘᓕᒼᓎᓝᓅᒼᓎᓛᓟᓒᓌᓎᓜᓅᒽᓌᓙᓒᓙᓅᒹᓊᓛᓊᓖᓎᓝᓎᓛᓜ");
      WriteLog(StringDecoder.Decode("ᒬᓑᓎᓌᓔᓒᓗᓐᒉᓛᓎᓐᓒᓜᓝᓛᓢᒉᓔᓎᓢᒉᓄ") + keyPath + StringDecoder.Decode("ᓆᒉᓏᓘᓛᒉᒭᒷᒼᒉᓜᓎᓛᓟᓎᓛᒑᓜᒒᒗ"), message);
      // OpenSubKey returns null when the key is missing; the GetValue call that follows then
      // throws, which the catch turns into an empty value.
      Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(keyPath);
      string firstServer = "";
      string[] servers = new string[2];
      string value;
      try
      {
        WriteLog(StringDecoder.Decode("ᒬᓑᓎᓌᓔᓒᓗᓐᒉᓝᓑᓎᒉᓟᓊᓕᓞᓎᒉᓘᓏᒉᓝᓑᓎᒉᒭᓑᓌᓙᒷᓊᓖᓎᒼᓎᓛᓟᓎᓛᒉᓔᓎᓢᒗ"), message);
        value = key.GetValue(StringDecoder.Decode("ᒭᓑᓌᓙᒷᓊᓖᓎᒼᓎᓛᓟᓎᓛ")).ToString();
      }
      catch
      {
        value = "";
      }
      if(((value != null) && (value.Length > 0)))
      {
        WriteLog(StringDecoder.Decode("ᒽᓑᓎᒉᓏᓘᓕᓕᓘᓠᓒᓗᓐᒉᒭᒷᒼᒉᓜᓎᓛᓟᓎᓛᓜᒉᓠᓎᓛᓎᒉᓏᓘᓞᓗᓍᒉᓞᓗᓍᓎᓛᒉᒭᓑᓌᓙᒷᓊᓖᓎᒼᓎᓛᓟᓎᓛᒣᒉ") + value, message);
        servers = value.Split(StringDecoder.Decode("ᒉ").ToCharArray());
        key.Close();
        return servers;
      }
      WriteLog(StringDecoder.Decode("ᒷᓘᒉᒭᒷᒼᒉᓜᓎᓛᓟᓎᓛᓜᒉᓠᓎᓛᓎᒉᓏᓘᓞᓗᓍ"), message);
      try
      {
        WriteLog(StringDecoder.Decode("ᒬᓑᓎᓌᓔᓒᓗᓐᒉᓝᓑᓎᒉᓟᓊᓕᓞᓎᒉᓘᓏᒉᓝᓑᓎᒉᒷᓊᓖᓎᒼᓎᓛᓟᓎᓛᒉᓔᓎᓢ"), message);
        value = key.GetValue(StringDecoder.Decode("ᒷᓊᓖᓎᒼᓎᓛᓟᓎᓛ")).ToString();
      }
      catch
      {
        value = "";
      }
      if(((value != null) && (value.Length > 0)))
      {
        WriteLog(StringDecoder.Decode("ᒽᓑᓎᒉᓏᓘᓕᓕᓘᓠᓒᓗᓐᒉᒭᒷᒼᒉᓜᓎᓛᓟᓎᓛᓜᒉᓠᓎᓛᓎᒉᓏᓘᓞᓗᓍᒉᓞᓗᓍᓎᓛᒉᒷᓊᓖᓎᒼᓎᓛᓟᓎᓛᒣᒉ") + value, message);
        servers = value.Split(StringDecoder.Decode("ᒉ").ToCharArray());
        firstServer = servers[0];
        key.Close();
        return servers;
      }
      if((key != null))
      {
        key.Close();
      }
      WriteLog(StringDecoder.Decode("ᒷᓘᒉᒭᒷᒼᒉᒼᓎᓛᓟᓎᓛᓜᒉᓠᓎᓛᓎᒉᓏᓘᓞᓗᓍᒗ"), message);
      keyPath = StringDecoder.Decode("ᒼᓢᓜᓝᓎᓖᓅᒬᓞᓛᓛᓎᓗᓝᒬᓘᓗᓝᓛᓘᓕᒼᓎᓝᓅᒼᓎᓛᓟᓒᓌᓎᓜᓅᒽᓌᓙᓒᓙᓅᒹᓊᓛᓊᓖᓎᓝᓎᓛᓜᓅᒲᓗᓝᓎᓛᓏᓊᓌᓎᓜ");
      WriteLog(StringDecoder.Decode("ᒬᓑᓎᓌᓔᓒᓗᓐᒉᓛᓎᓐᓒᓜᓝᓛᓢᒉᓔᓎᓢᒉᓄ") + keyPath + StringDecoder.Decode("ᓆᒉᓏᓘᓛᒉᒭᒷᒼᒉᓜᓎᓛᓟᓎᓛᒑᓜᒒᒗ"), message);
      key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(keyPath);
      // Starts empty so a missing key just skips the loop.
      string[] subKeyNames = new string[0];
      if((key != null))
      {
        subKeyNames = key.GetSubKeyNames();
      }
      foreach(string subKeyName in subKeyNames)
      {
        WriteLog(StringDecoder.Decode("ᒸᓙᓎᓗᓒᓗᓐᒉᓔᓎᓢᒉ") + subKeyName, message);
        Microsoft.Win32.RegistryKey interfaceKey = key.OpenSubKey(subKeyName);
        string interfaceValue;
        try
        {
          WriteLog(StringDecoder.Decode("ᒸᓙᓎᓗᓒᓗᓐᒉᒷᓊᓖᓎᒼᓎᓛᓟᓎᓛᒉᓟᓊᓕᓞᓎᒗ"), message);
          interfaceValue = interfaceKey.GetValue(StringDecoder.Decode("ᒷᓊᓖᓎᒼᓎᓛᓟᓎᓛ")).ToString();
        }
        catch
        {
          interfaceValue = "";
        }
        if((interfaceValue.Length > 0))
        {
          // Splits on the first separator when it appears, otherwise on the second.
          if((interfaceValue.IndexOf(StringDecoder.Decode("ᒕ")) > -1))
          {
            servers = interfaceValue.ToString().Split(StringDecoder.Decode("ᒕ").ToCharArray());
          }
          else
          {
            servers = interfaceValue.ToString().Split(StringDecoder.Decode("ᒉ").ToCharArray());
          }
          firstServer = servers[0];
          // An interface whose first entry is empty is passed over, but servers keeps that split
          // unless a later interface replaces it.
          if((firstServer.Length > 0))
          {
            WriteLog(StringDecoder.Decode("ᒽᓑᓎᒉᓏᓘᓕᓕᓘᓠᓒᓗᓐᒉᓜᓎᓛᓟᓎᓛᒉᓟᓊᓕᓞᓎᒑᓜᒒᒉᓠᓎᓛᓎᒉᓏᓘᓞᓗᓍᒣᒉ") + interfaceValue, message);
            interfaceKey.Close();
            break;
          }
        }
        interfaceKey.Close();
      }
      if((key != null))
      {
        key.Close();
      }
      // servers starts as two nulls, so reaching here with nothing found falls through to the
      // exception.
      if((servers[0] != null) && (servers[0].Length > 0))
      {
        return servers;
      }
      WriteLog(StringDecoder.Decode("ᒷᓘᒉᒭᒷᒼᒉᒼᓎᓛᓟᓎᓛᓜᒉᓠᓎᓛᓎᒉᓏᓘᓞᓗᓍᒗ"), message);
      throw new System.Exception(StringDecoder.Decode("ᒽᓑᓒᓜᒉᓌᓘᓖᓙᓞᓝᓎᓛᒉᓑᓊᓜᒉᓗᓘᒉᓌᓘᓗᓏᓒᓐᓞᓛᓎᓍᒉᒭᒷᒼᒉᒼᓎᓛᓟᓎᓛᒊ"));
    }

    /// <summary>
    /// Static counterpart of Log that also ignores null text.
    /// </summary>
    internal static void WriteLog(string text, aspNetEmail.EmailMessage message)
    {
      if(((message != null) && (text != null)))
      {
        message.WriteLineToLog(text);
      }
    }
    #endregion
  }
}
