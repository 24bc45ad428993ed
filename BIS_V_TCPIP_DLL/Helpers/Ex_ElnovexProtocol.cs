using System;
using System.Runtime.Serialization;
using System.Security.Permissions;


namespace BIS_V_TCPIP_DLL.Helpers
{
    /// <summary>
    /// Define a user-defined exception class for errors that occurr within the E-PPL protocol.
    /// </summary>
    [Serializable]
    public class Ex_ElnovexProtocol : Exception
    {
        /// <summary>
        /// Indicate a neg. acknowledge error.
        /// </summary>
        private bool _isNAK = false;


        /// <summary>
        /// Read-only property. Indicate a neg. acknowledge error.
        /// </summary>
        public bool IsNAK
        {
            get
            {
                return _isNAK;
            }
        }


        /// <summary>
        /// Constructor that supports exceptions within the base E-PPL protocol.
        /// </summary>
        /// <param name="isnak">Indicate a neg. acknowledge error.</param>
        /// <param name="errorCode">E-PPL error code</param>
        public Ex_ElnovexProtocol(
            bool isnak, 
            byte errorCode )
        {
            // The byte is stored as its character code, so an error byte of 0x31 becomes the char
            // '1' passed to GetErrMess_007.
            ErrorCode = (char)errorCode;
            _isNAK = isnak;
        }



        /// <summary>
        /// Define the E-PPL error code.
        /// </summary>
        public char ErrorCode
        {
            get;
            set;
        }


        /// <summary>
        /// Define the Exception message property.
        /// </summary>
        public override string Message
        {
            get
            {
                string str = "";

                // The "NAK: " prefix is added only when the device sent a negative acknowledge;
                // otherwise the text is the bare error message.
                if( _isNAK )
                {
                    str += "NAK: ";
                }

                str += T_SharedPoolDLL.GetErrMess_007( ErrorCode );

                return str;
            }
        }


        /// <summary>
        /// Set up the system-supplied message information.
        /// </summary>
        /// <param name="info">SerializationInfo containing the data needed to serialize the target object. </param>
        /// <param name="context">StreamingContext describing the source of the serialized stream and the StreamingContext context. </param>
        [SecurityPermission(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.SerializationFormatter)]
        public override void GetObjectData(
            SerializationInfo info, 
            StreamingContext context )
        {
            // The error code is stored under the full type name as key, so a derived type writes
            // it under its own name.
            info.AddValue( GetType().FullName, ErrorCode) ;

            // The base data is added after the error code; the base call is needed so Exception
            // state such as the stack trace is serialized too.
            base.GetObjectData( info, context );
        }
    }
}
