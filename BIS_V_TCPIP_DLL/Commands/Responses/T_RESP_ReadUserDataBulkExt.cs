/*
 * Collects a bulk user-data reply, sent as a header block followed by data packets, into one
 * buffer, Result_ba. Phase 1 reads the header and sizes Result_ba from the announced byte count,
 * capped at 16320. Each phase-2 call reads one packet and appends its bytes at Pos_i.
 * ResponseInstance carries the header fields, the bytes gathered so far and Pos_i into a fresh
 * instance, and NAK_Observer throws after any block that starts with neither ACK nor EOT.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

using BIS_V_TCPIP_DLL.Helpers;

namespace BIS_V_TCPIP_DLL.Commands.Responses
{
  class T_RESP_ReadUserDataBulkExt : IF_ByteArraySerializable, IF_Response
  {
    #region Properties
    public bool ProtocolDone
    {
      get { return _protocolDone; }
      private set { _protocolDone = value; }
    }
    /// <summary>
    /// True when a block began with EOT, which marks the last block and ends the exchange.
    /// </summary>
    bool IsEOT;
    private bool _protocolDone;

    public bool IsAck
    {
      get { return _isAck; }
      private set { _isAck = value; }
    }
    private bool _isAck;

    public char Statusnumber { get; private set; }
    public string Status_str { get; private set; }

    public uint HeadIndex
    {
      get {   return this._headIndex;   }
      private set { this._headIndex = value; }
    }
    uint _headIndex;

    public uint NumberOfTags
    {
      get {   return this._numberOfTags;   }
      private set { this._numberOfTags = value; }
    }
    uint _numberOfTags;

    public uint NumberOf_IDBytes
    {
      get {   return this._numberOf_IDBytes;   }
      private set {   this._numberOf_IDBytes = value;   }
    }
    uint _numberOf_IDBytes;

    /// <summary>
    /// Total data bytes announced in the header, capped at 16320, and the size given to Result_ba.
    /// </summary>
    public uint NumberOfBytes
    {
      get {   return this._numberOfBytes;   }
      private set { this._numberOfBytes = value; }
    }
    uint _numberOfBytes;

    public uint PacketCount
    {
      get {   return this._packetCount;   }
      private set { this._packetCount = value; }
    }
    uint _packetCount;

    public uint PacketIndex
    {
      get {   return this._packetIndex;   }
      private set { this._packetIndex = value; }
    }
    uint _packetIndex;

    public uint PacketDataBytesCount
    {
      get {   return this._packetDataBytesCount;   }
      private set {   this._packetDataBytesCount = value;   }
    }
    uint _packetDataBytesCount;

    /// <summary>
    /// Raw remainder of the last packet read, which may be longer than its announced length.
    /// ToString shows this, not the assembled Result_ba.
    /// </summary>
    public byte[] Data
    { get; private set; }

    /// <summary>
    /// Result_ba receives the data of all packets in order; Pos_i is the next write offset into it.
    /// </summary>
    public byte[] Result_ba { get; private set; }
    public int Pos_i { get; private set; }

    public int ProtokolPhase = 1;
    #endregion


    #region Constructor
    /// <summary>
    /// Starts with an empty buffer, so the first copy in ReadBytes02 has a non-null target of
    /// length 0.
    /// </summary>
    public T_RESP_ReadUserDataBulkExt()
    {
      Result_ba = new byte[0];
      Pos_i = 0;
    }
    #endregion


    #region OverrideMethods
    public override string ToString ()
    {
      string s = "";

      s += "User_Data Bulk: |"
        + T_SharedPoolDLL.ByteArrayToStringLineBreak (true, Data);

      return s;
    }
    #endregion


    #region Interface members
    /// <summary>
    /// Resets to the header phase and drops any gathered data.
    /// </summary>
    public void InitClass()
    {
      this.ProtokolPhase = 1;
      this.ProtocolDone = false;
      this.IsEOT = false;
      HeadIndex = 0;
      NumberOfTags = 0;
      NumberOfBytes = 0;
      Result_ba = new byte[0];
      Pos_i = 0;
    }

    /// <summary>
    /// Continues an exchange in this instance. The header fields and Pos_i are copied, and
    /// Result_ba is reallocated at the capped NumberOfBytes and filled with as many previous bytes
    /// as fit. Example: a previous buffer of 500 bytes with NumberOfBytes 400 copies 400 bytes. A
    /// non-null value of another type makes the cast throw.
    /// </summary>
    public object ResponseInstance
    {
      get { return _responseInstance; }
      set
      {
        _responseInstance = value;
        if (_responseInstance != null)
        {
          var previous = (T_RESP_ReadUserDataBulkExt)_responseInstance;

          if (previous != null)
          {
            this.ProtokolPhase   = previous.ProtokolPhase;
            this.ProtocolDone    = previous.ProtocolDone;
            this.HeadIndex       = previous.HeadIndex;
            this.NumberOfTags    = previous.NumberOfTags;
            this.NumberOf_IDBytes = previous.NumberOf_IDBytes;
            this.NumberOfBytes   = previous.NumberOfBytes;

            if (this.NumberOfBytes > 16320u)
              this.NumberOfBytes = 16320u;

            // Данные
            if (this.Result_ba != null)
            {
              int i = previous.Result_ba.Length;
              if (i > 16320)
                i = 16320;

              this.Result_ba = new byte[this.NumberOfBytes];
              if (i > this.Result_ba.Length)
                i = this.Result_ba.Length;
              Array.Copy (previous.Result_ba, this.Result_ba, i);
            }

            this.Pos_i = previous.Pos_i;
          }
        }
      }
    }
    private object _responseInstance;


    /// <summary>
    /// Phase 2 repeats for every packet, because ReadBytes02 does not advance it.
    /// </summary>
    public void ReadBytes (Stream stream)
    {
      switch (this.ProtokolPhase)
      {
        case 1:
          this.ReadBytes01 (stream);
          break;
        case 2:
          this.ReadBytes02 (stream);
          break;
        default:
          throw new Ex_ElnovexProtocol (false, (byte)Communication.ENum_ErrCodes.PROTOCOL_ERROR);
      }

      this.NAK_Observer();
    }

    public void WriteBytes(Stream stream)
    {
      throw new NotSupportedException();
    }


    /// <summary>
    /// Reads the header. Without ACK or EOT, a status byte follows and the exchange ends. Otherwise
    /// come the head index (1 ASCII digit), the tag count (3 digits), the ID byte count and the
    /// data byte count (6 digits). EOT ends the exchange here; ACK moves on to the packets.
    /// </summary>
    private void ReadBytes01 (Stream stream)
    {
      T_TraceClient.TraceMessDateTime (TraceEventType.Start, "BIS_V_TCPIP_DLL.Commands.T_RESP_ReadUserDataBulkExt",
          "ReadBytes01", "");


      string s = "";
      byte[] b = new byte[1];
      stream.Read (b, 0, b.Length);
      this.IsAck = false;
      if (b[0] == (Byte)T_SharedPoolDLL.ACK)
        this.IsAck = true;
      else if (b[0] == (Byte)T_SharedPoolDLL.EOT)
        this.IsEOT = true;
      s += ("IsAck: " + this.IsAck.ToString() + ", IsEOT: " + this.IsEOT.ToString());

      if (!this.IsAck && !this.IsEOT)
      {
        stream.Read (b, 0, b.Length);
        this.Statusnumber = (char)b[0];
        this.Status_str = T_SharedPoolDLL.GetErrMess_007 (this.Statusnumber);
        s += (", Status: " + this.Status_str);

        this.ProtocolDone = true;
      }


      if (this.IsAck || this.IsEOT)
      {
        // HeadIndex
        b = new byte[1];
        stream.Read (b, 0, b.Length);
        uint.TryParse
          (Encoding.ASCII.GetString (b), NumberStyles.Integer, CultureInfo.InvariantCulture, out this._headIndex);
        s += (", HeadIndex: " + this._headIndex.ToString());

        // NumberOfTags
        b = new byte[3];
        stream.Read (b, 0, b.Length);
        uint.TryParse
          (Encoding.ASCII.GetString (b), NumberStyles.Integer, CultureInfo.InvariantCulture,
          out this._numberOfTags);
        s += (", NumberOfTags: " + this._numberOfTags.ToString());

        // Number of ID bytes
        b = new byte[2];
        stream.Read (b, 0, b.Length);
        // Only the first of the two bytes is used, as a raw binary value rather than ASCII digits;
        // the second is skipped.
        this._numberOf_IDBytes = (uint)b[0];
        s += (", Number Of IDBytes: " + this._numberOf_IDBytes.ToString());

        // Number of Data Bytes
        b = new byte[6];
        stream.Read (b, 0, b.Length);
        uint.TryParse
          (Encoding.ASCII.GetString (b), NumberStyles.Integer, CultureInfo.InvariantCulture,
          out this._numberOfBytes);
        s += (", Number Of Data Bytes: " + this._numberOfBytes.ToString());

        // E.g. "020000" allocates only 16320 bytes, so later packets fill at most that much.
        if (this._numberOfBytes > 16320u)
          this._numberOfBytes = 16320u;

        // Данные
        this.Result_ba = new byte[this._numberOfBytes];

        if (this.IsEOT)
          this.ProtocolDone = true;
        else
        {
          this.ProtokolPhase++;
        }
      }

      T_TraceClient.TraceMessDateTime (TraceEventType.Verbose, "BIS_V_TCPIP_DLL.Commands.T_RESP_ReadUserDataBulkExt",
          "ReadBytes01", "", s);
      T_TraceClient.TraceMessDateTime (TraceEventType.Stop, "BIS_V_TCPIP_DLL.Commands.T_RESP_ReadUserDataBulkExt",
          "ReadBytes01", "");
    }


    /// <summary>
    /// Reads one packet: the lead byte, the head index (1 digit), the packet count and packet index
    /// (3 digits each), the packet data length (4 digits), then the data.
    /// </summary>
    private void ReadBytes02 (Stream stream)
    {
      T_TraceClient.TraceMessDateTime (TraceEventType.Start, "BIS_V_TCPIP_DLL.Commands.T_RESP_ReadUserDataBulkExt",
          "ReadBytes02", "");


      string s = "";
      byte[] b = new byte[1];


      this.IsAck = false;
      this.IsEOT = false;

      // IsEOT
      b = new byte[1];
      stream.Read (b, 0, b.Length);
      if (b[0] == (byte)T_SharedPoolDLL.EOT)
        this.IsEOT = true;
      else if (b[0] == (byte)T_SharedPoolDLL.ACK)
        this.IsAck = true;

      s += ("IsAck: " + this.IsAck.ToString() + ", IsEOT: " + this.IsEOT.ToString());

      // A NAK carries only its status byte; NAK_Observer then throws with it.
      if (!this.IsAck && !this.IsEOT)
      {
        stream.Read (b, 0, b.Length);
        this.Statusnumber = (char)b[0];
        this.Status_str = T_SharedPoolDLL.GetErrMess_007 (this.Statusnumber);
        this.ProtocolDone = true;
        return;
      }

      // HeadIndex
      b = new byte[1];
      stream.Read (b, 0, b.Length);
      uint.TryParse
        (Encoding.ASCII.GetString (b), NumberStyles.Integer, CultureInfo.InvariantCulture,
        out this._headIndex);

      // Number of Packets
      b = new byte[3];
      stream.Read (b, 0, b.Length);
      uint.TryParse
        (Encoding.ASCII.GetString (b), NumberStyles.Integer, CultureInfo.InvariantCulture,
        out this._packetCount);

      // Packet number
      b = new byte[3];
      stream.Read (b, 0, b.Length);
      uint.TryParse (Encoding.ASCII.GetString (b), NumberStyles.Integer, CultureInfo.InvariantCulture, out this._packetIndex);

      // Data Length (Packet)
      b = new byte[4];
      stream.Read (b, 0, b.Length);
      uint.TryParse
        (Encoding.ASCII.GetString (b), NumberStyles.Integer, CultureInfo.InvariantCulture,
        out this._packetDataBytesCount);

      byte[] bufr = null;
      using (MemoryStream ms = new MemoryStream())
      {
        // Everything left in the stream becomes Data, so the stream must hold this packet only.
        // Bytes past the announced length stay in Data but are not copied into Result_ba.
        stream.CopyTo(ms);
        bufr = ms.ToArray();
      }

      this.Data = bufr;

      // Copies the smallest of three amounts: the announced length, the bytes actually present,
      // and the room left in Result_ba. Example: with a Result_ba of 300 bytes, Pos_i at 256 and a
      // full 100-byte packet, 44 bytes are copied and Pos_i ends at 300.
      int count = (Int32)Math.Min (this.PacketDataBytesCount, (uint)this.Data.Length);
      count = Math.Min (count, Math.Max (0, this.Result_ba.Length - this.Pos_i));
      if (count > 0)
        Array.Copy (this.Data, 0, this.Result_ba, (Int32)this.Pos_i, count);
      this.Pos_i += count;


      // On ACK the exchange stays open in phase 2 for the next packet.
      if (this.IsEOT)
        this.ProtocolDone = true;

      s += (", Head Index: " + this.HeadIndex.ToString());
      s += ("|Number of packets: " + this.PacketCount.ToString());
      s += (", Packet index: " + this.PacketIndex.ToString());
      s += (", Data Length: " + this.PacketDataBytesCount.ToString());
      s += ("|User_Data and ID Bulk: |" + T_SharedPoolDLL.ByteArrayToStringLineBreak (true, this.Data));
      
      T_TraceClient.TraceMessDateTime (TraceEventType.Information, "BIS_V_TCPIP_DLL.Commands.T_RESP_ReadUserDataBulkExt",
          "ReadBytes02", "", s);
      T_TraceClient.TraceMessDateTime (TraceEventType.Stop, "BIS_V_TCPIP_DLL.Commands.T_RESP_ReadUserDataBulkExt",
          "ReadBytes02", "");
    }


    /// <summary>
    /// Throws with the stored status unless the last lead byte was ACK or EOT.
    /// </summary>
    public void NAK_Observer()
    {
      if (!this.IsAck && !this.IsEOT)
      {
        throw new Ex_ElnovexProtocol (this.IsAck, (byte)this.Statusnumber);
      }
    }

    #endregion
  }
}
