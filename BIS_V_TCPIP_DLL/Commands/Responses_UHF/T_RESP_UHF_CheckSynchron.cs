/*
 * Parses a UHF read reply in one pass into a collection of T_TagData. The header carries a read
 * number, a four-byte data length whose value is not kept, a head number, an ID type 'E' or 'T', a
 * three-digit ASCII tag count and a two-character record length. After the header, each tag record
 * is read at that record length, and its ID bytes are cut from the record's end. ResponseInstance
 * copies completion, counts and ID settings from a previous instance, and ToString concatenates
 * every tag's text.
 */
using System;
using System.IO;
using System.Collections.ObjectModel;
using BIS_V_TCPIP_DLL.Helpers;

namespace BIS_V_TCPIP_DLL.Commands.Responses_UHF
{
    class T_RESP_UHF_CheckSynchron : IF_Response
    {
        private bool _protocolDone;
        private bool _isAck;
        private string _iDType = "";

        /// <summary>
        /// Set once per ReadBytes call and stamped into every T_TagData that the call builds.
        /// </summary>
        private int HeadNumber;
        /// <summary>
        /// Keeps its previous value when the type character is neither 'E' nor 'T'.
        /// </summary>
        private bool IsEPC;

        private int _numberOfTags;

        private object _responseInstance;

        public bool ProtocolDone
        {
            get { return _protocolDone; }
            private set { _protocolDone = value; }
        }

        public bool IsAck
        {
            get { return _isAck; }
            private set { _isAck = value; }
        }

        public char Statusnumber
        { get; private set; }

        public string Status_str
        { get; private set; }

        public int NumberOfTags
        {
            get { return _numberOfTags; }
            private set
            {
                _numberOfTags = value;
            }
        }

        public int RecordLength { get; set; }
        public int IDLength { get; set; }
        public string IDType
        {
            get { return _iDType; }
            private set { _iDType = value; }
        }
        public Collection<T_TagData> Tags { get; private set; }

        /// <summary>
        /// Speichert responseInstance und übernimmt daraus ProtocolDone,
        /// NumberOfTags, RecordLength, IDLength und IDType.
        /// </summary>
        public object ResponseInstance
        {
            get
            {
                return _responseInstance;
            }
            set
            {
                _responseInstance = value;

                if (_responseInstance != null)
                {
                    // Only a T_RESP_UHF_CheckSynchron may be assigned; any other type makes this
                    // cast throw InvalidCastException.
                    T_RESP_UHF_CheckSynchron response = (T_RESP_UHF_CheckSynchron)_responseInstance;

                    if (response != null)
                    {
                        // Tags is not copied, so a new instance has no tag collection until its
                        // own ReadBytes call runs.
                        ProtocolDone = response.ProtocolDone;

                        NumberOfTags = response.NumberOfTags;
                        RecordLength = response.RecordLength;
                        IDLength = response.IDLength;
                        IDType = response.IDType;
                    }
                }
            }
        }

