/*
 * Assembles a user-data reply that arrives as a series of packets, one packet per ReadBytes call.
 * Each packet starts with a marker. ACK or EOT is followed by a 3-digit packet count, a 3-digit
 * packet index, a 6-digit length and that many bytes, which are appended to Data. EOT ends the
 * series. Any other marker reads a status byte, ends the exchange and is raised by NAK_Observer as
 * an Ex_ElnovexProtocol exception. InitClass must run before a new series so that the collected
 * data and the EOT flag start empty.
 */
using System;
using System.Text;
using System.IO;
using System.Diagnostics;
using System.Globalization;



using BIS_V_TCPIP_DLL.Helpers;

namespace BIS_V_TCPIP_DLL.Commands.Responses
{
    class T_RESP_ReadUserDataExt : IF_ByteArraySerializable, IF_Response
    {
        /// <summary>
        /// Set when a packet starts with EOT. InitClass clears it for the next exchange.
        /// </summary>
        private Boolean IsEOT;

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


        //Comand specific Fields
        private Int32 MAX_BYTES_COUNT = 999999;
        private UInt32 _packetCount;
        public UInt32 PacketCount
        {
            get { return _packetCount; }
            private set { _packetCount = value; }
        }

        private UInt32 _packetIndex;
        public UInt32 PacketIndex
        {
            get { return _packetIndex; }
            private set { _packetIndex = value; }
        }

        private UInt32 _dataBytesCount;
        public UInt32 DataBytesCount
        {
            get { return _dataBytesCount; }
            private set { _dataBytesCount = value; }
        }

        private Byte[] _data = new Byte[0];
        public Byte[] Data 
        { 
            get { return _data; }
            // Setting Data appends to it instead of replacing it. With 10 bytes held and 5
            // assigned, the array grows to 15 and the new bytes occupy positions 10 to 14.
            // Assigning null leaves Data unchanged.
            private set 
            {
                Byte[] buffer = value;

                if (buffer != null)
                {
                    int currentLenght = _data.Length;
                    int addLenght = buffer.Length;

                    Array.Resize<Byte>(ref _data, currentLenght + addLenght);
                    Buffer.BlockCopy(buffer, 0, _data, currentLenght, addLenght);
                }
            }
        }

        private Object _responseInstance;
        public Object ResponseInstance
        {
            get
            {
                return _responseInstance;
            }

            // Takes the done flag of an earlier instance of this same type and appends that
            // instance's collected bytes to this one's Data, through the appending setter. A value
            // of another type fails the cast with InvalidCastException.
            set
            {
                _responseInstance = value;
                if (_responseInstance != null)
                {
                    T_RESP_ReadUserDataExt receivedInst = (T_RESP_ReadUserDataExt)_responseInstance;
                    if (receivedInst != null)
                    {
                        this.ProtocolDone = receivedInst.ProtocolDone;
                        this.Data = receivedInst.Data;
                    }
                }
            }
        }

        //Konstruktor
        public T_RESP_ReadUserDataExt() { }


        /// <summary>
        /// Replacing the backing array directly is the only way to empty Data, because the setter
        /// only appends.
        /// </summary>
        public void InitClass()
        {
            ProtocolDone = false;
            IsEOT = false;
            _data = new Byte[0];
        }

        //Public Methods
        public void ReadBytes(System.IO.Stream stream)
        {
            // Each call reads one whole packet. The caller repeats it while ProtocolDone is false.
            this.ReadBytes01(stream);
            NAK_Observer();
        }

        public void WriteBytes(System.IO.Stream stream)
        {
            throw new NotSupportedException();
        }

        //Private Methods
        private void ReadBytes01(System.IO.Stream stream)
        {
            T_TraceClient.TraceMessDateTime(TraceEventType.Start, "BIS_V_TCPIP_DLL.Commands.T_RESP_ReadUserDataExt", "ReadBytes01", "");

            Byte[] _loc_Bytes = new Byte[1];

            stream.Read(_loc_Bytes, 0, _loc_Bytes.Length);
            // IsAck is recomputed for every packet, but IsEOT only changes from false to true
            // until InitClass.
            IsAck = false;
            if ((Byte)_loc_Bytes[0] == T_SharedPoolDLL.ACK)
            {
                IsAck = true;
            }
            else if ((Byte)_loc_Bytes[0] == 4) //4 = EOT
            {
                IsEOT = true;
            }
            // Only a marker that is neither ACK nor EOT carries a status byte instead of a packet
            // header.
            if (!IsAck && !IsEOT)
            {
                stream.Read(_loc_Bytes, 0, _loc_Bytes.Length);
                this.Statusnumber = (Char)_loc_Bytes[0];
                this.Status_str = T_SharedPoolDLL.GetErrMess_007(this.Statusnumber);
                ProtocolDone = true;
            }
            if (IsAck || IsEOT)
            {

                _loc_Bytes = new Byte[3]; 
                stream.Read(_loc_Bytes, 0, _loc_Bytes.Length); 
                // Three ASCII decimal digits, for example "003", give 3. A field that fails to
                // parse leaves 0.
                UInt32.TryParse(Encoding.ASCII.GetString(_loc_Bytes), NumberStyles.Integer, CultureInfo.InvariantCulture, out _packetCount);      

                _loc_Bytes = new Byte[3];                                   
                stream.Read(_loc_Bytes, 0, _loc_Bytes.Length);             
                UInt32.TryParse(Encoding.ASCII.GetString(_loc_Bytes), NumberStyles.Integer, CultureInfo.InvariantCulture, out _packetIndex);      

                _loc_Bytes = new Byte[6];                                   //Datalength
                stream.Read(_loc_Bytes, 0, _loc_Bytes.Length);              
                // Six ASCII decimal digits, for example "000128", mean 128 data bytes follow.
                UInt32.TryParse(Encoding.ASCII.GetString(_loc_Bytes), NumberStyles.Integer, CultureInfo.InvariantCulture, out _dataBytesCount);      

                // Throws a plain Exception before reading any data bytes.
                if (this.DataBytesCount > MAX_BYTES_COUNT)
                {
                    throw new Exception("Databytes Count Error! The number is: " + DataBytesCount.ToString());

                }

                
                _loc_Bytes = new Byte[this.DataBytesCount];                 //Param.Werte
                stream.Read(_loc_Bytes, 0, _loc_Bytes.Length); 
                // Adds this packet's bytes after those of earlier packets.
                this.Data = _loc_Bytes;

                // ACK packets leave ProtocolDone false so the caller reads the next packet. An EOT
                // packet ends the series.
                if (IsEOT)
                {
                    ProtocolDone = true;
                }

            }

            T_TraceClient.TraceMessDateTime(TraceEventType.Stop, "BIS_V_TCPIP_DLL.Commands.T_RESP_ReadUserDataExt", "ReadBytes01", "");           

        }

        public override string ToString()
        {
            string _resultString = "";

            // BitConverter writes bytes as hyphen-separated hex pairs, for example "0A-1B", and
            // the text ends with ")".
            _resultString += "User_Data Ext: |" + BitConverter.ToString(this.Data) + ")";  

            return _resultString;
        }

        public void NAK_Observer()
        {
            // An EOT packet counts as success even though IsAck is false for it.
            if (!IsAck && !IsEOT) 
            {
                throw new Ex_ElnovexProtocol(IsAck, (Byte)this.Statusnumber);
            }
        }
    }
}
