/*
 * Parses a device's reply to an IO-Link configuration read in two ReadBytes calls. ProtokolPhase
 * selects the reader for each call. Phase 1 reads a two-byte acknowledge header and advances the
 * phase. Phase 2 reads a second marker and, on ACK, a fixed block of 40 configuration bytes into
 * IOConfig_Params. A NAK in either phase sets ProtocolDone and is then raised as an
 * Ex_ElnovexProtocol exception by NAK_Observer.
 */
using System;
using BIS_V_TCPIP_DLL.Helpers;
using System.Diagnostics;

namespace BIS_V_TCPIP_DLL.Commands.Responses
{
    class T_RESP_IOlinkConfigRead : IF_ByteArraySerializable, IF_Response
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
        {   get { return _isAck; }
            private set { _isAck = value; } 
        }
        /// <summary>
        /// Value 1 selects the header reader and value 2 the configuration reader. The setter of
        /// ResponseInstance can copy it from another instance.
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

            // Copies phase and done flag from a previous instance of this same type, so parsing
            // can resume in a new object. A value of another type makes the cast throw
            // InvalidCastException.
            set
            {
                _responseInstance = value;
                if (_responseInstance != null)
                {
                    T_RESP_IOlinkConfigRead _tmpInst = (T_RESP_IOlinkConfigRead)_responseInstance;
                    if (_tmpInst != null)
                    {
                        this.ProtokolPhase = _tmpInst.ProtokolPhase;
                        this.ProtocolDone = _tmpInst.ProtocolDone;
                    }
                }
            }
        }

        //Comand specific Fields
        public readonly T_IOLinkConfig IOConfig_Params = new T_IOLinkConfig();

        //Konstruktor
        public T_RESP_IOlinkConfigRead() {}


        /// <summary>
        /// Does not clear IOConfig_Params, IsAck or the status values.
        /// </summary>
        public void InitClass()
        {
            this.ProtokolPhase = 1;
            ProtocolDone = false;
        }

        //Public Methods
        public void ReadBytes(System.IO.Stream stream)
        {
            T_TraceClient.TraceMessDateTime(TraceEventType.Verbose, "BIS_V_TCPIP_DLL.Commands.T_RESP_IOlinkConfigRead", "ReadBytes", "", "ProtokolPhase: " + ProtokolPhase.ToString());
            switch (this.ProtokolPhase)
            {
                case 1:
                    this.ReadBytes01(stream);
                    break;
                case 2:
                    this.ReadBytes02(stream);
                    break;
                default:
                    // Reached when ReadBytes is called again after phase 2, because phase 1 only
                    // ever moves the value to 2.
                    throw new Ex_ElnovexProtocol(false, 7);
            }
            // Runs after every phase, so a NAK in either phase ends up as an Ex_ElnovexProtocol.
            NAK_Observer();
        }

        public void WriteBytes(System.IO.Stream stream)
        {
            // This response type is read-only.
            throw new NotSupportedException();
        }

        //Private Methods
        private void ReadBytes01(System.IO.Stream stream)
        {
            T_TraceClient.TraceMessDateTime(TraceEventType.Start, "BIS_V_TCPIP_DLL.Commands.T_RESP_IOlinkConfigRead", "ReadBytes01", "");

            // Marker byte and status character arrive together. The status is recorded even for
            // ACK.
            Byte[] _loc_Bytes = new Byte[2];
            this.IsAck = false;

            stream.Read(_loc_Bytes, 0, _loc_Bytes.Length);
            if ((Byte)_loc_Bytes[0] == T_SharedPoolDLL.ACK)
            {
                IsAck = true;
            }
            this.Statusnumber = (Char)_loc_Bytes[1];
            this.Status_str = T_SharedPoolDLL.GetErrMess_007(this.Statusnumber);

            // Advancing on NAK as well is harmless, because NAK_Observer throws right after this
            // method returns.
            ProtokolPhase++;
            if (!IsAck)
            {
                this.ProtocolDone = true;
            }
            T_TraceClient.TraceMessDateTime(TraceEventType.Stop, "BIS_V_TCPIP_DLL.Commands.T_RESP_IOlinkConfigRead", "ReadBytes01", "");        
        }

        private void ReadBytes02(System.IO.Stream stream) //IO-Link Config. Read (67) Antwort
        {
            T_TraceClient.TraceMessDateTime(TraceEventType.Start, "BIS_V_TCPIP_DLL.Commands.T_RESP_IOlinkConfigRead", "ReadBytes02", "");

            Byte[] _loc_Bytes = new Byte[1];

            // Unlike the header, this marker comes alone; the status byte is read only on NAK.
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
                // The block is taken as raw bytes with no length prefix, so a reply shorter than
                // 40 bytes leaves the rest of the array zero.
                _loc_Bytes = new Byte[40];
                stream.Read(_loc_Bytes, 0, _loc_Bytes.Length);
                this.IOConfig_Params.ConfigBytes_ba = _loc_Bytes;
            }
            // Phase 2 always ends the exchange, whether ACK or NAK.
            this.ProtocolDone = true;

            T_TraceClient.TraceMessDateTime(TraceEventType.Stop, "BIS_V_TCPIP_DLL.Commands.T_RESP_IOlinkConfigRead", "ReadBytes02", "");           

        }

        public override string ToString()
        {
            string _resultString = "";

            _resultString += "ProtokolPhase:" + this.ProtokolPhase.ToString() + "|";
            // Appends the text of the configuration object after the phase prefix.
            _resultString += this.IOConfig_Params.ToString();

            return _resultString;
        }

        public void NAK_Observer()
        {
            if (! IsAck) 
            {
                throw new Ex_ElnovexProtocol(IsAck, (Byte)this.Statusnumber);
            }
        }
    }
}