        public void ReadBytes(Stream stream)
        {
            string s;
            int numberOfTags = 0;
            byte[] rByteArray;

            // Lesenummer
            stream.ReadByte();

            // The four bytes are converted but the integer is discarded, so the stated length does
            // not bound the reads that follow.
            rByteArray = T_SharedPoolDLL.ReadBytesFromStream(stream, 4);
            // Datenlänge
            T_SharedPoolDLL.ConvertToInteger(rByteArray);

            // Kopf-Nummer
            rByteArray = new byte[1];
            // The first head-number byte is read and dropped. Only the second byte, an ASCII
            // digit, is converted, and Convert.ToInt32 throws FormatException if it is not
            // numeric.
            stream.Read(rByteArray, 0, rByteArray.Length);
            rByteArray = new byte[1];
            stream.Read(rByteArray, 0, rByteArray.Length);
            s = System.Text.Encoding.ASCII.GetString(rByteArray);
            this.HeadNumber = Convert.ToInt32(s);

            // Auslesetyp (E oder T)
            rByteArray = new byte[1];
            stream.Read(rByteArray, 0, rByteArray.Length);
            s = System.Text.Encoding.ASCII.GetString(rByteArray);
            this.IDType = s;
            switch (s)
            {
                case "E":
                    this.IsEPC = true;
                    break;
                case "T":
                    this.IsEPC = false;
                    break;
            }

            // Zeichenanzahl
            rByteArray = new byte[3];
            stream.Read(rByteArray, 0, rByteArray.Length);
            s = System.Text.Encoding.ASCII.GetString(rByteArray);
            // Three ASCII digits; for example, "003" makes the loop below read exactly 3 records,
            // and a non-numeric field throws FormatException.
            numberOfTags = Convert.ToInt32(s);

            // RecordLength
            rByteArray = new byte[2];
            stream.Read(rByteArray, 0, rByteArray.Length);
            s = System.Text.Encoding.ASCII.GetString(rByteArray);
            // Only "12" and "64" are recognized; any other text sets RecordLength to 0, and every
            // record is then read with zero data bytes.
            switch (s)
            {
                case "12":
                    this.RecordLength = 12;
                    break;
                case "64":
                    this.RecordLength = 64;
                    break;
                default:
                    this.RecordLength = 0;
                    break;
            }

            this.Tags = new Collection<T_TagData>();

            for (int lap = 0; lap < numberOfTags; lap++)
            {
                T_TagData tag = ReadTagData(stream);
                Tags.Add(tag);
            }

            // Equals the header count, because the loop adds one tag per record read.
            this.NumberOfTags = Tags.Count;
        }

        private T_TagData ReadTagData(Stream stream)
        {
            int tagStatus; // int aus 1 Byte
            byte[] tagBytes = null;
            int tagIdByteLength = 0;
            byte[] tagIDByteArray = null; // Byte-Array mit nur den gültigen Tag-Bytes

            byte[] returnBytes = new byte[1];
            // Each record is one status byte, one start block index byte that is read and
            // discarded, and then RecordLength data bytes.
            stream.Read(returnBytes, 0, returnBytes.Length);
            tagStatus = returnBytes[0];

            returnBytes = new byte[1];
            stream.Read(returnBytes, 0, returnBytes.Length);
            // StartblockIndex

            tagBytes = T_SharedPoolDLL.ReadBytesFromStream(stream, this.RecordLength);

            // The first two characters of the record give the ID length in ASCII. For example, a
            // 12-byte record starting "08" gives 8, while "00" falls back to the full
            // RecordLength. Records of two bytes or fewer keep length 0.
            if (tagBytes.Length > 2)
            {
                int.TryParse(System.Text.Encoding.ASCII.GetString(tagBytes, 0, 2), out tagIdByteLength);
                if (tagIdByteLength == 0)
                {
                    tagIdByteLength = RecordLength;  // For Java Standardtags
                }
            }

            // Overwritten per record, so after ReadBytes it holds only the last tag's ID length.
            IDLength = tagIdByteLength;

            // With a length above 64, or 0, no ID array is built and the tag carries a null ID; a
            // whole 64-byte record taken as the ID passes.
            if (tagIdByteLength > 0 && tagIdByteLength <= 64)
            {
                int tagIDByteStartIndex = 0;

                // Wegen der Hex-Darstellung wird alles gegen Ende als richtig angenommen:
                tagIDByteStartIndex = RecordLength - tagIdByteLength;

                tagIDByteArray = new byte[tagIdByteLength];
                Array.Copy(tagBytes, tagIDByteStartIndex, tagIDByteArray, 0, tagIdByteLength);
            }

            return new T_TagData(false, HeadNumber, tagStatus, IsEPC, tagIdByteLength, tagIDByteArray);
        }

        public void NAK_Observer()
        {
            if (!this.IsAck) { throw new Ex_ElnovexProtocol(IsAck, (byte)Statusnumber); }
        }

        public override string ToString()
        {
            string s = "";

            foreach (T_TagData td in this.Tags)
            {
                s += td.ToString();
            }

            return s;
        }
    }
}
