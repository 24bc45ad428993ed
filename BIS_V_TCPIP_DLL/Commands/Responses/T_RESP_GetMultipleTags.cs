/*
 * Parses a reader's multi-frame tag-list reply, one ReadBytes call per received frame, with
 * ProtokolPhase choosing the layout. Phase 1 reads a header giving the head index, ID type, tag
 * count and ID byte count, then moves to phase 2. Each phase-2 call reads a packet header and as
 * many tag records as its data length holds, appending them to Tags, until an EOT packet sets
 * ProtocolDone. ResponseInstance lets a fresh instance take over a previous one's state between
 * frames. After each frame, NAK_Observer raises Ex_ElnovexProtocol unless the reply was accepted.
 */
using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Text;
using BIS_V_TCPIP_DLL.Commands;
using BIS_V_TCPIP_DLL.Helpers;

namespace BIS_V_TCPIP_DLL.Commands.Responses
{
    internal class T_RESP_GetMultipleTags : IF_ByteArraySerializable, IF_Response
    {
        /// <summary>
        /// InitClass sets this to 1. ReadBytes01 advances it to 2 and an EOT packet to 3, after
        /// which ReadBytes rejects further frames.
        /// </summary>
        public int ProtokolPhase = 1;

        #region Properties

        public bool ProtocolDone
        {
            get { return _protocolDone; }
            private set { _protocolDone = value; }
        }

        public bool IsAck
        {
            get { return _isAck; }
            private set { _isAck = value; }
        }

        /// <summary>
        /// Set only by a phase-2 packet whose first byte is EOT; it marks the last packet and
        /// exempts that frame from NAK_Observer.
        /// </summary>
        public bool IsEOT;

        public char Statusnumber { get; private set; }

        public string Status_str { get; private set; }

        public int HeadIndex
        {
            get { return _headIndex; }
            private set { _headIndex = value; }
        }

        public bool IsEPC
        {
            get { return _isEPC; }
            private set
            {
                _isEPC = value;
                // Setting IsEPC also sets IDType to "EPC" or "TID", so IDType follows whichever of
                // the two was assigned last.
                if (_isEPC)
                    IDType = "EPC";
                else
                    IDType = "TID";
            }
        }

        string _iDType = "";
        public string IDType
        {
            get { return _iDType; }
            private set { _iDType = value; }
        }

        public int IDLength
        {
            get { return _IDLength; }
            private set { _IDLength = value; }
        }

        public int NumberOfTags
        {
            get { return _numberOfTags; }
            private set { _numberOfTags = value; }
        }

        public int NumberOfBytes
        {
            get { return _numberOfBytes; }
            private set { _numberOfBytes = value; }
        }

        public int NumberOfPackets
        {
            get { return _numberOfPackets; }
            private set { _numberOfPackets = value; }
        }

        public int PacketIndex
        {
            get { return _packetIndex; }
            private set { _packetIndex = value; }
        }

        public int CurrentDataLength
        {
            get { return _currentDataLength; }
            private set { _currentDataLength = value; }
        }

        /// <summary>
        /// Number of tag records in the current packet, computed in ReadBytes02 as
        /// CurrentDataLength / (NumberOfBytes + 2).
        /// </summary>
        public int TagPerPacket_i;

        Collection<T_TagData> _tags = new Collection<T_TagData>();
        public Collection<T_TagData> Tags
        {
            get { return _tags; }
            private set { _tags = value; }
        }

        /// <summary>
        /// The setter copies the phase, flags and header counts from a previous response of this
        /// same type and appends clones of its tags, so parsing can go on in a new object. A value
        /// of any other type throws InvalidCastException at the cast. HeadIndex, NumberOfPackets
        /// and PacketIndex are not copied; every phase-2 header reads them again.
        /// </summary>
        public object ResponseInstance
        {
            get
            {
                return _responseInstance;
            }
            set
            {
                _responseInstance = value;
                if (_responseInstance != null)
                {
                    T_RESP_GetMultipleTags resp = (T_RESP_GetMultipleTags)_responseInstance;
                    if (resp != null)
                    {
                        ProtokolPhase = resp.ProtokolPhase;
                        IsEOT = resp.IsEOT;
                        TagPerPacket_i = resp.TagPerPacket_i;
                        ProtocolDone = resp.ProtocolDone;
                        IsEPC = resp.IsEPC;
                        IDType = resp.IDType;
                        IDLength = resp.IDLength;
                        NumberOfTags = resp.NumberOfTags;
                        NumberOfBytes = resp.NumberOfBytes;
                        CurrentDataLength = resp.CurrentDataLength;

                        // Tags are appended, not replaced, so the collection grows with each
                        // assignment.
                        if (resp.Tags != null && resp.Tags.Count > 0)
                        {
                            foreach (T_TagData tag in resp.Tags)
                            {
                                Tags.Add((T_TagData)tag.Clone());
                            }
                        }
                    }
                }
            }
        }
        #endregion

