/*
 * Parses the reader's reply to a multiple-tag query into a collection of T_TagData. The reply is a
 * header followed by packets of tag records. ReadBytes consumes one block per call and dispatches
 * on ProtokolPhase. Phase 1 reads the header and moves to phase 2 only when the header announces a
 * nonzero ID width; each phase-2 call then reads one packet and appends its tags until an EOT
 * packet ends the exchange. ResponseInstance can carry this state into a fresh instance between
 * calls, and after each call NAK_Observer turns a NAK into an Ex_ElnovexProtocol exception unless
 * its status is '1'.
 */
using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Text;

using BIS_V_TCPIP_DLL.Helpers;


namespace BIS_V_TCPIP_DLL.Commands.Responses
{
  class T_RESP_GetMultipleTagsExt : IF_ByteArraySerializable, IF_Response
  {
    #region Properties

    /// <summary>
    /// Selects the parser for the next ReadBytes call: 1 is the header and 2 a tag packet. It
    /// becomes 3 after the EOT packet, and any further call then throws a protocol error.
    /// </summary>
    public int ProtokolPhase = 1;

    public bool ProtocolDone
    {
      get { return this._protocolDone; }
      private set { this._protocolDone = value; }
    }
    private bool _protocolDone;

    public bool IsAck
    {
      get { return this._isAck; }
      private set { this._isAck = value; }
    }
    private bool _isAck;

    public char Statusnumber { get; private set; }
    public string Status_str { get; private set; }

    public int HeadIndex
    {
      get { return this._headIndex; }
      private set { this._headIndex = value; }
    }
    private int _headIndex;

    /// <summary>
    /// The setter also sets IDType to "EPC" or "TID", so IDType must be assigned after IsEPC
    /// whenever it should hold anything else, as InitClass does.
    /// </summary>
    public bool IsEPC
    {
      get { return this._isEPC; }
      private set
      {
        this._isEPC = value;

        if (this._isEPC)
          this.IDType = "EPC";
        else
          this.IDType = "TID";
      }
    }
    private bool _isEPC;

    public string IDType
    {
      get { return this._iDType;  }
      private set {   this._iDType = value;   }
    }
    private string _iDType = "";

    /// <summary>
    /// Starts as the header's ID width, then each tag record overwrites it with that tag's own ID
    /// length taken from its first ID byte.
    /// </summary>
    public int IDLength
    {
      get {   return this._IDLength;   }
      private set {   this._IDLength = value;   }
    }
    private int _IDLength;

    public int NumberOfTags
    {
      get {   return this._numberOfTags;   }
      private set { this._numberOfTags = value; }
    }
    private int _numberOfTags;

    /// <summary>
    /// ID field width from the header; every tag record uses this width, and a whole record is
    /// NumberOfBytes + 20 bytes.
    /// </summary>
    public int NumberOfBytes
    {
      get {   return this._numberOfBytes;   }
      private set {   this._numberOfBytes = value;   }
    }
    private int _numberOfBytes;

    public int NumberOfPackets
    {
      get { return this._numberOfPackets; }
      private set { this._numberOfPackets = value; }
    }
    private int _numberOfPackets;

    public int PacketIndex
    {
      get {   return this._packetIndex;   }
      private set {   this._packetIndex = value;   }
    }
    private int _packetIndex;

    public int CurrentDataLength
    {
      get {  return this._currentDataLength;   }
      private set { this._currentDataLength = value; }
    }
    private int _currentDataLength;

    public int TagPerPacket_i;

    public bool IsEOT;

    public Collection<T_TagData> Tags
    {
      get { return _tags; }
      private set { _tags= value; }
    }
    private Collection<T_TagData> _tags = new Collection<T_TagData>();
    #endregion


    #region Constructor
    public T_RESP_GetMultipleTagsExt()
    {
      InitClass();
    }
    #endregion


    #region Interface members
    /// <summary>
    /// Resets to the header phase with an empty tag list. IDType is cleared after IsEPC because the
    /// IsEPC setter would otherwise leave it as "TID".
    /// </summary>
    public void InitClass ()
    {
      this.ProtokolPhase = 1;
      this.ProtocolDone = false;
      this.IsEOT = false;
      this._tags.Clear();
      this.IsEPC = false;
      this.IDType = "";
      this.NumberOfTags = 0;
      this.NumberOfBytes = 0;
      this.CurrentDataLength = 0;
    }

