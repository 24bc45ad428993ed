using System;
using System.Text;
using BIS_V_TCPIP_DLL.Communication;

namespace BIS_V_TCPIP_DLL.Commands.Requests
{
    /// <summary>
    /// REQUEST for command ReadVersion. 
    /// </summary>
    /// <remarks>
    /// <para>
    /// Only one phase contained. Use the most down layers for sending bytes and receiving bytes to write/contain all bytes for corresponding phase.
    /// </para>
    /// <para>
    /// Link to protocol: <seealso cref="T_PROTOCOL_ReadVersion"/>
    /// </para>
    /// </remarks>
    /// 
    /// <seealso cref="TA_ElnovexRequest"/>
    /// <seealso cref="IF_ByteArraySerializable"/>
    internal class T_REQ_ReadVersion : TA_ElnovexRequest, IF_ByteArraySerializable
    {
        #region Implementation of BASE ABSTRACT FUNCTIONS and PROPERTIES
        internal override int PhaseCount
        {
            get { return 1; }
        }

        internal override int PhaseIndex
        {
            get
            {
                return 1;
            }
            set
            {
                throw new NotImplementedException("This command contains only one phase!");
            }
        }

        internal override BIS_V_TCPIP_DLL.Commands.ENum_IMPL_FUNCTIONS Name
        {
            get { return BIS_V_TCPIP_DLL.Commands.ENum_IMPL_FUNCTIONS.ReadVersion; }
        }

        internal override string CommandId
        {
            get { return "V"; }
        }

        #endregion

        #region Constructors
        public T_REQ_ReadVersion(BIS_V_TCPIP_DLL.Communication.T_Configuration cfg) : base(cfg)
        {
            
        } 
        #endregion

        #region Implementation of INTERFACE (PROTOCOL LAYERS) - IByteArraySerializable
        public void ReadBytes(System.IO.Stream stream)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// The whole request is only the single "V" command letter.
        /// </summary>
        public void WriteBytes(System.IO.Stream stream)
        {
            //1. Command ID
            byte[] _bytes = System.Text.Encoding.ASCII.GetBytes(this.CommandId);
            stream.Write(_bytes, 0, _bytes.Length);
        }
        #endregion

        public override string ToString()
        {
            string _txt = "";

            _txt += "CommandID: " + this.CommandId;

            return _txt;
        }
    }
}