        #region Constructors

        public T_RESP_GetMultipleTags()
        {
            InitClass();
        }

        /// <summary>
        /// Returns the instance to the start of a phase-1 header; HeadIndex, IDLength and the
        /// status fields keep their previous values.
        /// </summary>
        public void InitClass()
        {
            ProtokolPhase = 1;
            ProtocolDone = false;
            IsEOT = false;
            if (_tags != null && _tags.Count > 0)
                _tags.Clear();
            IsEPC = false;
            // This runs after IsEPC = false has set IDType to "TID", so a reset instance reports
            // an empty IDType.
            IDType = "";
            NumberOfTags = 0;
            NumberOfBytes = 0;
            CurrentDataLength = 0;
        }

        #endregion

        #region Methods

        public void ReadBytes(Stream stream)
        {
            T_TraceClient.TraceMessDateTime(TraceEventType.Verbose, "BIS_V_TCPIP_DLL.Commands.T_RESP_GetMultipleTags", "ReadBytes", "", "ProtokolPhase: " + ProtokolPhase.ToString());
            // Only phases 1 and 2 are valid. Any other value, such as 3 after the EOT packet,
            // throws Ex_ElnovexProtocol with status 7 before NAK_Observer runs.
            switch (ProtokolPhase)
            {
                case 1:
                    this.ReadBytes01(stream);
                    break;
                case 2:
                    this.ReadBytes02(stream);
                    break;
                default:
                    throw new Ex_ElnovexProtocol(false, 7);
            }

            // This runs after every frame, so a negative reply throws only after its status has
            // been stored.
            NAK_Observer();

        }

        public void WriteBytes(Stream stream)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// After the ACK byte, the header frame holds ASCII text: one head-index digit, 'E' or 'T',
        /// three tag-count digits and two ID-byte-count digits. For example, "1E00513" gives head
        /// 1, EPC, 5 tags and 13 bytes per ID.
        /// </summary>
        private void ReadBytes01(Stream stream)
        {
            T_TraceClient.TraceMessDateTime(TraceEventType.Start, "BIS_V_TCPIP_DLL.Commands.T_RESP_GetMultipleTags", "ReadBytes01", "");
            byte[] buffer;
            string sTemp;
            
            this._protocolDone = false;
            IsAck = false;

            //control ACK
            buffer = new byte[1];
            stream.Read(buffer, 0, buffer.Length);
            if (buffer[0] == T_SharedPoolDLL.ACK)
                IsAck = true;
            else
            {
                // A non-ACK first byte is followed by one status byte. ProtocolDone is set and the
                // phase stays 1, leaving NAK_Observer to decide whether to throw.
                buffer = new byte[1];
                stream.Read(buffer, 0, buffer.Length);
                this.Statusnumber = (char)buffer[0];
                this.Status_str = T_SharedPoolDLL.GetErrMess_007(this.Statusnumber);
                this.ProtocolDone = true;
                return;
            }
            buffer = new byte[1];
            stream.Read(buffer, 0, buffer.Length);
            sTemp = Encoding.ASCII.GetString(buffer);
            // TryParse stores 0 when the text does not parse, so a malformed field reads as zero
            // rather than throwing.
            Int32.TryParse(sTemp, NumberStyles.Integer, CultureInfo.InvariantCulture, out this._headIndex);
            buffer = new byte[1];
            stream.Read(buffer, 0, buffer.Length);
            sTemp = Encoding.ASCII.GetString(buffer);
            // Any letter other than 'E' or 'T' leaves IsEPC, and with it IDType, unchanged.
            switch (sTemp)
            {
                case "E":
                    IsEPC = true;
                    break;
                case "T":
                    IsEPC = false;
                    break;
            }  
            buffer = new byte[3];
            stream.Read(buffer, 0, buffer.Length);
            sTemp = Encoding.ASCII.GetString(buffer);
            Int32.TryParse(sTemp, NumberStyles.Integer, CultureInfo.InvariantCulture, out this._numberOfTags);
            // A zero count is only traced. Parsing continues, but ReadTagData later returns
            // without reading any record.
            if (this._numberOfTags == 0)
            {
                T_TraceClient.TraceMessDateTime(TraceEventType.Warning, "BIS_V_TCPIP_DLL.Commands.T_RESP_GetMultipleTags", "ReadBytes01", "", "Zero tags count!");
            }
            buffer = new byte[2];
            stream.Read(buffer, 0, buffer.Length);
            sTemp = Encoding.ASCII.GetString(buffer);
            Int32.TryParse(sTemp, NumberStyles.Integer, CultureInfo.InvariantCulture, out this._numberOfBytes);
            // With a zero ID length the method returns before the phase advance, so ProtokolPhase
            // stays 1 and ProtocolDone stays false.
            if (this._numberOfBytes == 0)
            {
                return;
            }
            else
            {
                IDLength = NumberOfBytes;
            }

            string str="";
            str = "Head Index: " + HeadIndex.ToString();
            str += "|IsEPC: " + IsEPC.ToString();
            str += "|Number of tags: " + NumberOfTags.ToString();
            str += "|ID bytes count: " + NumberOfBytes.ToString();
            T_TraceClient.TraceMessDateTime(TraceEventType.Verbose, "BIS_V_TCPIP_DLL.Commands.T_RESP_GetMultipleTags", "ReadBytes01", "", str);


            // Only a complete header moves the protocol to phase 2.
            ProtokolPhase = ProtokolPhase + 1;

            T_TraceClient.TraceMessDateTime(TraceEventType.Stop, "BIS_V_TCPIP_DLL.Commands.T_RESP_GetMultipleTags", "ReadBytes01", "");
        }

