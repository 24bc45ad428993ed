/*
 * Collects constants shared across the library, two settings that can be changed at run time, two
 * lazily built lookup lists for dropdown controls, and two byte helpers: a block check made by
 * XOR-ing bytes and a hex formatter for display. The SendDelay and CommandTimeout setters write a
 * trace entry only when the new value differs from the old one. BankParam_List and Parameter_List
 * fill their backing fields on the first read and return the same cached collection on every later
 * read. CalculateBCC and ByteArrayToDisplayString work only on the arrays passed in and share no
 * state with the rest of the class.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;


namespace BIS_V_TCPIP_DLL.Helpers
{
    /// <summary>
    /// Every member is static, so a value set through SendDelay or CommandTimeout, or an edit made
    /// to either list, is seen by every later caller in the process.
    /// </summary>
    public static class T_Constants
    {
        internal const string REC_START = "|<----|";
        internal const string REC_ASYNC = "ASYNC message!|";
        internal const string REC_END = "<-----|";

        internal const int ZEROBYTE_COUNTER_MAX = 1;
        /// <summary>
        /// Used below as Length_i for the format, prefix, suffix and signature parameters;
        /// T_ParamDescriptor caps lengths at 255, so those entries end up with 255 bytes, not 1024.
        /// </summary>
        internal const int MAX_HILSCHER_STACK_SIZE = 1024;
        /// <summary>
        /// Sets the row width in ByteArrayToDisplayString and the Length_i of the EPC and TID
        /// filter parameters, which get 64-byte value buffers.
        /// </summary>
        internal const int MAX_BYTE_PER_ROW_DISPLAY = 64;
        internal const int LIMIT_DATA = 16320;

        public const int SPEC_DISPLAY_MAX_LENGTH = 99;
        public const int SPEC_KILL_PW_MAX_LENGTH = 2; // Upper kill PW right now hardcoded
        public const int SPEC_RSSI_MAX_LENGTH = 3; // Wild card, right now hardcoded
        public const int SPEC_LOCK_MAX_LENGTH = 2; // Lock-write access; hardcoded

        public const int PARAMETER_ID_MAX_LENGTH = 4;

        public const int SLEEP_BEFORE_SEND = 0;
        /// <summary>
        /// Starting value of CommandTimeout through the _command_Timeout initializer; the setter's
        /// trace reports the value in milliseconds.
        /// </summary>
        public const int CMD_TIMEOUT = 16000;
        public const int CMD_TIMEOUT_LONG = 100000;
        /// <summary>
        /// Starts at 0 from _sendDelay; the setter has no range check, so a negative value is
        /// stored as given.
        /// </summary>
        public static int SendDelay
        {
            get
            {
                return _sendDelay;
            }
            set
            {
                // Writing the current value again returns here, so repeated writes of the same
                // number leave no trace entries.
                if( value == _sendDelay )
                {
                    return;
                }
                _sendDelay = value;

                // Traced at Verbose level after the field is updated, so the message shows the new
                // value.
                T_TraceClient.TraceMessDateTime(
                    TraceEventType.Verbose,
                    "T_Constants",
                    "SendDelay",
                    "",
                    "value set to: " + _sendDelay.ToString() + " [ms]" );
            }
        }


        /// <summary>
        /// Starts at CMD_TIMEOUT (16000) and follows the same rule as SendDelay: any int is
        /// accepted, and a trace entry is written only on a real change.
        /// </summary>
        public static int CommandTimeout
        {
            get
            {
                return _command_Timeout;
            }
            set
            {
                if( value == _command_Timeout )
                {
                    return;
                }
                _command_Timeout = value;

                T_TraceClient.TraceMessDateTime(
                    TraceEventType.Verbose,
                    "T_Constants",
                    "CommandTimeout",
                    "",
                    "value set to: " + _command_Timeout.ToString() + " [ms]" );
            }
        }


        /// <summary>
        /// The first read builds the list and later reads return that same instance, so an Add or
        /// Remove done by one caller is visible to all others and raises that collection's change
        /// notifications.
        /// </summary>
        public static ObservableCollection<T_BankParam> BankParam_List
        {
            get
            {
                // Must run before the return; if creating the collection itself fails, the field
                // stays null and this getter returns null.
                BankParam_List_Creator();
                return _bankParam_List;
            }
        }

        /// <summary>
        /// Same lazy pattern as BankParam_List: the list is built once, cached, and returned as a
        /// shared instance.
        /// </summary>
        public static ObservableCollection<T_ParamDescriptor> Parameter_List
        {
            get
            {
                Param_List_Creator();
                return _parameter_List;
            }
        }

        /// <summary>
        /// Builds the list only while the field is null. If an Add throws, the catch logs a warning
        /// and the partly filled collection stays assigned; because the field is no longer null,
        /// later calls don't refill it.
        /// </summary>
        private static void BankParam_List_Creator()
        {
            /// <summary>
            /// BankParam_List_Creator - dedicated Class that creates Bank List 
            /// List needed for dropdown controls within the DataGrid (Access Tags)
            /// </summary>

            if( _bankParam_List == null )
            {
                try
                {
                    _bankParam_List = new ObservableCollection<T_BankParam>();
                    // The insertion order R, E, T, U is the order the dropdown shows. ParamVal_ch
                    // holds the single bank letter, and the description repeats it before the bank
                    // name.
                    _bankParam_List.Add( new T_BankParam( 'R', "R / Reserved Bank" ) );
                    _bankParam_List.Add( new T_BankParam( 'E', "E / EPC Bank" ) );
                    _bankParam_List.Add( new T_BankParam( 'T', "T / TID Bank" ) );
                    _bankParam_List.Add( new T_BankParam( 'U', "U / User Data Bank" ) );
                }
                catch( Exception ex )
                {
                    T_TraceClient.TraceMessDateTime(
                        TraceEventType.Warning,
                        "BIS_V_TCPIP_DLL.Helpers.T_Constants",
                        "BankParam_List_Creator",
                        "",
                        "_bankParam_List ex: " + ex.Message );
                }
            }
        }

        /// <summary>
        /// Same build-once pattern as BankParam_List_Creator, with the same partial-list outcome if
        /// an Add throws.
        /// </summary>
        private static void Param_List_Creator()
        {
            /// <summary>
            /// Param_List_Creator - dedicated Class that creates Parameters List
            /// List needed for dropdown controls within the DataGrid (Access Tags) and Param tab
            /// </summary>

            if( _parameter_List == null )
            {
                try
                {
                    // Each initializer sets Name_str, then Length_i, then ParamID_i. Setting
                    // Length_i allocates a zero-filled Value_b of that size, capped at 255.
                    // Setting ParamID_i writes ParamID_str as four uppercase hex digits, for
                    // example 0x0001 becomes "0001".
                    _parameter_List = new ObservableCollection<T_ParamDescriptor>();
                    _parameter_List.Add( new T_ParamDescriptor() { Name_str = "Radio profile RxTx (cnfRadioProf)", Length_i = 4, ParamID_i = 0x0001 } );
                    _parameter_List.Add( new T_ParamDescriptor() { Name_str = "Initial Q value (cnfInitQ)", Length_i = 1, ParamID_i = 0x0002 } );
                    _parameter_List.Add( new T_ParamDescriptor() { Name_str = "Max. EPC length (cnfMaxEpcLen)", Length_i = 1, ParamID_i = 0x0003 } );
                    _parameter_List.Add( new T_ParamDescriptor() { Name_str = "TID length. (cnfTidLen)", Length_i = 1, ParamID_i = 0x0004 } );
                    _parameter_List.Add( new T_ParamDescriptor() { Name_str = "Session (cnfSession)", Length_i = 1, ParamID_i = 0x0005 } );
                    _parameter_List.Add( new T_ParamDescriptor() { Name_str = "Trext, pilot tone in preamble (cnfTrext)", Length_i = 1, ParamID_i = 0x0006 } );
                    _parameter_List.Add( new T_ParamDescriptor() { Name_str = "Modulation ASK/PR-ASK (cnfMod)", Length_i = 1, ParamID_i = 0x0007 } );
                    _parameter_List.Add( new T_ParamDescriptor() { Name_str = "Reader ant. def. trans. power (cnfAntRdPwrDef)", Length_i = 1, ParamID_i = 0x0008 } );
                    _parameter_List.Add( new T_ParamDescriptor() { Name_str = "Auto incr. tr. power while writing (cnfAntWrAmp)", Length_i = 1, ParamID_i = 0x0009 } );
                    // The literals switch from hex to decimal without a break in the sequence: 10
                    // is stored as 0x000A and shown as "000A".
                    _parameter_List.Add( new T_ParamDescriptor() { Name_str = "Num. of reading attempts (cnfRdRetry)", Length_i = 1, ParamID_i = 10 } );
                    _parameter_List.Add( new T_ParamDescriptor() { Name_str = "Active channels (cnfActChn)", Length_i = 4, ParamID_i = 11 } );
                    _parameter_List.Add( new T_ParamDescriptor() { Name_str = "BlockWrite use (cnfBlkWrite)", Length_i = 1, ParamID_i = 12 } );
                    _parameter_List.Add( new T_ParamDescriptor() { Name_str = "Max. write length (cnfMaxBlks)", Length_i = 1, ParamID_i = 13 } );
                    _parameter_List.Add( new T_ParamDescriptor() { Name_str = "Max. read length (cnfMaxWrds)", Length_i = 1, ParamID_i = 14 } );
                    _parameter_List.Add( new T_ParamDescriptor() { Name_str = "Auto. scanning (cnfAutoSearch)", Length_i = 1, ParamID_i = 15 } );
                    // The sequence jumps from 15 to 17, so no entry has ID 16 ("0010").
                    _parameter_List.Add( new T_ParamDescriptor() { Name_str = "AutoScan resolution (cnfAutoSearchRes)", Length_i = 1, ParamID_i = 17 } );
                    _parameter_List.Add( new T_ParamDescriptor() { Name_str = "Active antennas (dev_ActAnts)", Length_i = 1, ParamID_i = 18 } );
                    _parameter_List.Add( new T_ParamDescriptor() { Name_str = "Antenna Gain (dev_AntYieldUsr)", Length_i = 2, ParamID_i = 19 } );
                    _parameter_List.Add( new T_ParamDescriptor() { Name_str = "Cable Loss (dev_CableAttUsr)", Length_i = 2, ParamID_i = 20 } );
                    _parameter_List.Add( new T_ParamDescriptor() { Name_str = "Ant. Polarity (dev_fAntPolUsr)", Length_i = 2, ParamID_i = 21 } );
                    _parameter_List.Add( new T_ParamDescriptor() { Name_str = "Ant. Radiation Angle (dev_AntAngUsr)", Length_i = 2, ParamID_i = 22 } );
                    // A length of 16 is under the 255 cap, so Value_b is allocated with exactly 16
                    // bytes.
                    _parameter_List.Add( new T_ParamDescriptor() { Name_str = "Ant. type (dev_AntType)", Length_i = 16, ParamID_i = 23 } );
                    _parameter_List.Add( new T_ParamDescriptor() { Name_str = "Cable type (dev_CableType)", Length_i = 16, ParamID_i = 24 } );
                    _parameter_List.Add( new T_ParamDescriptor() { Name_str = "IP address (net_IPADDRESS)", Length_i = 4, ParamID_i = 25 } );
                    _parameter_List.Add( new T_ParamDescriptor() { Name_str = "NetMask (net_NETMASK)", Length_i = 4, ParamID_i = 26 } );
                    _parameter_List.Add( new T_ParamDescriptor() { Name_str = "DHCP (net_IsDHCP)", Length_i = 1, ParamID_i = 27 } );
                    // 63 is under the cap, so the host name buffer keeps its full 63 bytes.
                    _parameter_List.Add( new T_ParamDescriptor() { Name_str = "HostName (net_HOSTNAME)", Length_i = 63, ParamID_i = 28 } );
                    _parameter_List.Add( new T_ParamDescriptor() { Name_str = "Gateway (net_GATEWAY)", Length_i = 4, ParamID_i = 29 } );
                    _parameter_List.Add( new T_ParamDescriptor() { Name_str = "NameServer(net_NAMESERVER)", Length_i = 8, ParamID_i = 30 } );
                    _parameter_List.Add( new T_ParamDescriptor() { Name_str = "Device location (dev_Location)", Length_i = 63, ParamID_i = 31 } );
                    _parameter_List.Add( new T_ParamDescriptor() { Name_str = "Time Zone, DST (dev_TimeZone)", Length_i = 18, ParamID_i = 32 } );
                    _parameter_List.Add( new T_ParamDescriptor() { Name_str = "NTP-Server (dev_NTPServer)", Length_i = 63, ParamID_i = 33 } );
                    _parameter_List.Add( new T_ParamDescriptor() { Name_str = "Date Time (dev_DateTime)", Length_i = 14, ParamID_i = 34 } );
                    _parameter_List.Add( new T_ParamDescriptor() { Name_str = "Def. MinReads or Async. Observed Threshold (dev_DefMinOfReads)", Length_i = 1, ParamID_i = 35 } );
                    _parameter_List.Add( new T_ParamDescriptor() { Name_str = "Def. MinNoReads or Async. Observed Timeout (dev_DefMinOfNoReads)", Length_i = 1, ParamID_i = 36 } );
                    // 1024 exceeds T_ParamDescriptor.MAX_LENGTH, so the Length_i setter stores 255
                    // and allocates 255 bytes; the same happens for the other entries sized with
                    // MAX_HILSCHER_STACK_SIZE.
                    _parameter_List.Add( new T_ParamDescriptor() { Name_str = "Def. Tag Data Format (cnfFormatChar)", Length_i = MAX_HILSCHER_STACK_SIZE, ParamID_i = 37 } );
                    _parameter_List.Add( new T_ParamDescriptor() { Name_str = "Def.-Prefix for Read Multi. Formatted Tag Data (cnfPrefixChar)", Length_i = MAX_HILSCHER_STACK_SIZE, ParamID_i = 38 } );
                    _parameter_List.Add( new T_ParamDescriptor() { Name_str = "Def.-Suffix for Read Multi. Formatted Tag Data (cnfSuffixChar)", Length_i = MAX_HILSCHER_STACK_SIZE, ParamID_i = 39 } );
                    _parameter_List.Add( new T_ParamDescriptor() { Name_str = "Def. Signature for ReadTagDataFormatted (cnfSignatureChar)", Length_i = MAX_HILSCHER_STACK_SIZE, ParamID_i = 40 } );
                    _parameter_List.Add( new T_ParamDescriptor() { Name_str = "Def. Wait Time (dev_Def_WaitTime)", Length_i = 2, ParamID_i = 41 } );
                    _parameter_List.Add( new T_ParamDescriptor() { Name_str = "Def. Signature Type (dev_Def_SignType)", Length_i = 1, ParamID_i = 42 } );
                    _parameter_List.Add( new T_ParamDescriptor() { Name_str = "Def. EPC Length Minimum (dev_Def_EPCLengthMin)", Length_i = 1, ParamID_i = 43 } );
                    _parameter_List.Add( new T_ParamDescriptor() { Name_str = "Def. EPC Length Maximum (dev_Def_EPCLengthMax)", Length_i = 1, ParamID_i = 44 } );
                    // Sized by MAX_BYTE_PER_ROW_DISPLAY, 64 bytes, which is below the cap.
                    _parameter_List.Add( new T_ParamDescriptor() { Name_str = "Def. EPC Filter (dev_Def_EPC_Filter)", Length_i = MAX_BYTE_PER_ROW_DISPLAY, ParamID_i = 45 } );
                    _parameter_List.Add( new T_ParamDescriptor() { Name_str = "Def. TID Filter (dev_Def_TID_Filter)", Length_i = MAX_BYTE_PER_ROW_DISPLAY, ParamID_i = 46 } );
                    _parameter_List.Add( new T_ParamDescriptor() { Name_str = "Def. RSSIMinFilter (dev_Def_RSSI_Min_Filter)", Length_i = 1, ParamID_i = 47 } );
                    _parameter_List.Add( new T_ParamDescriptor() { Name_str = "Def. RSSIMaxFilter (dev_Def_RSSI_Max_Filter)", Length_i = 1, ParamID_i = 48 } );
                    // 4097 is 0x1001, so ParamID_str reads "1001"; this block runs up to 4117
                    // ("1015") and has no entry for 4101.
                    _parameter_List.Add( new T_ParamDescriptor() { Name_str = "Reader Ant. Curr. Trans. Power (cnfAntRdPwr)", Length_i = 1, ParamID_i = 4097 } );
                    _parameter_List.Add( new T_ParamDescriptor() { Name_str = "Access-Password  (cnfAccPwd)", Length_i = 4, ParamID_i = 4098 } );
                    _parameter_List.Add( new T_ParamDescriptor() { Name_str = "AutoSetup (cnfAutoSetup)", Length_i = 1, ParamID_i = 4099 } );
                    _parameter_List.Add( new T_ParamDescriptor() { Name_str = "Membank (cnfMemBank)", Length_i = 1, ParamID_i = 4100 } );
                    _parameter_List.Add( new T_ParamDescriptor() { Name_str = "Async. Op. Mode (dev_AsyncOperation)", Length_i = 1, ParamID_i = 4102 } );
                    _parameter_List.Add( new T_ParamDescriptor() { Name_str = "Admin Level Login (dev_AdminLevelLogin)", Length_i = 63, ParamID_i = 4103 } );
                    _parameter_List.Add( new T_ParamDescriptor() { Name_str = "Out. format for the Formatted TagData Read (dev_ReadTagDataFormat)", Length_i = MAX_HILSCHER_STACK_SIZE, ParamID_i = 4104 } );
                    _parameter_List.Add( new T_ParamDescriptor() { Name_str = "Prefix for the Formatted TagData Read (dev_ReadTagDataFormat_Prefix)", Length_i = MAX_HILSCHER_STACK_SIZE, ParamID_i = 4105 } );
                    _parameter_List.Add( new T_ParamDescriptor() { Name_str = "Suffix for the Formatted TagData Read (dev_ReadTagDataFormat_Suffix)", Length_i = MAX_HILSCHER_STACK_SIZE, ParamID_i = 4106 } );
                    _parameter_List.Add( new T_ParamDescriptor() { Name_str = "Signature for the Formatted TagData Read (dev_ReadTagDataFormat_Sign)", Length_i = MAX_HILSCHER_STACK_SIZE, ParamID_i = 4107 } );
                    _parameter_List.Add( new T_ParamDescriptor() { Name_str = "Min. Num. of Reads (dev_MinNumOfReads)", Length_i = 1, ParamID_i = 4108 } );
                    _parameter_List.Add( new T_ParamDescriptor() { Name_str = "Min. Num. of No Reads (dev_MinNumOfNoReads)", Length_i = 1, ParamID_i = 4109 } );
                    _parameter_List.Add( new T_ParamDescriptor() { Name_str = "WaitTime (dev_WaitTime)", Length_i = 2, ParamID_i = 4110 } );
                    _parameter_List.Add( new T_ParamDescriptor() { Name_str = "Min. EPC Length (dev_EPCLengthMin)", Length_i = 1, ParamID_i = 4111 } );
                    _parameter_List.Add( new T_ParamDescriptor() { Name_str = "Max. EPC Length (dev_EPCLengthMax)", Length_i = 1, ParamID_i = 4112 } );
                    _parameter_List.Add( new T_ParamDescriptor() { Name_str = "EPC Filter (dev_EPCFilter)", Length_i = MAX_BYTE_PER_ROW_DISPLAY, ParamID_i = 4113 } );
                    _parameter_List.Add( new T_ParamDescriptor() { Name_str = "TID Filter (dev_TIDFilter)", Length_i = MAX_BYTE_PER_ROW_DISPLAY, ParamID_i = 4114 } );
                    _parameter_List.Add( new T_ParamDescriptor() { Name_str = "RSSI Min.Filter(dev_RSSI_Min_Filter)", Length_i = 1, ParamID_i = 4115 } );
                    _parameter_List.Add( new T_ParamDescriptor() { Name_str = "RSSI Max. Filter (dev_RSSI_Max_Filter)", Length_i = 1, ParamID_i = 4116 } );
                    _parameter_List.Add( new T_ParamDescriptor() { Name_str = "Num. of Reads ASync (cnfNoReadAsync)", Length_i = 4, ParamID_i = 4117 } );
                    // 8194 is 0x2002; this block ends at 8201 ("2009") and lists nothing between
                    // 8196 and 8201.
                    _parameter_List.Add( new T_ParamDescriptor() { Name_str = "HW-Variant (cnfHwVariant)", Length_i = 1, ParamID_i = 8194 } );
                    _parameter_List.Add( new T_ParamDescriptor() { Name_str = "SW-Version (cnfSwVer)", Length_i = 2, ParamID_i = 8195 } );
                    _parameter_List.Add( new T_ParamDescriptor() { Name_str = "Uptime (cnfUptime)", Length_i = 4, ParamID_i = 8196 } );
                    _parameter_List.Add( new T_ParamDescriptor() { Name_str = "Temperature (cnfTemp)", Length_i = 2, ParamID_i = 8201 } );
                    // 32769 is 0x8001; this block runs up to 32787 ("8013") and has no entries for
                    // 32772 or 32785.
                    _parameter_List.Add( new T_ParamDescriptor() { Name_str = "Serial number (cnfSerNum)", Length_i = 19, ParamID_i = 32769 } );
                    _parameter_List.Add( new T_ParamDescriptor() { Name_str = "Radio Standard (cnfRadioStd)", Length_i = 1, ParamID_i = 32770 } );
                    _parameter_List.Add( new T_ParamDescriptor() { Name_str = "Max. Trans. Power (cnfMaxPwr)", Length_i = 1, ParamID_i = 32771 } );
                    _parameter_List.Add( new T_ParamDescriptor() { Name_str = "Ant. Gain (cnfAntYield)", Length_i = 2, ParamID_i = 32773 } );
                    _parameter_List.Add( new T_ParamDescriptor() { Name_str = "Cable Loss (cnfCableAtt)", Length_i = 2, ParamID_i = 32774 } );
                    _parameter_List.Add( new T_ParamDescriptor() { Name_str = "Ant. Polarity (cnfAntPol)", Length_i = 2, ParamID_i = 32775 } );
                    _parameter_List.Add( new T_ParamDescriptor() { Name_str = "Ant. Radiation Angle (cnfAntAng)", Length_i = 2, ParamID_i = 32776 } );
                    _parameter_List.Add( new T_ParamDescriptor() { Name_str = "Auto. Setup Margin (cnfSetupMarg)", Length_i = 1, ParamID_i = 32777 } );
                    _parameter_List.Add( new T_ParamDescriptor() { Name_str = "Auto. Setup Distance (cnfSetupDist)", Length_i = 1, ParamID_i = 32778 } );
                    _parameter_List.Add( new T_ParamDescriptor() { Name_str = "Carrier Follow-Up-Time (cnfCarFlwUpTm)", Length_i = 2, ParamID_i = 32779 } );
                    _parameter_List.Add( new T_ParamDescriptor() { Name_str = "Key (cnfKey)", Length_i = 16, ParamID_i = 32780 } );
                    _parameter_List.Add( new T_ParamDescriptor() { Name_str = "Permitted Standard (cnfValidStd)", Length_i = 16, ParamID_i = 32781 } );
                    _parameter_List.Add( new T_ParamDescriptor() { Name_str = "HW-Version (cnfHwVer)", Length_i = 2, ParamID_i = 32782 } );
                    _parameter_List.Add( new T_ParamDescriptor() { Name_str = "Product name (cnfPrdName)", Length_i = 63, ParamID_i = 32783 } );
                    _parameter_List.Add( new T_ParamDescriptor() { Name_str = "MacAddress (net_MacAddress)", Length_i = 6, ParamID_i = 32784 } );
                    _parameter_List.Add( new T_ParamDescriptor() { Name_str = "Signature Source (cnfSignatureSource)", Length_i = 1, ParamID_i = 32786 } );
                    _parameter_List.Add( new T_ParamDescriptor() { Name_str = "EIRP based power values (dev_PowerBase)", Length_i = 1, ParamID_i = 32787 } );
                }
                catch( Exception ex )
                {
                    // The exception is logged as a warning and not rethrown, so Parameter_List
                    // still returns whatever was added before the failure.
                    T_TraceClient.TraceMessDateTime(
                        TraceEventType.Warning,
                        "BIS_V_TCPIP_DLL.Helpers.T_Constants",
                        "Param_List_Creator",
                        "",
                        "Parameter_List ex: " + ex.Message );
                }
            }
        }

        /// <summary>
        /// XORs the first min(Length, count) bytes of the array. Example: {0x02, 0x31, 0x03} with
        /// count 3 gives 0x02 ^ 0x31 = 0x33, then 0x33 ^ 0x03 = 0x30. A null array throws when
        /// Length is read.
        /// </summary>
        public static byte CalculateBCC( byte[] _input_byte_array, int count )
        {
            /// <summary>
            /// CalculateBCC - dedicated class that receives a byte array upon which the BCC character 
            /// is calculated with the use of the Exclusive OR operation
            /// count - afected bytes
            /// </summary>

            int _BCC_calc = 0;

            // For a one-element array the byte is returned even when count is 0 or negative. A
            // longer array with count of 0 or less returns 0 because the loop never runs. For
            // count of 1 or more both paths give the same result.
            if( _input_byte_array.Length == 1 )
            {
                return ( _input_byte_array[0] );
            }

            // Both bounds are checked, so a count larger than the array uses the whole array, and
            // an empty array returns 0.
            for( int i = 0; i < _input_byte_array.Length && i < count; i++ )
            {
                _BCC_calc = _BCC_calc ^ _input_byte_array[ i ];
            }

            // XOR of byte values never exceeds 255, so Convert.ToByte cannot overflow here.
            return Convert.ToByte( _BCC_calc );
        }

        /// <summary>
        /// Writes each byte as "0xHH, ", adds "|" after every 64th byte and once more at the end.
        /// The ref array is only read. A null array throws when the foreach starts.
        /// </summary>
        public static string ByteArrayToDisplayString( ref byte[] data )
        {
            /// <summary>
            /// Used for presentation of Byte Arrays
            /// It formats the output display of the commands and responses
            /// </summary>

            string result = "";
            int counter = 0;

            foreach( byte hex in data )
            {
                result += "0x";
                // Format "X" gives a single digit for values below 16; the padding keeps two
                // digits, so 0x0A appears as "0A" and not "A".
                result += hex.ToString( "X" ).PadLeft( 2, '0' );
                result += ", ";

                // True at zero-based indices 63, 127 and so on, so a "|" follows each full row of
                // 64 bytes. The literal 63 equals MAX_BYTE_PER_ROW_DISPLAY - 1, so both must
                // change together to keep rows at the constant's width.
                if( counter % MAX_BYTE_PER_ROW_DISPLAY == 63 )
                {
                    result += "|";
                }
                ++counter;
            }
            // The closing "|" is always added: an empty array yields "|", {0x0A, 0xFF} yields
            // "0x0A, 0xFF, |", and exactly 64 bytes end in ", ||".
            result += "|";

            return result;
        }

        private static int _sendDelay = 0;
        /// <summary>
        /// Takes CMD_TIMEOUT (16000) as the starting timeout; any other value, including
        /// CMD_TIMEOUT_LONG, takes effect only through the CommandTimeout setter.
        /// </summary>
        private static int _command_Timeout = T_Constants.CMD_TIMEOUT;
        /// <summary>
        /// Null means the list has not been built yet; BankParam_List_Creator tests for exactly
        /// this value.
        /// </summary>
        private static ObservableCollection<T_BankParam> _bankParam_List = null;
        /// <summary>
        /// Null until the first Parameter_List read; Param_List_Creator fills it only while it is
        /// still null.
        /// </summary>
        private static ObservableCollection<T_ParamDescriptor> _parameter_List = null;
    }
}
