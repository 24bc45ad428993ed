/*
 * Sends a C request that asks for a run of memory on a head to be filled with one byte value.
 * Phase 1 writes an ASCII header holding address, length, head and U. Phase 2 writes STX and then
 * the fill byte as one raw binary byte. Phase 2 also moves PhaseIndex to 3 and sets ProtocolDone,
 * so a third WriteBytes call throws until InitClass sets the phase back to 1.
 */
using System;
using System.Text;
using BIS_V_TCPIP_DLL.Communication;
using System.IO;
using BIS_V_TCPIP_DLL.Helpers;
using BIS_V_TCPIP_DLL.Commands.Responses;
using static BIS_V_TCPIP_DLL.Helpers.T_SharedPoolDLL;

namespace BIS_V_TCPIP_DLL.Commands.Requests
{
    internal class T_REQ_WriteConstant : TA_ElnovexRequest, IF_ByteArraySerializable
    {
        private bool _protocolDone;

        /// <summary>
        /// The fill value. It is written as one raw byte in phase 2, not as ASCII digits, so 0x00
        /// to 0xFF all go out unchanged.
        /// </summary>
        private byte _data_Byte;

        public bool ProtocolDone
        {
            get { return _protocolDone; }
            private set { _protocolDone = value; }
        }

        // +-------------------------------------------------------------------------------+
        // | Command element  | Length  | Value                                            |
        // |------------------+---------+--------------------------------------------------|
        // | Command_id       | 1 Byte  | "C"    ... type of command                       |
        // | StartAddress     | 6 Bytes | 000000 ... physical memory address               |
        // | Length           | 6 Bytes | 000000 ... number of bytes to move               |
        // | HeadNumber       | 1 Byte  | 1 or 2 - ERROR if not exists                     |
        // | Reserved         | 1 Byte  | 'U'    ... "unused"                             |
        // | Data_Byte        | 1 Byte  | 00     ... The one byte value which will be filled..
        // +-------------------------------------------------------------------------------+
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
                // Allows up to PhaseCount + 1, so the move to 3 after phase 2 is accepted, while 4
                // would throw.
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
                return ENum_IMPL_FUNCTIONS.WriteConstant;
            }
        }

        internal override string CommandId
        {
            get
            {
                return "C";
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

        public byte Data_Byte
        {
            get
            {
                return _data_Byte;
            }

            set
            {
                _data_Byte = value;
            }
        }
        
        public T_REQ_WriteConstant(int headnumber, T_Configuration cfg)
            : base(cfg)
        {
            this.HeadNumber = headnumber;
        }

        public void InitClass()
        {
            // Sets the phase back to 1 and clears ProtocolDone so that the same instance can send
            // again.
            this.PhaseIndex = 1;
            this.ProtocolDone = false;
        }

        public void ReadBytes(System.IO.Stream stream)
        {
            throw new NotImplementedException();
        }

        public void WriteBytes(System.IO.Stream stream)
        {
            // Any PhaseIndex other than 1 or 2, including the 3 left by phase 2, throws
            // Ex_ElnovexProtocol.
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
        /// Writes 15 ASCII bytes when the values fit. Example: address 100, length 8 and head 1
        /// give C0001000000081U. Data_Byte is not part of this header.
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
            // The one-element array is used twice. It first holds STX, then Data_Byte, so exactly
            // two bytes go out: STX followed by the fill byte.
            byte[] byteArray = { STX };

            stream.Write(byteArray, 0, byteArray.Length);

            byteArray[0] = Data_Byte;

            stream.Write(byteArray, 0, 1);

            // Moves to 3 so that a repeated WriteBytes call throws instead of sending the data
            // again.
            PhaseIndex++;

            ProtocolDone = true;
        }

        /// <summary>
        /// Data_Byte is shown as two hex digits, for example 255 as FF.
        /// </summary>
        public override string ToString()
        {
            return
                "CommandID: " + this.CommandId +
                ", Head: " + HeadNumber +
                ", StartAddress: " + UserData_Address +
                ", Length: " + UserData_Length +
                ", Data_Byte: |" + Data_Byte.ToString("X2") +
                ", Reserved: " + Reserved;
        }
    }
}
