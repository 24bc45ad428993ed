/*
 * Parses a single-call reply to a parameter read. A marker byte is followed, on ACK, by a head
 * number, a data length, a hex parameter ID and that many data bytes, all stored in properties. On
 * a non-ACK marker it reads one status byte instead, ends the exchange, and ReadBytes then raises
 * an Ex_ElnovexProtocol exception through NAK_Observer. There is no phase counter, so each
 * ReadBytes call parses a whole reply.
 */
using System;
using System.Text;
using System.IO;
using System.Diagnostics;
using System.Globalization;

using BIS_V_TCPIP_DLL.Helpers;

namespace BIS_V_TCPIP_DLL.Commands.Responses
{
    /// <summary>
    /// Implements only IF_ByteArraySerializable and has no ResponseInstance, so its state cannot be
    /// carried over from another instance.
    /// </summary>
    class T_RESP_ReadParameter : IF_ByteArraySerializable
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

        //Comand specific Fields
        private UInt32 _headNumber;
        public UInt32 HeadNumber
        {
            get { return _headNumber; }
            private set { _headNumber = value; }
        }

        private UInt32 _dataBytesCount;
        public UInt32 DataBytesCount
        {
            get { return _dataBytesCount; }
            private set { _dataBytesCount = value; }
        }
        
        private UInt32 _parameterID;
        public UInt32 ParameterID
        {
            get { return _parameterID; }
            private set { _parameterID = value; }
        }
        public Byte[] Data { get; private set; }


        //Konstruktor
        public T_RESP_ReadParameter() { }


        /// <summary>
        /// Only the done flag is reset. HeadNumber, ParameterID and Data keep their previous values
        /// until the next ACK reply.
        /// </summary>
        public void InitClass()
        {
            ProtocolDone = false;
        }

        //Public Methods
        public void ReadBytes(System.IO.Stream stream)
        {
            // The single reader parses the whole reply, and NAK_Observer then throws if the marker
            // was not ACK.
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
            T_TraceClient.TraceMessDateTime(TraceEventType.Start, "BIS_V_TCPIP_DLL.Commands.T_RESP_ReadParameter", "ReadBytes01", "");
            
            Byte[] _loc_Bytes = new Byte[1];
            Boolean _errNZ = false;

            
            // A one-byte buffer is reused for the marker, the status byte and the two single-digit
            // fields that follow.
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
                _errNZ = true;
            }
  
            if (this.IsAck)
            {

                // This byte is read only to move past it. Its value is overwritten by the next
                // read.
                stream.Read(_loc_Bytes, 0, _loc_Bytes.Length); //Skip_Ram_Not_Redundant (1 Digit)
                stream.Read(_loc_Bytes, 0, _loc_Bytes.Length); //HeadNbr (1 Digit)
                // One ASCII digit, for example "2", gives head 2. A non-digit leaves 0.
                UInt32.TryParse(Encoding.ASCII.GetString(_loc_Bytes), NumberStyles.Integer, CultureInfo.InvariantCulture, out _headNumber);

                _loc_Bytes = new Byte[2];                                   //Datalength
                stream.Read(_loc_Bytes, 0, _loc_Bytes.Length); 
                // Two ASCII decimal digits, for example "12", mean 12 data bytes follow.
                UInt32.TryParse(Encoding.ASCII.GetString(_loc_Bytes), NumberStyles.Integer, CultureInfo.InvariantCulture, out _dataBytesCount);

                _loc_Bytes = new Byte[4];                                   //Parameter ID
                stream.Read(_loc_Bytes, 0, _loc_Bytes.Length); 
                // Parsed as hexadecimal, so "01A3" gives 419. Invalid text leaves 0.
                uint.TryParse(Encoding.ASCII.GetString(_loc_Bytes), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out _parameterID);

                // A count above 9999 throws a plain Exception before any data bytes are read.
                if (this.DataBytesCount > 9999)
                {
                    throw new Exception("Databytes Count Error! The number is: " + DataBytesCount.ToString());

                }

                
                _loc_Bytes = new Byte[this.DataBytesCount];                     //Param.Werte
                stream.Read(_loc_Bytes, 0, _loc_Bytes.Length); 
                this.Data = _loc_Bytes;

                ProtocolDone = true;

            }

            // Set by the NAK branch so that the done flag is true on both outcomes.
            if (_errNZ)
            {
                ProtocolDone = true;
            }


            T_TraceClient.TraceMessDateTime(TraceEventType.Stop, "BIS_V_TCPIP_DLL.Commands.T_RESP_ReadParameter", "ReadBytes01", "");           

        }

        /// <summary>
        /// Shows Data twice, as a hex dump and as ASCII text separated by "|". It is meant for use
        /// after an ACK reply has filled Data.
        /// </summary>
        public override string ToString()
        {
            string _resultString = "";
            
            _resultString += "Parameter values: |" + T_SharedPoolDLL.ByteArrayToStringLineBreak(true, this.Data);
            _resultString += "|";
            _resultString += Encoding.ASCII.GetString(this.Data);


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
