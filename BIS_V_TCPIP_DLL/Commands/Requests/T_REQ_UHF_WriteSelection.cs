/*
 * Builds the single outgoing frame of the UHF write-selection command. The frame holds the ASCII
 * command 'W', the head digit, an ID type letter, the fixed 64-byte ID frame, a data type letter,
 * a six-digit address and length, and then the raw data bytes. WriteBytes sends it only while
 * PhaseIndex is 1 and then moves the index to 2, where another call throws NotImplementedException
 * until InitClass resets it. Set Data_Type before ID_Bytes, because the ID setter stamps the
 * two-digit ID length only when Data_Type is EPC.
 */
using System;
using System.Text;
using System.IO;
using BIS_V_TCPIP_DLL.Communication;
using BIS_V_TCPIP_DLL.Helpers;
using System.Diagnostics;

namespace BIS_V_TCPIP_DLL.Commands.Requests
{
    /// <summary>
    /// REQUEST for command UHF_WriteSelection. 
    /// </summary>
    /// <remarks>
    /// <para>
    /// Only one phase contained. Use the most down layers for sending bytes and receiving bytes to write/contain all bytes for corresponding phase.
    /// </para>
    /// <para>
    /// Link write tag data/user data to protocol: <seealso cref="T_PROTOCOL_UHF_WriteSelection"/>
    /// </para>
    /// </remarks>
    /// 
    /// <seealso cref="TA_ElnovexRequest"/>
    /// <seealso cref="IF_ByteArraySerializable"/>
    internal class T_REQ_UHF_WriteSelection : TA_ElnovexRequest, IF_ByteArraySerializable
    {
        #region Private Fields
        /// <summary>
        /// 999999 is the largest count that fits a six-digit field. Exceeding it only traces a
        /// warning, and the bytes are still stored in full.
        /// </summary>
        private uint MAX_BYTES_COUNT = 999999;

        /// <summary>
        /// Starts at 1, and WriteBytes01 raises it to 2 after a complete send.
        /// </summary>
        int _phaseIndex = 1;
        #endregion

        #region Properties
        bool _protocolDone;
        public bool ProtocolDone
        {
            get { return _protocolDone; }
            private set { _protocolDone = value; }
        }
        #endregion

        #region Implementation of BASE ABSTRACT FUNCTIONS and PROPERTIES
        internal override int PhaseCount
        {
            get { return 1; }
        }

        internal override int PhaseIndex
        {
            get
            {
                return _phaseIndex;
            }
            set
            {
                // The check reads the new value, so a reset to 1 works once the index is past
                // PhaseCount.
                if(value > this.PhaseCount + 1)
                {
                    // Only values above 2 are rejected here. A value of 2 is the state after a
                    // send, and it makes the next WriteBytes throw.
                    throw new NotImplementedException("This command contains only " + this.PhaseCount.ToString() + " phase!");
                }
                _phaseIndex = value;
            }
        }

        internal override BIS_V_TCPIP_DLL.Commands.ENum_IMPL_FUNCTIONS Name
        {
            get { return BIS_V_TCPIP_DLL.Commands.ENum_IMPL_FUNCTIONS.UHF_WriteSelection; }
        }

        internal override string CommandId
        {
            get { return "W"; }
        }

        #endregion

        #region Propoerties

        /// <summary>
        /// Command members and variables
        /// </summary>
        /// 
        public int HeadNumber { get; set; }
        /// <summary>
        /// Only EPC is tested when writing; any other value is sent as 'T'.
        /// </summary>
        public BIS_V_TCPIP_DLL.Helpers.ENum_DataTypes ID_Type { get; set; }
        
        /// <summary>
        /// ID_Bytes
        /// </summary>
        /// <remarks>
        /// <para>Defined as maximally 64-byte array. All 64-bytes are transported in ID_Bytes frame.</para>
        /// <para>Within ID_Bytes frame there is also ID length information.</para>
        /// </remarks>
        byte[] _iD_Bytes = new byte[64];

