/*
 * Gives each library function a fixed number, running from 100 to 156 with no gaps. Request
 * classes report their member through the Name override: T_REQ_ReadVersion reports ReadVersion
 * (101) and T_REQ_UHF_ReadSelection reports UHF_ReadSelection (149).
 */
using System.Collections.Generic;
using BIS_V_TCPIP_DLL.Communication;
using BIS_V_TCPIP_DLL.Helpers;
using BIS_V_TCPIP_DLL.Commands.Requests;

namespace BIS_V_TCPIP_DLL.Commands
{
    /// <summary>
    /// #enum# ENum_IMPL_FUNCTIONS
    /// List of implemented functions
    /// </summary>
    internal enum ENum_IMPL_FUNCTIONS
    {
        /// <summary>
        /// Numbering starts at 100, not 0, so an enum value of 0, such as a default, matches no
        /// member.
        /// </summary>
        _Nothing = 100,
        ReadVersion = 101,
        GetNumberOfTags = 102,
        GetMultipleTags = 103,
        GetMultipleTagsExt = 104,
        GetTagTypeAndID = 105,
        Select = 106,
        Unselect = 107,
        ReadUserData = 108,
        ReadUserDataExt = 109,
        ReadUserDataBulk = 110,
        ReadUserDataBulkExt = 111,
        WriteUserData = 112,
        WriteUserDataExt = 113,
        WriteUserDataBulk = 114,
        WriteUserDataBulkExt = 115,
        InitCRC = 116,
        InitCRCExt = 117,
        WriteConstant = 118,
        ReadTypeAndSerial = 119,
        ReadParameter = 120,
        WriteParameter = 121,
        GetAntennaPower = 122,
        SetAntennaPower = 123,
        GetDeviceParameter = 124,
        SetDeviceParameter = 125,
        GetNetParameter = 126,
        SetNetParameter = 127,
        GetHeadParameter = 128,
        SetHeadParameter = 129,
        IOlink_SyncWrite = 130,
        IOlink_SyncRead = 131,
        IOlink_AsyncWrite = 132,
        IOlink_AsyncRead = 133,
        IOlink_ConfigWrite = 134,
        IOlink_ConfigRead = 135,
        IOlink_GetInput = 136,
        IOlink_SetOutput = 137,
        ReadEPC = 138,
        WriteEPC = 139,
        ReadTID = 140,
        Copy = 141,
        SetDisplayOutput = 142,
        SetKill = 143,
        GetRSSI = 144,
        SetLock = 145,
        SetSaveStartAddress = 146,
        SetCustomParam = 147,

        /// <summary>
        /// The UHF selection, login and universal-tag members continue the sequence from 148 to
        /// 156. Every member has an explicit number, so a new one needs the next free value, 157,
        /// to keep all values unique.
        /// </summary>
        UHF_CheckSynchron = 148,
        UHF_ReadSelection = 149,
        UHF_WriteSelection = 150,

        UHF_Get_UserName = 151,
        UHF_Login = 152,
        UHF_Logout = 153,

        UnivTagListGet = 154,
        UnivTagRead = 155,
        UnivTagWrite = 156
    }
}
