using System;
using System.Linq;
using System.Net.Sockets;
using System.Net.NetworkInformation; 

namespace BIS_V_TCPIP_DLL.Helpers
{
    /// <summary>
    /// Values are grouped by tens by device family, so new members must not reuse numbers in
    /// another group.
    /// </summary>
    public enum ENum_DataCarrier_Type
    {
        //--- BIS VM 300 ---

        /// <summary>
        /// If automatic search is not selected, all transponder types are supported.
        /// </summary>
        None = 0,

        //--- BIS VM 301 ---

        /// <summary>
        /// if automatic search is selected, all supported transponder types are recognized
        /// </summary>
        All = 1,

        /// <summary>
        /// all MIFARE transponders are recognized
        /// </summary>
        Mifare = 10,

        /// <summary>
        /// all ISO 15693 transponders are recognized
        /// </summary>
        ISO_15693 = 11,

        EM4x02 = 20,

        Hltag1 = 21,
        HltagS = 22,

        //--- BIS VM 302 ---
        /// <summary>
        /// Only available information are known - all (for BIS_VM_302 only)
        /// </summary>
        BIS_C_32_Byte = 30,
        BIS_C_64_Byte = 31
    }

    //--------------------------- V-Tags --------------------------
    /// <summary>
    /// V-tag types
    /// </summary>
    public enum ENum_DataCarrier_C_Type
    {
        Unknown = 00,
        BIS_C_1xx_04 = 04,
        BIS_C_1xx_05 = 05,
        BIS_C_1xx_11 = 11,
        BIS_C_1xx_32 = 32
    }

    /// <summary>
    /// V-tag types
    /// </summary>
    public enum ENum_DataCarrier_L_Type
    {
        Unknown = 00,
        BIS_L_1xx_01 = 01,
        BIS_L_2xx_03 = 03,
        BIS_L_1xx_05 = 05
    }

    /// <summary>
    /// V-tag types
    /// </summary>
    public enum ENum_DataCarrier_M_Type
    {
        Unknown = 00,
        BIS_M_1xx_01 = 01,
        BIS_M_1xx_02 = 02,
        BIS_M_1xx_03 = 03,
        BIS_M_1xx_04 = 04,
        BIS_M_1xx_05 = 05,
        BIS_M_1xx_06 = 06,
        BIS_M_1xx_07 = 07,
        BIS_M_1xx_08 = 08,
        BIS_M_1xx_09 = 09,
        BIS_M_1xx_10 = 10,
        BIS_M_1xx_11 = 11,
        BIS_M_1xx_13 = 13,
        BIS_M_1xx_14 = 14,
        BIS_M_1xx_15 = 15,
        BIS_M_1xx_20 = 20
    }

    //--------------------------- Heads ---------------------------
    public enum ENum_Head_CLMU_Type
    {
        Unknown = 00,
        BIS_C = 01,
        BIS_VL = 02,
        BIS_VM = 03,
        BIS_VU = 04
    }

    //========================= COMMANDS ============================
    public enum ENum_DataTypes
    {
        EPC = 0,
        TID = 1,
        USER = 2,
        UNDEFINED = 3
    }
    
    //=============================== ARGS IN REQUESTS/ANSWERS ============
   
    //---------------------------- DEVICE PARAMETER ------------------------
    public static class ENum_ParameterIds
    {
        public const int cnfRadioProf = 0x01;                  // (only BIS V-215/V-415/, FW 1.0)
        public const int cnfInitQ = 0x02;                      // RW
        public const int cnfMaxEpcLen = 0x03;                  //     (PC+EPC+CRC)
        public const int cnfTidLen = 0x04;
        public const int cnfSession = 0x05;                    // RW
        public const int cnfTrext = 0x06;                      // RW
        public const int cnfMod = 0x07;                        // RW
        public const int cnfAntRdPwrDef = 0x08;                // RW (default antenna power level)
        public const int cnfAntWrAmp = 0x09;                   // RW
        public const int cnfRdRetry = 0x0A;                    // RW
        public const int cnfActChn = 0x0B;                     // RW
        public const int cnfBlkWrite = 0x0C;
        public const int cnfMaxBlks = 0x0D;
        public const int cnfMaxWrds = 0x0E;
        public const int cnfAutoSearch = 0x0F;                 // RW
        public const int cnfAutoSearchRes = 0x11;              //     (V300: RW)

