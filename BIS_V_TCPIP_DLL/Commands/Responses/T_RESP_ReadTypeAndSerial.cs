/*
 * Parses a two-phase device reply whose accepted payload is a head number followed by a counted
 * block of data bytes. ReadBytes dispatches on ProtokolPhase. Phase 1 reads an acknowledge byte
 * and a status number and moves to phase 2. Phase 2 reads a second acknowledge byte and, when
 * accepted, a one-digit ASCII head number, a two-digit ASCII count and then that many bytes into
 * Data. When refused, phase 2 reads a status number instead. NAK_Observer raises
 * Ex_ElnovexProtocol after either phase on a refusal. ResponseInstance carries the phase of an
 * earlier object over, and InitClass returns to phase 1.
 */
using System.Text;
using System.IO;
using BIS_V_TCPIP_DLL.Helpers;

using System.Diagnostics;

//Class to read the response serial

namespace BIS_V_TCPIP_DLL.Commands.Responses
{
    internal class T_RESP_ReadTypeAndSerial: IF_ByteArraySerializable, IF_Response
    {
        #region Variables

        /// <summary>
        /// 1 selects the status header and 2 the payload; any other value makes ReadBytes throw.
        /// </summary>
        public int ProtokolPhase = 1;

        private bool _protocolDone = false;
        /// <summary>
        /// True after a refused phase 1 or after any phase 2.
        /// </summary>
        public bool ProtocolDone { get { return _protocolDone; } private set { _protocolDone = value; } }

        private bool _isAck = false;
        public bool IsAck { get { return _isAck; } private set { _isAck = value; } }
       
        /// <summary>
        /// Raw status byte stored as a char; NAK_Observer turns it back into a byte.
        /// </summary>
        public char Statusnumber { get; private set; }

        public string Status_str { get; private set; }

        /// <summary>
        /// Head Number
        /// </summary>
        private uint _headNumber = 0;
        /// <summary>
        /// Parsed from one ASCII digit in phase 2. A byte that is not a digit leaves it 0.
        /// </summary>
        public uint HeadNumber { get { return _headNumber; } private set { _headNumber = value; } }

        /// <summary>
        /// Data Bytes Count
        /// </summary>
        private uint _dataBytesCount = 0;
        /// <summary>
        /// Parsed from two ASCII digits, so it ranges from 0 to 99. It also sizes the Data array
        /// read in phase 2.
        /// </summary>
        public uint DataBytesCount { get { return _dataBytesCount; } private set { _dataBytesCount = value; } }

        /// <summary>
        /// Data
        /// </summary> 
        public byte[] Data { get; private set; }

        /// <summary>
        /// Copies the phase and done state from the previous response, so phase 2 follows phase 1.
        /// </summary>
        private object _responseInstance;
        public object ResponseInstance
        {
            get { return _responseInstance; }
            set
            {
                _responseInstance = value;
                // The as-cast turns a value of another type into null, so such a value is stored
                // but changes no state.
                T_RESP_ReadTypeAndSerial previous = _responseInstance as T_RESP_ReadTypeAndSerial;
                if (previous != null)
                {
                    this.ProtokolPhase = previous.ProtokolPhase;
                    this.ProtocolDone = previous.ProtocolDone;
                }
            }
        }

        #endregion Variables

        /// <summary>
        /// IsAck, the status, HeadNumber, DataBytesCount and Data are not reset here.
        /// </summary>
        public void InitClass()
        {
            this.ProtokolPhase = 1;
            this.ProtocolDone = false;
        }
        #region read bytes

        /// <param name="stream"></param>
        public void ReadBytes(Stream stream)
        {
            T_TraceClient.TraceMessDateTime(TraceEventType.Verbose, "BIS_V_TCPIP_DLL.Commands.T_RESP_ReadTypeAndSerial", "ReadBytes", null, "ProtokolPhase: " + ProtokolPhase.ToString());
            switch (ProtokolPhase)
            {
                case 1: ReadBytes01(stream);
                    break;
                case 2: ReadBytes02(stream);
                    break;
                default: throw new Ex_ElnovexProtocol(false, 7) //Response is not in a valid phase of the protocol
                ;
            }
            // Runs after the phase has updated its state, so a refusal is raised only once the
            // status and phase are recorded.
            NAK_Observer();
        }

