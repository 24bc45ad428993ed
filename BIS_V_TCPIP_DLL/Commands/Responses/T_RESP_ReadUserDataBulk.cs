/*
 * Reads a device reply that returns user data, possibly spread over several packets. ReadBytes
 * dispatches on ProtokolPhase. Phase 1 reads a flag byte. An ACK or EOT flag is followed by a
 * header giving head index, tag count and total byte count, which sizes Result_ba. Any other flag
 * is followed by a status number and ends the protocol. After an ACK, phase 2 is called once per
 * packet: each call parses a packet header, takes the rest of the stream as packet data, and
 * appends it to Result_ba at Pos_i. An EOT flag marks the last packet. ResponseInstance moves the
 * header, buffer and write position from an earlier object to a fresh one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Diagnostics;

using BIS_V_TCPIP_DLL.Helpers;

//Class to read the user data bulk respons serial

namespace BIS_V_TCPIP_DLL.Commands.Responses
{
    internal class T_RESP_ReadUserDataBulk : IF_ByteArraySerializable, IF_Response
    {
        #region Variables
        /// <summary>
        /// Set when a flag byte is EOT. NAK_Observer treats it as success, like ACK. Phase 2 clears
        /// it, but phase 1 does not, so phase 1 relies on the default or on InitClass for a false
        /// start value.
        /// </summary>
        private bool IsEOT = false;
        private bool _protocolDone = false;
        /// <summary>
        /// Set by a refused reply, by an EOT in phase 1, or by an EOT packet in phase 2.
        /// </summary>
        public bool ProtocolDone { get { return _protocolDone; } private set { _protocolDone = value; } }

        private bool _isAck = false;
        public bool IsAck { get { return _isAck; } private set { _isAck = value; } }

        public char Statusnumber { get; private set; }

        public string Status_str { get; private set; }

        private uint _headIndex = 0;
        public uint HeadIndex { get { return _headIndex; } private set { _headIndex = value; } }

        private uint _numberOfTags = 0;
        /// <summary>
        /// Parsed from three ASCII digits in phase 1; it is only stored and traced.
        /// </summary>
        public uint NumberOfTags { get { return _numberOfTags; } private set { _numberOfTags = value; } }

        private uint _numberOfBytes = 0;
        /// <summary>
        /// Parsed from six ASCII digits in phase 1 and capped at 16320 before it sizes Result_ba.
        /// </summary>
        public uint NumberOfBytes { get { return _numberOfBytes; } private set { _numberOfBytes = value; } }

        private uint _packetCount = 0;
        /// <summary>
        /// Parsed per packet from three ASCII digits; it is only stored and traced, not used to
        /// stop reading.
        /// </summary>
        public uint PacketCount { get { return _packetCount; } private set { _packetCount = value; } }

        private uint _packetIndex = 0;
        public uint PacketIndex { get { return _packetIndex; } private set { _packetIndex = value; } }

        private uint _packetDataBytesCount = 0;
        /// <summary>
        /// Declared data length of the current packet, up to four ASCII digits. It limits how much
        /// of Data is copied.
        /// </summary>
        public uint PacketDataBytesCount { get { return _packetDataBytesCount; } private set { _packetDataBytesCount = value; } }

        /// <summary>
        /// Holds only the bytes of the latest packet; Result_ba accumulates all packets.
        /// </summary>
        public byte[] Data { get; private set; }

        /// <summary>
        /// Buffer sized from NumberOfBytes that collects packet data in arrival order.
        /// </summary>
        public byte[] Result_ba { get; private set; }

        /// <summary>
        /// Next write offset into Result_ba; it grows by the number of bytes actually copied.
        /// </summary>
        public int Pos_i { get; private set; }

        /// <summary>
        /// 1 reads the opening header; 2 reads one packet per call and stays at 2 until the
        /// protocol is done.
        /// </summary>
        public int ProtokolPhase = 1;

        private object _responseInstance;
        public object ResponseInstance
        {
            get { return _responseInstance; }
            set
            {
                _responseInstance = value;
                if (_responseInstance != null)
                {
                    // A non-null value of another type makes this cast throw InvalidCastException.
                    var res = (T_RESP_ReadUserDataBulk)_responseInstance;
                    if (res != null)
                    {
                        this.ProtokolPhase = res.ProtokolPhase;
                        this.ProtocolDone = res.ProtocolDone;
                        this.HeadIndex = res.HeadIndex;
                        this.NumberOfTags = res.NumberOfTags;
                        this.NumberOfBytes = res.NumberOfBytes;
                        // The same 16320 cap as phase 1, so a carried-over count cannot grow the
                        // buffer beyond it.
                        if (this.NumberOfBytes > 16320)
                        {
                            this.NumberOfBytes = 16320;
                        }
                        if (this.Result_ba != null)
                        {
                            // The copy length is the smallest of the earlier buffer length, 16320
                            // and the new buffer length. For example, an earlier 500-byte buffer
                            // with NumberOfBytes 300 copies 300 bytes.
                            int min_i = res.Result_ba.Length;
                            if (min_i > 16320)
                            {
                                min_i = 16320;
                            }
                            this.Result_ba = new byte[this.NumberOfBytes];
                            if (min_i > this.Result_ba.Length)
                            {
                                min_i = this.Result_ba.Length;
                            }
                            Array.Copy(res.Result_ba, this.Result_ba, min_i);
                        }
                        // The write position is carried over unchanged, even if the new buffer is
                        // smaller; phase 2 clamps the free space to 0 in that case.
                        this.Pos_i = res.Pos_i;
                    }
                }
            }
        }

        #endregion Variables

        #region Constructor

        public T_RESP_ReadUserDataBulk()
        {
            // Starts with an empty buffer and position 0, so the arithmetic in phase 2 and
            // ResponseInstance works before phase 1 allocates.
            this.Result_ba = new byte[0];
            Pos_i = 0;
        }

        #endregion Constructor



        /// <summary>
        /// Puts the object back to phase 1 with an empty buffer and clears IsEOT. IsAck and the
        /// packet counters are not reset here.
        /// </summary>
        public void InitClass()
        {
            this.ProtokolPhase = 1;
            this.ProtocolDone = false;
            this.IsEOT = false;
            this.HeadIndex = 0;
            this.NumberOfTags = 0;
            this.NumberOfBytes = 0;
            this.Result_ba = new byte[0];
            Pos_i = 0;
        }

        #region read bytes

        /// <param name="stream"></param>
        public void ReadBytes(Stream stream)
        {
            // This class records no trace entry of its own here; each phase writes its own trace.
            switch (this.ProtokolPhase)
            {
                case 1: ReadBytes01(stream);
                    break;
                case 2: ReadBytes02(stream);
                    break;
                default: throw new Ex_ElnovexProtocol(false, 7); //Response is not in a valid phase of the protocol

            }
            // Runs after every phase, so any reply that is neither ACK nor EOT raises
            // Ex_ElnovexProtocol after the phase has stored its status.
            NAK_Observer();
        }

        public void WriteBytes(Stream stream)
        {
            // This reply is only parsed, never written.
            throw new NotSupportedException();
        }

        /// <param name="stream"></param>
        private void ReadBytes01(Stream stream)
        {
            T_TraceClient.TraceMessDateTime(TraceEventType.Start, "BIS_V_TCPIP_DLL.Commands.T_RESP_ReadUserDataBulk", "ReadBytes01");
            string myTraceString = "";

            // One-byte buffer for the flag; it is reused for the status number on a refusal.
            byte[] bytes_ba = new byte[1];

            stream.Read(bytes_ba, 0, bytes_ba.Length);
            this.IsAck = false;
            if (bytes_ba[0] == 6 /*ASCII.ACK*/ )
            {
                this.IsAck = true;
            }
            else if (bytes_ba[0] == 4 /*ASCII.EOT*/ )
            {
                this.IsEOT = true;

            }
            myTraceString += "IsAck: " + this.IsAck.ToString() + ", IsEOT: " + this.IsEOT.ToString();
            if ((!this.IsAck) && (!this.IsEOT)) //No Ack and no EOT => Error
            {

                // On a refusal, the byte after the flag is the status number.
                stream.Read(bytes_ba, 0, bytes_ba.Length);
                this.Statusnumber = (char)bytes_ba[0];
                this.Status_str = T_SharedPoolDLL.GetErrMess_007(this.Statusnumber);
                myTraceString += ", Status: " + this.Status_str;


                this.ProtocolDone = true;

            }
            if ((this.IsAck) || (this.IsEOT)) //No Error, Ack or EOT
            {
                bytes_ba = new byte[1]; //Head Index
                stream.Read(bytes_ba, 0, bytes_ba.Length);
                // Writes directly into the backing field; a byte that is not a digit leaves 0.
                uint.TryParse(Encoding.ASCII.GetString(bytes_ba), System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out this._headIndex);
                myTraceString += ", HeadIndex: " + this._headIndex.ToString();


                bytes_ba = new byte[3]; //Number of Tags
                stream.Read(bytes_ba, 0, bytes_ba.Length);
                uint.TryParse(Encoding.ASCII.GetString(bytes_ba), System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out this._numberOfTags);
                myTraceString += ", NumberOfTags: " + this._numberOfTags.ToString();


                bytes_ba = new byte[6]; //Number of Bytes
                stream.Read(bytes_ba, 0, bytes_ba.Length);
                uint.TryParse(Encoding.ASCII.GetString(bytes_ba), System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out this._numberOfBytes);
                myTraceString += ", NumberOfBytes: " + this._numberOfBytes.ToString();

                // For example, "020000" parses to 20000 and is clipped to 16320, which keeps
                // Result_ba at most 16320 bytes.
                if (this._numberOfBytes > 16320)
                {
                    this._numberOfBytes = 16320;
                }
                // A fresh buffer replaces any earlier one, so data from a previous read is dropped
                // here.
                this.Result_ba = new byte[_numberOfBytes];

                // EOT in the header means no packets follow, so phase 2 is never entered; ACK
                // moves on to the packet phase.
                if (this.IsEOT)
                {
                    this.ProtocolDone = true;
                }
                else
                {
                    this.ProtokolPhase++;
                }
            }
            T_TraceClient.TraceMessDateTime(TraceEventType.Verbose, "BIS_V_TCPIP_DLL.Commands.T_RESP_ReadUserDataBulk", "ReadBytes01", null, myTraceString);
            T_TraceClient.TraceMessDateTime(TraceEventType.Stop, "BIS_V_TCPIP_DLL.Commands.T_RESP_ReadUserDataBulk", "ReadBytes01");
        }

        /// <param name="stream"></param>
        private void ReadBytes02(Stream stream)
        {
            T_TraceClient.TraceMessDateTime(TraceEventType.Start, "BIS_V_TCPIP_DLL.Commands.T_RESP_ReadUserDataBulk", "ReadBytes02");
            string myTraceString = "";

            byte[] bytes_ba = new byte[1];
            // Both flags are cleared for every packet, so a previous packet's ACK cannot count for
            // this one.
            this.IsAck = false;
            this.IsEOT = false;
            bytes_ba = new byte[1];
            stream.Read(bytes_ba, 0, bytes_ba.Length);
            if (bytes_ba[0] == 4 /*ASCII.EOT*/ )
            {
                this.IsEOT = true;
            }
            else if (bytes_ba[0] == 6 /*ASCII.ACK*/ )
            {
                this.IsAck = true;

            }
            myTraceString += "IsAck: " + this.IsAck.ToString() + ", IsEOT: " + this.IsEOT.ToString();
            // On a negative reply the next byte is the status number, and no packet follows.
            if ((!this.IsAck) && (!this.IsEOT))
            {
                stream.Read(bytes_ba, 0, bytes_ba.Length);
                this.Statusnumber = (char)bytes_ba[0];
                this.Status_str = T_SharedPoolDLL.GetErrMess_007(this.Statusnumber);
                this.ProtocolDone = true;
                return;
            }

            // Each packet repeats the head index, overwriting the value from the opening header.
            bytes_ba = new byte[1]; //Head Index
            stream.Read(bytes_ba, 0, bytes_ba.Length);
            uint.TryParse(Encoding.ASCII.GetString(bytes_ba), System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out this._headIndex);


            bytes_ba = new byte[3]; //Number of Packets
            stream.Read(bytes_ba, 0, bytes_ba.Length);
            uint.TryParse(Encoding.ASCII.GetString(bytes_ba), System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out this._packetCount);


            // The packet index is parsed but only traced; packets are appended in arrival order,
            // not placed by this index.
            bytes_ba = new byte[3]; //Packet index
            stream.Read(bytes_ba, 0, bytes_ba.Length);
            uint.TryParse(Encoding.ASCII.GetString(bytes_ba), System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out this._packetIndex);


            bytes_ba = new byte[4]; //Length of user data
            stream.Read(bytes_ba, 0, bytes_ba.Length);
            uint.TryParse(Encoding.ASCII.GetString(bytes_ba), System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out this._packetDataBytesCount);

            // Read userdata ---------
            byte[] r_ba = null;
            using (var memstream = new MemoryStream())
            {
                // CopyTo reads until the stream reports its end, so everything left after the
                // packet header becomes Data.
                stream.CopyTo(memstream);
                r_ba = memstream.ToArray();
            }
            this.Data = r_ba;
            // The cast to long compares the uint length and the int array length without overflow.
            // The result is the smaller of the declared and the received length.
            int copy_i = (int)Math.Min((long)PacketDataBytesCount, (long)Data.Length);
            // For example, with a 100-byte buffer, Pos_i 90 and 20 bytes to copy, only the 10 free
            // bytes are copied and Pos_i becomes 100.
            int free_i = Result_ba.Length - Pos_i;
            // Pos_i can exceed the buffer length when it was carried over by ResponseInstance into
            // a smaller buffer.
            if (free_i < 0)
            {
                free_i = 0;
            }
            if (copy_i > free_i)
            {
                copy_i = free_i;
            }
            // When the buffer is full, nothing is copied and Pos_i stays unchanged.
            if (copy_i > 0)
            {
                Array.Copy(Data, 0, Result_ba, Pos_i, copy_i);
            }
            Pos_i += copy_i;

            // After an ACK packet the phase stays 2, so the next ReadBytes call reads the
            // following packet.
            if (this.IsEOT)
            {
                this.ProtocolDone = true;
            }
            myTraceString += ", Head Index: " + this.HeadIndex.ToString();
            myTraceString += "|Number of packets: " + this.PacketCount.ToString();
            myTraceString += ", Packet index: " + this.PacketIndex.ToString();
            myTraceString += ", Data Length: " + this.PacketDataBytesCount.ToString();
            myTraceString += "|User_Data Bulk: |" + T_SharedPoolDLL.ByteArrayToStringLineBreak(true,this.Data);

            T_TraceClient.TraceMessDateTime(TraceEventType.Information, "BIS_V_TCPIP_DLL.Commands.T_RESP_ReadUserDataBulk", "ReadBytes02", null, myTraceString);
            T_TraceClient.TraceMessDateTime(TraceEventType.Stop, "BIS_V_TCPIP_DLL.Commands.T_RESP_ReadUserDataBulk", "ReadBytes02");
        }

        #endregion read bytes

        /// <returns></returns>
        public override string ToString()
        {
            string s = "";

            // Shows only the latest packet's bytes, not the collected Result_ba.
            s += "User_Data Bulk: |" + T_SharedPoolDLL.ByteArrayToStringLineBreak(true, this.Data);

            return s;
        }

        public void NAK_Observer()
        {
            // EOT counts as success, so only a flag that is neither ACK nor EOT throws, carrying
            // the stored status byte.
            if ((!this.IsAck) && (!this.IsEOT))
            {
                throw new Ex_ElnovexProtocol(this.IsAck, (byte)this.Statusnumber);
            }
        }
    }
}
