using System;

namespace BIS_V_TCPIP_DLL.Communication
{
    /// <summary>
    /// Event payload for received command bytes; only constructible with a byte array.
    /// </summary>
    public class EArg_CommandBytes : EventArgs
    {
        /// <summary>
        /// 전송받은 데이터
        /// </summary>
        public byte[] Data { get; set; }

        /// <summary>
        /// empty 생성자 금지
        /// </summary>
        private EArg_CommandBytes() { }

        public EArg_CommandBytes(byte[] data)
        {
            // Stores the caller's array reference as is, so later changes to it show here.
            Data = data;
        }
    }
}