        /// <summary>
        /// This reply is only parsed from the device, never written.
        /// </summary>
        public void WriteBytes(Stream stream)
        {
            throw new System.NotSupportedException();
        }

        /// <param name="stream"></param>
        private void ReadBytes01(Stream stream)
        {
            T_TraceClient.TraceMessDateTime(TraceEventType.Start, "BIS_V_TCPIP_DLL.Commands.T_RESP_ReadTypeAndSerial", "ReadBytes01");
            // Acknowledge byte followed by the status number.
            byte[] bytes_ba = new byte[2];

            IsAck = false;
            stream.Read(bytes_ba, 0, bytes_ba.Length); // ACK + Statusnummer
            if (bytes_ba[0] == 6) // ASCII.ACK)
            {
                IsAck = true;
            }
            // Stored on both outcomes, so an accepted reply still exposes its status text.
            Statusnumber = (char)bytes_ba[1];
            Status_str = T_SharedPoolDLL.GetErrMess_007(Statusnumber); 


            // Advances even on a refusal; ProtocolDone then marks the end.
            ProtokolPhase++;

            if (!IsAck)
            {
                ProtocolDone = true;
            }
            T_TraceClient.TraceMessDateTime(TraceEventType.Stop, "BIS_V_TCPIP_DLL.Commands.T_RESP_ReadTypeAndSerial", "ReadBytes01");
        }


        /// <param name="stream"></param>
        private void ReadBytes02(Stream stream)
        {
            T_TraceClient.TraceMessDateTime(TraceEventType.Start, "BIS_V_TCPIP_DLL.Commands.T_RESP_ReadTypeAndSerial", "ReadBytes02");
            byte[] bytes_ba = new byte[1];
            stream.Read(bytes_ba, 0, bytes_ba.Length);
            IsAck = false;
            if (bytes_ba[0] == 6) // ASCII.ACK
            {
                IsAck = true;
            }
            else
            {
                // On a refusal the next byte is the status number, read into the same buffer.
                stream.Read(bytes_ba, 0, bytes_ba.Length);
                Statusnumber = (char)bytes_ba[0];
                Status_str = T_SharedPoolDLL.GetErrMess_007(Statusnumber); 
            }

            if (IsAck)
            {
                // The one-byte buffer is reused for the head number digit. TryParse writes
                // straight into the backing field and sets it to 0 when the byte is not a digit.
                stream.Read(bytes_ba, 0, bytes_ba.Length);
                uint.TryParse(Encoding.ASCII.GetString(bytes_ba), System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out _headNumber);
                byte[] bytes_ba2 = new byte[2];
                stream.Read(bytes_ba2, 0, bytes_ba2.Length);
                // For example, "12" gives 12. Text that does not parse gives 0, and then no data
                // bytes are read.
                uint.TryParse(Encoding.ASCII.GetString(bytes_ba2), System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out _dataBytesCount);
                // The array is sized by the parsed count, so the payload length follows the two
                // digits exactly.
                byte[] data_ba = new byte[DataBytesCount];
                stream.Read(data_ba, 0, data_ba.Length);
                this.Data = data_ba;

            }
            // Phase 2 always completes the reply.
            ProtocolDone = true;
            T_TraceClient.TraceMessDateTime(TraceEventType.Stop, "BIS_V_TCPIP_DLL.Commands.T_RESP_ReadTypeAndSerial", "ReadBytes02");
        }

        #endregion read bytes

        /// <returns></returns>
        public override string ToString()
        {
            string s = "";

            // Data stays null until an ACK phase 2, so before then no data text is shown.
            s = "ProtokolPhase:" + this.ProtokolPhase.ToString()
                + ", DataBytesCount: " + this.DataBytesCount.ToString() + "|"
                + Encoding.ASCII.GetString(this.Data ?? new byte[0]);

            return s;
        }

        /// <summary>
        /// Throws with IsAck, which is always false at that point, and the status byte.
        /// </summary>
        public void NAK_Observer()
        {
            if (!this.IsAck)
            {
                throw new Ex_ElnovexProtocol(this.IsAck, (byte)this.Statusnumber);
            }
        }


    }
}
