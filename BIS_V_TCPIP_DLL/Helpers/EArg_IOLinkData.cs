/*
 * Wraps a byte array in EventArgs so event handlers can receive it.
 */
using System;

namespace BIS_V_TCPIP_DLL.Helpers
{
    public class EArg_IOLinkData : EventArgs
    {
        public byte[] Data { get; set; }

        /// <summary>
        /// Being private, this forces callers to use the constructor that takes the array.
        /// </summary>
        private EArg_IOLinkData() { }
        public EArg_IOLinkData(byte[] data)
        {
            this.Data = data;
        }
    }
}
