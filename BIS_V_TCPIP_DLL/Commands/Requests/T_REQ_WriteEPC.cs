/*
 * Sends a v request that writes an EPC of 2 to 64 bytes through a given head. Phase 1 writes the
 * command letter, the head digit and EPC_ID_Length as two digits. Phase 2 writes STX followed by
 * the stored EPC bytes, moves PhaseIndex to 3 and sets ProtocolDone. Setting EPC_ID_Bytes also
 * sets EPC_ID_Length, so the length in the header matches the bytes sent in phase 2 unless
 * EPC_ID_Length is changed afterwards. InitClass is needed before a second send.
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
    internal class T_REQ_WriteEPC : TA_ElnovexRequest, IF_ByteArraySerializable
    {
        private bool _protocolDone;

        /// <summary>
        /// Holds at most 64 bytes and stays null until a non-empty array is assigned.
        /// </summary>
        private byte[] _ePC_ID_Bytes;

        public bool ProtocolDone
        {
            get { return _protocolDone; }
            private set { _protocolDone = value; }
        }

        // +---------------------------------------------------------------------+
        // | Command element  | Length  | Value                                  |
        // |------------------+---------+----------------------------------------|
        // | Command_id       | 1 Byte  | "v"    ... type of command             |
        // | HeadNumber       | 1 Byte  | 1 or 2 - ERROR if not existent         |
        // | EPC_ID_Length    | 2 Bytes | 02-64  ERROR, if lower or greater      |
        // | "until EPC_Length element: Subset Segment element                   |
        // +---------------------------------------------------------------------+
        // | EPC_ID EPC "Type" | EPC lenth | Begins with ... |
        // |  P 96             | 02        | 30 00           |
        // |  U Short          | 04        | E2 00           |         Type
        // |  U Long           | 12        | E2 00           |
        // |  U Extral         | 24        | E2 00           |
        // |  E 96             | 02        | E2 00           |
        // |  E Extral         | 26        | E2 00           |
        // |-------------------+-----------+-----------------+         Length
        // | 02 - 64  bytes -> data based on amount of EPC_ID Length element       |
        // +-------------------------------------------------------------------+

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
                // Allows a value of 3 so that phase 2 can mark the request as fully sent.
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
                return ENum_IMPL_FUNCTIONS.WriteEPC;
            }
        }

        internal override string CommandId
        {
            get
            {
                return "v";
            }
        }

        public int HeadNumber { get; set; }

        /// <summary>
        /// The EPC_ID_Bytes setter overwrites this value. A value set directly is not checked
        /// against the array or against the range 2 to 64. D2 pads to two digits, so 8 is sent as
        /// 08.
        /// </summary>
        public uint EPC_ID_Length { get; set; }        // 02 - 64 --> 2 bytes

        public byte[] EPC_ID_Bytes
        {
            get
            {
                return _ePC_ID_Bytes;
            }

            set
            {
                // Null or empty input is ignored, and both the earlier bytes and EPC_ID_Length
                // stay as they were.
                if ((value == null) || (value.Length == 0))
                {
                    return;
                }

                int nBytes = value.Length;

                // Longer input is cut to its first 64 bytes. For example, an 80-byte array stores
                // 64 bytes and sets EPC_ID_Length to 64.
                if (nBytes > 64)
                {
                    nBytes = 64;
                }

                _ePC_ID_Bytes = new byte[nBytes];

                Array.Copy(value, 0, _ePC_ID_Bytes, 0, nBytes);

                // Keeps the header length in step with the stored bytes, for example 12 bytes give
                // 12.
                EPC_ID_Length = (uint)(nBytes);
            }
        }

        public T_REQ_WriteEPC(int headnumber, T_Configuration cfg)
            : base(cfg)
        {
            this.HeadNumber = headnumber;
        }

        public void InitClass()
        {
            this.PhaseIndex = 1;
            this.ProtocolDone = false;
        }

        public void ReadBytes(System.IO.Stream stream)
        {
            throw new NotImplementedException();
        }

        public void WriteBytes(System.IO.Stream stream)
        {
            // A PhaseIndex other than 1 or 2 throws Ex_ElnovexProtocol.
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
        /// Example: head 2 with a 12-byte EPC gives the four ASCII bytes v212.
        /// </summary>
        private void WriteBytes01(System.IO.Stream stream)
        {
            byte[] byteArray = System.Text.Encoding.ASCII.GetBytes(this.CommandId);
            stream.Write(byteArray, 0, byteArray.Length);

            byteArray = System.Text.Encoding.ASCII.GetBytes(this.HeadNumber.ToString("D1"));
            stream.Write(byteArray, 0, byteArray.Length);

            byteArray = System.Text.Encoding.ASCII.GetBytes(this.EPC_ID_Length.ToString("D2"));
            stream.Write(byteArray, 0, byteArray.Length);

            PhaseIndex++;
        }

        private void WriteBytes02(System.IO.Stream stream)
        {
            byte[] byteArray = { STX };

            stream.Write(byteArray, 0, byteArray.Length);

            // The EPC bytes follow STX as raw binary. If none were set, only STX is written, while
            // the header still carries whatever EPC_ID_Length holds.
            if ((EPC_ID_Bytes != null) && (EPC_ID_Bytes.Length > 0))
            {
                stream.Write(EPC_ID_Bytes, 0, EPC_ID_Bytes.Length);
            }

            // Moves to 3, so any further WriteBytes call throws until InitClass.
            PhaseIndex++;

            ProtocolDone = true;
        }

        public override string ToString()
        {
            return
                "CommandID: " + this.CommandId +
                ", Head: " + HeadNumber +
                ", EPC ID Bytes: |" + T_SharedPoolDLL.ByteArrayToStringLineBreak(true, EPC_ID_Bytes);
        }
    }
}
