/*
 * Per-connection settings shared by the channel stages: terminator type, TID and user-data
 * lengths, the owning controller, and an autoexecute flag whose reads and writes are each
 * serialised by a lock.
 */
namespace BIS_V_TCPIP_DLL.Communication
{
    using System;

    internal sealed class T_Configuration
    {
        private object lockDoAutoexecute = new object();

        /// <summary>
        /// Defaults to true; SendArray in the terminator handler forwards frames to the next stage
        /// only while this is true.
        /// </summary>
        private bool _doAutoexecute = true;

        public ENum_MessageTerminatorType MessageTerminatorType { get; set; }

        public Int32 UserDataLength { get; set; }

        public Int32 TidLength { get; set; }

        public Boolean DoAutoexecute
        {
            get
            {
                lock (lockDoAutoexecute)
                {
                    return _doAutoexecute;
                }
            }

            set
            {
                lock (lockDoAutoexecute)
                {
                    _doAutoexecute = value;
                }
            }
        }

        public T_Controller CurrController_obj { set; get; }

        public T_Configuration(T_Controller ctrl_obj)
        {
            CurrController_obj = ctrl_obj;
        }
    }
}
