namespace BIS_V_TCPIP_DLL.Communication
{
    /// <summary>
    /// Outbound chain: each stage passes its frame on to NextChannel_obj.
    /// </summary>
    interface IF_OutputChannel
    {
        IF_OutputChannel NextChannel_obj { get; set; }

        void Send(byte[] data);
    }
}
