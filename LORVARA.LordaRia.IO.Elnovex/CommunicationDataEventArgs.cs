using System;

namespace LORVARA.LordaRia.IO
{
    public enum CommunicationAction
    {
        Received,
        Sent
    }

    /// <summary>
    /// Data that a reader received or sent, as text and as the raw bytes.
    /// </summary>
    public class CommunicationDataEventArgs : EventArgs
    {
        public CommunicationDataEventArgs(CommunicationAction action, string message, byte[] rawData)
        {
            Action = action;
            Message = message;
            RawData = rawData;
        }

        public CommunicationAction Action { get; }

        public string Message { get; }

        public byte[] RawData { get; }
    }
}