        public byte[] ID_Bytes
        {
            get { return _iD_Bytes; }
            // Right-aligns the ID in the 64-byte frame, so an 8-byte ID lands at offsets 56..63.
            // With Data_Type EPC, bytes 0 and 1 then hold the ASCII digits "08". Null or empty
            // input is ignored, and bytes before the offset keep earlier contents.
            set
            {
                if (value != null && value.Length > 0)
                {
                    byte[] bytes = value;
                    uint count = (uint)value.Length; //number of bytes
                    int _offset = 0;

                    // Input over 64 bytes is not clipped. After the warning the offset turns
                    // negative and Array.Copy throws ArgumentOutOfRangeException.
                    if (count > 64)
                    {
                        uint _count = count;
                        string _mess = "Data bytes count is beyond the maximum! MAX: " + 64.ToString() + ", data bytes count: " + _count.ToString();
                        T_TraceClient.TraceMessDateTime(TraceEventType.Warning, "BIS_V_TCPIP_DLL.Commands.T_REQ_UHF_WriteSelection", "ID_Bytes", "", _mess);
                    }
                    

                    _offset = 64 - (int)count;

                    Array.Copy(bytes, 0, _iD_Bytes, _offset, (int)count);

                    // D2 writes two digits. With 63 or 64 ID bytes, these digits overwrite leading
                    // ID bytes.
                    byte[] _bytes = System.Text.Encoding.ASCII.GetBytes(count.ToString("D2"));
                    if(this.Data_Type == ENum_DataTypes.EPC)
                    {
                        //EPC
                        Array.Copy(_bytes, 0, _iD_Bytes, 0, 2);
                    }
                }
            }
        }

        public BIS_V_TCPIP_DLL.Helpers.ENum_DataTypes Data_Type { get; set; }
        public uint Data_Address { get; set; }
        /// <summary>
        /// Sent as its own six-digit field. Nothing here ties it to the length of DATA_Bytes, so
        /// the caller must keep the two in step.
        /// </summary>
        public uint Data_Length { get; set; }

        /// <summary>
        /// DATA_Bytes
        /// </summary>
        /// <remarks>
        /// <para>Array of bytes with maximal length 65535 bytes.</para>
        /// </remarks>
        byte[] _dATA_Bytes;

        /// <summary>
        /// Null or empty input keeps the previous array. Otherwise the whole input is copied into a
        /// fresh array, so later changes to the caller's array do not reach the frame.
        /// </summary>
        public byte[] DATA_Bytes
        {
            get { return _dATA_Bytes; }
            set
            {
                if (value != null && value.Length > 0)
                {
                    byte[] bytes = value;
                    uint count = (uint)value.Length;
                    if (count > MAX_BYTES_COUNT)
                    {
                        uint _count = count;
                        string _mess = "Data bytes count is beyond the maximum! MAX: " + MAX_BYTES_COUNT.ToString() + ", data bytes count: " + _count.ToString();
                        T_TraceClient.TraceMessDateTime(TraceEventType.Warning, "BIS_V_TCPIP_DLL.Commands.T_REQ_UHF_WriteSelection", "DATA_Bytes", "", _mess);
                    }

                    _dATA_Bytes = new byte[count];
                    Array.Copy(bytes, 0, _dATA_Bytes, 0, count);
                }
            }
        }
        #endregion

        #region Constructors
        /// <summary>
        /// The field initializer sets the phase to 1, so a new instance can send at once without
        /// calling InitClass.
        /// </summary>
        public T_REQ_UHF_WriteSelection(int _headNumber, BIS_V_TCPIP_DLL.Communication.T_Configuration cfg) : base(cfg)
        {
            this.HeadNumber = _headNumber;
        } 
        #endregion

        /// <summary>
        /// Call this before reusing an instance; after a send the index is past PhaseCount.
        /// </summary>
        public void InitClass()
        {
            this.PhaseIndex = 1;
            this.ProtocolDone = false;
        }

        #region Implementation of INTERFACE (PROTOCOL LAYERS) - IByteArraySerializable
        public void ReadBytes(Stream stream)
        {
            throw new NotImplementedException();
        }

