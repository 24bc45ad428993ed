using System;
using System.Text;


namespace BIS_V_TCPIP_DLL.Helpers
{
    /// <summary>
    /// One head's entry of the GetTagTypeAndID ("U") reply. The layout of an entry is given in
    /// <see cref="T_TagList_CLMU"/>.
    /// </summary>
    public class T_TagData_CLMU
    {
        #region --- fields ---

        /// <summary>
        /// ID bytes of a BIS VU head's entry; the ID of a C, L or M head has
        /// <see cref="CLM_ID_LENGTH"/> bytes. Static: GetTagTypeAndID sets it before each request.
        /// </summary>
        public static int UHF_ID_LENGTH = 8;

        public const int CLM_ID_LENGTH = 8;
        #endregion --- fields ---


        #region --- properties ---

        /// <summary>
        /// Head number, 1 to 4, from the entry's place in the reply.
        /// </summary>
        public int HeadNumber { get; private set; }

        public T_StatusByte_CLMU Status { get; private set; }

        public ENum_Head_CLMU_Type HeadType { get; private set; }

        /// <summary>
        /// The data carrier type of a BIS C head; Unknown for other heads.
        /// </summary>
        public ENum_DataCarrier_C_Type DataCarrier_C_Type { get; private set; }

        /// <summary>
        /// The data carrier type of a BIS L (VL) head; Unknown for other heads.
        /// </summary>
        public ENum_DataCarrier_L_Type DataCarrier_L_Type { get; private set; }

        /// <summary>
        /// The data carrier type of a BIS M (VM) head; Unknown for other heads.
        /// </summary>
        public ENum_DataCarrier_M_Type DataCarrier_M_Type { get; private set; }

        public byte[] ID_ba { get; private set; }
        #endregion --- properties ---


        #region --- methods ---

        /// <summary>
        /// The number of bytes one entry of the given head type takes in the reply.
        /// </summary>
        internal static int EntryLength( ENum_Head_CLMU_Type headType )
        {
            return 4 + ( headType == ENum_Head_CLMU_Type.BIS_VU ? UHF_ID_LENGTH : CLM_ID_LENGTH );
        }

        /// <summary>
        /// Parses one entry that starts at offset in the reply.
        /// </summary>
        internal static T_TagData_CLMU Parse( int headNumber, byte[] reply, int offset )
        {
            int status, headType, dcType;
            int.TryParse( Encoding.ASCII.GetString( reply, offset, 1 ), out status );
            int.TryParse( Encoding.ASCII.GetString( reply, offset + 1, 1 ), out headType );
            int.TryParse( Encoding.ASCII.GetString( reply, offset + 2, 2 ), out dcType );

            T_TagData_CLMU tag = new T_TagData_CLMU();
            tag.HeadNumber = headNumber;
            tag.Status = (T_StatusByte_CLMU)status;
            tag.HeadType = (ENum_Head_CLMU_Type)headType;

            switch( tag.HeadType )
            {
                case ENum_Head_CLMU_Type.BIS_C: tag.DataCarrier_C_Type = (ENum_DataCarrier_C_Type)dcType; break;
                case ENum_Head_CLMU_Type.BIS_VL: tag.DataCarrier_L_Type = (ENum_DataCarrier_L_Type)dcType; break;
                case ENum_Head_CLMU_Type.BIS_VM: tag.DataCarrier_M_Type = (ENum_DataCarrier_M_Type)dcType; break;
            }

            tag.ID_ba = new byte[EntryLength( tag.HeadType ) - 4];
            Array.Copy( reply, offset + 4, tag.ID_ba, 0, tag.ID_ba.Length );

            return tag;
        }

        public override string ToString()
        {
            return "Head: " + HeadNumber.ToString()
                + ", Status: " + Status.ToString()
                + ", Type: " + HeadType.ToString()
                + ", ID: " + T_SharedPoolDLL.ByteArrayToStringLineBreak( true, ID_ba );
        }
        #endregion --- methods ---

    } // End definition of the class T_TagData_CLMU.
}