    /// <summary>
    /// Setting a previous instance continues its exchange here. The parser fields are copied, and
    /// each of its tags is cloned and added to whatever Tags already holds. A non-null value that
    /// is not a T_RESP_GetMultipleTagsExt makes the cast throw.
    /// </summary>
    public object ResponseInstance
    {
      get { return this._responseInstance; }
      set
      {
        this._responseInstance = value;
        if (this._responseInstance != null)
        {
          var previous = (T_RESP_GetMultipleTagsExt)this._responseInstance;
          this.ProtokolPhase = previous.ProtokolPhase;
          this.HeadIndex = previous.HeadIndex;
          this.IsEOT = previous.IsEOT;
          this.TagPerPacket_i = previous.TagPerPacket_i;
          this.ProtocolDone = previous.ProtocolDone;
          this.IsEPC = previous.IsEPC;
          this.IDType = previous.IDType;
          this.IDLength = previous.IDLength;
          this.NumberOfTags = previous.NumberOfTags;
          this.NumberOfBytes = previous.NumberOfBytes;
          this.CurrentDataLength = previous.CurrentDataLength;
          if (previous.Tags != null && previous.Tags.Count > 0)
            foreach (T_TagData td in previous.Tags)
              this.Tags.Add ((T_TagData)td.Clone());
        }
      }
    }
    private object _responseInstance;


    /// <summary>
    /// The result is checked only after the phase parser has returned, so a NAK's status byte is
    /// already read and stored when the exception is raised.
    /// </summary>
    public void ReadBytes(Stream stream)
    {
      T_TraceClient.TraceMessDateTime (TraceEventType.Verbose, "BIS_V_TCPIP_DLL.Commands.T_RESP_GetMultipleTagsExt",
          "ReadBytes", "",
            "ProtokolPhase: " + this.ProtokolPhase.ToString());


      switch (this.ProtokolPhase)
      {
        case 1:
          this.ReadBytes01(stream);
          break;
        case 2:
          this.ReadBytes02(stream);
          break;
        default:
          // Phase 3, reached after EOT, or any other value means reading continued past the end of
          // the exchange.
          throw new Ex_ElnovexProtocol (false, (byte)Communication.ENum_ErrCodes.PROTOCOL_ERROR);
      }

      this.NAK_Observer();
    }

    public void WriteBytes(Stream stream)
    {
      throw new NotSupportedException();
    }
    #endregion



    #region Methods
    /// <summary>
    /// Parses the header. Any lead byte other than ACK is followed by a status byte; the exchange
    /// is then marked done and the method returns with the phase still 1. A zero ID width also
    /// returns early, leaving the phase at 1, ProtocolDone false and the stop trace unwritten.
    /// </summary>
    private void ReadBytes01(Stream stream)
    {
      T_TraceClient.TraceMessDateTime (TraceEventType.Start, "BIS_V_TCPIP_DLL.Commands.T_RESP_GetMultipleTagsExt",
          "ReadBytes01", "");


      string s;
      Byte[] d1 = new byte[1];


      this._protocolDone = false;

      // Пакет 1:ACK = 06 h (Data are following), NAK = 05 h (no Data available)
      this.IsAck = false;
      stream.Read(d1, 0, d1.Length);
      if (d1[0] == (byte)T_SharedPoolDLL.ACK)
        this.IsAck = true;
      else
      {
        stream.Read (d1, 0, d1.Length);
        this.Statusnumber = (char)d1[0];
        this.Status_str = T_SharedPoolDLL.GetErrMess_007 (this.Statusnumber);
        this.ProtocolDone = true;
        return;
      }

      // HEAD INDEX
      d1 = new byte[1];
      stream.Read(d1, 0, d1.Length);
      s = Encoding.ASCII.GetString(d1);
      // A single ASCII digit; if it does not parse, TryParse leaves the head index at 0.
      Int32.TryParse
        (s, NumberStyles.Integer, CultureInfo.InvariantCulture, out this._headIndex);


      // IDEPC / IDTID
      d1 = new byte[1];
      stream.Read(d1, 0, d1.Length);
      s = Encoding.ASCII.GetString (d1);
      // Any byte other than 'E' or 'T' leaves IsEPC and IDType as they were.
      switch (s)
      {
        case "E":
          this.IsEPC = true;
          break;
        case "T":
          this.IsEPC = false;
          break;
      }

      // Number of Tags
      d1 = new byte[3];
      // Three ASCII digits, e.g. "005" gives 5 tags. A non-numeric field yields 0, and ReadTagData
      // then returns without reading.
      stream.Read(d1, 0, d1.Length);
      s = Encoding.ASCII.GetString(d1);
      Int32.TryParse (s, NumberStyles.Integer, CultureInfo.InvariantCulture, out this._numberOfTags);

      // Number of ID bytes
      d1 = new byte[2];
      stream.Read(d1, 0, d1.Length);
      s = Encoding.ASCII.GetString(d1);
      Int32.TryParse
        (s, NumberStyles.Integer, CultureInfo.InvariantCulture, out this._numberOfBytes);


      if (this._numberOfBytes == 0) // Нет меток в зоне.
        return;
      else
      {
        this.IDLength = this._numberOfBytes;

        string info_str = "Head Index: " + this.HeadIndex.ToString();
        info_str = info_str + "|IsEPC: " + this.IsEPC.ToString();
        info_str = info_str + "|Number of tags: " + this.NumberOfTags.ToString();
        info_str = info_str + "|ID bytes count: " + this.NumberOfBytes.ToString();

        T_TraceClient.TraceMessDateTime (TraceEventType.Verbose, "BIS_V_TCPIP_DLL.Commands.T_RESP_GetMultipleTagsExt",
            "ReadBytes01", "", info_str);
      }

      // Only reached when ID bytes follow, so the next call parses tag packets.
      this.ProtokolPhase++;


      T_TraceClient.TraceMessDateTime (TraceEventType.Stop, "BIS_V_TCPIP_DLL.Commands.T_RESP_GetMultipleTagsExt",
          "ReadBytes01", "");
    }


