/*
 * Parses a device's reply to a device-parameter request in two calls to ReadBytes, with
 * ProtokolPhase choosing the reader for each call. The first call reads a two-byte acknowledge
 * header and moves the phase to 2. The second call reads the payload: a parameter checksum and
 * five on/off flags, stored in DevParams. After either call, NAK_Observer turns a non-ACK marker
 * into an Ex_ElnovexProtocol exception. ProtocolDone tells the caller when no further ReadBytes
 * call is expected.
 */
using System;
using System.Text;
using System.Diagnostics;
using System.Globalization;

using BIS_V_TCPIP_DLL.Helpers;

namespace BIS_V_TCPIP_DLL.Commands.Responses
{
    class T_RESP_GetDeviceParameter : IF_ByteArraySerializable, IF_Response
    {
        //Public Fileds
        private Boolean _protocolDone = false;
        public Boolean ProtocolDone
        {
            get { return _protocolDone; }
            private set { _protocolDone = value; }
        }
        private Boolean _isAck = false;
        public Boolean IsAck
        {
            get { return _isAck; }
            private set { _isAck = value; }
        }
        /// <summary>
        /// Chooses which reader the next ReadBytes call runs: 1 for the acknowledge header, 2 for
        /// the payload. ReadBytes01 advances it to 2 and InitClass puts it back to 1.
        /// </summary>
        public int ProtokolPhase = 1;
        public Char Statusnumber { get; private set; }
        public String Status_str { get; private set; }

        private Object _responseInstance;
        public Object ResponseInstance
        {
            get
            {
                return _responseInstance;
            }

            // Assigning another instance copies its phase and done flag into this one, so a new
            // object can continue an exchange already under way. A non-null value of another type
            // fails the cast with InvalidCastException.
            set
            {
                _responseInstance = value;
                if (_responseInstance != null)
                {
                    T_RESP_GetDeviceParameter _tmpInst = (T_RESP_GetDeviceParameter)_responseInstance;
                    if (_tmpInst != null)
                    {
                        this.ProtokolPhase = _tmpInst.ProtokolPhase;
                        this.ProtocolDone = _tmpInst.ProtocolDone;
                    }
                }
            }
        }

        //Comand specific Fields
        public readonly T_DeviceParameters DevParams = new T_DeviceParameters();

        //Konstruktor
        public T_RESP_GetDeviceParameter() { }


        /// <summary>
        /// Resets only the phase and the done flag. IsAck, the status values and DevParams keep
        /// what the previous read left until they are overwritten.
        /// </summary>
        public void InitClass()
        {
            this.ProtokolPhase = 1;
            ProtocolDone = false;
        }

        //Public Methods
        public void ReadBytes(System.IO.Stream stream)
        {
            T_TraceClient.TraceMessDateTime(TraceEventType.Verbose, "BIS_V_TCPIP_DLL.Commands.T_RESP_GetDeviceParameter", "ReadBytes", "", "ProtokolPhase: " + ProtokolPhase.ToString());
            // Any phase other than 1 or 2, for example a third call after phase 2 has finished,
            // throws before reading anything.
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
            // Because of this call, a normal return from ReadBytes always means the marker just
            // read was ACK.
            NAK_Observer();
        }

        public void WriteBytes(System.IO.Stream stream)
        {
            // Responses are only parsed here, never written.
            throw new NotSupportedException();
        }

        //Private Methods
        private void ReadBytes01(System.IO.Stream stream)
        {
            T_TraceClient.TraceMessDateTime(TraceEventType.Start, "BIS_V_TCPIP_DLL.Commands.T_RESP_GetDeviceParameter", "ReadBytes01", "");

            // The header is exactly two bytes: the marker, then a status character. The status is
            // stored even when the marker is ACK.
            Byte[] _loc_Bytes = new Byte[2];
            this.IsAck = false;

            stream.Read(_loc_Bytes, 0, _loc_Bytes.Length);
            if ((Byte)_loc_Bytes[0] == T_SharedPoolDLL.ACK)
            {
                IsAck = true;
            }
            this.Statusnumber = (Char)_loc_Bytes[1];
            this.Status_str = T_SharedPoolDLL.GetErrMess_007(this.Statusnumber);

            // The phase advances even on NAK, but ProtocolDone is set only for NAK. A successful
            // header therefore leaves the exchange open, and the caller makes a second ReadBytes
            // call for the payload.
            ProtokolPhase++;
            if (!IsAck)
            {
                this.ProtocolDone = true;
            }
            T_TraceClient.TraceMessDateTime(TraceEventType.Stop, "BIS_V_TCPIP_DLL.Commands.T_RESP_GetDeviceParameter", "ReadBytes01", "");        
        }

        //C6		Ant Host:	ACK Error NUL Param_Chksum1 Multimode Head1_ON Head2_ON Head3_ON Head4_ON