        /// <summary>
        /// After the ACK or EOT byte, a packet frame holds one head-index digit, three digits for
        /// the packet count, three for the packet index and six for the data length, followed by
        /// the tag records.
        /// </summary>
        private void ReadBytes02(Stream stream)
        {
            T_TraceClient.TraceMessDateTime(TraceEventType.Start, "BIS_V_TCPIP_DLL.Commands.T_RESP_GetMultipleTags", "ReadBytes02", "");
            byte[] buffer= new byte[0];
            string sTemp;
            this.IsAck = false;
            this.IsEOT = false;

            //control ACK and NAK or EOT
            buffer = new byte[1];
            stream.Read(buffer, 0, buffer.Length);
            // EOT is tested first, so the last packet sets IsEOT while IsAck stays false.
            if (buffer[0] == T_SharedPoolDLL.EOT)
            {
                this.IsEOT = true;
            }
            else
            {
                if (buffer[0] == T_SharedPoolDLL.ACK)
                    this.IsAck = true;
            }
            // A NAK carries only its status byte; '1' ends the list without an error.
            if (!this.IsAck && !this.IsEOT)
            {
                stream.Read(buffer, 0, buffer.Length);
                this.Statusnumber = (char)buffer[0];
                this.Status_str = T_SharedPoolDLL.GetErrMess_007(this.Statusnumber);
                this.ProtocolDone = true;
                return;
            }
            buffer = new byte[1];
            stream.Read(buffer, 0, buffer.Length);
            sTemp = Encoding.ASCII.GetString(buffer);
            Int32.TryParse(sTemp, NumberStyles.Integer, CultureInfo.InvariantCulture, out this._headIndex);

            buffer = new byte[3];
            stream.Read(buffer, 0, buffer.Length);
            sTemp = Encoding.ASCII.GetString(buffer);
            Int32.TryParse(sTemp, NumberStyles.Integer, CultureInfo.InvariantCulture, out this._numberOfPackets);
            buffer = new byte[3];
            stream.Read(buffer, 0, buffer.Length);
            sTemp = Encoding.ASCII.GetString(buffer);
            Int32.TryParse(sTemp, NumberStyles.Integer, CultureInfo.InvariantCulture, out this._packetIndex);
            buffer = new byte[6];
            stream.Read(buffer, 0, buffer.Length);
            sTemp = Encoding.ASCII.GetString(buffer);
            Int32.TryParse(sTemp, NumberStyles.Integer, CultureInfo.InvariantCulture, out this._currentDataLength);

            // Each record is one metric digit, one skipped byte and NumberOfBytes ID bytes, hence
            // NumberOfBytes + 2. For example, a data length of 75 with 13-byte IDs gives 75 / 15 =
            // 5 records.
            TagPerPacket_i = CurrentDataLength / (NumberOfBytes + 2);
            string str;
            str = "Head Index: " + HeadIndex.ToString();
            str += "|PacketIndex/Number of packets: " + PacketIndex.ToString() + "//" + NumberOfPackets.ToString();
            str += "|TagPerPacket: " + TagPerPacket_i.ToString();
            str += ", data length: " + CurrentDataLength.ToString();
            T_TraceClient.TraceMessDateTime(TraceEventType.Verbose, "BIS_V_TCPIP_DLL.Commands.T_RESP_GetMultipleTags", "ReadBytes02", "", str);
            

            for (int i = 0; i < TagPerPacket_i; i++)
            {
                // Stops early when the frame holds fewer records than its data length promises;
                // this check needs a seekable stream.
                if (stream.Position >= stream.Length)
                    break;
                T_TraceClient.TraceMessDateTime(TraceEventType.Verbose, "BIS_V_TCPIP_DLL.Commands.T_RESP_GetMultipleTags", "ReadBytes02", "", "ReadTagData: " + i.ToString());
                ReadTagData(stream);
            }

            // Only an EOT packet ends the protocol. After an ACK packet the phase stays 2, so the
            // next frame is read as another packet.
            if (IsEOT)
            {
                T_TraceClient.TraceMessDateTime(TraceEventType.Verbose, "BIS_V_TCPIP_DLL.Commands.T_RESP_GetMultipleTags", "ReadBytes02", "", "EOT - last packet");
                ProtokolPhase = ProtokolPhase + 1;
                this.ProtocolDone = true;
            }

            T_TraceClient.TraceMessDateTime(TraceEventType.Stop, "BIS_V_TCPIP_DLL.Commands.T_RESP_GetMultipleTags", "ReadBytes02", "");
        }

