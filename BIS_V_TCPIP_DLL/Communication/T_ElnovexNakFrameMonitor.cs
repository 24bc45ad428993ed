namespace BIS_V_TCPIP_DLL.Communication
{
    using BIS_V_TCPIP_DLL.Commands;
    using BIS_V_TCPIP_DLL.Helpers;
    using System;
    using System.Diagnostics;

    /// <summary>
    /// Inbound stage that turns a short NAK status frame into an Ex_ElnovexProtocol before it
    /// reaches the next stage.
    /// </summary>
    internal class T_ElnovexNakFrameMonitor : IF_InputChannel
    {
        T_Configuration Config;

        private Commands.ENum_IMPL_FUNCTIONS CurrentRequestTypeName = BIS_V_TCPIP_DLL.Commands.ENum_IMPL_FUNCTIONS._Nothing;

        public T_ElnovexNakFrameMonitor(BIS_V_TCPIP_DLL.Commands.ENum_IMPL_FUNCTIONS req_typname, T_Configuration cfg)
        {
            CurrentRequestTypeName = req_typname;
            Config = cfg;
        }

        public IF_InputChannel PreviousChannel_obj { set; get; }

        public STR_RecBufferState Receive(byte[] data, bool is_ACK_NAK = false)
        {
            T_TraceClient.TraceMessDateTime(TraceEventType.Start, 
                    "BIS_V_TCPIP_DLL.Communication.T_ElnovexNakFrameMonitor", "Receive", "");

            STR_RecBufferState response = new STR_RecBufferState();

            string err_mesg = "";

            // The caller's flag is ignored. NAK_Processor decides it anew from the data.
            is_ACK_NAK = false;

            if (data == null)
            {
                err_mesg = "buffer null!";
                throw new Exception(err_mesg);
            }

            // Frames longer than this are taken as data and passed on unchecked. ReadParameter
            // allows one extra status byte.
            int stat_len = 2;

            if (CurrentRequestTypeName == Commands.ENum_IMPL_FUNCTIONS.ReadParameter)
            {
                stat_len = 3;
            }

            // check for NAK in 00 for the END of SERIAL COMMAND
            if (NAK_Processor(ref err_mesg, ref data, ref is_ACK_NAK, stat_len))
            {
                // Reached only for a NAK whose status byte is not one of the allowed ones. data[1]
                // is the status char.
                throw new Ex_ElnovexProtocol(true, data[1]);
            }

            if (PreviousChannel_obj != null)
            {
                response = PreviousChannel_obj.Receive(data, is_ACK_NAK);
            }
            else
            {
                T_TraceClient.TraceMessDateTime(TraceEventType.Warning,
                    "BIS_V_TCPIP_DLL.Communication.T_ElnovexNakFrameMonitor", "Receive", "", "PreviousChannel == null");
            }

            T_TraceClient.TraceMessDateTime(TraceEventType.Stop, 
                    "BIS_V_TCPIP_DLL.Communication.T_ElnovexNakFrameMonitor", "Receive", "");

            return response;
        }

        /// <summary>
        /// At some occasions NAK  can be expected - in this case no more exception is to be thrown.
        /// This is the task of the functions to get aware off.
        /// GetMultipleTags(guarantee_reading -> false) and Residing() set the flag.
        /// The flag will be evaluated in this function.
        /// ONLY IF THE ERROR-STATE = 1 or is A NAK MESSAGE
        /// AND THE CONFIG FLAG IS SET THIS FUNC RETURNS FALSE WIT NO EXCEPTION IN THE EVENT ARGS
        /// The caller receive an AsyncResponseReceived info but NO RESULT OF THE REQWEST SENDING
        /// available. '
        /// We can set this flag if the command does not provide "Hessages meanimg NOTHIDN FOUND" 
        /// returning true means the gateway processing must stop.
        /// </summary>
        /// <param name="mess"></param>
        /// <param name="data"></param>
        /// <returns></returns>
        private bool NAK_Processor(ref string mess, ref byte[] data, ref bool isacknak, int stat_len)
        {
            bool retVal = false;
            isacknak = false;

            // The Univ tag commands skip NAK evaluation and are always marked ACK/NAK, so the
            // terminator stage downstream will not check a terminator on them.
            if (CurrentRequestTypeName == ENum_IMPL_FUNCTIONS.UnivTagListGet
           || CurrentRequestTypeName == ENum_IMPL_FUNCTIONS.UnivTagRead
           || CurrentRequestTypeName == ENum_IMPL_FUNCTIONS.UnivTagWrite)
            {
                isacknak = true;
                return false;
            }

            // A one-byte frame has no status byte and is passed on unchecked too.
            if (data.Length > stat_len || data.Length < 2)
            {
                return false;
            }

            char ch1 = (char)data[0];
            char ch2 = (char)data[1];

            if (ch1 == (char)T_SharedPoolDLL.NAK)
            {
                // For ReadUserData with BCC, a doubled NAK byte is treated as plain data and not
                // reported.
                if (CurrentRequestTypeName == ENum_IMPL_FUNCTIONS.ReadUserData
                  && Config.MessageTerminatorType == ENum_MessageTerminatorType.BCC
            && ch2 == ch1)
                {
                    mess = "";
                    isacknak = false;
                    return false;
                }

                // A NAK with status '1' for a multi-tag read, or status '0' for any request, is
                // reported but not raised.
                if ((CurrentRequestTypeName == ENum_IMPL_FUNCTIONS.GetMultipleTags
            || CurrentRequestTypeName == ENum_IMPL_FUNCTIONS.GetMultipleTagsExt)
                    && ch2 == '1') // NAK
                {
                    mess = "get NAK - status: (\"";
                    isacknak = true;
                    retVal = false;
                }
                else if (ch2 == '0')
                {
                    mess = "get NAK - status: (\"";
                    isacknak = true;
                    retVal = false;
                }
                else
                {
                    mess = "get NAK - status: (\"";
                    isacknak = true;
                    retVal = true;
                }
            }
            else if (ch1 == (char)T_SharedPoolDLL.ACK)
            {
                mess = "get ACK - status: (\"";
                retVal = false;
            }
            else
            {
                return false;
            }

            mess += ch2.ToString();


            mess += "\") - ";

            mess += T_SharedPoolDLL.GetErrMess_007(ch2);


            if (!retVal)
            {
                T_TraceClient.TraceMessDateTime(TraceEventType.Information, "BIS_V_TCPIP_DLL.Communication.T_ElnovexNakFrameMonitor", "NAK_Processor", "", mess);
            }
            else
            {
                T_TraceClient.TraceMessDateTime(TraceEventType.Warning, "BIS_V_TCPIP_DLL.Communication.T_ElnovexNakFrameMonitor",  "NAK_Processor", "", mess);

            }

            return retVal;
        }
    }
}
