/*
 * Parses the two-frame reply that reports how many tags a reader head holds, one frame per
 * ReadBytes call. The first frame carries an ACK byte and a status character and advances
 * ProtokolPhase to 2. The second carries ACK or EOT, then the head index and a three-digit tag
 * count, and sets ProtocolDone. ResponseInstance carries the phase and done flag into a new
 * instance between frames. NAK_Observer throws Ex_ElnovexProtocol after each frame whose first
 * byte was not ACK.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Text;
using BIS_V_TCPIP_DLL.Commands;
using BIS_V_TCPIP_DLL.Helpers;

namespace BIS_V_TCPIP_DLL.Commands.Responses
{
    internal class T_RESP_GetNumberOfTags : IF_ByteArraySerializable, IF_Response
    {
        public int ProtokolPhase = 1;

        #region Properties

        private bool _protocolDone;

        private bool _isAck;

        private bool _isEOT;

        private object _responseInstance;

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

        public bool IsEOT
        {
            get { return _isEOT; }
            private set { _isEOT = value; }
        }

        public char Statusnumber { get; private set; }

        public string Status_str { get; private set; }

        /// <summary>
        /// Copies only ProtokolPhase and ProtocolDone from the previous instance; HeadIndex and
        /// NumberOfTags are read from the second frame.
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
                    T_RESP_GetNumberOfTags resp = (T_RESP_GetNumberOfTags)_responseInstance;
                    if (resp != null)
                    {
                        ProtokolPhase = resp.ProtokolPhase;
                        ProtocolDone = resp.ProtocolDone;
                    }
                }
            }
        }

        private int _headIndex;

        public int HeadIndex
        {
            get { return _headIndex; }
            private set { _headIndex = value; }
        }

        private int _numberOfTags;

        public int NumberOfTags
        {
            get { return _numberOfTags; }
            private set { _numberOfTags = value; }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// The field initializer already sets phase 1, so a new instance works without a call to
        /// InitClass.
        /// </summary>
        public T_RESP_GetNumberOfTags()
        {
        }

        /// <summary>
        /// Resets the phase and both flags, but keeps IsAck, HeadIndex, NumberOfTags and the
        /// status.
        /// </summary>
        public void InitClass()
        {
            ProtokolPhase = 1;
            ProtocolDone = false;
            IsEOT = false;
        }

        #endregion

        #region Methods

        public void ReadBytes(Stream stream)
        {
            T_TraceClient.TraceMessDateTime(TraceEventType.Verbose, "BIS_V_TCPIP_DLL.Commands.T_RESP_GetNumberOfTags", "ReadBytes", "", "ProtokolPhase: " + ProtokolPhase.ToString());
            // Phase 3 or any other value throws with status 7.
            switch (this.ProtokolPhase)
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

            NAK_Observer();
        }

        public void WriteBytes(Stream stream)
        {
            throw new NotSupportedException();
        }

        private void ReadBytes01(Stream stream)
        {
            T_TraceClient.TraceMessDateTime(TraceEventType.Start, "BIS_V_TCPIP_DLL.Commands.T_RESP_GetNumberOfTags", "ReadBytes01", "");
            // Both bytes are read in one call, so the status is decoded even for an ACK.
            byte[] buffer = new byte[2];

            IsAck=false;
            stream.Read(buffer, 0, buffer.Length);
            if (buffer[0] == T_SharedPoolDLL.ACK)
                IsAck = true;
            this.Statusnumber = (char)buffer[1];
            this.Status_str = T_SharedPoolDLL.GetErrMess_007(this.Statusnumber);
            // The phase advances before the ACK check, so after a NAK the instance is in phase 2
            // with ProtocolDone set.
            this.ProtokolPhase++;
            if (!IsAck)
                this.ProtocolDone = true;
            T_TraceClient.TraceMessDateTime(TraceEventType.Stop, "BIS_V_TCPIP_DLL.Commands.T_RESP_GetNumberOfTags", "ReadBytes01", "");
        }

        private void ReadBytes02(Stream stream)
        {
            T_TraceClient.TraceMessDateTime(TraceEventType.Start, "BIS_V_TCPIP_DLL.Commands.T_RESP_GetNumberOfTags", "ReadBytes02", "");
            byte[] buffer = new byte[1];

            IsAck = false;
            stream.Read(buffer, 0, buffer.Length);
            if (buffer[0] == T_SharedPoolDLL.ACK)
                IsAck = true;
            else if (buffer[0] == T_SharedPoolDLL.EOT)
                IsEOT = true;
            else
            {
                // A byte that is neither ACK nor EOT is followed by a status byte, read into the
                // same one-byte buffer.
                stream.Read(buffer, 0, buffer.Length);
                this.Statusnumber = (char)buffer[0];
                this.Status_str = T_SharedPoolDLL.GetErrMess_007(this.Statusnumber);
                this.ProtocolDone = true;
            }

            // For example, the payload "1012" after the first byte gives head index 1 and 12 tags;
            // a field that fails to parse is stored as 0.
            if (IsAck || IsEOT)
            {
                buffer = new byte[1];
                stream.Read(buffer, 0, buffer.Length);
                String sTemp = Encoding.ASCII.GetString(buffer);
                Int32.TryParse(sTemp, NumberStyles.Integer, CultureInfo.InvariantCulture, out this._headIndex);

                buffer = new byte[3];
                stream.Read(buffer, 0, buffer.Length);
                sTemp = Encoding.ASCII.GetString(buffer);
                Int32.TryParse(sTemp, NumberStyles.Integer, CultureInfo.InvariantCulture, out this._numberOfTags);

                this.ProtocolDone = true;
            }
            T_TraceClient.TraceMessDateTime(TraceEventType.Stop, "BIS_V_TCPIP_DLL.Commands.T_RESP_GetNumberOfTags", "ReadBytes02", "");
        }

        public override string ToString()
        {
            return "" +
                          "HeadIndex: " + HeadIndex.ToString() + ", " +
              "NumberOfTags: " + NumberOfTags.ToString();
        }

        #endregion

        #region Internal Methods

        public void NAK_Observer()
        {
            if (!IsAck)
            {
                throw new Ex_ElnovexProtocol(this.IsAck, (byte)this.Statusnumber);
            }
        }

        #endregion
    }//  class
}