        /// <summary>
        /// Reads one tag record, adds it to Tags and returns it. When the header reported zero
        /// tags, it returns null without reading anything.
        /// </summary>
        private T_TagData ReadTagData(Stream stream)
        {
            int curMetric=0;
            byte[] buffer = null;
            T_TagData _tagData = null;
            int byteCount = NumberOfBytes;
            byte[] idBytes = null;

            if (NumberOfTags == 0)
                return _tagData;
            buffer = new byte[1];
            stream.Read(buffer, 0, buffer.Length);
            Int32.TryParse(Encoding.ASCII.GetString(buffer), NumberStyles.Integer, CultureInfo.InvariantCulture, out curMetric);
            // Skips one byte between the metric digit and the ID field; its value is not used.
            stream.ReadByte();
            buffer = T_SharedPoolDLL.ReadBytesFromStream(stream, NumberOfBytes);

            // The first byte of the ID field gives the ID's length, and the ID is taken from the
            // end of the field. With NumberOfBytes 13 and a length byte of 12, j is 1 and idBytes
            // holds bytes 1 to 12.
            byteCount = (buffer != null && buffer.Length > 0) ? (int)buffer[0] : 0;
            // Every record overwrites IDLength, so after a packet it holds the last record's
            // length.
            IDLength = byteCount;
            // A length of zero, a length above 64 or above NumberOfBytes, or a short buffer leaves
            // idBytes null. The record is still created and added with that length.
            if (byteCount > 0 && byteCount <= 64 && byteCount <= NumberOfBytes && NumberOfBytes <= buffer.Length)
            {
                // rest tag data
                int j = 0;
                j = NumberOfBytes - byteCount;
                idBytes = new byte[byteCount];
                Array.Copy(buffer, j, idBytes, 0, byteCount);
            }

            _tagData = new T_TagData(false,
                                    HeadIndex,
                                    curMetric,
                                    IsEPC,
                                    byteCount,
                                    idBytes);
            T_TraceClient.TraceMessDateTime(TraceEventType.Verbose, "BIS_V_TCPIP_DLL.Commands.T_RESP_GetMultipleTags", "ReadTagData", "", _tagData.ToString());
            if (_tagData != null)
                Tags.Add(_tagData);
            return _tagData;
        }

        /// <summary>
        /// Concatenates the text of every collected tag; an empty list gives an empty string.
        /// </summary>
        public override string ToString()
        {
            string str = "";
            if (Tags != null && Tags.Count > 0)
            {
                foreach (T_TagData tagData in Tags)
                {
                    str += tagData.ToString();
                }
            }
            return str;
        }

        #endregion

        #region Internal Methods

        public void NAK_Observer()
        {
            // Accepts an ACK, an EOT, or a NAK whose status is '1'; any other status throws.
            if (!IsAck && !IsEOT && Statusnumber != '1')
            {
                throw new Ex_ElnovexProtocol(IsAck, (byte)Statusnumber);
            }
        }

        #endregion

        #region Private Fields

        private bool _protocolDone;
        private bool _isAck;

        private int _headIndex;
        private bool _isEPC;
        private int _IDLength;
        private int _numberOfTags;
        private int _numberOfBytes;
        private int _numberOfPackets;
        private int _packetIndex;
        private int _currentDataLength;

        private object _responseInstance;

        #endregion
    }//   class
}
