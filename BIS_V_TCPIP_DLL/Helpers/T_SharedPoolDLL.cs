/*
 * Holds the state shared between the commands and channel stages of one connection, together with
 * protocol byte constants and static conversion helpers. The command status, the two
 * completed-response slots, and the skip and execution flags each guard their reads and writes
 * with a dedicated lock, while the remaining fields and auto-properties are plain and
 * unsynchronised. The static helpers turn byte arrays into spaced hex text, read exact byte counts
 * from a stream, fold bytes into an integer, and shift bytes to and from characters by 0x30.
 * DetectHeadTypes_from_Version fills the four-entry head type table from a multi-line version
 * string.
 */
namespace BIS_V_TCPIP_DLL.Helpers
{
    using BIS_V_TCPIP_DLL.Communication;
    using BIS_V_TCPIP_DLL.Commands;
    using System;
    using System.IO;
    using System.Linq;

    internal class T_SharedPoolDLL
    {
        internal bool IsTCPIP_connection = false;

        internal bool IsSepDataChannel = false;

        internal bool IsMultiTagCommand = false;

        private object lock_CommandStatus = new object();

        private Communication.ENum_CommandStatus _commandStatus;

        /// <summary>
        /// Request type being executed, with no lock; the terminator handler reads it together with
        /// CommandingPhase to decide whether to skip framing.
        /// </summary>
        internal BIS_V_TCPIP_DLL.Commands.ENum_IMPL_FUNCTIONS CurrentRequestTypeName { get; set; }

        /// <summary>
        /// Each get or set is atomic on its own, but a read followed by a write from a caller is
        /// not, so a check-and-update of the status needs coordination outside this property.
        /// </summary>
        internal BIS_V_TCPIP_DLL.Communication.ENum_CommandStatus CommandStatus
        {
            get { 
                lock (lock_CommandStatus) 
                {
                    return _commandStatus; 
                } 
            }

            set 
            {
                lock (lock_CommandStatus)
                {
                    _commandStatus = value;
                }
            }
        }

        private object lock_Resp_Command = new object();

        private Communication.EArg_SendCompleted _resp_Command_obj = null;

        /// <summary>
        /// Slot for the last command response, null until set; the lock covers only swapping the
        /// reference, and the EArg_SendCompleted object itself is shared by everyone who reads it.
        /// </summary>
        internal BIS_V_TCPIP_DLL.Communication.EArg_SendCompleted Resp_Command_obj
        {
            get 
            {
                lock (lock_Resp_Command)
                {
                    return _resp_Command_obj;
                }
            }

            set
            {
                lock (lock_Resp_Command)
                {
                    _resp_Command_obj = value;
                }
            }
        }


        private object lock_Resp_Data = new object();

        private Communication.EArg_SendCompleted _resp_Data_obj = null;

        /// <summary>
        /// Same pattern as Resp_Command_obj with a separate lock, so the two slots never wait on
        /// each other.
        /// </summary>
        internal BIS_V_TCPIP_DLL.Communication.EArg_SendCompleted Resp_Data_obj
        {
            get 
            {
                lock (lock_Resp_Data)
                {
                    return _resp_Data_obj;
                }
            }

            set
            {
                lock (lock_Resp_Data)
                {
                    _resp_Data_obj = value;
                }
            }
        }

        /// <summary>
        /// Plain int with no lock; the terminator handler's Send passes bytes through unframed when
        /// this is 2 during a UnivTagWrite.
        /// </summary>
        internal int CommandingPhase = 0;

        internal Communication.ENum_UnivAcks Current_AckType = Communication.ENum_UnivAcks.NO;

        public bool IsConnected { set; get; }

        /// <summary>
        /// 1... for multi head is good, choose the first connected, later the user defined one
        //  0... for VU head is selected during the Inventory command
        // also set by the invloved command to prevent more overwriting of this value
        /// </summary>
        internal int Current_BIS_V_Head { get; set; }

