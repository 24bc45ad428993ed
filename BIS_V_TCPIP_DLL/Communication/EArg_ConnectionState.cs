/*
 * Event arguments that carry one connection state; the private parameterless constructor means
 * every instance must be built with a state value.
 */
namespace BIS_V_TCPIP_DLL.Communication
{
    using BIS_V_TCPIP_DLL.Communication;
    using BIS_V_TCPIP_DLL.Helpers;
    using System;

    public class EArg_ConnectionState : EventArgs
    {
        public BIS_V_TCPIP_DLL.Communication.ENum_ConnectionState Current_Connection { set; get; }
        private EArg_ConnectionState()
        { ; }

        public EArg_ConnectionState(BIS_V_TCPIP_DLL.Communication.ENum_ConnectionState status)
        {
            Current_Connection = status;
        }
    }
}
