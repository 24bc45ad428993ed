/*
 * Parses a device's reply to an IO-Link synchronous read in two ReadBytes calls chosen by
 * ProtokolPhase. Phase 1 reads a two-byte acknowledge header. Phase 2 reads a marker and, on ACK,
 * a two-digit ASCII length followed by that many raw data bytes, stored in Data. A NAK in either
 * phase sets ProtocolDone and is raised afterwards by NAK_Observer as an Ex_ElnovexProtocol
 * exception. Unlike its sibling responses, phase 2 also advances the phase, to 3.
 */
using System;
using System.Text;
using System.Diagnostics;
using System.Globalization;

using BIS_V_TCPIP_DLL.Helpers;

namespace BIS_V_TCPIP_DLL.Commands.Responses
{
    class T_RESP_IOlinkSyncRead : IF_ByteArraySerializable, IF_Response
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
        public Char Statusnumber { get; private set; }
        public String Status_str { get; private set; }
        
        private UInt32 _dataBytesCount = 0; //Anzahl Datenbytes beim Lesen der Synchr.Message. 1...99. 
        /// <summary>
        /// Filled directly through its backing field by TryParse in ReadBytes02.
        /// </summary>
        public UInt32 DataBytesCount
        {
            get { return _dataBytesCount; }
            private set { _dataBytesCount = value; }
        }
        public Byte[] Data { get; private set; }

        private Object _responseInstance;
        public Object ResponseInstance
        {
            get
            {
                return _responseInstance;
            }

            // Carries phase and done flag over from an earlier instance of this same type. Data is
            // not copied. Any other non-null type fails the cast with InvalidCastException.
            set
            {
                _responseInstance = value;
                if (_responseInstance != null)
                {
                    T_RESP_IOlinkSyncRead _tmpInst = (T_RESP_IOlinkSyncRead)_responseInstance;
                    if (_tmpInst != null)
                    {
                        this.ProtokolPhase = _tmpInst.ProtokolPhase;
                        this.ProtocolDone = _tmpInst.ProtocolDone;
                    }
                }
            }
        }

        //Comand specific Fields
        public int ProtokolPhase = 1;


        //Konstruktor
        public T_RESP_IOlinkSyncRead() { }


        /// <summary>
        /// Leaves Data, DataBytesCount and the status values as the last read set them.
        /// </summary>
        public void InitClass()
        {
            this.ProtokolPhase = 1;
            ProtocolDone = false;
        }

        //Public Methods
        public void ReadBytes(System.IO.Stream stream)
        {
            T_TraceClient.TraceMessDateTime(TraceEventType.Verbose, "BIS_V_TCPIP_DLL.Commands.T_RESP_IOlinkSyncRead", "ReadBytes", "", "ProtokolPhase: " + ProtokolPhase.ToString());
            switch (this.ProtokolPhase)
            {
                case 1:
                    this.ReadBytes01(stream);
                    break;
                case 2:
                    this.ReadBytes02(stream);
                    break;
                default:
                    // Because phase 2 advances to 3, any further ReadBytes call on the same
                    // instance ends here unless InitClass runs first.
                    throw new Ex_ElnovexProtocol(false, 7);
            }
            NAK_Observer();
        }

        public void WriteBytes(System.IO.Stream stream)
        {
            throw new NotSupportedException();
        }

        //Private Methods
        private void ReadBytes01(System.IO.Stream stream)
        {
            T_TraceClient.TraceMessDateTime(TraceEventType.Start, "BIS_V_TCPIP_DLL.Commands.T_RESP_IOlinkSyncRead", "ReadBytes01", "");

            // The header's second byte is stored as status even when the first byte is ACK.
            Byte[] _loc_Bytes = new Byte[2];
            this.IsAck = false;

            stream.Read(_loc_Bytes, 0, _loc_Bytes.Length);
            if ((Byte)_loc_Bytes[0] == T_SharedPoolDLL.ACK)
            {
                IsAck = true;
            }
            this.Statusnumber = (Char)_loc_Bytes[1];
            this.Status_str = T_SharedPoolDLL.GetErrMess_007(this.Statusnumber);

            // On ACK this moves to 2 with ProtocolDone still false, signalling that the payload
            // read is still to come.
            ProtokolPhase++;
            if (!IsAck)
            {
                this.ProtocolDone = true;
            }
            T_TraceClient.TraceMessDateTime(TraceEventType.Stop, "BIS_V_TCPIP_DLL.Commands.T_RESP_IOlinkSyncRead", "ReadBytes01", "");        
        }

        private void ReadBytes02(System.IO.Stream stream) //IO-Link Sync. Read (A5) Antwort
        {
            T_TraceClient.TraceMessDateTime(TraceEventType.Start, "BIS_V_TCPIP_DLL.Commands.T_RESP_IOlinkSyncRead", "ReadBytes02", "");

            Byte[] _loc_Bytes = new Byte[1];

            stream.Read(_loc_Bytes, 0, _loc_Bytes.Length);
            IsAck = false;
            if ((Byte)_loc_Bytes[0] == T_SharedPoolDLL.ACK)
            {
                IsAck = true;
            }
            // The ACK path reads a length and data. The NAK path reads only a status byte.
            if (this.IsAck)
            {
                _loc_Bytes = new Byte[2];
                stream.Read(_loc_Bytes, 0, _loc_Bytes.Length);
                // Two ASCII decimal digits, for example "05", give 5. If parsing fails, the count
                // is 0 and Data becomes an empty array.
                UInt32.TryParse(Encoding.ASCII.GetString(_loc_Bytes), NumberStyles.Integer, CultureInfo.InvariantCulture, out _dataBytesCount);
                
                // Counts above 99 throw a plain Exception rather than the protocol exception,
                // before any data bytes are taken.
                if (this.DataBytesCount > 99)
                {
                    throw new Exception("Databytes Count Error! The number is: " + DataBytesCount.ToString());

                }
                // Exactly DataBytesCount bytes are read and kept as received.
                _loc_Bytes = new Byte[(int)DataBytesCount];
                stream.Read(_loc_Bytes, 0, _loc_Bytes.Length);
                this.Data = _loc_Bytes;
            }
            else
            {
                stream.Read(_loc_Bytes, 0, _loc_Bytes.Length);
                this.Statusnumber = (Char)_loc_Bytes[0];
                this.Status_str = T_SharedPoolDLL.GetErrMess_007(this.Statusnumber);
            }
            // Moves to 3, so this instance needs InitClass before it can read another reply.
            ProtokolPhase++;
            this.ProtocolDone = true;

            T_TraceClient.TraceMessDateTime(TraceEventType.Stop, "BIS_V_TCPIP_DLL.Commands.T_RESP_IOlinkSyncRead", "ReadBytes02", "");           

        }

        /// <summary>
        /// Formats Data with the shared line-break hex helper behind a "User_Data: |" prefix.
        /// </summary>
        public override string ToString()
        {
            string _resultString = "";
           
            _resultString += "User_Data: |" + T_SharedPoolDLL.ByteArrayToStringLineBreak(true, this.Data);
    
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
