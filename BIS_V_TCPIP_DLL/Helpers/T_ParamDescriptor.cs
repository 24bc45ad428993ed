using System;


namespace BIS_V_TCPIP_DLL.Helpers
{
    // T_ParamDescriptor is used to represent parameter within dropdown controls
    // It defines parameter Name, the length and the parameter identifier
    public class T_ParamDescriptor
    {
        public const int MAX_LENGTH = 255;

        public string Name_str
        {
            get;
            set;
        }

        // Byte array that contains parameter value
        private byte[] _value_b = new Byte[1];
        private int _length_i = 0;
        public int Length_i
        {
            get
            {
                return _length_i;
            }
            set
            {
                // Values above MAX_LENGTH are clamped to 255, so 1024 becomes 255.
                _length_i = value;
                if (_length_i > MAX_LENGTH)
                {
                    // Applies to parameter cnfPrefixChar 
                    _length_i = MAX_LENGTH;
                }

                // Setting the length reallocates a zeroed value buffer through Value_b, which also
                // refreshes Value_str; zero or a negative length leaves the value null.
                if (_length_i > 0)
                {
                    Value_b = new byte[_length_i];
                }
                else
                {
                    Value_b = null;
                }
            }
        }

        private uint _paramID_i = 0;
        public uint ParamID_i
        {
            get
            {
                return _paramID_i;
            }
            set
            {
                _paramID_i = value;
                // The display ID is four upper-case hex digits, for example 4097 becomes "1001"
                // and 32769 becomes "8001".
                ParamID_str = _paramID_i.ToString("X4");
            }
        }

        public string ParamID_str
        {
            get;
            set;
        }

        public byte[] Value_b
        {
            get
            {
                return _value_b;
            }
            set
            {
                _value_b = value;
                // Value_str is set only through this setter, so changing bytes inside the array in
                // place leaves the display string stale.
                Value_str = T_SharedPoolDLL.ByteArrayToString(_value_b);
            }
        }

        public string Value_str
        {
            get;
            set;
        }


        #region --- constructors ---

        /// <summary>
        /// Empty constructor.
        /// </summary>
        public T_ParamDescriptor()
        { }
        #endregion

    } // End definition of the class T_ParamDescriptor.
}
