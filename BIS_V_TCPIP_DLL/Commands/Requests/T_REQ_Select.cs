using System;
using System.Text;
using System.IO;
using BIS_V_TCPIP_DLL.Communication;
using BIS_V_TCPIP_DLL.Helpers;

namespace BIS_V_TCPIP_DLL.Commands.Requests
{
    /// <summary>
    /// REQUEST for command Select. 
    /// </summary>
    /// <remarks>
    /// <para>
    /// Only one phase contained. Use the most down layers for sending bytes and receiving bytes to write/contain all bytes for corresponding phase.
    /// </para>
    /// <para>
    /// Link to protocol: <seealso cref="T_PROTOCOL_Select"/>
    /// </para>
    /// </remarks>
    /// 
    /// <seealso cref="TA_ElnovexRequest"/>
    /// <seealso cref="IF_ByteArraySerializable"/>
    internal class T_REQ_Select : TA_ElnovexRequest, IF_ByteArraySerializable
    {
        #region Implementation of BASE ABSTRACT FUNCTIONS and PROPERTIES
        /// <summary>
        /// The whole Select frame goes out in one write, so this request never advances to a second
        /// phase.
        /// </summary>
        internal override int PhaseCount
        {
            get { return 1; }
        }

        internal override int PhaseIndex
        {
            get
            {
                return 1;
            }
            set
            {
                // Setting the phase throws on purpose; callers that step phases must not use this
                // request as a multi-phase one.
                throw new NotImplementedException("This command contains only one phase!");
            }
        }

        internal override BIS_V_TCPIP_DLL.Commands.ENum_IMPL_FUNCTIONS Name
        {
            get { return BIS_V_TCPIP_DLL.Commands.ENum_IMPL_FUNCTIONS.Select; }
        }

        internal override string CommandId
        {
            // Lower-case "z" is a separate command letter from upper-case ones, so the case must
            // be kept exactly.
            get { return "z"; }
        }

        #endregion

        #region Propoerties

        /// <summary>
        /// Command members and variables
        /// </summary>
        /// 
        public int HeadNumber { get; set; }
        public BIS_V_TCPIP_DLL.Helpers.ENum_DataTypes ID_Type { get; set; }
        
        /// <summary>
        /// ID_Bytes
        /// </summary>
        /// <remarks>
        /// <para>Defined as maximally 64-byte array. All 64-bytes are transported in ID_Bytes frame.</para>
        /// <para>Within ID_Bytes frame there is also ID length information.</para>
        /// </remarks>
        int _iD_BytesLength;
        
        /// <summary>
        /// Setting the length also stamps it into byte 0 of the 64-byte ID frame, so set it after
        /// any ID_Bytes value whose copy would reach byte 0; values above 255 keep only their low
        /// byte.
        /// </summary>
        public int ID_BytesLength
        {
            get { return _iD_BytesLength; }
            set
            {
                _iD_BytesLength = value;
                _iD_Bytes[0] = (byte)_iD_BytesLength;
            }
        }


        /// <summary>
        /// ID_Bytes
        /// </summary>
        byte[] _iD_Bytes = new byte[64];
        
        public byte[] ID_Bytes
        {
            get { return _iD_Bytes; }
            // The ID is right-aligned in the 64-byte frame, and the offset is never below 2, which
            // keeps bytes 0 and 1 for header data. A 10-byte ID lands at offsets 54..63; of a 63 or
            // 64-byte ID only the first 62 bytes fit, from offset 2.
            set
            {
                byte[] bytes = value;
                int _length = 64;
                int _offset = 0;

                if (bytes.Length < 64)
                {
                    _length = bytes.Length;
                }
                _offset = 64 - _length;

                if(_offset < 2)
                {
                    _offset = 2;
                    _length = 64 - _offset;
                }

                // Bytes left over from an earlier, longer ID are not cleared, so a shorter ID
                // leaves stale bytes in front of it.
                Array.Copy(bytes, 0, _iD_Bytes, _offset, _length);
            }
        }

        public uint UserData_Address { get; set; }
        public uint UserData_Length { get; set; }