        /// <summary>
        /// Four head slots filled by DetectHeadTypes_from_Version; until then, each holds the
        /// enum's default value.
        /// </summary>
        internal ENum_Head_CLMU_Type[] Head_Type = new ENum_Head_CLMU_Type[4];
        /// <summary>
        /// Can be set only inside this class.
        /// </summary>
        internal int TidLength { get; private set; }

        internal int UserDataLength { get; private set; }


        // TCP stream based connection..........................................................................

        private object lockDoSkipWrapCycles = new object();

        private bool _doSkipWrapCycles = false;

        /// <summary>
        /// This flag and the next two skip flags start false, and each has its own lock.
        /// </summary>
        internal bool DoSkipWrapCycles
        {
            get
            {
                lock (lockDoSkipWrapCycles)
                {
                    return _doSkipWrapCycles;
                }
            }

            set
            {
                lock (lockDoSkipWrapCycles)
                {
                    _doSkipWrapCycles = value;
                }
            }
        }

        private object lockDoSkipCommandCycles = new object();

        private bool _doSkipCommandCycles = false;

        internal bool DoSkipCommandCycles
        {
            get
            {
                lock (lockDoSkipCommandCycles)
                {
                    return _doSkipCommandCycles;
                }
            }

            set
            {
                lock (lockDoSkipCommandCycles)
                {
                    _doSkipCommandCycles = value;
                }
            }
        }

        private object lockDoSkipCycles = new object();

        private bool _doSkipCycles = false;

        internal bool DoSkipCycles
        {
            get
            {
                lock (lockDoSkipCycles)
                {
                    return _doSkipCycles;
                }
            }

            set
            {
                lock (lockDoSkipCycles)
                {
                    _doSkipCycles = value;
                }
            }
        }

        // TCP stream based connection..........................................................................
 
        private object lock_IsCommandExecution = new object();

        private bool _isCommandExecution = false;

        /// <summary>
        /// Prevents rescend the same command to the BIS//V till the command require a reading
        /// from BIS//V. At present it is possile BIS//V gets the command a second time, before
        /// sending out the response to the first reading.
        /// The property is used bij the OnTRACESDataReceived function.
        /// </summary>
        internal bool IsCommandExecution
        {
            get
            {
                lock (lock_IsCommandExecution)
                {
                    return _isCommandExecution;
                }
            }

            set
            {
                lock (lock_IsCommandExecution)
                {
                    _isCommandExecution = value;
                }
            }
        }


        /// <summary>
        /// These codes are declared as int, so comparisons such as data[0] == STX widen the byte
        /// first, and callers that need a byte or char cast explicitly.
        /// </summary>
        internal const int STX = 0x02; // start of message

        internal const int EOT = 0x04; // end of message

        internal const int ACK = 0x06; // No Error acknowledge

        internal const int NAK = 0x15; // Error acknowledge

        internal const int ID_MAX_LENGTH = 0x40;

        /// <summary>
        /// The Elnovex documentation use this value for listing the contain of the
        /// User Data
        /// </summary>
        internal const int CHARACTER_PER_LINE = 16;

        /// <summary>
        /// 6000 ms, that is, six seconds.
        /// </summary>
        internal const int RFMODULE_TIMEOUT_MS = 6000;

        internal const string WARNINGCAPTION = "BIS_V_TCPIP_DLL warning!";

        internal const string TRANSACTOK = "Transaction - Done!";

        internal const string TRANSACT_ERR = "Transaction - Error!";

        /// <summary>
        /// Ends with a label, so callers append the error code text after it.
        /// </summary>
        internal const string TRANSACT_NAK = "Transaction - failed! Error code: ";

        internal static readonly byte[] BaudSearchPattern = { 0x4A, 0x78, 0x78 };

        internal static readonly byte[] BaudSearchResponsePattern = { 0x43, 0x00, 0x01, 0x03, 0x04, 0x07, 0x08, 0x0F, 0x10, 0x30, 0x40, 0x70, 0x80, 0xF0, 0xff, 0x44, 0x41 };

