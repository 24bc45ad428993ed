/*
 * Frames outbound messages and unframes inbound ones according to the configured terminator type.
 * On send, Send appends either the LF/CR pair or a computed BCC byte, and SendArray shows the
 * frame through the controller before it passes the frame to the next output channel, subject to
 * the autoexecute flag. On receive, Receive checks and strips the terminator through
 * TerminationCheck and hands the payload to the previous input channel, unless the caller flags
 * the frame as ACK/NAK, in which case it passes through unchanged. Both directions read the shared
 * T_Configuration, and Send also reads the controller's shared pool for the current request and
 * phase.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;

namespace BIS_V_TCPIP_DLL.Communication
{
    using BIS_V_TCPIP_DLL.Commands;
    using BIS_V_TCPIP_DLL.Helpers;

    internal class T_MessageTerminatorHandler : IF_InputChannel, IF_OutputChannel
    {
        /// <summary>
        /// Must be set, with a controller and a shared pool, before Send is called; only SendArray
        /// handles a null value, by sending without display.
        /// </summary>
        private T_Configuration Config_obj;

        public T_MessageTerminatorHandler(T_Configuration tmp_cfg_obj)
        {
            Config_obj = tmp_cfg_obj;
        }

        public IF_InputChannel PreviousChannel_obj { set; get; }
        /// <summary>
        /// Outbound stage that gets the framed bytes; when it is null, sends are dropped without
        /// error.
        /// </summary>
        public IF_OutputChannel NextChannel_obj { set; get; }

        /// <summary>
        /// Check if BCC has beeen sent as expected and validate it, too,
        /// or fail with an exception.
        /// Except the case of the ACK or NAK or the STX with no BBC
        /// </summary>
        /// <param name="data_ba"></param>
        /// <returns></returns>
        public byte[] TerminationCheck(byte[] data_ba)
        {
            byte[] retBytes = null;

            // Two-byte control frames that start with ACK, NAK, EOT or STX are returned as a copy
            // with nothing stripped.
            if (data_ba != null && data_ba.Length == 2)
            {
                if (data_ba[0] == T_SharedPoolDLL.ACK
                    || data_ba[0] == T_SharedPoolDLL.NAK
                    || data_ba[0] == T_SharedPoolDLL.EOT
                    || data_ba[0] == T_SharedPoolDLL.STX)
                {
                    retBytes = new byte[2];
                    data_ba.CopyTo(retBytes, 0);
                    return retBytes;
                }
            }

            // Number of trailing terminator bytes: 2 for LFCR and 1 for BCC; any other type keeps
            // 2 until the next switch throws for it.
            Int32 transmTerminatorbCount = 2;
            switch (Config_obj.MessageTerminatorType)
            {
                case ENum_MessageTerminatorType.LFCR:
                    transmTerminatorbCount = 2;
                    break;
                case ENum_MessageTerminatorType.BCC:
                    transmTerminatorbCount = 1;
                    break;
            }

            // A frame shorter than the terminator cannot hold one; for example, an empty frame in
            // BCC mode throws here before any BCC is computed.
            if (data_ba == null || data_ba.Length < transmTerminatorbCount)
            {
                throw new InvalidOperationException();
            }

            int n = 0;
            if (data_ba != null)
            {
                n = data_ba.Length;
            }

            byte[] terminator = null;

            switch (Config_obj.MessageTerminatorType)
            {
                case ENum_MessageTerminatorType.Crc16:
                    throw new Exception("The expected terminator is set to CRC16!");
                case ENum_MessageTerminatorType.LFCR:
                    terminator = lfcr_ba;
                    break;
                case ENum_MessageTerminatorType.BCC:
                    terminator = new byte[1];
                    // The BCC is recomputed from the frame with the length reduced by the received
                    // BCC byte, so the result can be compared with the last byte.
                    terminator[0] = T_Constants.CalculateBCC(data_ba, data_ba.Length - transmTerminatorbCount);
                    break;
                default:
                    {
                        string callStack = "throw 2InvalidOperationException()";
                        T_TraceClient.TraceMessDateTime(TraceEventType.Warning,
                            "BIS_V_TCPIP_DLL.Communication.T_MessageTerminatorHandler",
                            "Receive", "", callStack);
                        throw new InvalidOperationException();
                    }
            }

            bool is_terminator_OK = true;

            // The comparison runs only when the frame is longer than the terminator plus one byte;
            // for example, in LFCR mode a 3-byte frame skips it and still loses its last two bytes
            // below.
            if (data_ba.Length > transmTerminatorbCount + 1)
            {
                if (transmTerminatorbCount == 1)
                {
                    if (data_ba[n - 1] != terminator[0])
                    {
                        is_terminator_OK = false;
                    }
                }
                else if (transmTerminatorbCount == 2)
                {
                    if (data_ba[n - 2] != terminator[0]
                    || data_ba[n - 1] != terminator[1])
                    {
                        is_terminator_OK = false;
                    }
                }
            }

            if (!is_terminator_OK)
            {
                // Lists the received terminator bytes and then the expected ones in two-digit hex;
                // for example, BCC received 0x41 against a computed 0x3F gives "|unavailable
                // terminator: 0x41, , expected: 0x3F, ".
                string mess = "|unavailable terminator: ";

                byte bt = 0;
                if (transmTerminatorbCount == 2)
                {
                    mess += "0x";
                    bt = data_ba[n - 2];
                    mess += bt.ToString("X", CultureInfo.InvariantCulture).PadLeft(2, '0');
                    mess += ", ";
                }

                mess += "0x";
                bt = data_ba[n - 1];
                mess += bt.ToString("X", CultureInfo.InvariantCulture).PadLeft(2, '0');
                mess += ", ";

                mess += ", expected: ";
                mess += "0x";

                bt = terminator[0];
                mess += bt.ToString("X", CultureInfo.InvariantCulture).PadLeft(2, '0');
                mess += ", ";

                if (terminator.Length == 2)
                {
                    mess += "0x";
                    bt = terminator[1];
                    mess += bt.ToString("X", CultureInfo.InvariantCulture).PadLeft(2, '0');
                    mess += ", ";
                }

                throw new InvalidOperationException(mess);
            }

            // The payload is a copy without the terminator; for example, a 5-byte LFCR frame
            // ending 0x0A 0x0D yields its first 3 bytes.
            retBytes = new byte[n-transmTerminatorbCount];
            Array.Copy(data_ba, retBytes, n-transmTerminatorbCount);

            return retBytes;
        }

        /// <summary>
        /// The snd and data is possibly changed object_
        /// </summary>
        /// <param name="data_ba"></param>
        public STR_RecBufferState Receive(byte[] data_ba, bool is_ACK_NAK = false)
        {
            T_TraceClient.TraceMessDateTime(TraceEventType.Start, "BIS_V_TCPIP_DLL.Communication.T_MessageTerminatorHandler", "Receive", "");

            // Always returned as a default value; whatever the previous stage returns is not
            // passed back.
            STR_RecBufferState response = new STR_RecBufferState();

            if (PreviousChannel_obj != null)
            {
                // Frames the caller marks as ACK/NAK skip the terminator check and are passed on
                // as they came, with the flag reset to false.
                if (is_ACK_NAK)
                {
                    PreviousChannel_obj.Receive(data_ba, false);
                }
                else 
                {
                    // An exception for a missing or wrong terminator propagates to the caller, and
                    // the stop trace below is then not written.
                    var recBuf = TerminationCheck(data_ba);
                    PreviousChannel_obj.Receive(recBuf, false);
                }


            }
            else
            {
                T_TraceClient.TraceMessDateTime(TraceEventType.Warning,
                    "BIS_V_TCPIP_DLL.Communication.T_MessageTerminatorHandler",
                    "Receive", "", "PreviousChannel == null");
            }

            T_TraceClient.TraceMessDateTime(TraceEventType.Stop, "BIS_V_TCPIP_DLL.Communication.T_MessageTerminatorHandler", "Receive", "");

            return response;
        }

        /// <summary>
        /// a few commands e.g For VL send only.
        /// </summary>
        /// <param name="data"></param>
        public void SendArray(byte[] data)
        {
            if (NextChannel_obj == null)
            {
                return;
            }

            // Without a configuration, the frame is sent directly, with no display and no
            // autoexecute check.
            if (Config_obj == null) 
            {
                NextChannel_obj.Send(data);
                return;
            }

            // The controller is shown every frame first; when DoAutoexecute is false, the frame is
            // only displayed and never reaches the next stage.
            Config_obj.CurrController_obj.DisplayCommandByteArray(data);
            if (Config_obj.DoAutoexecute)
            {
                NextChannel_obj.Send(data);
            }

        }

        public void Send(byte[] data)
        {
            byte[] termVal = null;

            T_TraceClient.TraceMessDateTime(TraceEventType.Start,
                "BIS_V_TCPIP_DLL.Communication.T_MessageTerminatorHandler",
                "Send", "");

            // Returns without writing the stop trace when there is no output stage.
            if (NextChannel_obj == null)
            {
                return;
            }

            // for UnivTagWrite the data frams may exceed 256 (length)
            // if so we have a problem
            if (Config_obj.CurrController_obj.SharedPool_obj.CurrentRequestTypeName == ENum_IMPL_FUNCTIONS.UnivTagWrite
                && Config_obj.CurrController_obj.SharedPool_obj.CommandingPhase == 2) 
            { 
                T_TraceClient.TraceMessDateTime(TraceEventType.Information,
                    "BIS_V_TCPIP_DLL.Communication.T_MessageTerminatorHandler",
                    "Send", "", "Skipped termination!");
                // In phase 2 of a universal tag write, the bytes go out exactly as given, with no
                // terminator appended.
                SendArray(data);
                T_TraceClient.TraceMessDateTime(TraceEventType.Stop,
                    "BIS_V_TCPIP_DLL.Communication.T_MessageTerminatorHandler",
                    "Send", "");
                return;
            }    


            /* add 02 ONLY if last send was 02 AND A BCC-Protocol is setup 
             * FOR CALL02WITHOUT AN ANSWER
             * THIS IS THE ONLY TWO BYTE COMMAND THAT DOES NOT SWITCH TO asynchronous ttansmitting
            */
            if (data.Length == 1 && data[0] == T_SharedPoolDLL.STX)
            {
                // A lone STX byte goes out with no terminator or BCC added.
                SendArray(data);
                T_TraceClient.TraceMessDateTime(TraceEventType.Stop,
                    "BIS_V_TCPIP_DLL.Communication.T_MessageTerminatorHandler",
                    "Send", "");
                return;
            }

            // LFCR and BCC choose the terminator bytes and then jump to the shared append step
            // under the Crc16 label; unlisted types throw.
            switch (Config_obj.MessageTerminatorType)
            {
                case ENum_MessageTerminatorType.LFCR:
                    termVal = lfcr_ba;
                    goto case ENum_MessageTerminatorType.Crc16;
                case ENum_MessageTerminatorType.BCC:
                    termVal = new byte[1];
                    // The BCC covers the whole unframed message, which matches TerminationCheck
                    // passing the received length minus the BCC byte.
                    termVal[0] = T_Constants.CalculateBCC(data, data.Length);
                    goto case ENum_MessageTerminatorType.Crc16;
                case ENum_MessageTerminatorType.Crc16:
                    // Builds the framed copy; for example, data 0x41 0x42 in LFCR mode becomes
                    // 0x41 0x42 0x0A 0x0D.
                    byte[] msg1 = new byte[data.Length + termVal.Length];
                    Array.Copy(data, msg1, data.Length);
                    Array.Copy(termVal, 0, msg1, data.Length, termVal.Length);

                    SendArray(msg1);

                    T_TraceClient.TraceMessDateTime(TraceEventType.Stop,
                        "BIS_V_TCPIP_DLL.Communication.T_MessageTerminatorHandler",
                        "Send", "");
                    break;  
                default:
                    throw new InvalidOperationException();
            }
   
        }

        /// <summary>
        /// LF then CR, bytes 0x0A 0x0D; the array is static and shared by every handler, so its
        /// contents must not be changed.
        /// </summary>
        static readonly byte[] lfcr_ba = new byte[] { Convert.ToByte('\n'), Convert.ToByte('\r') };
    }
}
