/*
 * Completion arguments that pair an optional error with a response object; cancellation is always
 * false and no user state is kept.
 */
namespace BIS_V_TCPIP_DLL.Communication
{
    using System;



    internal class EArg_SendCompleted : System.ComponentModel.AsyncCompletedEventArgs, System.ICloneable
    {
        private object response;

       public EArg_SendCompleted(Exception error, object response) : base(error, false, null) {
            this.response = response;
        }

        public object Response
        {
            get
            {
                // Throws, wrapping Error, when the operation failed, so callers should check Error
                // before reading Response.
                this.RaiseExceptionIfNecessary();
                return (response);
            }
        }
        public object Clone()
        {
            return MemberwiseClone();
        }
    }

}
