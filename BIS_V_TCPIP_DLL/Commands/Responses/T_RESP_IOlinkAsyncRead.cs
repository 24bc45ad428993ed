/*
 * Parses the two-stage reply to an asynchronous IO-Link read. ReadBytes handles one stage per
 * call, dispatching on ProtokolPhase. Stage 1 reads an ACK or NAK plus a status byte. Stage 2
 * reads either the returned data bytes or a NAK status. ResponseInstance carries the phase and
 * done flag into a fresh instance between stages, and NAK_Observer throws after any stage that did
 * not start with ACK.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Text;

using BIS_V_TCPIP_DLL.Helpers;


namespace BIS_V_TCPIP_DLL.Commands.Responses
{
    class T_RESP_IOlinkAsyncRead : IF_ByteArraySerializable, IF_Response
    {
        #region Properties


        /// <summary>
        /// 1 is the acknowledgement stage and 2 the data stage. It becomes 3 after stage 2, when
        /// any further ReadBytes call throws.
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


        public uint DataBytesCount
        {
            get { return this._dataBytesCount; }
            private set { this._dataBytesCount = value; }
        }
        private uint _dataBytesCount;

        public byte[] Data
        { get; private set; }
        #endregion



        #region Interface members

        /// <summary>
        /// Copies only the phase and done flag from the previous instance; Data and the status come
        /// from this instance's own reads. A non-null value that is not a T_RESP_IOlinkAsyncRead
        /// makes the cast throw.
        /// </summary>
        public object ResponseInstance
        {
            get { return this._responseInstance; }
            set
            {
                this._responseInstance = value;
                if (this._responseInstance != null)
                {
                    var previous = (T_RESP_IOlinkAsyncRead)this._responseInstance;

                    if (previous != null)
                    {
                        this.ProtokolPhase = previous.ProtokolPhase;
                        this.ProtocolDone = previous.ProtocolDone;
                    }
                }
            }
        }
        private object _responseInstance;


        public void ReadBytes(Stream stream)
        {
            T_TraceClient.TraceMessDateTime(TraceEventType.Verbose, "BIS_V_TCPIP_DLL.Commands.T_RESP_IOlinkAsyncRead",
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
                    throw new Ex_ElnovexProtocol(false, (byte)Communication.ENum_ErrCodes.PROTOCOL_ERROR);
            }

            this.NAK_Observer();
        }



        public void WriteBytes(Stream stream)
        {
            throw new NotSupportedException();
        }


        /// <summary>
        /// Restarts at stage 1; Data, IsAck and the status keep their last values.
        /// </summary>
        public void InitClass()
        {
            this.ProtokolPhase = 1;
            this.ProtocolDone = false;
        }
        #endregion


        #region Constructor
        public T_RESP_IOlinkAsyncRead()
        {
        }
        #endregion



        #region Methods
        /// <summary>
        /// Always advances to stage 2, even after a NAK. In that case ProtocolDone is set as well,
        /// and NAK_Observer then throws.
        /// </summary>
        private void ReadBytes01(Stream stream)
        {
            T_TraceClient.TraceMessDateTime(TraceEventType.Start, "BIS_V_TCPIP_DLL.Commands.T_RESP_IOlinkAsyncRead",
                "ReadBytes01", "");



            // Two bytes are read at once; the first is ACK or NAK, the second the status code.
            byte[] d1 = new byte[2];


            // Пакет 1:ACK = 06 h (Data are following), NAK = unknown status
            this.IsAck = false;
            stream.Read(d1, 0, d1.Length);
            if (d1[0] == (byte)T_SharedPoolDLL.ACK)
                this.IsAck = true;

            // Set even on ACK, from the status byte after the ACK or NAK.
            Statusnumber = (char)d1[1];
            Status_str = T_SharedPoolDLL.GetErrMess_007(Statusnumber);


            this.ProtokolPhase++;
            if (!this.IsAck)
                this.ProtocolDone = true;


            T_TraceClient.TraceMessDateTime(TraceEventType.Stop, "BIS_V_TCPIP_DLL.Commands.T_RESP_IOlinkAsyncRead",
                "ReadBytes01", "");

        }



        /// <summary>
        /// Always ends the exchange, setting the phase to 3 and ProtocolDone, whether the lead byte
        /// was ACK or not.
        /// </summary>
        private void ReadBytes02(Stream stream)
        {
            T_TraceClient.TraceMessDateTime(TraceEventType.Start, "BIS_V_TCPIP_DLL.Commands.T_RESP_IOlinkAsyncRead",
                "ReadBytes02", "");



            byte[] d1 = new byte[1];


            // Пакет 1:ACK = 06 h (Data are following), NAK = 05 h (no Data available)
            this.IsAck = false;
            stream.Read(d1, 0, d1.Length);
            if (d1[0] == (byte)T_SharedPoolDLL.ACK)
                this.IsAck = true;

            if (this.IsAck)
            {
                // Data Bytes Count
                d1 = new byte[2];
                // Two ASCII digits, so at most 99 data bytes; e.g. "04" reads the next 4 bytes as
                // Data. An unparsable count gives 0 and an empty Data array.
                stream.Read(d1, 0, d1.Length);
                uint.TryParse(Encoding.ASCII.GetString(d1), NumberStyles.Integer, CultureInfo.InvariantCulture,
                    out this._dataBytesCount);

                // Data Bytes
                d1 = new byte[this.DataBytesCount];
                stream.Read(d1, 0, d1.Length);
                this.Data = d1;
            }
            else
            {
                // Without an ACK, the following byte is the status that NAK_Observer raises.
                stream.Read(d1, 0, d1.Length);
                this.Statusnumber = (char)d1[0];
                this.Status_str = T_SharedPoolDLL.GetErrMess_007(this.Statusnumber);
            }

            this.ProtokolPhase++;
            this.ProtocolDone = true;


            T_TraceClient.TraceMessDateTime(TraceEventType.Stop, "BIS_V_TCPIP_DLL.Commands.T_RESP_IOlinkAsyncRead",
                "ReadBytes02", "");
        }



        /// <summary>
        /// Shows the data bytes from stage 2, formatted by the shared helper.
        /// </summary>
        public override string ToString()
        {
            string s = "";

            s += "User_Data: |"
                + T_SharedPoolDLL.ByteArrayToStringLineBreak(true, this.Data);

            return s;
        }


        /// <summary>
        /// Checks only the ACK flag of the latest stage. An EOT is not accepted here, unlike in the
        /// tag and bulk responses.
        /// </summary>
        public void NAK_Observer()
        {
            if (!this.IsAck)
            {
                throw new Ex_ElnovexProtocol(this.IsAck, (byte)this.Statusnumber);
            }
        }
        #endregion
    }
}
