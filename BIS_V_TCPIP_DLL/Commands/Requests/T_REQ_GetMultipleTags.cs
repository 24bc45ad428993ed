/*
 * Serializes the "M" request to a stream in two WriteBytes calls. The first call writes an ASCII
 * header made of the head number, an E or T selector, a three-digit tag limit and the subset text.
 * The second call writes one STX byte. PhaseIndex starts at 1, is raised by the header step, and
 * picks which part each call writes; ProtocolDone turns true once the STX has gone out. The
 * properties are read only at write time, so they can still be changed between construction and
 * the first WriteBytes.
 */
using System;
using System.IO;
using System.Text;
using BIS_V_TCPIP_DLL.Communication;
using BIS_V_TCPIP_DLL.Helpers;

namespace BIS_V_TCPIP_DLL.Commands.Requests
{
    internal class T_REQ_GetMultipleTags : TA_ElnovexRequest, IF_ByteArraySerializable
    {
        /// <summary>
        /// Starts at 1 so the first WriteBytes call takes the header branch.
        /// </summary>
        int _phaseIndex = 1;
        internal override int PhaseIndex
        {
            get
            {
                return _phaseIndex;
            }
            set
            {
                // The guard checks the value held before the assignment, so it only throws once
                // the index already exceeds PhaseCount; the step from 1 to 2 always passes.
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
            get { return ENum_IMPL_FUNCTIONS.GetMultipleTags; }
        }
        internal override string CommandId
        {
            get { return "M"; }    // 0x4D
        }
        public int HeadNumber { get; set; }
        public bool IsEPC { get; set; }
        public int MaxNumberOfTags { get; set; }
        public string Subset { get; set; }


        /// <summary>
        /// This command requests the identifiers of several tags
        /// </summary>
        /// <param name="headnumber">
        /// Field: b
        /// Description: Head number
        /// </param>
        /// <param name="isepc">EPC (true) or TID (false)</param>
        /// <param name="maxnumoftags">maximum number of tags</param>
        /// <param name="subset">subset</param>
        /// <param name="cfg">communication configuration</param>
        public T_REQ_GetMultipleTags(int headnumber, bool isepc, int maxnumoftags, string subset, T_Configuration cfg)
            :
            base(cfg)
        {
            this.HeadNumber = headnumber;
            IsEPC = isepc;
            MaxNumberOfTags = maxnumoftags;
            Subset = subset;
        }

        public void ReadBytes( Stream stream)
        {
            throw new NotImplementedException();
        }

        public void WriteBytes( Stream stream)
        {
            // Phase 1 writes the header and phase 2 the STX. The header step moves the index to 2,
            // so two calls send the whole request. Any other index throws a protocol error.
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

        public override string ToString()
        {
            // One-line summary of the request fields; the current phase is not included.
            string str = "";
            str += "CommandID: " + CommandId;
            str += ", HeadNumber: " + this.HeadNumber;
            str += ", IsEPC: " + IsEPC;
            str += ", MaxNumberOfTags: " + MaxNumberOfTags;
            str += ", Subset: " + Subset;
            return str;
        }

        void WriteBytes01( Stream stream)
        {
            //  CommandID  -- 1 byte
            byte[] buf = Encoding.ASCII.GetBytes(this.CommandId);
            // For head 1, EPC and a limit of 25 the header starts M1E025, followed by the subset
            // bytes.
            stream.Write(buf, 0, buf.Length);
            //  Head number  -- 1 byte
            buf = Encoding.ASCII.GetBytes(this.HeadNumber.ToString("D1"));
            // D1 only sets a minimum of one digit, so heads 0 to 9 give one character and 10 or
            // more give two.
            stream.Write(buf, 0, buf.Length);
            //  EPC / TID
            if (IsEPC)
            {
                buf = Encoding.ASCII.GetBytes("E");
            }
            else
            {
                buf = Encoding.ASCII.GetBytes("T");
            }
            stream.Write(buf, 0, buf.Length);
            //  MaxNumberOfTags
            buf = Encoding.ASCII.GetBytes(MaxNumberOfTags.ToString("D3"));
            // D3 zero-pads to three digits, so 25 is sent as 025; limits of 1000 or more produce
            // four or more characters.
            stream.Write(buf, 0, buf.Length);
            //  Subset
            buf = Encoding.ASCII.GetBytes(Subset);
            // Subset must not be null, since Encoding.ASCII.GetBytes throws on a null string; its
            // bytes end the header with no length prefix or terminator.
            stream.Write(buf, 0, buf.Length);
            //  Next phase
            PhaseIndex++;
        }

        /// <summary>
        /// This does not advance the phase, so repeated calls keep sending STX, one for each
        /// packet the caller asks for; once it has been sent the request is done.
        /// </summary>
        void WriteBytes02( Stream stream)
        {
            // STX
            byte[] buf = new byte[1] { T_SharedPoolDLL.STX };
            stream.Write(buf, 0, buf.Length);
            // Set here only and never put back to false within this class.
            ProtocolDone = true;
        }

    }
}
