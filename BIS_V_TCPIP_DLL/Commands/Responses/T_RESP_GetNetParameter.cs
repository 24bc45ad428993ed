/*
 * Reads a device reply that arrives in two parts, with ProtokolPhase telling ReadBytes which part
 * comes next. Part 1 is an acknowledge byte plus a status number, after which the phase becomes 2;
 * if the device refused, the protocol is also marked done. Part 2 starts with another acknowledge
 * byte. When accepted, it is followed by 25 raw bytes handed to NetParams; otherwise it is
 * followed by a new status number. After either part, NAK_Observer throws Ex_ElnovexProtocol for a
 * refusal. ResponseInstance copies the phase and done flag from an earlier object, and InitClass
 * resets both.
 */
using System.Linq;
using System.Diagnostics;
using System.IO;
using BIS_V_TCPIP_DLL.Helpers;

//Class to read the net parameter response serial from the device

namespace BIS_V_TCPIP_DLL.Commands.Responses
{
    internal class T_RESP_GetNetParameter : IF_ByteArraySerializable, IF_Response
    {
        #region Variables

        /// <summary>
        /// 1 means the status header is next and 2 means the parameter block; ReadBytes throws for
        /// anything else.
        /// </summary>
        public int ProtokolPhase = 1;
        private bool _protocolDone = false;
        /// <summary>
        /// True once no more bytes of this reply are expected: after a refused part 1 or after part
        /// 2.
        /// </summary>
        public bool ProtocolDone { get { return _protocolDone; } private set { _protocolDone = value; } }

        private bool _isAck = false;
        public bool IsAck { get { return _isAck; } private set { _isAck = value; } }
        
        /// <summary>
        /// The status byte as sent by the device, held as a char and turned back into a byte for
        /// the exception.
        /// </summary>
        public char Statusnumber { get; private set; }

        public string Status_str { get; private set; }

        /// <summary>
        /// readonly NetParams
        /// </summary>
        public readonly T_NetParameters NetParams = new T_NetParameters();

        private object _responseInstance;
        /// <summary>
        /// get -> the stored response instance
        /// set -> take over the protocol state of the specified response
        /// </summary>
        public object ResponseInstance
        {
            get { return _responseInstance; }
            // Lets a fresh object continue at the phase of an earlier one. A non-null value of a
            // different type makes the cast throw InvalidCastException.
            set
            {
                _responseInstance = value;
                if (_responseInstance != null)
                {
                    var res = (T_RESP_GetNetParameter)_responseInstance;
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
        public T_RESP_GetNetParameter()
        {
        }

        /// <summary>
        /// Only the phase and done flag are reset; IsAck, the status and NetParams keep their
        /// values.
        /// </summary>
        public void InitClass()
        {
            this.ProtokolPhase = 1;
            this.ProtocolDone = false;
        }
        #endregion Constructor

        #region read bytes

        /// <param name="stream"></param>
        public void ReadBytes(Stream stream)
        {
            T_TraceClient.TraceMessDateTime(TraceEventType.Verbose, "BIS_V_TCPIP_DLL.Commands.T_RESP_GetNetParameter", "ReadBytes", null, "ProtokolPhase: " + ProtokolPhase.ToString());
            switch (ProtokolPhase)
            {
                case 1: ReadBytes01(stream);
                    break;
                case 2: ReadBytes02(stream);
                    break;
                default: throw new Ex_ElnovexProtocol(false, 7) //Response is not in a valid phase of the protocol
                ;
            }
            // Called once the phase has run, so the status and phase are up to date when a refusal
            // is thrown.
            NAK_Observer();
        }

        /// <summary>
        /// Writing is not part of this reply's role, so it always throws.
        /// </summary>
        public void WriteBytes(Stream stream)
        {
            throw new System.NotSupportedException();
        }

        /// <param name="stream"></param>
        private void ReadBytes01(Stream stream)
        {
            T_TraceClient.TraceMessDateTime(TraceEventType.Start, "BIS_V_TCPIP_DLL.Commands.T_RESP_GetNetParameter", "ReadBytes01");
            // The first byte is the acknowledge flag, the second the status number.
            byte[] bytes_ba = new byte[2];

            IsAck = false;
            stream.Read(bytes_ba, 0, bytes_ba.Length); // ACK + Statusnumber
            if (bytes_ba[0] == 6) //= Ack)
            {
                IsAck = true;
            }
            // The status number is kept even when the device accepted.
            Statusnumber = (char)bytes_ba[1];
            Status_str = T_SharedPoolDLL.GetErrMess_007(Statusnumber); 


            // The phase advances on both outcomes; a refusal additionally sets ProtocolDone below.
            this.ProtokolPhase++;

            if (!IsAck)
            {
                ProtocolDone = true;
            }
            T_TraceClient.TraceMessDateTime(TraceEventType.Stop, "BIS_V_TCPIP_DLL.Commands.T_RESP_GetNetParameter", "ReadBytes01");
        }


        /// <param name="stream"></param>
        private void ReadBytes02(Stream stream)
        {
            T_TraceClient.TraceMessDateTime(TraceEventType.Start, "BIS_V_TCPIP_DLL.Commands.T_RESP_GetNetParameter", "ReadBytes02");
            byte[] bytes_ba = new byte[1];
            stream.Read(bytes_ba, 0, bytes_ba.Length);
            IsAck = false;
            if (bytes_ba[0] == 6) // = Ack)
            {
                IsAck = true;
            }
            else
            {//Error-Number
                // On a refusal, the byte after the flag is the status number, read into the same
                // buffer.
                stream.Read(bytes_ba, 0, bytes_ba.Length);
                Statusnumber = (char)bytes_ba[0];
                Status_str = T_SharedPoolDLL.GetErrMess_007(Statusnumber); 
            }

            if (IsAck)
            {
                // An accepted reply always carries 25 bytes, given to NetParams as a whole.
                bytes_ba = new byte[25];
                stream.Read(bytes_ba, 0, bytes_ba.Length);
                NetParams.ParamBytes_ba = bytes_ba;

            }

            // Part 2 ends the reply in every case.
            ProtocolDone = true;
            T_TraceClient.TraceMessDateTime(TraceEventType.Stop, "BIS_V_TCPIP_DLL.Commands.T_RESP_GetNetParameter", "ReadBytes02");
        }
        #endregion read bytes

        /// <returns></returns>
        public override string ToString()
        {
            string s = "";

            // Phase first, then the text produced by NetParams.ToString.
            s = "ProtokolPhase:" + this.ProtokolPhase.ToString() + "|"
                + this.NetParams.ToString();

            return s;
        }

        public void NAK_Observer()
        {
            // IsAck is false whenever this throws, so the exception always gets false with the
            // status byte.
            if (!this.IsAck)
            {
                throw new Ex_ElnovexProtocol(this.IsAck, (byte)this.Statusnumber);
            }
        }

    }
}
