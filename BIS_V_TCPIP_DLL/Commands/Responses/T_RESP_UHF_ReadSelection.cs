/*
 * Parses a single-frame reply to a selective read on a UHF reader head: an ACK byte, fixed-width
 * ASCII fields, then a data block whose length the frame gives. ReadBytes parses the frame and
 * then calls NAK_Observer, which throws Ex_ElnovexProtocol when the first byte was not ACK. An
 * unknown ID or data type letter throws a plain Exception. The address and length are capped at
 * MAX_BYTES_COUNT before the data is copied.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Text;
using BIS_V_TCPIP_DLL.Helpers;

namespace BIS_V_TCPIP_DLL.Commands.Responses
{
    internal class T_RESP_UHF_ReadSelection : IF_ByteArraySerializable, IF_Response
    {

        /// <summary>
        /// The largest value a six-digit address or length field can hold; it also caps the size of
        /// the Data array.
        /// </summary>
        private int MAX_BYTES_COUNT = 999999;

        #region Properties

        private bool _protocolDone;

        private bool _isAck;

        private uint _frameLength;

        private int _headNumber;

        private ENum_DataTypes _iD_Type = ENum_DataTypes.UNDEFINED;

        /// <summary>
        /// A fixed 64-byte array matching the ID field. ReadBytes01 copies into it through the
        /// ID_Bytes getter, which returns this array itself.
        /// </summary>
        private byte[] _iD_Bytes = new byte[64];

        private uint _data_Address;

        private uint _data_Length;

        private byte[] _data;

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

        public char Statusnumber { get; private set; }

        public string Status_str { get; private set; }

        public uint FrameLength
        {
            get { return _frameLength; }
            private set { _frameLength = value; }
        }

        public string CommandId { get; private set; }

        public int HeadNumber
        {
            get { return _headNumber; }
            private set { _headNumber = value; }
        }

        public ENum_DataTypes ID_Type
        {
            get { return _iD_Type; }
            private set { _iD_Type = value; }
        }

        public byte[] ID_Bytes
        {
            get
            {
                return _iD_Bytes;
            }
            private set
            {
                if (value != null && value.Length > 0)
                {
                    int count = value.Length;
                    if (count > 64)
                        count = 64;

                    Array.Copy(_iD_Bytes, 0, value, 0, count);
                }
            }
        }

        public ENum_DataTypes Data_Type { get; set; }

        public uint Data_Address
        {
            get { return _data_Address; }
            private set { _data_Address = value; }
        }

        public uint Data_Length
        {
            get { return _data_Length; }
            private set { _data_Length = value; }
        }

        /// <summary>
        /// The setter allocates a new array of at most MAX_BYTES_COUNT bytes and copies the value
        /// into it; a null or empty value leaves Data unchanged.
        /// </summary>
        public byte[] Data
        {
            get
            {
                return _data;
            }
            private set
            {
                if (value != null && value.Length > 0)
                {
                    int byteCount = value.Length;
                    if (byteCount > MAX_BYTES_COUNT )
                        byteCount = MAX_BYTES_COUNT;

                    _data = new byte[byteCount];
                    Array.Copy(value, _data, byteCount);
                }
            }
        }

        /// <summary>
        /// Copies only ProtocolDone from a previous instance, since this reply arrives in a single
        /// frame.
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
                    T_RESP_UHF_ReadSelection resp = (T_RESP_UHF_ReadSelection)_responseInstance;
                    if (resp != null)
                    {
                        ProtocolDone = resp.ProtocolDone;
                    }
                }
            }
        }
        #endregion

        #region Constructors

        public T_RESP_UHF_ReadSelection()
        {
        }

        /// <summary>
        /// Only clears ProtocolDone; the parsed fields keep their values.
        /// </summary>
        public void InitClass()
        {
            ProtocolDone = false;
        }
        #endregion

        #region Methods

        public void ReadBytes(Stream stream)
        {
            ReadBytes01(stream);
  
            NAK_Observer();
        }

        public void WriteBytes(Stream stream)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// After the ACK byte the frame holds: a four-digit frame length, one command-id character,
        /// one head digit, and 'E' or 'T' for the ID type. Then come 64 ID bytes, 'E', 'T' or 'U'
        /// for the data type, a six-digit address, a six-digit length, and that many data bytes.
        /// </summary>
        private void ReadBytes01(Stream stream)
        {
            T_TraceClient.TraceMessDateTime(TraceEventType.Start, "BIS_V_TCPIP_DLL.Commands.T_RESP_UHF_ReadSelection", "ReadBytes01", "");
            string sTemp = "";
            byte[] buffer = new byte[1];
            stream.Read(buffer, 0, buffer.Length);

            IsAck = false;
            if (buffer[0] == T_SharedPoolDLL.ACK)
                IsAck = true;
            else
            {
                // On a NAK the status byte is read and ProtocolDone is set. No further fields are
                // parsed, and NAK_Observer throws afterwards.
                stream.Read(buffer, 0, buffer.Length);
                this.Statusnumber = (char)buffer[0];
                this.Status_str = T_SharedPoolDLL.GetErrMess_007(this.Statusnumber);
                this.ProtocolDone = true;
            }

            if (IsAck)
            {
                buffer = new byte[4];
                stream.Read(buffer, 0, buffer.Length);
                sTemp = Encoding.ASCII.GetString(buffer);
                // TryParse stores 0 for a field that does not parse, so a malformed number reads
                // as zero.
                UInt32.TryParse(sTemp, NumberStyles.Integer, CultureInfo.InvariantCulture, out this._frameLength);
                buffer = new byte[1];
                stream.Read(buffer, 0, buffer.Length);
                CommandId = Encoding.ASCII.GetString(buffer);
                buffer = new byte[1];
                stream.Read(buffer, 0, buffer.Length);
                sTemp = Encoding.ASCII.GetString(buffer);
                Int32.TryParse(sTemp, NumberStyles.Integer, CultureInfo.InvariantCulture, out this._headNumber);
                // Reuses the one-byte buffer from the head digit to read the ID type letter.
                stream.Read(buffer, 0, buffer.Length);
                sTemp = Encoding.ASCII.GetString(buffer);
                switch (sTemp)
                {
                    case "E":
                        ID_Type = ENum_DataTypes.EPC;
                        break;
                    case "T":
                        ID_Type = ENum_DataTypes.TID;
                        break;
                    // An unknown letter sets UNDEFINED and throws, leaving the rest of the frame
                    // unread; the data type switch below does the same.
                    default:
                        ID_Type = ENum_DataTypes.UNDEFINED;
                        throw new Exception("Unrecognized ID type: " + sTemp);                       
                }
                buffer = new byte[64];
                stream.Read(buffer, 0, buffer.Length);
                Array.Copy(buffer, 0, ID_Bytes, 0, 64);
                buffer = new byte[1];
                stream.Read(buffer, 0, buffer.Length);
                sTemp = Encoding.ASCII.GetString(buffer);
                switch (sTemp)
                {
                    case "E"://EPC,
                        Data_Type = ENum_DataTypes.EPC;
                        break;
                    case "T"://TID,
                        Data_Type = ENum_DataTypes.TID;
                        break;
                    case "U"://User
                        Data_Type = ENum_DataTypes.USER;
                        break;
                    default:
                        Data_Type = ENum_DataTypes.UNDEFINED;
                        throw new Exception("Unrecognized data type: " + sTemp);
                }
                buffer = new byte[6];
                stream.Read(buffer, 0, buffer.Length);
                sTemp = Encoding.ASCII.GetString(buffer);
                UInt32.TryParse(sTemp, NumberStyles.Integer, CultureInfo.InvariantCulture, out this._data_Address);
                if (_data_Address > (uint)MAX_BYTES_COUNT)
                {
                    T_TraceClient.TraceMessDateTime(TraceEventType.Warning, "BIS_V_TCPIP_DLL.Commands.T_RESP_UHF_ReadSelection", "ReadBytes01", "", "Data Address is too big: " + _data_Address.ToString());
                    _data_Address = (uint)MAX_BYTES_COUNT;
                }       
                // Reuses the six-byte buffer from the address to read the length field.
                stream.Read(buffer, 0, buffer.Length);
                sTemp = Encoding.ASCII.GetString(buffer);
                UInt32.TryParse(sTemp, NumberStyles.Integer, CultureInfo.InvariantCulture, out this._data_Length);
                // The cap bounds the data allocation below to 999999 bytes.
                if (_data_Length > (uint)MAX_BYTES_COUNT)
                {
                    T_TraceClient.TraceMessDateTime(TraceEventType.Warning, "BIS_V_TCPIP_DLL.Commands.T_RESP_UHF_ReadSelection", "ReadBytes01", "", "Data Length is too big: " + _data_Length.ToString());
                    _data_Length = (uint)MAX_BYTES_COUNT;
                }       
                buffer = new byte[this.Data_Length];
                stream.Read(buffer, 0, buffer.Length);
                // Assigning through the setter allocates _data. The copy then writes the received
                // bytes into that array through the getter.
                Data = new byte[Data_Length];
                Array.Copy(buffer, 0, Data, 0, Data_Length);

            }
            T_TraceClient.TraceMessDateTime(TraceEventType.Stop, "BIS_V_TCPIP_DLL.Commands.T_RESP_UHF_ReadSelection", "ReadBytes01", "");
        }

        

        public override string ToString()
        {
            string str = "";
            str = str + "FrameLength: " + FrameLength.ToString();
            str = str + ", CommandID: " + CommandId;
            str = str + ", HeadNumber: " + HeadNumber.ToString();

            str = str + "|ID_Type: " + ID_Type.ToString() + ", ID_Bytes: " + T_SharedPoolDLL.ByteArrayToStringLineBreak(true, this.ID_Bytes);
            str = str + "|Data_Type: " + Data_Type.ToString();
            str = str + "|Data_Address: " + Data_Address.ToString();
            str = str + "|Data_Length: " + Data_Length.ToString();
            str = str + "|Data Block: |" + T_SharedPoolDLL.ByteArrayToStringLineBreak(true, Data);

            return str;
            
        }

        #endregion

        #region Internal Methods

        /// <summary>
        /// Method for negative acknowledgement observation (checking errors returned from the reader). 
        /// </summary>
        public void NAK_Observer()
        {
            if (!IsAck)
            {
                throw new Ex_ElnovexProtocol(IsAck, (byte)Statusnumber);
            }
        }

        #endregion
    }//  class
}
