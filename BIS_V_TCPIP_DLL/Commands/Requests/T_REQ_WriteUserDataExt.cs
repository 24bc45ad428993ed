/*
 * Serializes the "F" write request and sends the user data in packets of at most 1024 bytes. The
 * first WriteBytes call writes the header (command letter, six-digit address, six-digit length,
 * head digit, bank) and prepares the offset and packet_size fields. Each later call writes an STX,
 * the packet size as six digits and that many bytes taken from UserData_Bytes at offset. The
 * caller keeps calling WriteBytes until ProtocolDone is true, and InitClass resets the phase for
 * reuse.
 */
using System;
using System.IO;
using System.Text;
using BIS_V_TCPIP_DLL.Communication;
using BIS_V_TCPIP_DLL.Helpers;

namespace BIS_V_TCPIP_DLL.Commands.Requests
{
    internal class T_REQ_WriteUserDataExt : TA_ElnovexRequest, IF_ByteArraySerializable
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
                // The guard tests the new value. The step from 2 to 3 after the last packet
                // passes, and so does the reset to 1.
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
            get { return ENum_IMPL_FUNCTIONS.WriteUserDataExt; }
        }
        internal override string CommandId
        {
            get { return "F"; }    // 0x46 
        }
        public uint UserData_Address { get; set; }
        public uint UserData_Length { get; set; }
        public int HeadNumber { get; set; }
        string _bank = "U";
        public string Bank
        {
            get { return _bank; }
            set { _bank = value; }
        }
        /// <summary>
        /// Size of the packet most recently written; each data step updates it.
        /// </summary>
        public uint NumberOfBytes { get; private set; }

        byte[] _userData_Bytes = null;
        public byte[] UserData_Bytes
        {
            get { return _userData_Bytes; }
            set
            {
                byte[] userData = value;
                if ((userData == null) || (userData.Length == 0))
                {
                    // Null or empty input leaves the previous buffer in place; the buffer gets no
                    // size check here, but it must hold at least UserData_Length bytes.
                    return;
                }
                int len = userData.Length;
                _userData_Bytes = new byte[len];
                Array.Copy(userData, 0, _userData_Bytes, 0, len);
            }

        }

        public T_REQ_WriteUserDataExt( int headnumber, T_Configuration cfg)
            :
            base(cfg)
        {
            this.HeadNumber = headnumber;
        }

        public void InitClass()
        {
            // Resets the phase and the done flag so the request can be sent again; offset and
            // packet_size are reset by the next header step.
            PhaseIndex = 1;
            ProtocolDone = false;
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
        /// <summary>
        /// offset and packet_size carry the position in UserData_Bytes from one WriteBytes call to
        /// the next; only the header step resets them.
        /// </summary>
        uint offset;
        uint packet_size;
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
            stream.Write(buf, 0, buf.Length);
            //  Head number  -- 1 byte
            buf = Encoding.ASCII.GetBytes(this.HeadNumber.ToString("D1"));
            stream.Write(buf, 0, buf.Length);
            //  Bank -- 1 byte
            buf = Encoding.ASCII.GetBytes(Bank);
            stream.Write(buf, 0, buf.Length);
            offset = 0;
            // The first packet is the whole length when it fits in 1024 bytes, otherwise 1024.
            if (UserData_Length > 1024)
            {
                packet_size = 1024;
            }
            else
            {
                packet_size = UserData_Length;
            }
            //  Next phase
            PhaseIndex++;
        }

        void WriteBytes02( Stream stream)
        {
            // STX
            byte[] buf = new byte[1] { T_SharedPoolDLL.STX };
            stream.Write(buf, 0, buf.Length);

            NumberOfBytes = packet_size;
            //  Number of bytes  -- 6 bytes
            buf = Encoding.ASCII.GetBytes(NumberOfBytes.ToString("D6"));
            stream.Write(buf, 0, buf.Length);
            byte[] userdatalocal = new byte[(int)packet_size];

            // UserData_Bytes must be non-null and at least offset plus packet_size long, or
            // Array.Copy throws after the STX and size have already been written.
            Array.Copy( UserData_Bytes, offset, userdatalocal, 0, packet_size);
            // DATA
            stream.Write(userdatalocal, 0, (int)packet_size);
            //  Cecking
            if ((offset + packet_size) == UserData_Length)
            {   //  The last packet
                //  Next phase
                PhaseIndex++;
                // Example with UserData_Length 2500: packets of 1024 at offset 0, 1024 at offset
                // 1024 and 452 at offset 2048. Since 2048 plus 452 equals 2500, the third data
                // call ends the request.
                ProtocolDone = true;
            }
            else
            {
                // The offset moves past the packet just sent, and the next size is the remainder,
                // capped at 1024.
                offset += packet_size;
                if ((UserData_Length - offset) > 1024)
                {
                    packet_size = 1024;
                }
                else
                {
                    packet_size = UserData_Length - offset;
                }
            }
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