        public const int dev_ActAnts = 0x12;                   // RW
        public const int dev_AntYieldUsr = 0x13;               // RW
        public const int dev_CableAttUsr = 0x14;               // RW
        public const int dev_fAntPolUsr = 0x15;                // RW
        public const int dev_AntAngUsr = 0x16;                 // RW
        public const int dev_AntType = 0x17;
        public const int dev_CableType = 0x18;

        public const int net_IPADDRESS = 0x19;                 // RW
        public const int net_NETMASK = 0x1A;                   // RW
        public const int net_IsDHCP = 0x1B;                    // RW
        public const int net_HOSTNAME = 0x1C;                  // RW
        public const int net_GATEWAY = 0x1D;                   // RW
        public const int net_NAMESERVER = 0x1E;                // RW

        public const int dev_Location = 0x1F;                  // RW
        public const int dev_TimeZone = 0x20;                  // RW
        public const int dev_NTPServer = 0x21;                 // RW
        public const int dev_DateTime = 0x22;                  // RW

        public const int dev_DefMinOfReads = 0x23;             // RW, c_var U2, MinNumOfReads (default)
        public const int dev_DefMinOfNoReads = 0x24;           // RW, c_var U2, MinNumOfNoReads (default)
        public const int cnfFormatChar = 0x25;                 // RW, c_var U1, default formatter char
        public const int cnfPrefixChar = 0x26;                 // RW, c_var U1, default prefix char
        public const int cnfSuffixChar = 0x27;                 // RW, c_var U1, default suffix char
        public const int cnfSignatureChar = 0x28;              // RW, c_var U1, default signature char
        public const int dev_Def_WaitTime = 0x29;              // RW, c_var U1, default wait time ms*10 (100ms..2550ms)
        public const int dev_Def_SignType = 0x2A;              // RW, c_var U1
        public const int dev_Def_EPCLengthMin = 0x2B;          // RW, c_var U1
        public const int dev_Def_EPCLengthMax = 0x2C;          // RW, c_var U1
        public const int dev_Def_EPC_Filter = 0x2D;            // maybe c_uint[8]; // DEFAULT, values [{other (m)  = 0x00}{BIS_V_302(m, = 0x20}{BIS_V_301(m  = 0x10}{BIS_V_300(m  = 0x08}{BIS_V_402(m  = 0x04}{BIS_V_401(m  = 0x02}{BIS_V_400(m  = 0x01}{VUxx(m m  = 0x40}{special(m m m  = 0x80}
        public const int dev_Def_TID_Filter = 0x2E;            // maybe c_uint[8]; // DEFAULT
        public const int dev_Def_RSSI_Min_Filter = 0x2F;       // RW, c_var U1
        public const int dev_Def_RSSI_Max_Filter = 0x30;       // RW, c_var U1

        /// <summary>
        /// IDs from 0x1000 up hold live values, while the lower range holds defaults.
        /// </summary>
        public const int cnfAntRdPwr = 0x1001;                 //     (actual antenna power level)
        public const int cnfAccPwd = 0x1002;
        public const int cnfAutoSetup = 0x1003;                // RW (additional Auto Setup)
        public const int cnfMemBank = 0x1004;
        public const int dev_AsyncOperation = 0x1006;          // RW
        public const int dev_AdminLevelLogin = 0x1007;         // W
        public const int dev_ReadTagDataFormat = 0x1008;       // RW
        public const int dev_ReadTagDataFormat_Prefix = 0x1009; // RW
        public const int dev_ReadTagDataFormat_Suffix = 0x100A; // RW
        public const int dev_ReadTagDataFormat_Sign = 0x100B;  // RW
        public const int dev_MinNumOfReads = 0x100C;           // RW
        public const int dev_MinNumOfNoReads = 0x100D;         // RW
        public const int dev_WaitTime = 0x100E;                // RW
        public const int dev_EPCLengthMin = 0x100F;            // RW
        public const int dev_EPCLengthMax = 0x1010;            // RW
        public const int dev_EPCFilter = 0x1011;               // RW
        public const int dev_TIDFilter = 0x1012;               // RW
        public const int dev_RSSI_Min_Filter = 0x1013;         // RW
        public const int dev_RSSI_Max_Filter = 0x1014;         // RW

