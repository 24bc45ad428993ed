/*
 * Parses a reader's reply made of an acknowledge byte and, optionally, one status character.
 * ReadBytes keeps the whole reply in AllData and sets IsAck from the first byte. Only when a
 * second byte exists does it decode the status text and call NAK_Observer, which raises
 * Ex_ElnovexProtocol for a negative reply.
 */
using System;
using System.IO;
using BIS_V_TCPIP_DLL.Helpers;

namespace BIS_V_TCPIP_DLL.Commands.Responses
{
    internal class T_RESP_ACK : IF_ByteArraySerializable
    {
        #region Properties

        private bool _isAck;

        public bool IsAck
        {
            get { return _isAck; }
            private set { _isAck = value; }
        }

        public char Statusnumber { get; private set; }

        public string Status_str { get; private set; }

        public byte[] AllData { get; private set; }
        #endregion

        #region Constructors

        public T_RESP_ACK()
        {
        }

        #endregion

        #region Methods

        public void ReadBytes(Stream stream)
        {
            if (stream == null) return;

            // The reply length comes from stream.Length, so the stream must be seekable; an empty
            // stream leaves every property at its default and raises nothing.
            int bytecount = (int)stream.Length;
            if (bytecount == 0)
                return;

            this.AllData = new byte[bytecount];
            stream.Read(this.AllData, 0, bytecount);
            byte[] buffer = new byte[bytecount];
            Array.Copy(this.AllData, buffer, bytecount);
            

            IsAck = false;
            stream.Read(buffer, 0, buffer.Length);
            if (buffer[0] == T_SharedPoolDLL.ACK)
                IsAck = true;

            // A one-byte reply carries no status, so no status text is set and nothing is raised
            // even when the byte is not ACK.
            if (bytecount < 2) return;
            this.Statusnumber = (char)buffer[1];
            this.Status_str = T_SharedPoolDLL.GetErrMess_007(this.Statusnumber);
            // NAK_Observer throws only when the first byte was not ACK, so an ACK reply with a
            // non-'0' status passes.
            if (this.Statusnumber != '0')
                NAK_Observer();
        }

        public void WriteBytes(Stream stream)
        {
            throw new NotSupportedException();
        }

        public override string ToString()
        {
            return "" +
           "IsAck: " + IsAck.ToString() + ", " +
           "Statusnumber: ('" + Statusnumber.ToString() + "') : " + Status_str;
        }
                  

        #endregion

        #region Internal Methods

        public void NAK_Observer()
        {
            if (!IsAck)
            {
                throw new Ex_ElnovexProtocol(IsAck, (byte)Statusnumber);
            }
        }

        #endregion
    }//   class
}
