namespace BIS_V_TCPIP_DLL.Communication
{
    using BIS_V_TCPIP_DLL.Communication;
    using BIS_V_TCPIP_DLL.Helpers;





    using System.Windows.Forms;

    struct STR_RecBufferState
    {
        /// <summary>
        /// Receive implementations shown here return this without setting either value.
        /// </summary>
        public long FrameSize { set; get; } // nbrOfAvailableBytes

        public long BufferSize { set; get; } // the same...
    }

    /// <summary>
    /// Inbound chain: each stage passes its processed frame on to PreviousChannel_obj.
    /// </summary>
    interface IF_InputChannel
    {
        IF_InputChannel PreviousChannel_obj { get; set; }

        // sender is MessageTerminatorHandler
        STR_RecBufferState Receive(byte[] data, bool is_ACK_NAK = false);
    }
}
