/*
 * Parses a device's reply to a user-data read in two ReadBytes calls chosen by ProtokolPhase.
 * Phase 1 reads a two-byte acknowledge header. Phase 2 takes everything left in the stream as the
 * reply and treats it as data unless it is exactly a two-byte NAK. The raw bytes are kept in Data
 * either way. NAK_Observer, run after each phase, turns a NAK into an Ex_ElnovexProtocol
 * exception.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Diagnostics;

using BIS_V_TCPIP_DLL.Helpers;

namespace BIS_V_TCPIP_DLL.Commands.Responses
{
    class T_RESP_ReadUserData : IF_ByteArraySerializable, IF_Response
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
        public int ProtokolPhase = 1;
        public Char Statusnumber { get; private set; }
        public String Status_str { get; private set; }

        public Byte[] Data { get; private set;}

        private Object _responseInstance;
        public Object ResponseInstance
        {
            get
            {
                return _responseInstance;
            }

            // Copies phase and done flag from an earlier instance of this same type. Data is not
            // copied.
            set
            {
                _responseInstance = value;
                if (_responseInstance != null)
                {
                    T_RESP_ReadUserData _tmpInst = (T_RESP_ReadUserData)_responseInstance;
                    if (_tmpInst != null)
                    {
                        this.ProtokolPhase = _tmpInst.ProtokolPhase;
                        this.ProtocolDone = _tmpInst.ProtocolDone;
                    }
                }
            }
        }

        //Konstruktor
        public T_RESP_ReadUserData() {}


        /// <summary>
        /// Leaves Data and the status values from the previous read in place.
        /// </summary>
        public void InitClass()
        {
            this.ProtokolPhase = 1;
            ProtocolDone = false;
        }

        //Public Methods
        public void ReadBytes(System.IO.Stream stream)
        {
            T_TraceClient.TraceMessDateTime(TraceEventType.Verbose, "BIS_V_TCPIP_DLL.Commands.T_RESP_ReadUserData", "ReadBytes", "", "ProtokolPhase: "+ ProtokolPhase.ToString());
            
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
            NAK_Observer();

        }

        public void WriteBytes(System.IO.Stream stream)
        {
            throw new NotSupportedException();
        }

        //Private Methods
        private void ReadBytes01(System.IO.Stream stream)
        {
            T_TraceClient.TraceMessDateTime(TraceEventType.Start, "BIS_V_TCPIP_DLL.Commands.T_RESP_ReadUserData", "ReadBytes01", "");
            
            // As in the other two-phase responses, the status byte is stored even when the marker
            // is ACK.
            Byte[] _loc_Bytes = new Byte[2];
            this.IsAck = false;

            
            stream.Read(_loc_Bytes, 0, _loc_Bytes.Length);
            if ((Byte)_loc_Bytes[0] == T_SharedPoolDLL.ACK)
            {
                IsAck = true;
            }
            this.Statusnumber = (Char)_loc_Bytes[1];
            this.Status_str = T_SharedPoolDLL.GetErrMess_007(this.Statusnumber);

            // On ACK this leaves phase 2 pending with ProtocolDone false, so the caller reads
            // again for the data.
            ProtokolPhase++;
            if (!IsAck)
            {
                this.ProtocolDone = true;
            }



            T_TraceClient.TraceMessDateTime(TraceEventType.Stop, "BIS_V_TCPIP_DLL.Commands.T_RESP_ReadUserData", "ReadBytes01", "");        
           
        }

        private void ReadBytes02(System.IO.Stream stream)
        {
            T_TraceClient.TraceMessDateTime(TraceEventType.Start, "BIS_V_TCPIP_DLL.Commands.T_RESP_ReadUserData", "ReadBytes02", "");

            Byte[] _fullBytes = null;

            // CopyTo reads until the stream reports its end, so the data length comes from the
            // stream itself, not from a length field.
            using (var memstream = new MemoryStream())
            {
                stream.CopyTo(memstream);
                _fullBytes = memstream.ToArray();
            }

            this.IsAck = true;
            // Only a reply of exactly two bytes whose first byte is 21 counts as NAK. Any other
            // reply, including a two-byte reply starting with another value, is treated as
            // acknowledged data.
            if(_fullBytes.Length == 2)
            {
                if(_fullBytes[0] == 21 ) //21 = NAK = T_SharedPoolDLL.NAK
                {
                    this.IsAck = false;
                    this.Statusnumber = (Char)_fullBytes[1];
                    this.Status_str = T_SharedPoolDLL.GetErrMess_007(this.Statusnumber);
                    this.ProtocolDone = true;
                }
            }
            // Stored on both outcomes, so after a NAK Data holds the two NAK bytes.
            this.Data = _fullBytes;
            // Moves to 3, so a further ReadBytes call throws until InitClass resets the phase.
            ProtokolPhase++;
            this.ProtocolDone = true;

            T_TraceClient.TraceMessDateTime(TraceEventType.Stop, "BIS_V_TCPIP_DLL.Commands.T_RESP_ReadUserData", "ReadBytes02", "");           

        }

        public override string ToString()
        {
            string _resultString = "";
            
            // Formats Data with the shared line-break helper behind a "User_Data: |" prefix.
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