        public const int cnfNoReadAsync = 0x1015;              // RW

        public const int cnfHwVariant = 0x2002;
        public const int cnfSwVer = 0x2003;
        public const int cnfUptime = 0x2004;
        public const int cnfTemp = 0x2009;
        /// <summary>
        /// IDs from 0x8000 up are values read from flash.
        /// </summary>
        public const int cnfSerNum = 0x8001;          // (read from flash)
        public const int cnfRadioStd = 0x8002;        // (read from flash)
        public const int cnfMaxPwr = 0x8003;          // (read from flash)
        public const int cnfAntYield = 0x8005;        // (read from flash)  // V3: read from head's flash!
        public const int cnfCableAtt = 0x8006;        // (read from flash)  // V3: read from head's flash!
        public const int cnfAntPol = 0x8007;          // (read from flash)  // V3: read from head's flash!
        public const int cnfAntAng = 0x8008;          // (read from flash)  // V3: read from head's flash!
        public const int cnfSetupMarg = 0x8009;       // (read from flash)
        public const int cnfSetupDist = 0x800A;       // (read from flash)
        public const int cnfCarFlwUpTm = 0x800B;      // (read from flash)  // V3: read from head's flash!
        public const int cnfKey = 0x800C;
        public const int cnfValidStd = 0x800D;
        public const int cnfHwVer = 0x800E;
        public const int cnfPrdName = 0x800F;
        public const int net_MacAddress = 0x8010;
        public const int cnfSignatureSource = 0x8012;
        public const int dev_PowerBase = 0x8013;      // RW
    }

    public enum T_StatusByte_CLMU
    {
        CT_Present = 0,
        CT_NotPresent = 1,
        BCCerror = 2,
        CRCerror = 4,
        CableBreak = 9
    }


    /// <summary>
    /// Bits combine, for example CRC | DYNAMIC gives 0x03.
    /// </summary>
    [Flags]
    internal enum ENum_HeadMode
    {
        None = 0x00,
        CRC = 0x01,
        DYNAMIC = 0x02,
        OUTPUT_TYPE = 0x04,
        SLOW_DETECT = 0x08,
        REDUCED_POW = 0x10,
        TURN_OFF_LED = 0x20
    }

    /// <summary>
    /// Bit 0x10 has no name here.
    /// </summary>
    [Flags]
    public enum ENum_IOLINK_IN_ControlBits : byte
    {
        None = 0x0,
        CP = 0x01, // Command pending
        AA = 0x02, // At address
        AE = 0x04, // ACK error
        AF = 0x08, // antenna failure
        TO = 0x20, // Tag offset
        HF = 0x40, // Head failure
        BB = 0x80  // bit flow start
    }

    [Flags]
    public enum ENum_IOLINK_OUT_ControlBits : byte
    {
        None = 0x0,
        AV = 0x01, // antenna switch on, BEWARE... BIS VM 302 now allows turning off -> to save power
        GR = 0x04,
        KA = 0x20, // keep alive, BIS VM 300: "send bit flow without command"
        TI = 0x40  // Tag interlock
    }

    /// <summary>
    /// This is not a flags enum: 0x12 and 0x32 are whole command codes, although they share bits
    /// with READ and WRITE.
    /// </summary>
    public enum ENum_IOLINK_OUT_CommandBits : byte
    {
        NO_COMMAND = 0x0,
        READ = 0x01,
        WRITE = 0x02,
        INITCRC = 0x12,
        WRITE_CONST = 0x32
    }
}
