using System;
using System.Text;
using BIS_V_TCPIP_DLL.Communication;
using System.IO;
using BIS_V_TCPIP_DLL.Helpers;
using BIS_V_TCPIP_DLL.Commands.Responses;
using static BIS_V_TCPIP_DLL.Helpers.T_SharedPoolDLL;

namespace BIS_V_TCPIP_DLL.Commands.Requests
{
    internal class T_REQ_ReadUserDataBulk : TA_ElnovexRequest, IF_ByteArraySerializable
    {
        private bool _protocolDone;

        public bool ProtocolDone
        {
            get { return _protocolDone; }
            private set { _protocolDone = value; }
        }

        // +---------------------------------------------------------------------------+
        // | Command element  | Length   | Value                                       |
        // |------------------+----------+---------------------------------------------|
        // | Command_id       | 1 Byte   | "I"    ... type of command                  |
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
                // Tests the value before the change. The move from 1 to 2 passes, and nothing here
                // moves the phase past 2.
                if (_phaseIndex > PhaseCount)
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
                return ENum_IMPL_FUNCTIONS.ReadUserDataBulk;
            }
        }

        internal override string CommandId
        {
            get
            {
                return "I";  // uppercase "i"
            }
        }

        public int HeadNumber { get; set; }

        public uint UserData_Address { get; set; }

        public uint UserData_Length { get; set; }

        /// <summary>
        /// Sent as ASCII with no padding or length prefix, so its length changes where
        /// MaxNumberOfTags lands in the frame. Under Encoding.ASCII, any non-ASCII character is
        /// written as a question mark.
        /// </summary>
        public string Subset { get; set; }

        /// <summary>
        /// Sent as three zero-padded digits. The default of 0 goes out as 000.
        /// </summary>
        public int MaxNumberOfTags { get; set; }

        public T_REQ_ReadUserDataBulk(int headnumber, T_Configuration cfg)
            : base(cfg)
        {
            this.HeadNumber = headnumber;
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

        /// <summary>
        /// Field order is command, head, address, length, Subset, tag count. Example: head 1,
        /// address 16, length 32, Subset S and MaxNumberOfTags 5 give I1000016000032S005, which is
        /// 18 bytes. D6 and D3 only pad; larger values write more digits.
        /// </summary>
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

            // Subset has no fixed width and null sends nothing for it.
            byteArray = System.Text.Encoding.ASCII.GetBytes(this.Subset ?? "");
            stream.Write(byteArray, 0, byteArray.Length);

            byteArray = System.Text.Encoding.ASCII.GetBytes(this.MaxNumberOfTags.ToString("D3"));
            stream.Write(byteArray, 0, byteArray.Length);

            PhaseIndex++;
        }

        /// <summary>
        /// Writes STX only; PhaseIndex stays at 2, so a repeated call sends STX again.
        /// </summary>
        private void WriteBytes02(System.IO.Stream stream)
        {
            byte[] byteArray = { STX };

            stream.Write(byteArray, 0, byteArray.Length);
        }

        public override string ToString()
        {
            return
              "CommandID: " + this.CommandId +
              ", HeadNumber: " + HeadNumber +
              ", StartAddress: " + UserData_Address +
              ", Length: " + UserData_Length +
              ", Subset: " + Subset +
              ", MaxNumberOfTags: " + MaxNumberOfTags;
        }
    }
}
