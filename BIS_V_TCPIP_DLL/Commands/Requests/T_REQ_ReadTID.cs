/*
 * Sends a y request made of a head number and then STX, over two WriteBytes calls chosen by
 * PhaseIndex. Phase 1 writes the command letter and the head digit and moves to phase 2. Phase 2
 * writes STX and sets ProtocolDone without moving the phase on. This class has no InitClass, so
 * once phase 2 is reached, each further call writes STX again.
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
    internal class T_REQ_ReadTID : TA_ElnovexRequest, IF_ByteArraySerializable
    {
        internal override int PhaseCount
        {
            get
            {
                // Read TID command is completing with two phases, beginning with 1 and ending with 2!!
                return 2;
            }
        }
        private int _phaseIndex = 1;

        private bool _protocolDone;

        public bool ProtocolDone
        {
            get { return _protocolDone; }
            private set { _protocolDone = value; }
        }

        internal override int PhaseIndex
        {
            get
            {
                return _phaseIndex;
            }

            set
            {
                // Tests the current _phaseIndex instead of the new value. With the single move
                // from 1 to 2 made here, it does not fire.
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
                return ENum_IMPL_FUNCTIONS.ReadTID;
            }
        }

        internal override string CommandId
        {
            get
            {
                return "y";
            }
        }

        public int HeadNumber { get; set; }

        public T_REQ_ReadTID(int headnumber, T_Configuration cfg)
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
        /// Writes y followed by the head digit, for example y2 for head 2. D1 is only a minimum
        /// width, so 10 writes two digits.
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
        /// The phase is not moved on, so ProtocolDone stays true and PhaseIndex stays 2.
        /// </summary>
        private void WriteBytes02(System.IO.Stream stream)
        {
            byte[] byteArray = { STX };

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
