using System;
using System.Text;


namespace BIS_V_TCPIP_DLL.Helpers
{
    /// <summary>
    /// One tag of a tag list, as GetMultipleTags, GetMultipleTagsExt and UHF_CheckSynchron read it.
    /// The extended fields (PC, XPC, RSSI and time stamp) are set by GetMultipleTagsExt only.
    /// </summary>
    public class T_TagData : ICloneable
    {
        #region --- properties ---

        /// <summary>
        /// True when the tag was read by GetMultipleTagsExt and carries the extended fields.
        /// </summary>
        public bool IsExtended { get; private set; }

        public int Head { get; private set; }

        /// <summary>
        /// The count digit of GetMultipleTags(Ext), or the status byte of UHF_CheckSynchron.
        /// </summary>
        public int Metric { get; private set; }

        /// <summary>
        /// True for an EPC, false for a TID.
        /// </summary>
        public bool IsEPC { get; private set; }

        public int IDLength { get; private set; }

        /// <summary>
        /// The ID bytes; null when the reply gave a length out of range.
        /// </summary>
        public byte[] ID_ba { get; private set; }

        public byte[] PC_ba { get; set; }
        public byte[] Xp1_ba { get; set; }
        public byte[] Xp2_ba { get; set; }
        public byte[] RSSI_ba { get; set; }
        public byte[] TimeStamp_ba { get; set; }
        #endregion --- properties ---


        #region --- constructor ---
        public T_TagData( bool isExtended, int head, int metric, bool isEPC, int idLength, byte[] id )
        {
            IsExtended = isExtended;
            Head = head;
            Metric = metric;
            IsEPC = isEPC;
            IDLength = idLength;
            ID_ba = id;
        }
        #endregion --- constructor ---


        #region --- methods ---

        /// <summary>
        /// A copy that shares no array with this tag.
        /// </summary>
        public object Clone()
        {
            return new T_TagData( IsExtended, Head, Metric, IsEPC, IDLength, CloneBytes( ID_ba ) )
            {
                PC_ba = CloneBytes( PC_ba ),
                Xp1_ba = CloneBytes( Xp1_ba ),
                Xp2_ba = CloneBytes( Xp2_ba ),
                RSSI_ba = CloneBytes( RSSI_ba ),
                TimeStamp_ba = CloneBytes( TimeStamp_ba )
            };
        }

        private static byte[] CloneBytes( byte[] bytes )
        {
            return bytes == null ? null : (byte[])bytes.Clone();
        }

        public override string ToString()
        {
            string str = "";

            str += "Head: " + Head.ToString()
                + ", Metric: " + Metric.ToString()
                + ", " + ( IsEPC ? "EPC" : "TID" ) + "(" + IDLength.ToString() + "): "
                + T_SharedPoolDLL.ByteArrayToStringLineBreak( true, ID_ba );

            if( IsExtended )
            {
                str += "| PC: " + T_SharedPoolDLL.ByteArrayToStringLineBreak( true, PC_ba )
                    + "| RSSI: " + ( RSSI_ba == null ? "" : Encoding.ASCII.GetString( RSSI_ba ) )
                    + "| TimeStamp: " + ( TimeStamp_ba == null ? "" : Encoding.ASCII.GetString( TimeStamp_ba ) );
            }

            return str;
        }
        #endregion --- methods ---

    } // End definition of the class T_TagData.
}