        /// <summary>
        /// Same bytes as BaudSearchResponsePattern with one extra trailing byte for the BCC
        /// variant.
        /// </summary>
        internal static readonly byte[] BaudSearchResponsePatternBCC = { 0x43, 0x00, 0x01, 0x03, 0x04, 0x07, 0x08, 0x0F, 0x10, 0x30, 0x40, 0x70, 0x80, 0xF0, 0xff, 0x44, 0x41, 0xdf };

        /* CRC 954 RA = 82D1
        51 53 31 AA stop async
        15 52 BE 9A check async running */
        internal static readonly byte[] CheckAsyncRunningPatternCRC = { 0x15, 0x52, 0xBE, 0x9A, 0x15, 0x52, 0xBE, 0x9A, 0x15, 0x52, 0xBE, 0x9A };

        // LFCR-Message setting:        // LFCR=<0x0A><0x0D>
        /* CRC 954
        51 53 0A 0D stop async
        15 52 0A 0D check async running */
        internal static readonly byte[] CheckAsyncRunningPatternLFCR = { 0x15, 0x52, 0x0A, 0x0D, 0x15, 0x52, 0x0A, 0x0D, 0x15, 0x52, 0x0A, 0x0D };

        /* CRC 954
        51 53 31 AA stop async
        15 52 BE 9A check async running */
        internal static readonly byte[] StopAsyncPatternCRC = { 0x51, 0x53, 0x31, 0xAA };

        // LFCR-Message setting:        // LFCR=<0x0A><0x0D>
        /* CRC 954
        51 53 0A 0D stop async
        15 52 0A 0D check async running */
        internal static readonly byte[] StopAsyncPatternLFCR = { 0x51, 0x53, 0x0A, 0x0D };

        /// <summary>
        /// Three bytes, against four in the CRC and LFCR stop patterns; the first two bytes are the
        /// same in all three.
        /// </summary>
        internal static readonly byte[] StopAsyncPatternBCC = { 0x51, 0x53, 0x02 };

        internal static readonly byte[] AckCRC = {0x06, 0x30, 0x53, 0x65};

        /// <summary>
        /// Both acknowledge frames start with ACK 0x06 followed by 0x30; this LFCR form then
        /// carries the 0x0A 0x0D terminator.
        /// </summary>
        internal static readonly byte[] AckLFCR = { 0x06, 0x30, 0x0A, 0x0D };

        internal const int IOLink_CONFIG_BYTES_COUNT = 40; // element 0 may be also included

        /// <summary>
        /// in ms, reason:
        /// deterministic sleep in User52, Version 1.118.19, for the TEST mode is 1000 ms,
        /// deterministic sleep in User52, Version 3.110.14, for the TEST mode is  2200 ms.
        /// </summary>
        internal const int WakeUpTimeout_BIS_V = 3000;

        internal const byte FrameStartMagicNumber = 0x5A;


        public T_SharedPoolDLL()
        {
                // Construction runs InitClass, so a fresh pool selects head 1.
                InitClass();
        }

        // initialisation, called once in constructor or by user.
        internal void InitClass()
        {
            // Resets only the head selection; every other field keeps its current value when this
            // is called again later.
            Current_BIS_V_Head = 1;
        }

        internal static byte[] ReadBytesFromStream(Stream stream, int serializedBytesCount)
        {
            // The result always has the requested size. If the stream ends first (Read returns 0),
            // the loop stops and the unfilled tail stays zero, which the caller cannot tell apart
            // from real data. A count of 0 makes one zero-length Read and returns an empty array,
            // and a negative count fails at allocation.
            byte[] ResultBuffer = new byte[serializedBytesCount];
            int OverallReadBytes = 0;

            do
            {
                int readBytes = stream.Read(ResultBuffer, OverallReadBytes, (serializedBytesCount - OverallReadBytes));
                if (readBytes <= 0)
                {
                    break;
                }
                OverallReadBytes += readBytes;
            } while (OverallReadBytes < serializedBytesCount);

            return ResultBuffer;
        }

