/*
 * Builds the ASCII frame for a c request, which names a source address and head, a target address
 * and head and a byte count, and writes it to a stream over two WriteBytes calls. WriteBytes
 * dispatches on PhaseIndex. Phase 1 writes the fixed-width header and moves to phase 2. Phase 2
 * writes a single STX byte and sets ProtocolDone. In this class only InitClass sets PhaseIndex
 * back to 1 and clears ProtocolDone, so an instance must go through InitClass before it is reused.
 * ReadBytes is not supported and throws.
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
    internal class T_REQ_Copy : TA_ElnovexRequest, IF_ByteArraySerializable
    {
        /// <summary>
        /// Set to true when phase 2 has written STX; only InitClass clears it.
        /// </summary>
        private bool _protocolDone;

        public bool ProtocolDone
        {
            get { return _protocolDone; }
            private set { _protocolDone = value; }
        }

        // +-------------------------------------------------------------------------+
        // | Command element  | Length  | Value                                      |
        // |------------------+---------+--------------------------------------------|
        // | Command_id       | 1 Byte  | "c"    ... type of command                 |
        // | SourceAddress    | 6 Bytes | 000000 ... physical source memory address |
        // | TargetAddress    | 6 Bytes | 000000 ... physical target memory address |
        // | Length           | 6 Bytes | 000000 ... number of bytes to move        |
        // | SourceHeadNumber | 1 Byte  | 1 or 2 - ERROR if source head not exists  |
        // | TargetHeadNumber | 1 Byte  | 1 or 2 - ERROR if target head not exists  |
        // | Reserved         | 1 Byte  | 'U'    ... "unused"                        |
        // +-------------------------------------------------------------------------+
        internal override int PhaseCount
        {
            get
            {
                // Copy command is completing with two phases, beginning with 1 and ending with 2!!
                return 2;
            }
        }

        /// <summary>
        /// Starts at 1, so a new instance begins with the header phase.
        /// </summary>
        private int _phaseIndex = 1;

        internal override int PhaseIndex
        {
            get
            {
                return _phaseIndex;
            }

            set
            {
                // The check looks at the new value, so moving from phase 2 to 3 is accepted, the
                // next WriteBytes throws, and InitClass can set it back to 1.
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
                return ENum_IMPL_FUNCTIONS.Copy;
            }
        }

        internal override string CommandId
        {
            get
            {
                return "c";
            }
        }

        public uint Source_Address { get; set; }

        public uint Target_Address { get; set; }

        public uint Length { get; set; }

        public int SourceHeadNumber { get; set; }

        public int TargetHeadNumber { get; set; }

        public string Reserved
        {
            get
            {
                return "U";
            }
        }

        public T_REQ_Copy(T_Configuration cfg)
            : base(cfg)
        {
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
            // Phases 1 and 2 each write their own part. Any other value, such as 3 after an
            // outside increment, throws Ex_ElnovexProtocol.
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
        /// Writes 22 ASCII bytes when each value fits its width. The source, target and length go
        /// out as six zero-padded digits, then both head numbers and U. Example: source 100, target
        /// 200, length 16 and heads 1 and 2 give c00010000020000001612U. D6 is only a minimum
        /// width, so a value above 999999 writes more digits and moves every later field.
        /// </summary>
        private void WriteBytes01(System.IO.Stream stream)
        {
            byte[] byteArray = System.Text.Encoding.ASCII.GetBytes(this.CommandId);
            stream.Write(byteArray, 0, byteArray.Length);

            byteArray = System.Text.Encoding.ASCII.GetBytes(this.Source_Address.ToString("D6"));
            stream.Write(byteArray, 0, byteArray.Length);

            byteArray = System.Text.Encoding.ASCII.GetBytes(this.Target_Address.ToString("D6"));
            stream.Write(byteArray, 0, byteArray.Length);

            byteArray = System.Text.Encoding.ASCII.GetBytes(this.Length.ToString("D6"));
            stream.Write(byteArray, 0, byteArray.Length);

            byteArray = System.Text.Encoding.ASCII.GetBytes(this.SourceHeadNumber.ToString("D1"));
            stream.Write(byteArray, 0, byteArray.Length);

            byteArray = System.Text.Encoding.ASCII.GetBytes(this.TargetHeadNumber.ToString("D1"));
            stream.Write(byteArray, 0, byteArray.Length);

            byteArray = System.Text.Encoding.ASCII.GetBytes(this.Reserved);
            stream.Write(byteArray, 0, byteArray.Length);

            // Moves to phase 2 so that the next WriteBytes call sends STX instead of the header
            // again.
            PhaseIndex++;
        }

        private void WriteBytes02(System.IO.Stream stream)
        {
            // Phase 2 leaves PhaseIndex at 2. Each further WriteBytes call therefore sends STX
            // again, until InitClass resets the state.
            byte[] byteArray = { STX };

            stream.Write(byteArray, 0, byteArray.Length);

            ProtocolDone = true;
        }

        /// <summary>
        /// Used for diagnostics only and is not the wire format. It starts with the current phase
        /// and the phase count, joined as index//count.
        /// </summary>
        public override string ToString()
        {
            return
                "PhaseIndex:" + PhaseIndex.ToString() + "//" + PhaseCount.ToString() + "|" +
                "CommandID: " + this.CommandId +
                ", Source_Address: " + Source_Address +
                ", Target_Address: " + Target_Address +
                ", Length: " + Length +
                "|Source Head: " + SourceHeadNumber +
                ", Target Head: " + TargetHeadNumber +
                ", Reserved: " + Reserved;
        }
    }
}
