/*
 * Sends an O request made of a head number and then STX, over two WriteBytes calls chosen by
 * PhaseIndex. Phase 1 writes the command letter and the head digit and moves to phase 2. Phase 2
 * writes STX and sets ProtocolDone, but does not move the phase on. This class has no InitClass,
 * so no code here returns PhaseIndex to 1 after it reaches 2; a new instance is needed for each
 * send.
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
    internal class T_REQ_ReadEPC : TA_ElnovexRequest, IF_ByteArraySerializable
    {
        private bool _protocolDone;

        public bool ProtocolDone
        {
            get { return _protocolDone; }
            private set { _protocolDone = value; }
        }

        // +--------------------------------------------------------------------+
        // | Command element  | Length  | Value                                 |
        // |------------------+---------+---------------------------------------|
        // | Command_id       | 1 Byte  | "O"    ... type of command            |
        // +--------------------------------------------------------------------+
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
                // This check tests the current value, not the new one. The only change made here
                // is the move from 1 to 2, so _phaseIndex never passes PhaseCount and the check
                // does not fire.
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
                return ENum_IMPL_FUNCTIONS.ReadEPC;
            }
        }

        internal override string CommandId
        {
            get
            {
                return "O";
            }
        }

        public int HeadNumber { get; set; }


        public T_REQ_ReadEPC(int headnumber, T_Configuration cfg)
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
            // Any PhaseIndex other than 1 or 2 throws Ex_ElnovexProtocol.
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
        /// Writes two ASCII bytes, for example O1 for head 1. A head number of 10 or more, or below
        /// 0, writes more than one character.
        /// </summary>
        private void WriteBytes01(System.IO.Stream stream)
        {
            byte[] byteArray = System.Text.Encoding.ASCII.GetBytes(this.CommandId);
            stream.Write(byteArray, 0, byteArray.Length);

            byteArray = System.Text.Encoding.ASCII.GetBytes(this.HeadNumber.ToString("D1"));
            stream.Write(byteArray, 0, byteArray.Length);

            PhaseIndex++;
        }

        /// <summary>
        /// PhaseIndex stays at 2, so each further call sends STX again.
        /// </summary>
        private void WriteBytes02(System.IO.Stream stream)
        {
            var byteArray = new byte[] { STX };

            stream.Write(byteArray, 0, byteArray.Length);

            ProtocolDone = true;
        }

        public override string ToString()
        {
            return
                "CommandID: " + this.CommandId +
                ", HeadNumber: " + HeadNumber;
        }
    }
}