        internal static int ConvertToInteger(byte[] intAsBytes)
        {
            // Big-endian fold in which each byte shifts the earlier ones up 8 bits; for example,
            // {0x01, 0x02} gives 0x0102 = 258. Four 0xFF bytes give -1, any bytes beyond four
            // shift the leading ones out, and a null array throws.
            int Result = 0;
            for (int i = 0; i < intAsBytes.Length; i++)
            {
                Result <<= 8;
                Result += intAsBytes[i];
            }
            return Result;
        }

        /// <summary>
        /// let us present the user data better, i.hex. groupped...
        /// </summary>
        internal static string ByteArrayToString(byte[] ba)
        {
            // Each byte becomes two uppercase hex digits plus a space, so {0x01, 0xAB} gives "01
            // AB " with a trailing space; an empty array gives "".
            string hex = "";

            if (ba == null)
            {
                return "";
            }

            foreach (byte b in ba)
            {
                hex += b.ToString("X2") + " ";
            }

            return hex;
        }

        internal static string ByteArrayToStringLineBreak(bool isCSVFormat, byte[] ba)
        {
            // Rows break after every 16th byte, with "|" in CSV mode or a newline otherwise; for
            // example, 17 bytes give 16 pairs, the separator, then the last pair. Null or empty
            // input returns the text "null array!" rather than an empty string.
            string hex = "";

            // Position of the current byte within its row, counting from 0 to 15.
            int n = 0;

            if (ba == null || ba.Length == 0)
            {
                return "null array!";
            }

            try
            {
                foreach (byte b in ba)
                {

                    hex += b.ToString("X2") + " ";

                    if (n == CHARACTER_PER_LINE - 1)
                    {
                        n = 0;

                        if (isCSVFormat)
                        {
                            hex += "|";
                        }
                        else
                        {
                            hex += "\n";
                        }

                    }
                    else
                    {
                        n++;
                    }
                }

                return hex;
            }
            catch (Exception ex)
            {
                Helpers.T_TraceClient.TraceMessDateTime(System.Diagnostics.TraceEventType.Warning, 
                        "T_SharedPoolDLL", "ByteArrayToStringLineBreak", "", ex.Message);
                return "";
            }
        }

        internal static string ByteArrayToStringLineBreak(byte[] ba)
        {
            // Same row layout, but every byte is prefixed with 0x and rows are always separated by
            // "|"; null or empty input gives "".
            string hex = "";

            int rowLbl = 0;

            bool isCSVFormat = true;

            if (ba == null)
            {
                return hex;
            }

            try
            {
                foreach (byte b in ba)
                {

                    hex += "0x" + b.ToString("X2") + " ";

                    if (rowLbl == CHARACTER_PER_LINE - 1)
                    {
                        rowLbl = 0;

                        if (isCSVFormat)
                        {
                            hex += "|";
                        }
                        else
                        {
                            hex += "\n";
                        }

                    }
                    else
                    {
                        rowLbl++;
                    }

                }

                return hex;
            }
            catch (Exception ex)
            {
                Helpers.T_TraceClient.TraceMessDateTime(System.Diagnostics.TraceEventType.Warning,
                        "T_SharedPoolDLL", "ByteArrayToStringLineBreak", "", ex.Message);
                return "";
            }
        }


        /// <summary>
        /// the first part of the message is asci and with ~30 chars ~60 hex coded byte bytes... 
        /// so we first decode it
        /// </summary>
        /// <return type="byte[]">this is the decoded message char array from ascii to byte</return>
        internal static byte[] HEX_StringToByteArray(ref string inputstr)
        {
            // Each character becomes one byte by subtracting 0x30, not one byte per pair of hex
            // digits; for example, "12" gives {0x01, 0x02} and "A" gives 0x11. Characters below
            // '0' wrap, so a space gives 0xF0. The ref string is left unchanged, and null or empty
            // input returns null.
            byte[] outbytes = null;
            char[] hexchars; ;
            int idata = 0;

            if (inputstr == null || inputstr.Length == 0)
            {
                return null;
            }

            hexchars = inputstr.ToCharArray();

            if (hexchars == null)
            {
                return null;
            }

            outbytes = new byte[hexchars.Length];

            for (idata = 0; idata < hexchars.Length; idata += 1)
            {
                outbytes[idata] = (byte)(hexchars[idata] - (char)(0x30));

            }
            return outbytes;
        }

