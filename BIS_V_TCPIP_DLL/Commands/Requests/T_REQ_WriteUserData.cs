/*
 * Serializes the "P" write request in two WriteBytes calls. The first writes a header of command
 * letter, six-digit address, six-digit length, head digit and bank letter. The second writes an
 * STX byte followed by the whole UserData_Bytes buffer in one write. PhaseIndex goes 1, 2, 3 and
 * ProtocolDone turns true after the data; InitClass puts both back so the same instance, with its
 * data, can be sent again. UserData_Length is sent as given and is not derived from the buffer.
 */
using System;
using System.IO;
using System.Text;
using BIS_V_TCPIP_DLL.Communication;
using BIS_V_TCPIP_DLL.Helpers;

namespace BIS_V_TCPIP_DLL.Commands.Requests
{
    internal class T_REQ_WriteUserData : TA_ElnovexRequest, IF_ByteArraySerializable
    {
        int _phaseIndex = 1;
        internal override int PhaseIndex
        {
            get
            {
                return _phaseIndex;
            }
            set
            {
                // The guard tests the new value. It allows 3, where both phases leave it, and the
                // reset to 1.
                if (value > PhaseCount + 1)
                {
                    throw new NotImplementedException("This command contains only " + PhaseCount + " phase!");
                }
                _phaseIndex = value;
            }
        }
        bool _protocolDone = false;
        public bool ProtocolDone
        {
            get { return _protocolDone; }
            private set { _protocolDone = value; }
        }
        internal override int PhaseCount
        {
            get { return 2; }
        }
        internal override ENum_IMPL_FUNCTIONS Name
        {
            get { return ENum_IMPL_FUNCTIONS.WriteUserData; }
        }
        internal override string CommandId
        {
            get { return "P"; }    // 0x50
        }
        /// <summary>
        /// Maximum length of DATA bytes that can be transmited
        /// </summary>
        private uint MAX_BYTES_COUNT = 999999; 
        public uint UserData_Address { get; set; }
        public uint UserData_Length { get; set; }
        public int HeadNumber { get; set; }
        string _bank = "U";
        public string Bank
        {
            get { return _bank; }
            set { _bank = value; }
        }

        byte[] _userData_Bytes = null;
        public byte[] UserData_Bytes
        {
            get { return _userData_Bytes; }
            set
            {
                byte[] data = value;
                if ((data == null) || (data.Length == 0))
                {
                    // Null or empty input is ignored and the previous buffer is kept, so this
                    // setter cannot clear the data.
                    return;
                }
                uint len = (uint)data.Length;
                // An oversize buffer is only traced as a warning; it is still stored and later
                // sent in full.
                if (len > MAX_BYTES_COUNT)
                {
                    string strMess = "Data bytes count is beyond the maximum! MAX: " + MAX_BYTES_COUNT + ", data bytes count: " + len;
                    T_TraceClient.TraceMessDateTime(System.Diagnostics.TraceEventType.Warning, "BIS_V_TCPIP_DLL.Commands.T_REQ_WriteUserData", "UserData_Bytes", "", strMess);
                }
                // Copying into a new array means later changes to the caller's array do not alter
                // what is sent.
                _userData_Bytes = new byte[len];
                Array.Copy(data, 0, _userData_Bytes, 0, len);
            }

        }

        public T_REQ_WriteUserData( int headnumber, T_Configuration cfg)
            :
            base(cfg)
        {
            this.HeadNumber = headnumber;
        }

        public void InitClass()
        {
            // Needed before reusing the instance; without it PhaseIndex stays at 3 and WriteBytes
            // throws a protocol error.
            PhaseIndex = 1;
            ProtocolDone = false;
        }

        public void ReadBytes( Stream stream)
        {
            throw new NotImplementedException();
        }

        public void WriteBytes( Stream stream)
        {
            // Index 3, reached after the data step, lands in the default branch.
            switch (this.PhaseIndex)
            {
                case 1:
                    WriteBytes01(stream);
                    break;
                case 2:
                    WriteBytes02(stream);
                    break;
                default:
                    throw new Ex_ElnovexProtocol(false, (byte)ENum_ErrCodes.PROTOCOL_ERROR);
            }
        }

        void WriteBytes01( Stream stream)
        {
            //  CommandID  -- 1 byte
            byte[] buf = Encoding.ASCII.GetBytes(this.CommandId);
            stream.Write(buf, 0, buf.Length);
            //  UserData_Address  -- 6 bytes
            buf = Encoding.ASCII.GetBytes(UserData_Address.ToString("D6"));
            stream.Write(buf, 0, buf.Length);
            //  UserData_Length  -- 6 bytes
            buf = Encoding.ASCII.GetBytes(UserData_Length.ToString("D6"));
            // D6 zero-pads to six digits: length 4 gives 000004, and with address 100, head 0 and
            // bank U the header is P0001000000040U.
            stream.Write(buf, 0, buf.Length);
            //  Head number  -- 1 byte
            buf = Encoding.ASCII.GetBytes(this.HeadNumber.ToString("D1"));
            stream.Write(buf, 0, buf.Length);
            //  Bank -- 1 byte
            buf = Encoding.ASCII.GetBytes(Bank);
            stream.Write(buf, 0, buf.Length);
            //  Next phase
            PhaseIndex++;
        }

        void WriteBytes02( Stream stream)
        {
            // STX
            byte[] buf = new byte[1] { T_SharedPoolDLL.STX };
            // STX opens the second phase and is followed directly by the raw data, with no length
            // field.
            stream.Write(buf, 0, buf.Length);
            // DATA
            if ((UserData_Bytes != null) && (UserData_Bytes.Length != 0))
            {
                stream.Write(UserData_Bytes, 0, UserData_Bytes.Length);
            }
            //  Next phase
            PhaseIndex++;
            // Set only after the data has been written; InitClass clears it.
            ProtocolDone = true;
        }

        public override string ToString()
        {
            string str = "";
            str += "CommandID: " + CommandId;
            str += ", Head: " + this.HeadNumber;
            str += ", StartAddress: " + this.UserData_Address;
            str += ", Length: " + this.UserData_Length;
            str += ", UserData_Bytes: |" + T_SharedPoolDLL.ByteArrayToStringLineBreak(true, this.UserData_Bytes);
            str += ", Bank: " + this.Bank;
            return str;
        }
    }
}
