using System;
using System.Text;


namespace BIS_V_TCPIP_DLL.Helpers
{
    /// <summary>
    /// Definition of the class <see cref="T_RSSI_Parameters"/>.
    /// </summary>
    public class T_RSSI_Parameters
    {
        #region --- properties ---

        /// <summary>
        /// Layout of the 7 ASCII bytes: index 0 holds the head digit, 1 to 3 the L value and 4 to 6
        /// the Q value, each as decimal text.
        /// </summary>
        private byte[] _paramBytes_ba = new Byte[7];
        public byte[] ParamBytes_ba
        {
            get
            {
                return _paramBytes_ba;
            }
            set
            {
                // Object.Equals compares references here, so only the same array instance is
                // skipped; an equal copy is parsed again.
                if( Equals( _paramBytes_ba, value ) ) return;

                _paramBytes_ba = value;

                // A null array is stored but leaves the old head, L and Q values in place.
                if( _paramBytes_ba != null )
                {
                    uint val = 0;
                    // When parsing fails, TryParse sets val to 0, so a non-digit field reads as 0
                    // and throws no exception. The array must hold at least 7 bytes.
                    uint.TryParse( Encoding.ASCII.GetString( _paramBytes_ba, 0, 1 ), out val );
                    _headNumber = val;
                    uint.TryParse( Encoding.ASCII.GetString( _paramBytes_ba, 1, 3 ), out val );
                    _lValue = val;
                    uint.TryParse( Encoding.ASCII.GetString( _paramBytes_ba, 4, 3 ), out val );
                    _qValue = val;
                }
            } // end setter
        }

        // Internal fields corresponding to head number and Q and L values
        private uint _headNumber = 0;
        private uint _lValue = 0;
        private uint _qValue = 0;

        /// <summary>
        /// Head number property.
        /// </summary>
        public uint HeadNumber
        {
            get
            {
                return _headNumber;
            }
            set
            {
                _headNumber = value;

                // copy the value to the byte array
                //The leading zeros are not taken into account!
                string str = _headNumber.ToString( "d1" );
                // Only the first character is copied, so a head number of 10 or more writes just
                // its leading digit, for example 12 writes '1'.
                Array.Copy( Encoding.ASCII.GetBytes( str ), 0, _paramBytes_ba, 0, 1 );
            }
        }

        /// <summary>
        /// Define L value.
        /// </summary>
        public uint LValue
        {
            get
            {
                return _lValue;
            }
            set
            {
                _lValue = value;

                // The value is zero-padded to three digits, so 7 becomes "007"; only the first
                // three characters are copied, so 1234 writes "123".
                string str = _lValue.ToString( "d3" );
                Array.Copy( Encoding.ASCII.GetBytes( str ), 0, _paramBytes_ba, 1, 3 );
            }
        }

        /// <summary>
        /// Define Q value.
        /// </summary>
        public uint QValue
        {
            get
            {
                return _qValue;
            }
            set
            {
                _qValue = value;

                // Same three-digit encoding as the L value, written to bytes 4 to 6.
                string str = _qValue.ToString( "d3" );
                Array.Copy( Encoding.ASCII.GetBytes( str ), 0, _paramBytes_ba, 4, 3 );
            }
        }
        #endregion --- properties ---


        #region --- methods ---

        /// <summary>
        /// Override of ToString method in order to show the parameter bytes and the head number, L and Q values.
        /// </summary>
        public override string ToString()
        {
            string str = "";

            str += "Head parameters: "
                + T_SharedPoolDLL.ByteArrayToStringLineBreak( true, ParamBytes_ba )
                + "| HeadNumber: " + HeadNumber.ToString()
                + ", LValue: " + LValue.ToString()
                + ", QValue: " + QValue.ToString() + "";

            return str;
        }
        #endregion --- methods ---

    } // End definition of the class T_RSSI_Parameters.
}