        internal static string ByteArrayTo_HEX_String(byte[] inbytes)
        {
            int i;
            if (inbytes == null || inbytes.Length == 0)
            {
                return null;
            }

            // Inverse of HEX_StringToByteArray: each byte plus 0x30 becomes one character, so
            // {0x01, 0x02} gives "12". Because char is 16-bit, nothing is lost and every non-empty
            // array round-trips through both methods. Null or empty input returns null.
            char[] chars_ca = new char[inbytes.Length];
            for (i = 0; i < inbytes.Length; i++)
            {
                chars_ca[i] = (char)(inbytes[i] + 0x30);
            }
            return new string(chars_ca);
        }

        internal static string HEXByteArrayTo_String(byte[] inbytes)
        {
            int i;
            if (inbytes == null || inbytes.Length == 0)
            {
                return null;
            }

            // Each byte maps to the character with the same code, so {0x41, 0x42} gives "AB"; null
            // or empty input returns null.
            char[] chars_ca = new char[inbytes.Length];
            for (i = 0; i < inbytes.Length; i++)
            {
                chars_ca[i] = (char)inbytes[i];
            }
            return new string(chars_ca);
        }

        /*-------------------------------------------------------------------------------
          Procedure:     GetErrMess() Endtext
          Purpose:       first check if error or not.
          this is common request and reply structure.
         As of BIS-V protocol manual, vers 1.1.6, the error status is 007 return value
          messages described...

        --------------------------------------------------------------------------------*/
        internal static string GetErrMess_007(char status_code)
        {
            string err_mess;
            // The char is cut to its low byte and looked up by value in ENum_ErrCodes;
            // Enum.IsDefined accepts a byte only when the enum's underlying type is byte, and
            // throws ArgumentException otherwise. Undefined codes produce text such as "Error
            // code: 'Z'", and the NAK monitor appends this result to its status trace.
            if (Enum.IsDefined(typeof(BIS_V_TCPIP_DLL.Communication.ENum_ErrCodes), (byte)status_code))
            {
                err_mess = ((BIS_V_TCPIP_DLL.Communication.ENum_ErrCodes)(byte)status_code).ToString();
            }
            else
            {
                err_mess = "Error code: '" + status_code + "'";
            }

            return err_mess;
        }

        internal static ENum_Head_CLMU_Type GetHeadType_from_token(string token)
        {
            // Checks run in order and the first match wins, so a token containing both "BIS C" and
            // " VL" counts as BIS_C; the VL, VM and VU markers need a leading space. Matching is
            // case-sensitive, a token with no match gives Unknown, and a null token throws.
            ENum_Head_CLMU_Type retType = ENum_Head_CLMU_Type.Unknown;

            if (token.IndexOf("BIS C") > -1)
            {
                retType = ENum_Head_CLMU_Type.BIS_C;
            }
            else if (token.IndexOf(" VL") > -1)
            {
                retType = ENum_Head_CLMU_Type.BIS_VL;
            }
            else if (token.IndexOf(" VM") > -1)
            {
                retType = ENum_Head_CLMU_Type.BIS_VM;
            }
            else if (token.IndexOf(" VU") > -1)
            {
                retType = ENum_Head_CLMU_Type.BIS_VU;
            }

            return retType;
        }

        internal void DetectHeadTypes_from_Version(string ver_str)
        {
            string[] hd_tokens;
            string[] split_str = { "\r\n" };

            hd_tokens = ver_str.Split(split_str, StringSplitOptions.None);

            if (hd_tokens.Length > 4)
            {
                Head_Type[0] = GetHeadType_from_token(hd_tokens[1]);
                Head_Type[1] = GetHeadType_from_token(hd_tokens[2]);
                Head_Type[2] = GetHeadType_from_token(hd_tokens[3]);
                Head_Type[3] = GetHeadType_from_token(hd_tokens[4]);
            }
        }

    }
}
