/*
 * Reads a reader's version reply as ASCII text, taking every remaining byte of the stream into
 * VersionString; the reply cannot be written back.
 */
using System;
using System.IO;
using System.Text;
using BIS_V_TCPIP_DLL.Commands;

namespace BIS_V_TCPIP_DLL.Commands.Responses
{
    internal class T_RESP_ReadVersion : IF_ByteArraySerializable
    {
        #region Properties

        public string VersionString { get; private set; }

        #endregion

        #region Constructors

        public T_RESP_ReadVersion()
        {
        }

        #endregion

        #region Methods

        public void ReadBytes(Stream stream)
        {
            // Disposing the StreamReader also disposes the stream it wraps, so that stream cannot
            // be read after this call.
            using (StreamReader reader = new StreamReader(stream, Encoding.ASCII))
            {
                VersionString = reader.ReadToEnd();
            }
        }

        public void WriteBytes(Stream stream)
        {
            throw new NotSupportedException();
        }

        public override string ToString()
        {
            return "" +
                          "VersionString: " + VersionString + "";
        }

        #endregion
    }//  class
}
