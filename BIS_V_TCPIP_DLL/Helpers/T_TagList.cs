using System.Collections.ObjectModel;


namespace BIS_V_TCPIP_DLL.Helpers
{
    /// <summary>
    /// The tags that GetMultipleTags, GetMultipleTagsExt and UHF_CheckSynchron return, with the
    /// count, ID length and ID type ("EPC" or "TID") of the last reply.
    /// </summary>
    public class T_TagList
    {
        #region --- properties ---
        public Collection<T_TagData> Tags { get; private set; }

        public int NumberOfTags { get; private set; }

        public int IDLength { get; private set; }

        public string IDType { get; private set; }
        #endregion --- properties ---


        #region --- constructor ---
        public T_TagList( Collection<T_TagData> tags, int numberOfTags, int idLength, string idType )
        {
            Tags = tags;
            NumberOfTags = numberOfTags;
            IDLength = idLength;
            IDType = idType;
        }
        #endregion --- constructor ---

    } // End definition of the class T_TagList.
}
