using System;
using System.Text;
using BIS_V_TCPIP_DLL.Communication;

namespace BIS_V_TCPIP_DLL.Commands.Requests
{
    /// <summary>
    /// REQUEST for command Unselect. 
    /// </summary>
    /// <remarks>
    /// <para>
    /// Only one phase contained. Use the most down layers for sending bytes and receiving bytes to write/contain all bytes for corresponding phase.
    /// </para>
    /// <para>
    /// Link to protocol: <seealso cref="T_PROTOCOL_Unselect"/>
    /// </para>
    /// </remarks>
    /// 
    /// <seealso cref="TA_ElnovexRequest"/>
    /// <seealso cref="IF_ByteArraySerializable"/>
    internal class T_REQ_Unselect : TA_ElnovexRequest, IF_ByteArraySerializable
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
            get { return BIS_V_TCPIP_DLL.Commands.ENum_IMPL_FUNCTIONS.Unselect; }
        }

        internal override string CommandId
        {
            get { return "n"; }
        }

        #endregion
        #region Propoerties

        /// <summary>
        /// Command members and variables
        /// </summary>
        /// 
        public int HeadNumber { get; set; }
        #endregion

        #region Constructors
        public T_REQ_Unselect(int headnumber, BIS_V_TCPIP_DLL.Communication.T_Configuration cfg) : base(cfg)
        {
            this.HeadNumber = headnumber;
        } 
        #endregion

        #region Implementation of INTERFACE (PROTOCOL LAYERS) - IByteArraySerializable
        public void ReadBytes(System.IO.Stream stream)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// The frame is the "n" letter followed by the head number, with no padding beyond "D1".
        /// </summary>
        public void WriteBytes(System.IO.Stream stream)
        {
            //1. Command ID
            byte[] _bytes = System.Text.Encoding.ASCII.GetBytes(this.CommandId);
            stream.Write(_bytes, 0, _bytes.Length);

            //2. HEAD NO
            _bytes = System.Text.Encoding.ASCII.GetBytes(this.HeadNumber.ToString("D1"));
            stream.Write(_bytes, 0, _bytes.Length);
        }
        #endregion

        public override string ToString()
        {
            string _txt = "";

            _txt += "CommandID: " + this.CommandId;
            _txt += ", HeadNumber: " + this.HeadNumber.ToString();

            return _txt;
        }
    }
}