        /// <summary>
        /// UserData_Bytes
        /// </summary>
        /// <remarks>
        /// <para>Array of bytes with maximal length 65535 bytes.</para>
        /// </remarks>
        byte[] _userData_Bytes;

        public byte[] UserData_Bytes
        {
            get { return _userData_Bytes; }
            set
            {
                byte[] bytes = value;
                // A null value is ignored and the previous user data stays in place.
                if(bytes == null)
                {
                    return;
                }
                int _length = bytes.Length;

                if (_userData_Bytes == null)
                {
                    _userData_Bytes = new byte[_length];
                }
                else
                {
                    // Array.Resize keeps the old buffer contents up to the new length, but the
                    // copy below overwrites all of it.
                    Array.Resize(ref _userData_Bytes, _length);
                }

                Array.Copy(bytes, _userData_Bytes, _length);
            }
        }
        #endregion

        #region Constructors
        public T_REQ_Select(int headnumber, BIS_V_TCPIP_DLL.Communication.T_Configuration cfg) : base(cfg)
        {
            this.HeadNumber = headnumber;
        } 
        #endregion

        #region Implementation of INTERFACE (PROTOCOL LAYERS) - IByteArraySerializable
        public void ReadBytes(Stream stream)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// The field order and fixed widths below form the wire layout: command letter, one head
        /// digit, ID type letter, 64 ID bytes, 6-digit address, 6-digit length, then raw user data.
        /// </summary>
        public void WriteBytes(Stream stream)
        {
            string type = "";

            //1. Command ID
            byte[] _bytes = Encoding.ASCII.GetBytes(this.CommandId);
            stream.Write(_bytes, 0, _bytes.Length);

            //2. HEAD NO
            _bytes = Encoding.ASCII.GetBytes(this.HeadNumber.ToString("D1"));
            stream.Write(_bytes, 0, _bytes.Length);

            //3. ID TYPE
            switch (this.ID_Type)
            {
                case ENum_DataTypes.EPC:
                    type = "E";
                    break;
                case ENum_DataTypes.TID:
                    type = "T";
                    break;
                case ENum_DataTypes.USER:
                    type = "U";
                    break;
            }
            _bytes = Encoding.ASCII.GetBytes(type);
            stream.Write(_bytes, 0, _bytes.Length);

            //4. ID BYTES
            stream.Write(this.ID_Bytes, 0, this.ID_Bytes.Length);

            //5. USER ADDRESS
            _bytes = Encoding.ASCII.GetBytes(this.UserData_Address.ToString("D6"));
            stream.Write(_bytes, 0, _bytes.Length);

            //6. USER LENGTH
            _bytes = Encoding.ASCII.GetBytes(this.UserData_Length.ToString("D6"));
            stream.Write(_bytes, 0, _bytes.Length); 

            //7. UserData
            if (this.UserData_Bytes != null && this.UserData_Bytes.Length > 0)
            {
                stream.Write(this.UserData_Bytes, 0, this.UserData_Bytes.Length);
            }
        }
        #endregion

        public override string ToString()
        {
            string _txt = "";

            _txt += "|CommandID: " + this.CommandId;
            _txt += "|HeadNumber: " + this.HeadNumber.ToString();

            //3. ID TYPE
            _txt += "|ID_Type: " + this.ID_Type.ToString();

            //4. ID BYTES
            if (this.ID_Bytes == null)
            {
                _txt += "|ID_Bytes: null";
            }
            else
            {
                _txt += "|ID_Bytes: |" + T_SharedPoolDLL.ByteArrayToStringLineBreak(true, this.ID_Bytes);
            }

            // This field has no leading separator, unlike the others, so it runs straight on from
            // the ID bytes text.
            _txt += "UserData_Address: " + this.UserData_Address.ToString();
            _txt += "|UserData_Length: " + this.UserData_Length.ToString();

            //7. UserData
            if (this.UserData_Bytes == null)
            {
                _txt += "|UserData_Bytes: null";
            }
            else
            {
                _txt += "|UserData_Bytes: |" + T_SharedPoolDLL.ByteArrayToStringLineBreak(true, this.UserData_Bytes);
            }

            return _txt;
        }
    }
}
