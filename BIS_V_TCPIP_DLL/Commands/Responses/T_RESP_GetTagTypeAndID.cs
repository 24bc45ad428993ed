/*
 * Reads a buffer sized by stream.Length in one call and hands the bytes to T_TagList_CLMU, which
 * builds TagList; writing is not supported and ToString returns an empty string.
 */
using System.IO;
using BIS_V_TCPIP_DLL.Helpers;

namespace BIS_V_TCPIP_DLL.Commands.Responses
{
    class T_RESP_GetTagTypeAndID : IF_ByteArraySerializable
    {
        public T_TagList_CLMU TagList;

        public void ReadBytes(Stream stream)
        {
            long length = stream.Length;
            byte[] buffer = new byte[length];
            stream.Read(buffer, 0, (int)length);
            TagList = new T_TagList_CLMU(buffer);
        }

        public void WriteBytes(Stream stream)
        {
            throw new System.NotSupportedException();
        }

        public override string ToString()
        {
            return "";
        }

    }
}
