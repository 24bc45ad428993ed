/*
 * Builds the single-phase "G" frame that asks for one parameter: the command letter, a head digit
 * and the parameter ID as at least four uppercase hex digits. WriteBytes writes the whole frame in
 * one call, advances PhaseIndex to 2 and sets ProtocolDone, so each instance serves one request.
 */
using System;
using System.IO;
using System.Text;

using BIS_V_TCPIP_DLL.Communication;

namespace BIS_V_TCPIP_DLL.Commands.Requests
{
    internal class T_REQ_ReadParameter : TA_ElnovexRequest, IF_ByteArraySerializable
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
                // Checks the value already held. The move from 1 to 2 passes, but a later
                // increment from 2 throws, because 2 exceeds the one-phase count.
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
            get { return 1; }
        }
        internal override ENum_IMPL_FUNCTIONS Name
        {
            get { return ENum_IMPL_FUNCTIONS.ReadParameter; }
        }
        internal override string CommandId
        {
            get { return "G"; }    // 0x47
        }
        /// <summary>
        /// Field: b
        /// Description: Head number
        /// </summary>
        public int HeadNumber { get; set; }
        /// <summary>
        /// Field: P
        /// Description: Parameter ID
        /// </summary>
        public uint ParameterID { get; set; }

        /// <summary>
        /// Command for reading parameter
        /// </summary>
        /// <param name="headnumber">
        /// Field: b
        /// Description: Head number
        /// </param>
        /// <param name="cfg">communication configuration</param>
        public T_REQ_ReadParameter(int headnumber, T_Configuration cfg)
            :
            base(cfg)
        {
            this.HeadNumber = headnumber;
        }

        public void ReadBytes( Stream stream)
        {
            throw new NotImplementedException();
        }

        public void WriteBytes( Stream stream)
        {
            // Ignores PhaseIndex, so a second call writes the frame again and only then throws
            // from the PhaseIndex setter.
            WriteBytes01(stream);
        }

        void WriteBytes01( Stream stream)
        {
            //  CommandID  -- 1 byte
            byte[] buf = Encoding.ASCII.GetBytes(this.CommandId);
            stream.Write(buf, 0, buf.Length);
            //  Head number  -- 1 byte
            buf = Encoding.ASCII.GetBytes(this.HeadNumber.ToString("D1"));
            stream.Write(buf, 0, buf.Length);
            //  Parameter ID -- 4bytes
            buf = Encoding.ASCII.GetBytes(ParameterID.ToString("X4"));
            // X4 pads with zeros to four uppercase hex digits, so ID 0x1A gives 001A and, with
            // head 1, the frame G1001A; IDs above 0xFFFF use more digits. ParameterID is 0 unless
            // it is set after construction.
            stream.Write(buf, 0, buf.Length);
            //  Next phase
            PhaseIndex++;
            ProtocolDone = true;
        }

        public override string ToString()
        {
            string str = "";
            str += "CommandID: " + CommandId;
            str += ", HeadNumber: " + this.HeadNumber;
            str += ", Parameter: " + this.ParameterID.ToString("X4");
            return str;
        }
    }
}
