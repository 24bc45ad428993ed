using System;
using System.IO;
using System.Text;

using BIS_V_TCPIP_DLL.Communication;
using BIS_V_TCPIP_DLL.Helpers;

namespace BIS_V_TCPIP_DLL.Commands.Requests
{
    /// <summary>
    /// Request that writes one device parameter. Its single phase sends the header fields and then
    /// the raw parameter bytes.
    /// </summary>
    internal class T_REQ_WriteParameter : TA_ElnovexRequest, IF_ByteArraySerializable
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
                // The guard tests the new value. The 1 to 2 step after phase 1 passes, and so does
                // the reset to 1 in InitClass.
                if (value > PhaseCount + 1)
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
            get { return ENum_IMPL_FUNCTIONS.WriteParameter; }
        }
        internal override string CommandId
        {
            get { return "E"; }    // 0x45
        }
        /// <summary>
        /// Maximum length of DATA bytes that can be transmited
        /// </summary>
        private uint MAX_BYTES_COUNT = 65535;
        /// <summary>
        /// Field: b
        /// Description: Head number
        /// </summary>
        public int HeadNumber { get; set; }
        /// <summary>
        /// Field: bb
        /// Description: Length in bytes (2 decimal char) that are to be written
        /// </summary>
        public uint Param_ByteLength { get; set; }
        /// <summary>
        /// Field: P
        /// Description: Parameter ID
        /// </summary>
        public uint ParameterID { get; set; }

        byte[] _dATA_Bytes = null;
        /// <summary>
        /// Field T_KOM_DATA_Bytes (xx)
        /// Description: the newly set parameter (data)
        /// </summary>
        public byte[] DATA_Bytes
        {
            get { return _dATA_Bytes; }
            set
            {
                // A null or empty value is ignored, and the previous data and Param_ByteLength are
                // kept.
                if ((value != null) && (value.Length != 0))
                {
                    uint len = (uint)value.Length;
                    // Exceeding the maximum only logs a warning. The data is still stored.
                    if (len > MAX_BYTES_COUNT)
                    {
                        string strMess = "Data bytes count is beyond the maximum! MAX: " + MAX_BYTES_COUNT + ", data bytes count: " + len;
                        T_TraceClient.TraceMessDateTime(System.Diagnostics.TraceEventType.Warning, "BIS_V_TCPIP_DLL.Commands.T_REQ_WriteParameter", "DATA_Bytes", "", strMess);
                    }
                    // The length always follows the stored copy, so the header length and the data
                    // written cannot disagree.
                    this.Param_ByteLength = len;
                    // The value is copied, so later changes to the caller's array do not change
                    // the request.
                    _dATA_Bytes = new byte[len];
                    Array.Copy(value, 0, _dATA_Bytes, 0, len);
                }

            }
        }

        /// <summary>
        /// Command for writing parameter
        /// </summary>
        /// <param name="_headNumber">
        /// Field: b
        /// Description: Head number
        /// </param>
        /// <param name="cfg">communication configuration</param>
        public T_REQ_WriteParameter( int _headNumber, T_Configuration cfg)
            :
            base(cfg)
        {
            this.HeadNumber = _headNumber;
        }

        /// <summary>
        /// Resets the request so it can be sent again from phase 1.
        /// </summary>
        public void InitClass()
        {
            PhaseIndex = 1;
            ProtocolDone = false;
        }

        public void ReadBytes( Stream stream)
        {
            throw new NotImplementedException();
        }

        public void WriteBytes( Stream stream)
        {
            switch (this.PhaseIndex)
            {
                case 1:
                    WriteBytes01(stream);
                    break;
                case 2:
                    // PhaseCount is 1, so phase 2 is never valid for this command.
                    throw new NotImplementedException();
                default:
                    throw new Ex_ElnovexProtocol(false, (byte)ENum_ErrCodes.PROTOCOL_ERROR);
            }
        }

        void WriteBytes01( Stream stream)
        {
            //  CommandID  -- 1 byte
            byte[] buf = Encoding.ASCII.GetBytes(this.CommandId);
            stream.Write(buf, 0, buf.Length);
            //  Head number  -- 1 byte
            buf = Encoding.ASCII.GetBytes(this.HeadNumber.ToString("D1"));
            stream.Write(buf, 0, buf.Length);
            //  Param_ByteLength -- 2 bytes
            buf = Encoding.ASCII.GetBytes(Param_ByteLength.ToString("D2"));
            stream.Write(buf, 0, buf.Length);
            //  Parameter ID -- 4 bytes
            buf = Encoding.ASCII.GetBytes(ParameterID.ToString("X4"));
            stream.Write(buf, 0, buf.Length);
            //  DATA bytes
            if ((DATA_Bytes != null) && (DATA_Bytes.Length != 0))
            {
                stream.Write(DATA_Bytes, 0, DATA_Bytes.Length);
            }
            //  Next phase
            PhaseIndex++;
        }

        public override string ToString()
        {
            string str = "";
            str += "CommandID: " + CommandId;
            str += ", HeadNumber: " + this.HeadNumber;
            str += "|Param_ByteLength: " + this.Param_ByteLength + ", ParameterID: |" + this.ParameterID.ToString("X4");
            str += "|Data array: " + (T_SharedPoolDLL.ByteArrayToStringLineBreak(true, this.DATA_Bytes));
            return str;
        }
    }
}
