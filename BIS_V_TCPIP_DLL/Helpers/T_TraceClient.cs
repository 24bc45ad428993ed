namespace BIS_V_TCPIP_DLL.Helpers
{
    using BIS_V_TCPIP_DLL.Communication;
    using BIS_V_TCPIP_DLL.Commands;
    using System.Diagnostics;
    using System.Linq;

    /// <summary>
    /// usage from the ConnMode.cs
    /// </summary>
    static class T_TraceClient
    {
        // e.g "Procedure#info"
        static void DummyTraceMessDateTime(TraceEventType eType, params string[] mess2Write)
        {
            ;
        }

        /// <summary>
        /// the exact type of the delegate will be initialized at the start of the client
        /// </summary>
        public static TraceMessDateTimeCLLB TraceMessDateTime = new TraceMessDateTimeCLLB(DummyTraceMessDateTime);

        /// <summary>
        /// Hosts replace the field above with their own callback. The no-op default makes trace
        /// calls safe before that is done.
        /// </summary>
        public delegate void TraceMessDateTimeCLLB(TraceEventType eType, params string[] mess2Write);
    }
}
