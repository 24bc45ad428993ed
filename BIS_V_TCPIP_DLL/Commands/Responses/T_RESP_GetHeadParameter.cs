/*
 * Parses a device reply in two ReadBytes steps, with ProtokolPhase choosing the step. The first
 * step reads an acknowledge byte and a status number, records whether the device accepted, and
 * moves to phase 2; a refusal also ends the protocol. The second step reads another acknowledge
 * byte. On success it hands 21 raw bytes to HeadParams; on refusal it reads a fresh status number
 * instead. NAK_Observer runs after both steps and raises Ex_ElnovexProtocol on any refusal. A
 * fresh instance can resume through ResponseInstance, or its phase can be set directly with
 * SetResponse_Phase.
 */
using System.Linq;
using System.Diagnostics;
using System.IO;
using BIS_V_TCPIP_DLL.Helpers;

//Class to read the head parameter response serial from the device

namespace BIS_V_TCPIP_DLL.Commands.Responses
{
    internal class T_RESP_GetHeadParameter : IF_ByteArraySerializable, IF_Response
    {
        #region Variables
        /// <summary>
        /// Phase selector read by ReadBytes: 1 parses the status header, 2 the parameter block, and
        /// any other value throws.
        /// </summary>
        public int ProtokolPhase = 1;


        private bool _protocolDone = false;
        /// <summary>
        /// Set after a refused phase 1 or after any phase 2, meaning the reply is complete.
        /// </summary>
        public bool ProtocolDone { get { return _protocolDone; } private set { _protocolDone = value; } }

        private bool _isAck = false;
        public bool IsAck { get { return _isAck; } private set { _isAck = value; } }

        /// <summary>
        /// The status byte as received, cast to char; NAK_Observer casts it back to byte for the
        /// exception.
        /// </summary>
        public char Statusnumber { get; private set; }

        public string Status_str { get; private set; }


        /// <summary>
        /// readonly Head Parameters
        /// </summary>
        public readonly T_HeadParameters HeadParams = new T_HeadParameters();

        private object _responseInstance;
        /// <summary>
        /// get -> the stored response instance
        /// set -> take over the protocol state of the specified response
        /// </summary>
        public object ResponseInstance
        {
            get { return _responseInstance; }
            // Takes over the phase and done flag of an earlier reply so this instance parses phase
            // 2 next. A non-null value of another type fails the cast with InvalidCastException.
            set
            {
                _responseInstance = value;
                if (_responseInstance != null)
                {
                    var res = (T_RESP_GetHeadParameter)_responseInstance;
                    if (res != null)
                    {
                        this.ProtokolPhase = res.ProtokolPhase;
                        this.ProtocolDone = res.ProtocolDone;
                    }
                }
            }
        }
        #endregion Variables

        #region Constructor

        public T_RESP_GetHeadParameter()
        {
        }

        /// <summary>
        /// Leaves IsAck, the status and HeadParams as they were; only the phase and done flag go
        /// back.
        /// </summary>
        public void InitClass()
        {
            this.ProtokolPhase = 1;
            this.ProtocolDone = false;
        }

        /// <param name="phase_i"></param>
        public void SetResponse_Phase(int phase_i)
        {
            // Nothing checks the range here; a value other than 1 or 2 makes the next ReadBytes
            // throw.
            this.ProtokolPhase = phase_i;
        }

        /// <returns></returns>
        public int GetResponse_Phase()
        {
            return this.ProtokolPhase;
        }

        #endregion Constructor

        #region read bytes

        /// <param name="stream"></param>
        public void ReadBytes(Stream stream)
        {
            T_TraceClient.TraceMessDateTime(TraceEventType.Verbose, "BIS_V_TCPIP_DLL.Commands.T_RESP_GetHeadParameter", "ReadBytes", null, "ProtokolPhase: " + ProtokolPhase.ToString());
            switch (ProtokolPhase)
            {
                case 1: ReadBytes01(stream);
                    break;
                case 2: ReadBytes02(stream);
                    break;
                default: throw new Ex_ElnovexProtocol(false, 7) //Response is not in a valid phase of the protocol
                ;
            }
            // Checked after the phase has stored its status and moved on, so a refusal is raised
            // only once that state is recorded.
            NAK_Observer();
        }

        /// <summary>
        /// This reply is only parsed, never written.
        /// </summary>
        public void WriteBytes(Stream stream)
        {
            throw new System.NotSupportedException();
        }

        /// <param name="stream"></param>
        private void ReadBytes01(Stream stream)
        {
            T_TraceClient.TraceMessDateTime(TraceEventType.Start, "BIS_V_TCPIP_DLL.Commands.T_RESP_GetHeadParameter", "ReadBytes01");
            // Holds the acknowledge byte followed by the status number.
            byte[] bytes_ba = new byte[2];

            IsAck = false;
            stream.Read(bytes_ba, 0, bytes_ba.Length); // ACK + Statusnummer
            if (bytes_ba[0] == 6) // = Ack)
            {
                IsAck = true;
            }
            // The status is stored on both the accepted and the refused path.
            Statusnumber = (char)bytes_ba[1];

            Status_str = T_SharedPoolDLL.GetErrMess_007(Statusnumber); 


            // The phase moves to 2 even on a refusal; ProtocolDone marks that no payload follows.
            ProtokolPhase++;

            if (!IsAck)
            {
                ProtocolDone = true;
            }
                T_TraceClient.TraceMessDateTime(TraceEventType.Stop, "BIS_V_TCPIP_DLL.Commands.T_RESP_GetHeadParameter", "ReadBytes01");
        }


        /// <param name="stream"></param>
        private void ReadBytes02(Stream stream)
        {
            T_TraceClient.TraceMessDateTime(TraceEventType.Start, "BIS_V_TCPIP_DLL.Commands.T_RESP_GetHeadParameter", "ReadBytes02");
            byte[] bytes_ba = new byte[1];
            stream.Read(bytes_ba, 0, bytes_ba.Length);
            IsAck = false;
            if (bytes_ba[0] == 6) // = Ack)
            {
                IsAck = true;
            }
            else
            {//Error-Number
                // On a refusal the following byte is the new status number, read into the same
                // one-byte buffer.
                stream.Read(bytes_ba, 0, bytes_ba.Length);
                Statusnumber = (char)bytes_ba[0];
                Status_str = T_SharedPoolDLL.GetErrMess_007(Statusnumber); 
            }

            if (IsAck)
            {
                // An accepted reply carries a fixed 21-byte block, which goes to HeadParams
                // unparsed.
                bytes_ba = new byte[21];
                stream.Read(bytes_ba, 0, bytes_ba.Length);
                HeadParams.ParamBytes_ba = bytes_ba;

            }
            // After phase 2 the reply is complete whatever its outcome.
            ProtocolDone = true;
            T_TraceClient.TraceMessDateTime(TraceEventType.Stop, "BIS_V_TCPIP_DLL.Commands.T_RESP_GetHeadParameter", "ReadBytes02");
        }

        #endregion read bytes

        /// <returns></returns>
        public override string ToString()
        {
            string s = "";

            // The text shows the phase and then whatever HeadParams.ToString returns.
            s = "ProtokolPhase:" + this.ProtokolPhase.ToString() + "|"
                + this.HeadParams.ToString();

            return s;
        }

        /// <summary>
        /// Throws with IsAck, which is always false here, and the status byte.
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