        private void ReadBytes02(System.IO.Stream stream) //Device-Parameter (C6) Antwort
        {
            T_TraceClient.TraceMessDateTime(TraceEventType.Start, "BIS_V_TCPIP_DLL.Commands.T_RESP_GetDeviceParameter", "ReadBytes02", "");

            String _loc_str = "";
            UInt16 _loc_UInt16 = 0;
            
            Byte[] _loc_Bytes = new Byte[1];

            // Phase 2 begins with its own marker byte. A status byte follows only when that marker
            // is not ACK, so a NAK here takes two bytes and no payload is read.
            stream.Read(_loc_Bytes, 0, _loc_Bytes.Length);
            IsAck = false;
            if ((Byte)_loc_Bytes[0] == T_SharedPoolDLL.ACK)
            {
                IsAck = true;
            }
            else
            {
                stream.Read(_loc_Bytes, 0, _loc_Bytes.Length);
                this.Statusnumber = (Char)_loc_Bytes[0];
                this.Status_str = T_SharedPoolDLL.GetErrMess_007(this.Statusnumber);
            }

            if (IsAck)
            { 
                //parameter-checksum

                _loc_Bytes = new Byte[2];
                // Two ASCII hex characters carry the parameter checksum, which the shared helper
                // converts to bytes.
                stream.Read(_loc_Bytes, 0, _loc_Bytes.Length);
                _loc_str = Encoding.ASCII.GetString(_loc_Bytes);
                this.DevParams.ParamBytes1_ba = T_SharedPoolDLL.HEX_StringToByteArray(ref _loc_str);

                _loc_Bytes = new Byte[1];

                //IsMultimode
                stream.Read(_loc_Bytes, 0, _loc_Bytes.Length);
                _loc_str = Encoding.ASCII.GetString(_loc_Bytes);
                // Each flag is one ASCII digit. "1" parses to 1 and gives true. "0", any other
                // digit, or a character that fails TryParse (which leaves 0) gives false.
                UInt16.TryParse(_loc_str, NumberStyles.Integer, CultureInfo.InvariantCulture, out _loc_UInt16);
                if (_loc_UInt16 == 1) 
                {
                    this.DevParams.IsMultimode_bool = true;    
                }
                else
                {
                    this.DevParams.IsMultimode_bool = false;   
                }

                //IsHead1_ON
                stream.Read(_loc_Bytes, 0, _loc_Bytes.Length);
                _loc_str = Encoding.ASCII.GetString(_loc_Bytes);
                UInt16.TryParse(_loc_str, NumberStyles.Integer, CultureInfo.InvariantCulture, out _loc_UInt16);
                if (_loc_UInt16 == 1)
                {
                    this.DevParams.IsHead1_ON_bool = true;
                }
                else
                {
                    this.DevParams.IsHead1_ON_bool = false;
                }

                //IsHead2_ON
                stream.Read(_loc_Bytes, 0, _loc_Bytes.Length);
                _loc_str = Encoding.ASCII.GetString(_loc_Bytes);
                UInt16.TryParse(_loc_str, NumberStyles.Integer, CultureInfo.InvariantCulture, out _loc_UInt16);
                if (_loc_UInt16 == 1)
                {
                    this.DevParams.IsHead2_ON_bool = true;
                }
                else
                {
                    this.DevParams.IsHead2_ON_bool = false;
                }

                //IsHead3_ON
                stream.Read(_loc_Bytes, 0, _loc_Bytes.Length);
                _loc_str = Encoding.ASCII.GetString(_loc_Bytes);
                UInt16.TryParse(_loc_str, NumberStyles.Integer, CultureInfo.InvariantCulture, out _loc_UInt16);
                if (_loc_UInt16 == 1)
                {
                    this.DevParams.IsHead3_ON_bool = true;
                }
                else
                {
                    this.DevParams.IsHead3_ON_bool = false;
                }

                //IsHead4_ON
                stream.Read(_loc_Bytes, 0, _loc_Bytes.Length);
                _loc_str = Encoding.ASCII.GetString(_loc_Bytes);
                UInt16.TryParse(_loc_str, NumberStyles.Integer, CultureInfo.InvariantCulture, out _loc_UInt16);
                if (_loc_UInt16 == 1)
                {
                    this.DevParams.IsHead4_ON_bool = true;
                }
                else
                {
                    this.DevParams.IsHead4_ON_bool = false;
                }
            }
            // Set on both ACK and NAK, so the exchange ends after phase 2 whatever the outcome.
            this.ProtocolDone = true;

            T_TraceClient.TraceMessDateTime(TraceEventType.Stop, "BIS_V_TCPIP_DLL.Commands.T_RESP_GetDeviceParameter", "ReadBytes02", "");           

        }

        /// <summary>
        /// Gives for example "ProtokolPhase:2|" followed by the text of DevParams.
        /// </summary>
        public override string ToString()
        {
            string _resultString = "";

            _resultString += "ProtokolPhase:" + this.ProtokolPhase.ToString() + "|";
            _resultString += this.DevParams.ToString();

            return _resultString;
        }

        /// <summary>
        /// Throws with the last stored status byte whenever IsAck is false.
        /// </summary>
        public void NAK_Observer()
        {
            if (! IsAck) 
            {
                throw new Ex_ElnovexProtocol(IsAck, (Byte)this.Statusnumber);
            }
        }
    }
}
