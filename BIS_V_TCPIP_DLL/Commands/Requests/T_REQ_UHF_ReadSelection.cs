/*
 * Builds the outgoing frames of the UHF read-selection command in two phases, chosen by
 * PhaseIndex. The first WriteBytes call sends the ASCII command 'R', the head digit, an ID type
 * letter, the fixed 64-byte ID frame, a data type letter, and a six-digit address and length. It
 * then moves PhaseIndex to 2, so the next call sends the single confirmation byte, moves the index
 * to 3 and sets ProtocolDone. A third call without InitClass throws Ex_ElnovexProtocol. Set
 * Data_Type before ID_Bytes, because the ID setter reads it.
 */
using System;
using System.Text;
using BIS_V_TCPIP_DLL.Communication;
using System.IO;
using BIS_V_TCPIP_DLL.Helpers;

namespace BIS_V_TCPIP_DLL.Commands.Requests
{
    /// <summary>
    /// REQUEST for command UHF_ReadSelection. 
    /// </summary>
    /// <remarks>
    /// <para>
    /// Two phases: the request and the client confirmation. Use the most down layers for sending bytes and receiving bytes to write/contain all bytes for corresponding phase.
    /// </para>
    /// <para>
    /// Link read tag data/user data to protocol: <seealso cref="T_PROTOCOL_UHF_ReadSelection"/>
    /// </para>
    /// </remarks>
    /// 
    /// <seealso cref="TA_ElnovexRequest"/>
    /// <seealso cref="IF_ByteArraySerializable"/>
    internal class T_REQ_UHF_ReadSelection : TA_ElnovexRequest, IF_ByteArraySerializable
    {
        #region Private fields
        /// <summary>
        /// Starts at 1; each phase writer increments it after writing, so the index runs 1, 2, 3.
        /// </summary>
        int _phaseIndex = 1;
        #endregion

        #region Properties
        bool _protocolDone;
        /// <summary>
        /// Becomes true only once the phase-2 confirmation byte is written; InitClass clears it.
        /// </summary>
        public bool ProtocolDone
        {
            get { return _protocolDone; }
            private set { _protocolDone = value; }
        }
        #endregion

        #region Implementation of BASE ABSTRACT FUNCTIONS and PROPERTIES
        internal override int PhaseCount
        {
            get { return 2; }
        }

        /// <summary>
        /// Phase 2 is the client confirmation sent after the head replies.
        /// </summary>
        internal override int PhaseIndex
        {
            get
            {
                return _phaseIndex;
            }
            set
            {
                // The guard compares the new value, so moving from 2 to 3 after the
                // confirmation passes.
                if(value > this.PhaseCount + 1)
                {
                    throw new NotImplementedException("This command contains only " + this.PhaseCount.ToString() + " phase!");
                }
                // Zero and negative values pass the guard as well; WriteBytes then reaches its
                // default branch and throws Ex_ElnovexProtocol.
                _phaseIndex = value;
            }
        }

        internal override BIS_V_TCPIP_DLL.Commands.ENum_IMPL_FUNCTIONS Name
        {
            get { return BIS_V_TCPIP_DLL.Commands.ENum_IMPL_FUNCTIONS.UHF_ReadSelection; }
        }

        internal override string CommandId
        {
            get { return "R"; }
        }

        #endregion

        #region Propoerties

        /// <summary>
        /// Command members and variables
        /// </summary>
        /// 
        public int HeadNumber { get; set; }
        /// <summary>
        /// Only EPC is tested when writing and is sent as 'E'; TID, USER and UNDEFINED are all sent
        /// as 'T'.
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
            // Right-aligns the ID in the 64-byte frame, so a 12-byte ID lands at offsets 52..63.
            // Null or empty input is ignored, and bytes in front of the offset keep whatever an
            // earlier set left there.
            set
            {
                if (value != null && value.Length > 0)
                {
                    byte[] bytes = value;
                    int count = value.Length; //number of bytes only (ASCII) are transported
                    if (count > 64)
                    {
                        count = 64;
                    }
                    // Input longer than 64 bytes is cut to its first 64, which gives offset 0.
                    int _offset = 64 - count;

                    Array.Copy(bytes, 0, _iD_Bytes, _offset, count);

                    // A count of 12 yields the ASCII digits "12". They go into bytes 0 and 1 only
                    // if Data_Type is EPC at the moment of the set. With 63 or 64 ID bytes, these
                    // digits replace leading ID bytes.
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
        /// <summary>
        /// Sent in D6 format, zero-padded to at least six digits, so 1234 becomes "001234"; values
        /// above 999999 produce more digits.
        /// </summary>
        public uint Data_Address { get; set; }
        public uint Data_Length { get; set; }
        #endregion

        #region Constructors
        /// <summary>
        /// The field initializer sets the phase to 1, so a new instance can send phase 1 without
        /// calling InitClass.
        /// </summary>
        public T_REQ_UHF_ReadSelection(int headnumber, BIS_V_TCPIP_DLL.Communication.T_Configuration cfg) : base(cfg)
        {
            this.HeadNumber = headnumber;
        } 
        #endregion

        /// <summary>
        /// Resets the phase counter and the done flag for a new exchange. Setting 1 passes the
        /// PhaseIndex guard from any state.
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
            // Index 1 and index 2 each select their writer. Any other index, such as 3 after a
            // finished exchange, throws Ex_ElnovexProtocol.
            switch (this.PhaseIndex)
            { 
                case 1:
                    this.WriteBytes01(stream);
                    break;
                case 2:
                    this.WriteBytes02(stream);
                    break;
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
            // D1 only sets a minimum of one digit, so head 3 is sent as "3" and head 12 as two
            // characters.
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
            // The whole 64-byte frame is sent, including the length digits and any zero padding in
            // front of the ID.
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
            stream.Write(_bytes, 0, _bytes.Length);

            //7. DATA LENGTH
            _bytes = System.Text.Encoding.ASCII.GetBytes(this.Data_Length.ToString("D6"));
            stream.Write(_bytes, 0, _bytes.Length); // Send

            // Incremented only after every field is written. If a stream write throws earlier, the
            // index stays at 1 and phase 1 can be sent again.
            this.PhaseIndex++;
        }

        private void WriteBytes02(Stream stream)
        {
            var _bytes = new byte[1];
            // A single byte with value 2, not the ASCII digit.
            _bytes[0] = 2; //Just the client confirmation message

            stream.Write(_bytes, 0, _bytes.Length);
            // The index moves to 3, beyond PhaseCount, so any further WriteBytes throws until
            // InitClass resets it.
            this.PhaseIndex++;
            this.ProtocolDone = true;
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

            return _txt;
        }
    }
}
