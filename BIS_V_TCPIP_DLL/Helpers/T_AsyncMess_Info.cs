namespace BIS_V_TCPIP_DLL.Helpers
{
    /// <summary>
    /// Definition of the class <see cref="T_AsyncMess_Info"/>.
    /// </summary>
    public class T_AsyncMess_Info
    {
        #region --- properties ---
        /// <summary>
        /// Head number the asynchronous message belongs to; it is set only through the constructor,
        /// so the object does not change after creation.
        /// </summary>
        public int HeadNumber
        {
            get;
            private set;
        }

        /// <summary>
        /// Define head type.
        /// </summary>
        public ENum_Head_CLMU_Type HeadType
        {
            get;
            private set;
        }

        #endregion

        #region --- constructors ---
        
        /// <summary>
        /// Constructor that defines the head number and head type of the object.
        /// </summary>
        /// <param name="headnum">Head number.</param>
        /// <param name="headtype">Head type.</param>
        public T_AsyncMess_Info(
            int headnum,
            ENum_Head_CLMU_Type headtype )
        {
            // Both values are taken as given, with no range check on the head number.
            HeadNumber = headnum;
            HeadType = headtype;
        }
        #endregion

    } // End definition of the class T_AsyncMess_Info.
}
