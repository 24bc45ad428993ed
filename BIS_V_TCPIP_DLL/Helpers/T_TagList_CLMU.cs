using System.Collections.ObjectModel;


namespace BIS_V_TCPIP_DLL.Helpers
{
    /// <summary>
    /// The reply of GetTagTypeAndID ("U"): one entry per head, heads 1 to 4 in order, each entry
    /// laid out as
    /// <list type="bullet">
    /// <item>1 ASCII digit: the status, a <see cref="T_StatusByte_CLMU"/> value;</item>
    /// <item>1 ASCII digit: the head type, a <see cref="ENum_Head_CLMU_Type"/> value;</item>
    /// <item>2 ASCII decimal digits: the data carrier type, read as <see cref="ENum_DataCarrier_C_Type"/>,
    /// <see cref="ENum_DataCarrier_L_Type"/> or <see cref="ENum_DataCarrier_M_Type"/> as the head type says
    /// ("00" for a VU head);</item>
    /// <item>the ID bytes: <see cref="T_TagData_CLMU.UHF_ID_LENGTH"/> for a BIS VU head,
    /// <see cref="T_TagData_CLMU.CLM_ID_LENGTH"/> for any other.</item>
    /// </list>
    /// A reply that ends before an entry is complete ends the list.
    /// </summary>
    public class T_TagList_CLMU
    {
        #region --- properties ---
        public Collection<T_TagData_CLMU> Tags { get; private set; }
        #endregion --- properties ---


        #region --- constructors ---
        public T_TagList_CLMU( Collection<T_TagData_CLMU> tags )
        {
            Tags = tags;
        }

        public T_TagList_CLMU( byte[] reply )
        {
            Tags = new Collection<T_TagData_CLMU>();

            int offset = 0;
            for( int head = 1; head <= 4 && offset + 4 <= reply.Length; head++ )
            {
                int headType;
                int.TryParse( ((char)reply[offset + 1]).ToString(), out headType );
                int length = T_TagData_CLMU.EntryLength( (ENum_Head_CLMU_Type)headType );
                if( offset + length > reply.Length ) break;

                Tags.Add( T_TagData_CLMU.Parse( head, reply, offset ) );
                offset += length;
            }
        }
        #endregion --- constructors ---

    } // End definition of the class T_TagList_CLMU.
}
