using System;
using BIS_V_TCPIP_DLL.Helpers;
using BIS_V_TCPIP_DLL.Commands;
using BIS_V_TCPIP_DLL.Commands.Requests;

namespace BIS_V_TCPIP_DLL.Communication
{
    internal interface IF_OutputChannel
    {
        IF_OutputChannel NextChannel_obj { get; set; }

        /// <summary>
        /// should write to bufferOutput
        /// </summary>
        void Send(byte[] data);
    }

    internal interface IF_TransportChannel : IDisposable
    {
        event EventHandler<EArg_BytesReceived> BytesReceived;

        void Send(byte[] data);

        /// <summary>
        /// Sep. channel, i.e. not Inband
        /// </summary>
        void Send_SepChannel(byte[] data);

        void Open();

        void Close();
    }

    internal interface IF_InputChannel
    {
        IF_InputChannel PreviousChannel_obj { get; set; }

        /// <summary>
        /// getting data, just one or multiple frames etc. according to expected answers
        /// </summary>
        /// <param name="data"></param>
        STR_RecBufferState Receive(byte[] data, bool is_ACK_NAK = false);
    }

    internal delegate void SendCompletedEventHandler(Object sender, EArg_SendCompleted e);
}
