/*
 * Declares how requests connect to the protocol layers. A request exposes its encoder and its
 * output and input channel stacks, and the encoder turns objects into bytes and back. Serializable
 * requests write their own frames to a stream, and responses react to a NAK.
 */
using System.IO;
using BIS_V_TCPIP_DLL.Communication;
using BIS_V_TCPIP_DLL.Helpers;
using BIS_V_TCPIP_DLL.Commands.Requests;

namespace BIS_V_TCPIP_DLL.Commands
{
    internal interface IF_Request
    {
        IF_Encoder GetEncoder();

        IF_OutputChannel GetOutputChannelStack();

        IF_InputChannel GetInputChannelStack();
    }

    internal interface IF_Encoder
    {
        object Decode(byte[] data);

        byte[] Encode(object message);

        void SetResponse_Instance(object resp_instance);
    }

    internal interface IF_Response
    {
        void NAK_Observer();

        object ResponseInstance { get; set; }
    }

    internal interface IF_ByteArraySerializable
    {
        void ReadBytes(System.IO.Stream stream);
        void WriteBytes(System.IO.Stream stream);
    }

    internal enum ENum_ACK_FRAME_LENGTH
    {
        GetNumOfTags = 2,
        GetMultTags = 9
    }
}
