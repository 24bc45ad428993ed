namespace BIS_V_TCPIP_DLL.Helpers
{
    /// <summary>
    /// The IO-Link configuration set: the bytes that IOlink_ConfigWrite sends after the command
    /// ID and that IOlink_ConfigRead returns.
    /// </summary>
    public class T_IOLinkConfig
    {
        #region --- properties ---
        private byte[] _configBytes_ba = new byte[T_SharedPoolDLL.IOLink_CONFIG_BYTES_COUNT];
        public byte[] ConfigBytes_ba
        {
            get
            {
                return _configBytes_ba;
            }
            set
            {
                _configBytes_ba = value;
            }
        }
        #endregion --- properties ---


        #region --- methods ---
        public override string ToString()
        {
            return "IO-Link configuration: " + T_SharedPoolDLL.ByteArrayToStringLineBreak( true, ConfigBytes_ba );
        }
        #endregion --- methods ---

    } // End definition of the class T_IOLinkConfig.
}
