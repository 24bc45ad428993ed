/*
 * Sends a Z request, made of a header with start address, length and head number followed by raw
 * data bytes, over two WriteBytes calls. Phase 1 writes the ASCII header and moves PhaseIndex to
 * 2. Phase 2 writes STX and then whatever UserData_Bytes holds, moves PhaseIndex to 3 and sets
 * ProtocolDone. After that, WriteBytes reaches its default case and throws until InitClass sets
 * the phase back to 1. The caller sets UserData_Length directly; the code never derives it from
 * the data array.
 */
using System;
using System.Diagnostics;
using System.Text;
using BIS_V_TCPIP_DLL.Communication;
using System.IO;
using BIS_V_TCPIP_DLL.Helpers;
using BIS_V_TCPIP_DLL.Commands.Responses;
using static BIS_V_TCPIP_DLL.Helpers.T_SharedPoolDLL;

namespace BIS_V_TCPIP_DLL.Commands.Requests
{
    internal class T_REQ_InitCRC : TA_ElnovexRequest, IF_ByteArraySerializable
    {
        private bool _protocolDone;

        /// <summary>
        /// A private copy of the caller's data. It stays null until a non-empty array is assigned.
        /// </summary>
        private byte[] _userData_Bytes;

        public bool ProtocolDone
        {
            get { return _protocolDone; }
            private set { _protocolDone = value; }
        }

        // +---------------------------------------------------------------------+
        // | Command element  | Length  | Value                                  |
        // |------------------+---------+----------------------------------------|
        // | Command_id       | 1 Byte  | "Z"    ... type of command             |
        // | StartAddress     | 6 Bytes | 000000 ... physical memory address     |
        // | Length           | 6 Bytes | 000000 ... number of bytes to move     |
        // | Data             | <dynamic number of bytes separated with optional tabs, CRLF's or spaces> |
        // | HeadNummer       | 1 Byte  | 1 - ERROR if not exists                |
        // | Reserved         | 1 Byte  | 'U'    ... "unused"                    |
        // +---------------------------------------------------------------------+
        internal override int PhaseCount
        {
            get
            {
                // This command is completing with two phases, beginning with 1 and ending with 2!!
                return 2;
            }
        }

        private int _phaseIndex = 1;

        internal override int PhaseIndex
        {
            get
            {
                return _phaseIndex;
            }

            set
            {
                // Allows values up to PhaseCount + 1 so that phase 2 can move to 3, which marks
                // the request as fully written.
                if (value > PhaseCount + 1)
                {
                    throw new NotImplementedException("This command contains only " + PhaseCount.ToString() + " phase!");
                }

                _phaseIndex = value;
            }
        }

        internal override ENum_IMPL_FUNCTIONS Name
        {
            get
            {
                return ENum_IMPL_FUNCTIONS.InitCRC;
            }
        }

        internal override string CommandId
        {
            get
            {
                return "Z";
            }
        }

        public uint UserData_Address { get; set; }

        public uint UserData_Length { get; set; }

        public int HeadNumber { get; set; }

        public string Reserved
        {
            get
            {
                return "U";
            }
        }

        public byte[] UserData_Bytes
        {
            get
            {
                return _userData_Bytes;
            }

            set
            {
                // Null or empty input is ignored and the previous data is kept, so this setter
                // cannot clear the data once it is set.
                if ((value == null) || (value.Length == 0))
                {
                    return;
                }

                uint nBytes = (uint)value.Length;

                // Going over MAX_BYTES_COUNT only writes a trace warning. The whole array is still
                // copied and then sent in phase 2.
                if (nBytes > MAX_BYTES_COUNT)
                {
                    uint currentBytesCount = nBytes;
                    string mess = "Data bytes count is beyond the maximum! MAX: " + MAX_BYTES_COUNT.ToString() + ", data bytes count: " + currentBytesCount.ToString();

                    T_TraceClient.TraceMessDateTime(TraceEventType.Warning, new string[] { "BIS_V_TCPIP_DLL.Commands.T_REQ_InitCRC", "UserData_Bytes", string.Empty, mess });
                }

                // Copies the input, so later changes to the caller's array do not change what is
                // sent.
                _userData_Bytes = new byte[nBytes];

                Array.Copy(value, 0, _userData_Bytes, 0, nBytes);
            }
        }

        // Buffer max. capacity to write.
        private uint MAX_BYTES_COUNT = 999999;

        //// UserData_Length.ToString("D6") length max. 6 chars
        public T_REQ_InitCRC(int headnumber, T_Configuration cfg)
            : base(cfg)
        {
            // Only the head number comes in through the constructor. Address, length and data must
            // be assigned before WriteBytes is called.
            this.HeadNumber = headnumber;
        }

        public void InitClass()
        {
            // Must be called before an instance is reused. After phase 2, PhaseIndex is 3 and
            // WriteBytes would throw.
            this.PhaseIndex = 1;
            this.ProtocolDone = false;
        }

        public void ReadBytes(System.IO.Stream stream)
        {
            throw new NotImplementedException();
        }

        public void WriteBytes(System.IO.Stream stream)
        {
            switch (PhaseIndex)
            {
                case 1:
                    {
                        this.WriteBytes01(stream);
                        return;
                    }

                case 2:
                    {
                        this.WriteBytes02(stream);
                        return;
                    }

                default:
                    {
                        throw new Ex_ElnovexProtocol(false, 7);
                    }
            }
        }

        /// <summary>
        /// Writes a 15-byte ASCII header when the values fit. It holds Z, the address and the
        /// length as six zero-padded digits, the head digit and U. Example: address 0, length 4 and
        /// head 1 give Z0000000000041U.
        /// </summary>
        private void WriteBytes01(System.IO.Stream stream)
        {
            byte[] byteArray = System.Text.Encoding.ASCII.GetBytes(this.CommandId);
            stream.Write(byteArray, 0, byteArray.Length);

            byteArray = System.Text.Encoding.ASCII.GetBytes(this.UserData_Address.ToString("D6"));
            stream.Write(byteArray, 0, byteArray.Length);

            byteArray = System.Text.Encoding.ASCII.GetBytes(this.UserData_Length.ToString("D6"));
            stream.Write(byteArray, 0, byteArray.Length);

            byteArray = System.Text.Encoding.ASCII.GetBytes(this.HeadNumber.ToString("D1"));
            stream.Write(byteArray, 0, byteArray.Length);

            byteArray = System.Text.Encoding.ASCII.GetBytes(this.Reserved);
            stream.Write(byteArray, 0, byteArray.Length);

            PhaseIndex++;
        }

        private void WriteBytes02(System.IO.Stream stream)
        {
            byte[] byteArray = { STX };

            stream.Write(byteArray, 0, byteArray.Length);

            // The raw bytes follow STX directly, with no length prefix. If no data was ever set,
            // only STX is written.
            if ((UserData_Bytes != null) && (UserData_Bytes.Length > 0))
            {
                stream.Write(UserData_Bytes, 0, UserData_Bytes.Length);
            }

            // Moves to 3 so that any further WriteBytes call throws until InitClass.
            PhaseIndex++;

            ProtocolDone = true;
        }

        /// <summary>
        /// Used for diagnostics only. A shared helper turns the data bytes into text.
        /// </summary>
        public override string ToString()
        {
            return
                "CommandID: " + this.CommandId +
                ", Head: " + HeadNumber +
                ", StartAddress: " + UserData_Address +
                ", Length: " + UserData_Length +
                ", UserData_Bytes: |" + T_SharedPoolDLL.ByteArrayToStringLineBreak(true, UserData_Bytes) +
                ", Reserved: " + Reserved;
        }
    }
}
