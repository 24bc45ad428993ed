/*
 * Serializes the "N" request in two WriteBytes calls. The first writes the command letter, a head
 * digit and the subset text; the second writes one STX byte and sets ProtocolDone. The constructor
 * takes only the configuration, so HeadNumber stays 0 and Subset stays null until the caller sets
 * them. Subset must be set before the first write.
 */
using System;
using System.IO;
using System.Text;
using BIS_V_TCPIP_DLL.Communication;
using BIS_V_TCPIP_DLL.Helpers;

namespace BIS_V_TCPIP_DLL.Commands.Requests
{
    internal class T_REQ_GetNumberOfTags : TA_ElnovexRequest, IF_ByteArraySerializable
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
                // Tests the current value before assigning, so the 1 to 2 step after the header
                // always passes.
                if (_phaseIndex > PhaseCount)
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
            get { return ENum_IMPL_FUNCTIONS.GetNumberOfTags; }
        }
        internal override string CommandId
        {
            get { return "N"; }    // 0x4E 
        }
        public int HeadNumber { get; set; }
        public string Subset { get; set; }


        /// <summary>
        /// Requests the number of tags in the field
        /// </summary>
        /// <param name="cfg">communication configuration</param>
        public T_REQ_GetNumberOfTags(T_Configuration cfg)
            :
            base(cfg)
        {
        }

        public void ReadBytes( Stream stream)
        {
            throw new NotImplementedException();
        }

        public void WriteBytes( Stream stream)
        {
            // The header step raises PhaseIndex to 2 and the STX step leaves it there, so every
            // later call repeats the STX. Any other index throws a protocol error.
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
        /// Public, unlike the STX step, so a caller can write the header directly; doing so still
        /// advances PhaseIndex.
        /// </summary>
        public void WriteBytes01( Stream stream)
        {
            //  CommandID  -- 1 byte
            byte[] buf = Encoding.ASCII.GetBytes(this.CommandId);
            stream.Write(buf, 0, buf.Length);
            //  Head number  -- 1 byte
            buf = Encoding.ASCII.GetBytes(this.HeadNumber.ToString("D1"));
            // For head 3 the bytes so far are N3; D1 adds a second digit only for heads above 9.
            stream.Write(buf, 0, buf.Length);
            //  Subset
            buf = Encoding.ASCII.GetBytes(Subset);
            // GetBytes throws here if Subset was never set, since it is null after construction.
            stream.Write(buf, 0, buf.Length);
            //  Next phase
            PhaseIndex++;
        }

        void WriteBytes02( Stream stream)
        {
            // STX
            byte[] buf = new byte[1] { T_SharedPoolDLL.STX };
            stream.Write(buf, 0, buf.Length);
            ProtocolDone = true;
        }
        public override string ToString()
        {
            string str = "";
            // The phase is shown as index//count, for example PhaseIndex:2//2| after the header
            // has been written.
            str += "PhaseIndex:" + PhaseIndex + "//" + PhaseCount + "|";
            str += "CommandID: " + CommandId;
            str += ", HeadNumber: " + this.HeadNumber;
            str += ", Subset: " + Subset;
            return str;
        }
    }
}
