/*
 * Parses the reply to an IO-Link input query in two phases selected by ProtokolPhase. Phase 1
 * reads a two-byte acknowledge-and-status header. Phase 2 reads an acknowledge byte followed
 * either by a one-digit ASCII pin value or by a status byte. ResponseInstance copies phase and
 * completion from a previous instance so that a new object can continue the exchange, and
 * InitClass resets them. After each phase, NAK_Observer turns a negative acknowledgement into an
 * Ex_ElnovexProtocol exception.
 */
using System;
using System.Globalization;
using System.IO;
using System.Diagnostics;
using BIS_V_TCPIP_DLL.Helpers;

namespace BIS_V_TCPIP_DLL.Commands.Responses
{
    class T_RESP_IOlinkGetInput : IF_ByteArraySerializable, IF_Response
    {
        private bool _protocolDone;
        private bool _isAck;

        private uint _iOLink_PinValue;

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

        public char Statusnumber
        { get; private set; }

        public string Status_str
        { get; private set; }

        public uint IOLink_PinValue
        {
            get { return _iOLink_PinValue; }
            private set { _iOLink_PinValue = value; }
        }


        /// <summary>
        /// Speichert responseInstance und übernimmt daraus ProtokolPhase
        /// und ProtocolDone.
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
                    // Only a T_RESP_IOlinkGetInput may be assigned; any other type makes this cast
                    // throw InvalidCastException.
                    T_RESP_IOlinkGetInput response = (T_RESP_IOlinkGetInput)_responseInstance;

                    if (response != null)
                    {
                        ProtokolPhase = response.ProtokolPhase;
                        ProtocolDone = response.ProtocolDone;
                    }
                }
            }
        }

        /// <summary>
        /// Starts at 1 and is raised by each phase reader; values above 2 fall into the default
        /// branch.
        /// </summary>
        public int ProtokolPhase = 1;
        
        public void InitClass()
        {
            ProtokolPhase = 1;
            this.ProtocolDone = false;
        }

        public void ReadBytes(Stream stream)
        {
            T_TraceClient.TraceMessDateTime(TraceEventType.Verbose, "BIS_V_TCPIP_DLL.Commands.T_RESP_IOlinkGetInput", "ReadBytes", "", "ProtokolPhase: " + ProtokolPhase.ToString());

            switch (this.ProtokolPhase)
            {
                case 1:
                    ReadBytes01(stream);
                    break;

                case 2:
                    ReadBytes02(stream);
                    break;

                default:
                    // Reached once both phases have run without InitClass, and reported as
                    // protocol error 7.
                    throw new Ex_ElnovexProtocol(false, 7);
                    
            }
            // Checked after both phases, so the caller sees a NAK as an exception rather than only
            // as IsAck.
            NAK_Observer();
        }

        public void WriteBytes(Stream stream)
        {
            throw new NotSupportedException();
        }
        
        private void ReadBytes01(Stream stream)
        {
            T_TraceClient.TraceMessDateTime(TraceEventType.Start, "BIS_V_TCPIP_DLL.Commands.T_RESP_IOlinkGetInput", "ReadBytes01", "");

            byte[] buffer = new byte[2];

            IsAck = false;

            stream.Read(buffer, 0, buffer.Length);

            if (buffer[0] == T_SharedPoolDLL.ACK)
            {
                IsAck = true;
            }

            Statusnumber = (char)buffer[1];
            Status_str = T_SharedPoolDLL.GetErrMess_007(Statusnumber);

            // Phase 2 is reached only when byte 0 was ACK; otherwise ProtocolDone is set and
            // NAK_Observer throws before any second read.
            ProtokolPhase += 1;

            if (!IsAck)
                ProtocolDone = true;

            T_TraceClient.TraceMessDateTime(TraceEventType.Stop, "BIS_V_TCPIP_DLL.Commands.T_RESP_IOlinkGetInput", "ReadBytes01", "");
        }

        private void ReadBytes02(Stream stream)
        {
            T_TraceClient.TraceMessDateTime(TraceEventType.Start, "BIS_V_TCPIP_DLL.Commands.T_RESP_IOlinkGetInput", "ReadBytes02", "");

            // This one-byte buffer is reused for the status byte on the error path.
            byte[] buffer = new byte[1];

            IsAck = false;

            // Ack:
            stream.Read(buffer, 0, buffer.Length);
            if (buffer[0] == T_SharedPoolDLL.ACK)
            {
                IsAck = true;
            }

            if (IsAck)
            {
                // Pin-Wert:
                buffer = new byte[1];
                stream.Read(buffer, 0, buffer.Length);
                string recString = System.Text.Encoding.ASCII.GetString(buffer);
                // Only a single ASCII character is parsed, so the value ranges from 0 to 9; for
                // example, '5' gives 5. If TryParse fails, the field is set to 0.
                uint.TryParse(recString, NumberStyles.Integer, CultureInfo.InvariantCulture, out _iOLink_PinValue);
            }
            else
            {
                // Fehler
                stream.Read(buffer, 0, buffer.Length);
                // Here the status is the byte after the non-ACK byte, whereas in phase 1 it is
                // byte 1 of the same two-byte read.
                Statusnumber = (char)buffer[0];
                Status_str = T_SharedPoolDLL.GetErrMess_007(Statusnumber);
            }

            ProtokolPhase += 1;

            // Phase 2 always ends the exchange, whether or not it was acknowledged.
            this.ProtocolDone = true;

            T_TraceClient.TraceMessDateTime(TraceEventType.Stop, "BIS_V_TCPIP_DLL.Commands.T_RESP_IOlinkGetInput", "ReadBytes02", "");
        }

        public override string ToString()
        {
            string s = "";
            s += "IOLink_Pin_Value: " + IOLink_PinValue.ToString();
            return s;
        }

        public void NAK_Observer()
        {
            if (!this.IsAck) { throw new Ex_ElnovexProtocol(IsAck, (byte)Statusnumber); }
        }
    }
}