    /// <summary>
    /// Parses one packet: a lead byte, then the packet count and packet index as 3 ASCII digits
    /// each, the data length as 6 digits, and the tag records. On ACK the phase stays 2 so the next
    /// call reads the following packet; EOT moves it to 3.
    /// </summary>
    private void ReadBytes02(Stream stream)
    {
      T_TraceClient.TraceMessDateTime(TraceEventType.Start, "BIS_V_TCPIP_DLL.Commands.T_RESP_GetMultipleTagsExt",
          "ReadBytes02", "");


      string s;
      Byte[] d1 = new byte[0];
      this.IsAck = false;
      this.IsEOT = false;
      int ix = 0;


      // IsEOT
      d1 = new byte[1];
      stream.Read(d1, 0, d1.Length);
      if (d1[0] == (byte)T_SharedPoolDLL.EOT)
        this.IsEOT = true;
      else if (d1[0] == (byte)T_SharedPoolDLL.ACK)
        this.IsAck = true;
      else
      {
        // A NAK carries only its status byte; '1' ends the list without an error.
        stream.Read(d1, 0, d1.Length);
        this.Statusnumber = (char)d1[0];
        this.Status_str = T_SharedPoolDLL.GetErrMess_007 (this.Statusnumber);
        this.ProtocolDone = true;
        return;
      }

      // Number of Packets
      d1 = new byte[3];
      stream.Read(d1, 0, d1.Length);
      s = Encoding.ASCII.GetString(d1);
      Int32.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out this._numberOfPackets);

      // Packet number
      d1 = new byte[3];
      stream.Read(d1, 0, d1.Length);
      s = Encoding.ASCII.GetString(d1);
      Int32.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out this._packetIndex);

