/*
 * Serializes the "L" read request in two WriteBytes calls. The first writes a fixed-order ASCII
 * header: command letter, six-digit address, six-digit length, head digit and bank letter. The
 * second writes a single STX. Both steps advance PhaseIndex, so after the STX it is 3 and
 * ProtocolDone is true, and a further call falls into the protocol-error branch. Address, length
 * and bank can be set after construction and are read at write time.
 */
using System;
using System.IO;
using System.Text;
using BIS_V_TCPIP_DLL.Communication;
using BIS_V_TCPIP_DLL.Helpers;

namespace BIS_V_TCPIP_DLL.Commands.Requests
{
    internal class T_REQ_ReadUserData : TA_ElnovexRequest, IF_ByteArraySerializable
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
                // Guards on the value held before assigning; with PhaseCount 2, the moves from 1
                // to 2 and from 2 to 3 both pass.
                if (_phaseIndex > PhaseCount)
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
            get { return ENum_IMPL_FUNCTIONS.ReadUserData; }
        }
        internal override string CommandId
        {
            get { return "L"; }    // 0x4C
        }
        public uint UserData_Address { get; set; }
        public uint UserData_Length { get; set; }
        public int HeadNumber { get; set; }
        /// <summary>
        /// Defaults to U. Any string is accepted and written as is, so a longer value adds more
        /// bytes and null makes GetBytes throw.
        /// </summary>
        string _bank = "U";
        public string Bank
        {
            get { return _bank; }
            set { _bank = value; }
        }

        public T_REQ_ReadUserData( int headnumber, T_Configuration cfg)
            :
            base(cfg)
        {
            this.HeadNumber = headnumber;
        }

        public void ReadBytes( Stream stream)
        {
            throw new NotImplementedException();
        }

        public void WriteBytes( Stream stream)
        {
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
            // D6 zero-pads, so address 16 is sent as 000016; values above 999999 get more than six
            // digits.
            stream.Write(buf, 0, buf.Length);
            //  UserData_Length  -- 6 bytes
            buf = Encoding.ASCII.GetBytes(UserData_Length.ToString("D6"));
            stream.Write(buf, 0, buf.Length);
            //  Head number  -- 1 byte
            buf = Encoding.ASCII.GetBytes(this.HeadNumber.ToString("D1"));
            stream.Write(buf, 0, buf.Length);
            //  Bank -- 1 byte
            buf = Encoding.ASCII.GetBytes(Bank);
            // Address 16, length 32, head 1 and bank U give the header L0000160000321U.
            stream.Write(buf, 0, buf.Length);
            //  Next phase
            PhaseIndex++;
        }

        void WriteBytes02( Stream stream)
        {
            // STX
            byte[] buf = new byte[1] { T_SharedPoolDLL.STX };
            stream.Write(buf, 0, buf.Length);
            //  Next phase
            PhaseIndex++;
            ProtocolDone = true;
        }

        public override string ToString()
        {
            string str = "";
            str += "CommandID: " + CommandId;
            str += ", HeadNumber: " + this.HeadNumber;
            // Address and length appear under the labels Index and SubIndex.
            str += ", Index: " + this.UserData_Address;
            str += ", SubIndex: " + this.UserData_Length;
            str += ", Bank: " + this.Bank;
            return str;
        }
    }
}
