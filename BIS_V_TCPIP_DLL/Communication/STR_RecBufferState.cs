/*
 * Value pair of two long counters that the inbound Receive stages return.
 */
namespace BIS_V_TCPIP_DLL.Communication
{
    using BIS_V_TCPIP_DLL.Communication;
    using BIS_V_TCPIP_DLL.Helpers;






    struct STR_RecBufferState
    {
        public long FrameSize { set; get; } // nbrOfAvailableBytes

        public long BufferSize { set; get; } // the same...
    }
}
