/*
 * Parses a device reply from a stream in two ReadBytes calls, with ProtokolPhase choosing the
 * step. Phase 1 reads an acknowledge byte and a status number, then moves to phase 2. Phase 2
 * reads a second acknowledge byte and, if accepted, two ASCII bytes that Data stores and
 * AntPower_str shows upper-cased. NAK_Observer runs after each phase and turns a refused reply
 * into an Ex_ElnovexProtocol exception. ResponseInstance lets a new object carry on from the phase
 * of an earlier one, and InitClass returns it to phase 1.
 */
using System;
using System.Linq;
using System.Text;
using System.Diagnostics;
using System.IO;
using BIS_V_TCPIP_DLL.Helpers;

//Class to read the antenna power response serial from the device

namespace BIS_V_TCPIP_DLL.Commands.Responses
{
    internal class T_RESP_GetAntennaPower : IF_ByteArraySerializable, IF_Response
    {
        #region Variables
        /// <summary>
        /// Chooses what ReadBytes parses next: 1 for the status header, 2 for the payload. Any
        /// other value makes ReadBytes throw. It is public so callers and ResponseInstance can set
        /// it.
        /// </summary>
        public int ProtokolPhase = 1;


        private bool _protocolDone = false;
        /// <summary>
        /// Becomes true after a refused phase 1 or after any phase 2, meaning no more bytes belong
        /// to this reply.
        /// </summary>
        public bool ProtocolDone { get { return _protocolDone; } private set { _protocolDone = value; } }

        private bool _isAck = false;
        public bool IsAck { get { return _isAck; } private set { _isAck = value; } }
        
        /// <summary>
        /// The raw status byte cast to char. NAK_Observer casts it back to byte when it builds the
        /// exception.
        /// </summary>
        public char Statusnumber { get; private set; }

        public string Status_str { get; private set; }

        /// <summary>
        /// Fixed two-byte buffer; the Data setter copies into it instead of replacing it.
        /// </summary>
        private byte[] _data = new byte[2];
        public byte[] Data { get { return _data; } private set 
        {
            byte[] data = value;
            // A null value leaves the earlier bytes and AntPower_str as they were.
            if (data == null)
            {
                return ;
            }
            // Input longer than two bytes makes Array.Copy throw. ReadBytes02 always passes
            // exactly two.
            Array.Copy(data, 0, this._data, 0, data.Length);
            // Recomputed on every set, so the ASCII bytes "0a" give "0A".
            this.AntPower_str = Encoding.ASCII.GetString(this._data).ToUpper();
        } 
        }

        /// <summary>
        /// Antenna Power String from the device
        /// </summary>
        public string AntPower_str { get; private set; }


        private object _responseInstance;
        /// <summary>
        /// get -> the stored response instance
        /// set -> take over the protocol state of the specified response
        /// </summary>
        public object ResponseInstance
        {
            get { return _responseInstance; }
            // Copies the phase and done flag from an earlier reply so a fresh instance parses
            // phase 2 next. A non-null value of another type makes the cast throw
            // InvalidCastException.
            set
            {
                _responseInstance = value;
                if (_responseInstance != null)
                {
                    var res = (T_RESP_GetAntennaPower)_responseInstance;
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

        public T_RESP_GetAntennaPower()
        {
        }

        /// <summary>
        /// Resets only the phase and the done flag; IsAck, the status and Data keep their last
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
            T_TraceClient.TraceMessDateTime(TraceEventType.Verbose, "BIS_V_TCPIP_DLL.Commands.T_RESP_GetAntennaPower", "ReadBytes", null, "ProtokolPhase: " + ProtokolPhase.ToString());
            switch (ProtokolPhase)
            {
                case 1: ReadBytes01(stream);
                    break;
                case 2: ReadBytes02(stream);
                    break;
                default: throw new Ex_ElnovexProtocol(false, 7) //Response is not in a valid phase of the protocol
                ;
            }
            // Runs after the phase has stored its status and updated the phase and done flag, so
            // those are already set when the exception is raised.
            NAK_Observer();
        }

        /// <summary>
        /// This response is only ever read from the device, so writing is refused.
        /// </summary>
        public void WriteBytes(Stream stream)
        {
            throw new NotSupportedException();
        }

        /// <param name="stream"></param>
        private void ReadBytes01(Stream stream)
        {
            T_TraceClient.TraceMessDateTime(TraceEventType.Start, "BIS_V_TCPIP_DLL.Commands.T_RESP_GetAntennaPower", "ReadBytes01");
            // Holds the acknowledge byte and the status number.
            byte[] bytes_ba = new byte[2];

            IsAck = false;
            stream.Read(bytes_ba, 0, bytes_ba.Length); // ACK + Statusnummer
            if (bytes_ba[0] == 6) //6 is ACK
            {
                IsAck = true;
            }
            // The status is stored whether or not the reply was acknowledged.
            Statusnumber = (char)bytes_ba[1];
            Status_str = T_SharedPoolDLL.GetErrMess_007(Statusnumber); 

            // The phase advances even on a refusal; ProtocolDone marks that nothing more follows.
            ProtokolPhase++;

            if (!IsAck)
            {
                ProtocolDone = true;
            }
                T_TraceClient.TraceMessDateTime(TraceEventType.Stop, "BIS_V_TCPIP_DLL.Commands.T_RESP_GetAntennaPower", "ReadBytes01");
        }


        /// <param name="stream"></param>
        private void ReadBytes02(Stream stream)
        {
            T_TraceClient.TraceMessDateTime(TraceEventType.Start, "BIS_V_TCPIP_DLL.Commands.T_RESP_GetAntennaPower", "ReadBytes02");
            byte[] bytes_ba = new byte[1];
            stream.Read(bytes_ba, 0, bytes_ba.Length);
            IsAck = false;
            if (bytes_ba[0] == 6) // = Ack)
            {
                IsAck = true;
            }
            else
            {//Error-Number
                // On a refusal, the next byte replaces the status from phase 1, reusing the
                // one-byte buffer.
                stream.Read(bytes_ba, 0, bytes_ba.Length);
                Statusnumber = (char)bytes_ba[0];
                Status_str = T_SharedPoolDLL.GetErrMess_007(Statusnumber); 
            }

            if (IsAck)
            {
                // An accepted reply carries exactly two payload bytes; setting Data also refreshes
                // AntPower_str.
                bytes_ba = new byte[2];
                stream.Read(bytes_ba, 0, bytes_ba.Length);
                this.Data = bytes_ba;
            }
            // Phase 2 always ends the reply, whether it was accepted or refused.
            ProtocolDone = true;
            T_TraceClient.TraceMessDateTime(TraceEventType.Stop, "BIS_V_TCPIP_DLL.Commands.T_RESP_GetAntennaPower", "ReadBytes02");
        }

        #endregion read bytes

        /// <returns></returns>
        public override string ToString()
        {
            string s = "";

            // BitConverter.ToString prints hyphen-separated hex, for example "30-41".
            s = "ProtokolPhase:" + this.ProtokolPhase.ToString() + "|"
                + ", Antenna Power: " + this.AntPower_str
                + ", (" + BitConverter.ToString(this.Data) + ")";

            return s;
        }

        /// <summary>
        /// IsAck is always false when this throws, so the exception carries false and the status
        /// byte.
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
