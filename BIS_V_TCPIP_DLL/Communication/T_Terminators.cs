/*
 * Enumerations for the communication layer: the in-band or out-of-band channel for sending and
 * receiving, three byte-valued acknowledgement modes, and message terminator kinds.
 */
using BIS_V_TCPIP_DLL.Helpers;

namespace BIS_V_TCPIP_DLL.Communication
{
    public enum ENum_OutChannels
    {
        InBand,
        OutOfBand
    }

    public enum ENum_InChannels
    {
        InBand,
        OutOfBand
    }

    public enum ENum_UnivAcks : byte
    {
        FULL = 0x46,
        ACKNAK = 0x41,
        NO = 0x4E
    }

    internal enum ENum_MessageTerminatorType
    {
        None,
        Crc16,
        LFCR,
        BCC
    }
}
