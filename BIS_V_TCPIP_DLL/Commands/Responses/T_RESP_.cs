/*
 * Parses a generic device response in up to two phases from a stream. The first call reads a
 * two-byte acknowledge-and-status header, and the second call takes every remaining byte as user
 * data. ProtokolPhase selects which reader runs and advances after each one, while ProtocolDone
 * tells the caller that no further read is expected. ResponseInstance lets a new object carry over
 * phase and completion from an earlier instance, and InitClass resets both for reuse. Each
 * ReadBytes call ends with NAK_Observer, so a negative acknowledgement surfaces as an
 * Ex_ElnovexProtocol exception.
 */
using System;
using System.IO;
using System.Diagnostics;
using BIS_V_TCPIP_DLL.Helpers;

namespace BIS_V_TCPIP_DLL.Commands.Responses
{
    class T_RESP_ : IF_ByteArraySerializable, IF_Response
    {
        private bool _protocolDone;
        private bool _isAck;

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

        public byte[] Data
        { get; private set; }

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
                    // Only a T_RESP_ may be assigned here; any other type makes this cast throw
                    // InvalidCastException.
                    T_RESP_ response = (T_RESP_)_responseInstance;

                    if (response != null)
                    {
                        ProtokolPhase = response.ProtokolPhase;
                        ProtocolDone = response.ProtocolDone;
                    }
                }
            }
        }

        /// <summary>
        /// Starts at 1 and ReadBytes01 and ReadBytes02 each add one, so a third ReadBytes call
        /// without InitClass hits the default branch and throws.
        /// </summary>
        public int ProtokolPhase = 1;
        public void InitClass()
        {
            ProtokolPhase = 1;
            this.ProtocolDone = false;
        }

        public void ReadBytes(Stream stream)
        {
            T_TraceClient.TraceMessDateTime(TraceEventType.Verbose, "BIS_V_TCPIP_DLL.Commands.T_RESP_", "ReadBytes", "", "ProtokolPhase: " + ProtokolPhase.ToString());

            switch (this.ProtokolPhase)
            {
                case 1:
                    ReadBytes01(stream);
                    break;

                case 2:
                    ReadBytes02(stream);
                    break;

                default:
                    // Any phase other than 1 or 2 is reported as protocol error 7, for example
                    // phase 3 after both reads have run.
                    throw new Ex_ElnovexProtocol(false, 7);
                    
            }
            // Runs after either phase, so a NAK in phase 1 or a qualifying two-byte reply in phase
            // 2 throws only after the phase and status fields have been updated.
            NAK_Observer();
        }

        public void WriteBytes(Stream stream)
        {
            // Responses are only parsed, never serialized.
            throw new NotSupportedException();
        }

        private void ReadBytes01(Stream stream)
        {
            T_TraceClient.TraceMessDateTime(TraceEventType.Start, "BIS_V_TCPIP_DLL.Commands.T_RESP_", "ReadBytes01", "");

            byte[] buffer = new byte[2];

            IsAck = false;

            // Byte 0 is compared with the ACK value, and byte 1 is the status character that
            // GetErrMess_007 turns into text.
            stream.Read(buffer, 0, buffer.Length);

            if (buffer[0] == T_SharedPoolDLL.ACK)
            {
                IsAck = true;
            }

            Statusnumber = (char)buffer[1];
            Status_str = T_SharedPoolDLL.GetErrMess_007(Statusnumber);

            // Advances to phase 2 even on NAK, in which case ProtocolDone tells the caller not to
            // read again.
            ProtokolPhase += 1;

            if (!IsAck)
                ProtocolDone = true;

            T_TraceClient.TraceMessDateTime(TraceEventType.Stop, "BIS_V_TCPIP_DLL.Commands.T_RESP_", "ReadBytes01", "");
        }

        private void ReadBytes02(Stream stream)
        {
            T_TraceClient.TraceMessDateTime(TraceEventType.Start, "BIS_V_TCPIP_DLL.Commands.T_RESP_", "ReadBytes02", "");

            byte[] buffer = null;

            using (MemoryStream ms = new MemoryStream())
            {
                // CopyTo reads until the stream reports its end, so the whole remaining payload is
                // taken whatever its length.
                stream.CopyTo(ms);
                buffer = ms.ToArray();
            }

            IsAck = true;
            // Only a reply of exactly two bytes starting with 21 counts as negative. For example,
            // {21, '3'} sets IsAck false and status '3', while a three-byte reply starting with 21
            // is kept as ordinary data.
            if (buffer.Length == 2 && buffer[0] == 21)
            {
                IsAck = false;
                Statusnumber = (char)buffer[1];
                Status_str = T_SharedPoolDLL.GetErrMess_007(Statusnumber);

                ProtocolDone = true;
            }

            // Data is assigned on both paths, so after a negative reply it holds those two bytes.
            this.Data = buffer;

            ProtokolPhase += 1;

            this.ProtocolDone = true;

            T_TraceClient.TraceMessDateTime(TraceEventType.Stop, "BIS_V_TCPIP_DLL.Commands.T_RESP_", "ReadBytes02", "");
        }

        public override string ToString()
        {
            string s = "";
            s += "User_Data: |" + T_SharedPoolDLL.ByteArrayToStringLineBreak(true, Data);
            return s;
        }
        
        public void NAK_Observer()
        {
            // Statusnumber is narrowed to byte, so the exception carries the raw status byte read
            // from the stream.
            if (!this.IsAck) { throw new Ex_ElnovexProtocol(IsAck, (byte)Statusnumber); }
        }
    }
}