        public void WriteBytes(Stream stream)
        {
            // Index 1 writes the frame, and index 2, the state after a send, throws
            // NotImplementedException. Any other index throws Ex_ElnovexProtocol.
            switch (this.PhaseIndex)
            { 
                case 1:
                    this.WriteBytes01(stream);
                    break;
                case 2:
                    throw new NotImplementedException();
                default:
                    throw new Ex_ElnovexProtocol(false, (byte)ENum_ErrCodes.PROTOCOL_ERROR);
            }
        }

        private void WriteBytes01(Stream stream)
        {
            //1. Command ID
            byte[] _bytes = System.Text.Encoding.ASCII.GetBytes(this.CommandId);
            stream.Write(_bytes, 0, _bytes.Length);

            //2. HEAD NO
            _bytes = System.Text.Encoding.ASCII.GetBytes(this.HeadNumber.ToString("D1"));
            // D1 sets a minimum of one digit, so head numbers of 10 and above are sent as two or
            // more characters.
            stream.Write(_bytes, 0, _bytes.Length);

            //3. ID TYPE
            if (this.ID_Type == ENum_DataTypes.EPC)
            {
                _bytes = System.Text.Encoding.ASCII.GetBytes("E");
                stream.Write(_bytes, 0, _bytes.Length);
            }
            else
            {
                _bytes = System.Text.Encoding.ASCII.GetBytes("T");
                stream.Write(_bytes, 0, _bytes.Length);
            }
           

            //4. ID BYTES
            _bytes = new byte[64];
            // The full 64-byte frame goes out, including zero padding and length digits.
            Array.Copy(this.ID_Bytes, 0, _bytes, 0, 64);
            stream.Write(_bytes, 0, 64);

            //5. DATA TYPE
            if (this.Data_Type == ENum_DataTypes.EPC)
            {
                _bytes = System.Text.Encoding.ASCII.GetBytes("E");
                stream.Write(_bytes, 0, _bytes.Length);
            }
            else if (this.Data_Type == ENum_DataTypes.TID)
            {
                _bytes = System.Text.Encoding.ASCII.GetBytes("T");
                stream.Write(_bytes, 0, _bytes.Length);
            }
            else
            {
                _bytes = System.Text.Encoding.ASCII.GetBytes("U");
                stream.Write(_bytes, 0, _bytes.Length);
            }
            
            //6. DATA ADDRESS
            _bytes = System.Text.Encoding.ASCII.GetBytes(this.Data_Address.ToString("D6"));
            // D6 zero-pads to six digits, so address 16 is sent as "000016"; values above 999999
            // widen the field.
            stream.Write(_bytes, 0, _bytes.Length);

            //7. DATA LENGTH
            _bytes = System.Text.Encoding.ASCII.GetBytes(this.Data_Length.ToString("D6"));
            stream.Write(_bytes, 0, _bytes.Length); // Send

            //8. DATA BYTES
            if (this.DATA_Bytes != null && this.DATA_Bytes.Length > 0)
            {
                // Data bytes go out raw, without ASCII encoding. With a null or empty array, the
                // frame ends after the length field.
                stream.Write(this.DATA_Bytes, 0, this.DATA_Bytes.Length);
            }

            // Incremented only after every field is written. If a stream write throws first, the
            // index stays at 1 and the frame can be sent again.
            this.PhaseIndex++;
        }
        #endregion

        public override string ToString()
        {
            string _txt = "";

            _txt += "CommandID: " + this.CommandId;
            _txt += ", HeadNumber: " + this.HeadNumber.ToString();
            _txt += "|ID_Type: " + this.ID_Type.ToString() + ", ID_Bytes: |" + T_SharedPoolDLL.ByteArrayToStringLineBreak(true, this.ID_Bytes);
            _txt += "Data_Type: " + this.Data_Type.ToString();
            _txt += "|Data_Address: " + this.Data_Address.ToString();
            _txt += "|Data_Length: " + this.Data_Length.ToString();

            _txt += "|Data array: |" + T_SharedPoolDLL.ByteArrayToStringLineBreak(true, this.DATA_Bytes);

            return _txt;
        }
    }
}