      // Data Length
      d1 = new byte[6];
      stream.Read(d1, 0, d1.Length);
      s = Encoding.ASCII.GetString(d1);
      Int32.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out this._currentDataLength);

      // Each tag record is NumberOfBytes plus 20 bytes (count, a spare byte, PC, XP1, XP2, RSSI
      // and timestamp); e.g. data length 96 with 12 ID bytes gives 3 tags.
      this.TagPerPacket_i = this.CurrentDataLength / (this.NumberOfBytes + 20);

      string info_str = "Head Index: " + this.HeadIndex.ToString();
      info_str = info_str + "|PacketIndex/Number of packets: " + 
                this.PacketIndex.ToString() + "//" + this.NumberOfPackets.ToString();
      info_str = info_str + "|TagPerPacket: " + this.TagPerPacket_i.ToString();
      info_str = info_str + ", data length: " + this.CurrentDataLength.ToString();

      
      T_TraceClient.TraceMessDateTime (TraceEventType.Verbose, "BIS_V_TCPIP_DLL.Commands.T_RESP_GetMultipleTagsExt",
          "ReadBytes02", "", info_str);


      // Если чтение идет из кеша в случае использования EAW протокола, 
      // окончание пакета может не совпадать с координатами TagPerPacket_i
      // вычисленными по DataLength.
      // В таких случаях нужно прервать чтение в буфере.
      for (ix = 0; ix < this.TagPerPacket_i && stream.Position < stream.Length; ix++)
      {
        // Чтение данных
        T_TraceClient.TraceMessDateTime (TraceEventType.Verbose, "BIS_V_TCPIP_DLL.Commands.T_RESP_GetMultipleTagsExt",
            "ReadBytes02", "", "ReadTagData: " + ix.ToString());

        this.ReadTagData(stream);
      }

      
      if (this.IsEOT)
      {
        T_TraceClient.TraceMessDateTime(TraceEventType.Verbose, "BIS_V_TCPIP_DLL.Commands.T_RESP_GetMultipleTagsExt",
          "ReadBytes02", "", "EOT - last packet");

        this.ProtokolPhase++;
        this._protocolDone = true;
      }

      T_TraceClient.TraceMessDateTime(TraceEventType.Stop, "BIS_V_TCPIP_DLL.Commands.T_RESP_GetMultipleTagsExt",
          "ReadBytes02", "");
    }


    /// <summary>
    /// Reads one record of NumberOfBytes + 20 bytes and appends the resulting tag to Tags. The ID
    /// sits right-aligned at the end of the ID field. Returns null without consuming anything when
    /// the header reported zero tags.
    /// </summary>
    private T_TagData ReadTagData(Stream stream)
    {
      Int32 n = 0;
      Byte[] idbytes = null;
      T_TagData td = null;

      byte[] pc_ba = new byte[2];
      byte[] xp1_ba = new byte[2];
      byte[] xp2_ba = new byte[2];
      byte[] rssi_ba = new byte[3];
      byte[] tstamp_ba = new byte[9];

      int idlen = this.NumberOfBytes;
      Byte[] id_ba = null;


      if (this.NumberOfTags == 0)
        return td;

      // Count
      byte[] b = new byte[1];
      stream.Read(b, 0, b.Length);
      Int32.TryParse(Encoding.ASCII.GetString(b), NumberStyles.Integer, CultureInfo.InvariantCulture, out n);

      // Нет данных
      stream.ReadByte();

      // ID
      idbytes = T_SharedPoolDLL.ReadBytesFromStream(stream, this.NumberOfBytes);

      // The first byte of the ID field is the tag's actual ID length.
      idlen = idbytes[0];

      this.IDLength = idlen;

      // An out-of-range length (0, over 64, or wider than the field) leaves id_ba null. The rest
      // of the record is still read, so the stream stays aligned for the next record.
      if (idlen > 0 && idlen <= 64 && idlen <= idbytes.Length && idlen <= this.NumberOfBytes)
      {
        int ix = 2;
        // Right-aligned: with 12 ID bytes and a length of 8, bytes 4 to 11 are copied.
        ix = this.NumberOfBytes - idlen;

        id_ba = new byte[idlen];
        Array.Copy(idbytes, ix, id_ba, 0, idlen);
      }


      // PC
      pc_ba = T_SharedPoolDLL.ReadBytesFromStream(stream, pc_ba.Length);
      
      // XP1
      xp1_ba = T_SharedPoolDLL.ReadBytesFromStream(stream, xp1_ba.Length); 
      
      // XP2
      xp2_ba = T_SharedPoolDLL.ReadBytesFromStream(stream, xp2_ba.Length); 
      
      // RSSI
      rssi_ba = T_SharedPoolDLL.ReadBytesFromStream(stream, rssi_ba.Length);
      
      // Timestamp
      tstamp_ba = T_SharedPoolDLL.ReadBytesFromStream(stream, tstamp_ba.Length);


      td = new T_TagData (true, this.HeadIndex, n, this.IsEPC, idlen, id_ba)
      {
        PC_ba = pc_ba,
        Xp1_ba = xp1_ba,
        Xp2_ba = xp2_ba,
        RSSI_ba = rssi_ba,
        TimeStamp_ba = tstamp_ba
      };


      T_TraceClient.TraceMessDateTime (TraceEventType.Verbose, "BIS_V_TCPIP_DLL.Commands.T_RESP_GetMultipleTagsExt",
          "ReadTagData", "", td.ToString());
      

      if (td != null)
        this.Tags.Add(td);

      return td;
    }


    /// <summary>
    /// Concatenates each tag's text with no separator; empty when no tags were read.
    /// </summary>
    public override string ToString()
    {
      string s = "";

      if (this._tags != null && this._tags.Count > 0)
        foreach (T_TagData td in this._tags)
          s = s + td.ToString();

      return s;
    }


    /// <summary>
    /// Throws with the stored status byte unless the block just read began with ACK or EOT or its
    /// status is '1'.
    /// </summary>
    public void NAK_Observer()
    {
      if (!this.IsAck && !this.IsEOT && (this.Statusnumber != '1'))
      {
        throw new Ex_ElnovexProtocol (this.IsAck, (byte)this.Statusnumber);
      }
    }
    #endregion
  }
}
