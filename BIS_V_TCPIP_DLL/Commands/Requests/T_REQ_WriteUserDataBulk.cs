/*
 * Sends a w request. Phase 1 writes an ASCII header holding head, start address, length, a Subset
 * string and a tag count. Phase 2 writes STX, the number of data bytes as six digits and then the
 * raw bytes from UserData_Bytes. Phase 1 moves PhaseIndex to 2; phase 2 leaves it there. InitClass
 * sets the phase back to 1 and clears ProtocolDone so that the instance can be reused.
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
    internal class T_REQ_WriteUserDataBulk : TA_ElnovexRequest, IF_ByteArraySerializable
    {
        private bool _protocolDone;

        /// <summary>
        /// A private copy of the data for phase 2. It is null until a non-empty array is assigned,
        /// and phase 2 needs it to be set.
        /// </summary>
        private byte[] _userData_Bytes;

        public bool ProtocolDone
        {
            get { return _protocolDone; }
            private set { _protocolDone = value; }
        }

        // +---------------------------------------------------------------------------+
        // | Command element  | Length   | Value                                       |
        // |------------------+----------+---------------------------------------------|
        // | Command_id       | 1 Byte   | "w"    ... type of command                  |
        // | HeadNumber       | 1 Byte   | 1 or 2 - ERROR if not exists                |
        // | StartAddress     | 6 Bytes  | 000000 ... physical memory address          |
        // | Length           | 6 Bytes  | 000000 ... number of bytes to move          |
        // | Subset           |          | "S"    ... selection class                  |  
        // | MaxNumberOfTags  | 3 Bytes  | Optionally remains RETRIES (default) setting|
        // +---------------------------------------------------------------------------+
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
                // Allows values up to PhaseCount + 1. The phase changes made in this class only
                // reach 2.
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
                return ENum_IMPL_FUNCTIONS.WriteUserDataBulk;
            }
        }

        internal override string CommandId
        {
            get
            {
                return "w";
            }
        }

        public int HeadNumber { get; set; }

        public uint UserData_Address { get; set; }

        public uint UserData_Length { get; set; }

        public string Subset { get; set; }

        public int MaxNumberOfTags { get; set; }

        public byte[] UserData_Bytes
        {
            get
            {
                return _userData_Bytes;
            }

            set
            {
                // Null or empty input is ignored and the previous data is kept.
                if ((value == null) || (value.Length == 0))
                {
                    return;
                }

                uint nBytes = (uint)value.Length;

                // Going over MAX_BYTES_COUNT only writes a trace warning. The whole array is still
                // stored, and its count then takes more than six digits in phase 2.
                if (nBytes > MAX_BYTES_COUNT)
                {
                    uint currentBytesCount = nBytes;
                    string mess = "Data bytes count is beyond the maximum! MAX: " + MAX_BYTES_COUNT.ToString() + ", data bytes count: " + currentBytesCount.ToString();

                    T_TraceClient.TraceMessDateTime(TraceEventType.Warning, new string[] { "BIS_V_TCPIP_DLL.Commands.T_REQ_WriteUserDataBulk", "UserData_Bytes", string.Empty, mess });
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
        public T_REQ_WriteUserDataBulk(int headnumber, T_Configuration cfg)
            : base(cfg)
        {
            this.HeadNumber = headnumber;
        }

        public void InitClass()
        {
            // Sets the phase back to 1 and clears ProtocolDone before a repeated send.
            this.PhaseIndex = 1;
            this.ProtocolDone = false;
        }

        public void ReadBytes(System.IO.Stream stream)
        {
            throw new NotImplementedException();
        }

        public void WriteBytes(System.IO.Stream stream)
        {
            // Values other than 1 or 2 throw Ex_ElnovexProtocol.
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

        private void WriteBytes01(System.IO.Stream stream)
        {
            byte[] byteArray = System.Text.Encoding.ASCII.GetBytes(this.CommandId);
            stream.Write(byteArray, 0, byteArray.Length);

            byteArray = System.Text.Encoding.ASCII.GetBytes(this.HeadNumber.ToString("D1"));
            stream.Write(byteArray, 0, byteArray.Length);

            byteArray = System.Text.Encoding.ASCII.GetBytes(this.UserData_Address.ToString("D6"));
            stream.Write(byteArray, 0, byteArray.Length);

            byteArray = System.Text.Encoding.ASCII.GetBytes(this.UserData_Length.ToString("D6"));
            stream.Write(byteArray, 0, byteArray.Length);

            byteArray = System.Text.Encoding.ASCII.GetBytes(this.Subset ?? "");
            stream.Write(byteArray, 0, byteArray.Length);

            byteArray = System.Text.Encoding.ASCII.GetBytes(this.MaxNumberOfTags.ToString("D3"));
            stream.Write(byteArray, 0, byteArray.Length);

            PhaseIndex++;
        }

        private void WriteBytes02(System.IO.Stream stream)
        {
            byte[] byteArray = { STX };

            stream.Write(byteArray, 0, byteArray.Length);

            // The count written here comes from the array, not from UserData_Length, for example
            // 10 bytes give 000010. UserData_Bytes is read here without a null check, so it must
            // be set before phase 2 or this line throws NullReferenceException.
            byteArray = System.Text.Encoding.ASCII.GetBytes(UserData_Bytes.Length.ToString("D6"));
            stream.Write(byteArray, 0, byteArray.Length);

            // Raw data follows the count. PhaseIndex stays at 2, so a repeated call sends STX, the
            // count and the data again.
            stream.Write(UserData_Bytes, 0, UserData_Bytes.Length);
        }

        /// <summary>
        /// Used for diagnostics only. The data bytes themselves are not included.
        /// </summary>
        public override string ToString()
        {
            return
              "CommandID: " + this.CommandId +
              ", HeadNumber: " + HeadNumber +
              ", StartAddress: " + UserData_Address +
              ", Length: " + UserData_Length +
              "|Subset: " + Subset +
              ", Max. Number of Tags: " + MaxNumberOfTags;
        }
    }
}
