namespace BIS_V_TCPIP_DLL.Helpers
{
    // T_BankParam is used to represent tag "Bank" within dropdown controls
    public class T_BankParam
    {
        public char ParamVal_ch
        {
            get;
            private set;
        }

        public string Description_str
        {
            get;
            private set;
        }

        /// <summary>
        /// The value character and display text are fixed at construction, so list entries cannot
        /// change while bound to a control.
        /// </summary>
        public T_BankParam( char _ParamVal, string _Description )
        {
            ParamVal_ch = _ParamVal;
            Description_str = _Description;
        }
    }
}
