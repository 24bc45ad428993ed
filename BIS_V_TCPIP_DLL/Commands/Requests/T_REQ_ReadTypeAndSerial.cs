/*
 * Sends an A request made of a head number and then STX, over two WriteBytes calls chosen by
 * PhaseIndex. Phase 1 writes the command letter and the head digit and moves to phase 2. Phase 2
 * writes the STX byte and leaves PhaseIndex at 2. This class has no InitClass, so every later
 * WriteBytes call on the same instance writes STX again; a new instance starts back at phase 1.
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
    internal class T_REQ_ReadTypeAndSerial : TA_ElnovexRequest, IF_ByteArraySerializable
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
        // | Command_id       | 1 Byte  | "A"    ... type of command            |
        // | HeadNumber       | 1 Byte  | 1 or 2 - ERROR if not exists          |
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
                // Tests _phaseIndex before it is changed. The single increment from 1 to 2 passes
                // this check.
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
                return ENum_IMPL_FUNCTIONS.ReadTypeAndSerial;
            }
        }

        internal override string CommandId
        {
            get
            {
                return "A";
            }
        }

        public int HeadNumber { get; set; }

        public T_REQ_ReadTypeAndSerial(int headnumber, T_Configuration cfg)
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
            // Phase 1 and phase 2 each have one writer. Any other value throws Ex_ElnovexProtocol.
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
        /// Example: head 1 gives the two ASCII bytes A1. A negative head number would write a minus
        /// sign as well.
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
        /// Writes only the STX byte and keeps PhaseIndex at 2.
        /// </summary>
        private void WriteBytes02(System.IO.Stream stream)
        {
            var byteArray = new byte[] { STX };

            stream.Write(byteArray, 0, byteArray.Length);
        }

        public override string ToString()
        {
            return
                "CommandID: " + this.CommandId +
                ", Head: " + HeadNumber;
        }
    }
}
