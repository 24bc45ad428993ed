using System.Linq;
using BIS_V_TCPIP_DLL.Communication;


namespace BIS_V_TCPIP_DLL.Communication
{
    /// <summary>
    /// Most codes are ASCII characters, for example NO_ERROR is '0' (0x30) and NO_TAG is '1'.
    /// </summary>
    public enum ENum_ErrCodes : byte
    {
        //ACK/NAK states
        NO_ERROR = 0x30,
        NO_TAG = 0x31,
        READ_ERROR = 0x32,
        READ_TAG_REMOVED = 0x33,
        WRITE_ERROR = 0x34,
        WRITE_TAG_REMOVED = 0x35,
        UART_ERROR = 0x36,
        PROTOCOL_ERROR = 0x37,
        BCC_ERROR = 0x38,
        CABLE_BREAK = 0x39,
        ERROR2_MULTIPLE_TAGS = 0x41,

        //FULL states
        ERROR_HEAD_COMMUNICATION = 0x64,
        ERROR_MULTIPLE_TAGS = 0x65,
        ERROR_TAG_CRC = 0x45,
        ERROR_UNDEFINED = 0x44,
        /// <summary>
        /// The member name is misspelled, and code refers to it by that spelling.
        /// </summary>
        RROR_OUT_OF_RANGE = 0x46,
        ERROR_NO_ACTIVE_ANTENNA = 0x4E,
        
        ERROR_NOT_SUPPORTED_BY_TAG = 0x61,
        ERROR_LICENSE = 0x62,
        ERROR_INVALID_CONFIGURATION = 0x63,
        ERROR_AUTHENTICATION_REQUIRED = 0x66,
        ERROR_INVALID_PASSWORD = 0x67,
        ERROR_MEMORY_LOCKED = 0x68,
        ERROR_PARAMETER = 0x69,
        ERROR_NO_SELECTION = 0x6A,
        ERROR2_PORT_ERR = 0x50,
        ERROR2_NOT_SUPPORTED_BY_DEVICE = 0x53,
        ERROR2_ACCESS_DENIED = 0x58,
        ERROR2_DEVICE_NOT_READY = 0x59
    }

    public enum ENum_CommandStatus
    {
        READY = 0,
        ONWORK = 1,
        DONE = 2,
        FAILED = 3
    }

    public enum ENum_ConnectionState
    {
        /// <summary>
        /// Is performing automatic search for communication socket parameters like baud
        /// </summary>
        BaudSearching,
        /// <summary>
        /// When enabling/disabling property AsyncAutoCheck. Can not once change state to Opened from this state. (Design decission)
        /// </summary>
        StoppingCheckAsync,
        /// <summary>
        /// Established state
        /// </summary>
        Opened,
        /// <summary>
        /// Communication broken.
        /// </summary>
        Disconnected
    }
}
