/*
 * Parses the replies to an extended bulk user-data write. Phase 1 reads an acknowledge byte and a
 * status character. Phase 2 reads its own acknowledge byte and then a fixed-layout record holding
 * head number, tag count, written-tag count, an ID byte count and a pending-status character.
 * Phase 2 leaves ProtokolPhase at 2, so repeated ReadBytes calls keep parsing records until one
 * carries pending status 'F' or a NAK arrives, either of which sets ProtocolDone. ResponseInstance
 * carries phase and completion over from a previous instance, InitClass resets them, and
 * NAK_Observer throws Ex_ElnovexProtocol on any negative acknowledgement.
 */
using System.IO;
using System.Diagnostics;
using System.Globalization;
using System;
using BIS_V_TCPIP_DLL.Helpers;

namespace BIS_V_TCPIP_DLL.Commands.Responses
{
    class T_RESP_WriteUserDataBulkExt : IF_ByteArraySerializable, IF_Response
    {
        private bool _protocolDone;
        private bool _isAck;

        private int _headNumber;
        private int _numberOfTags;
        private int _numberOfWrittenTags;
        /// <summary>
        /// Starts at 0 and keeps the value from the last parsed record, including after a later
        /// NAK.
        /// </summary>
        private int _numberOfIDBytes = 0;
        /// <summary>
        /// Holds the last record's pending flag; the value 'F' ends the exchange.
        /// </summary>
        private char _pendingStatus;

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

        public int HeadNumber
        {
            get { return _headNumber; }
            private set { _headNumber = value; }
        }

        public int NumberOfTags
        {
            get { return _numberOfTags; }
            private set { _numberOfTags = value; }
        }

        public int NumberOfWrittenTags
        {
            get { return _numberOfWrittenTags; }
            private set { _numberOfWrittenTags = value; }
        }

        public int NumberOfIDBytes
        {
            get { return _numberOfIDBytes; }
            private set { _numberOfIDBytes = value; }
        }

        public char PendingStatus
        {
            get { return _pendingStatus; }
            private set { _pendingStatus = value; }
        }

        /// <summary>
        /// Speichert responseInstance und übernimmt daraus ProtokolPhase
        /// und ProtocolDone.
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
                    // Only a T_RESP_WriteUserDataBulkExt may be assigned; any other type makes
                    // this cast throw InvalidCastException.
                    T_RESP_WriteUserDataBulkExt response = (T_RESP_WriteUserDataBulkExt)_responseInstance;

                    if (response != null)
                    {
                        ProtokolPhase = response.ProtokolPhase;
                        ProtocolDone = response.ProtocolDone;
                    }
                }
            }
        }

        /// <summary>
        /// Moves from 1 to 2 after phase 1 and then stays at 2, because ReadBytes02 never raises
        /// it.
        /// </summary>
        public int ProtokolPhase = 1;
        
        public void InitClass()
        {
            ProtokolPhase = 1;
            this.ProtocolDone = false;
        }

        public void ReadBytes(Stream stream)
        {
            T_TraceClient.TraceMessDateTime(TraceEventType.Verbose, "BIS_V_TCPIP_DLL.Commands.T_RESP_WriteUserDataBulkExt", "ReadBytes", "", "ProtokolPhase: " + ProtokolPhase.ToString());

            switch (this.ProtokolPhase)
            {
                case 1:
                    ReadBytes01(stream);
                    break;

                case 2:
                    ReadBytes02(stream);
                    break;

                default:
                    // Only reachable if the phase is set beyond 2 from outside, for example
                    // through ResponseInstance.
                    throw new Ex_ElnovexProtocol(false, 7);
                    
            }
            // Raises the NAK as an exception after ProtocolDone has already been set by the phase
            // reader.
            NAK_Observer();
        }

        public void WriteBytes(Stream stream)
        {
            throw new NotSupportedException();
        }

        private void ReadBytes01(Stream stream)
        {
            T_TraceClient.TraceMessDateTime(TraceEventType.Start, "BIS_V_TCPIP_DLL.Commands.T_RESP_WriteUserDataBulkExt", "ReadBytes01", "");

            string logStr = "";

            byte[] buffer = new byte[1];

            // Clears completion through the field before the ack check, so a reused instance
            // starts phase 1 as not done.
            this._protocolDone = false;

            IsAck = false;
            // A non-ACK first byte sets ProtocolDone, and the status byte is still read before
            // NAK_Observer throws.
            stream.Read(buffer, 0, buffer.Length);
            if (buffer[0] == T_SharedPoolDLL.ACK)
            {
                IsAck = true;
            }
            else
            {
                ProtocolDone = true;
            }
            logStr += "IsAck: " + IsAck.ToString();

            // The status byte follows on both paths and is read into the same one-byte buffer.
            stream.Read(buffer, 0, buffer.Length);
            Statusnumber = (char)buffer[0];
            Status_str = T_SharedPoolDLL.GetErrMess_007(Statusnumber);
            logStr += ", Status: " + Status_str;

            T_TraceClient.TraceMessDateTime(TraceEventType.Verbose, "BIS_V_TCPIP_DLL.Commands.T_RESP_WriteUserDataBulkExt", "ReadBytes01", "", logStr);

            // Advances to phase 2 even after a NAK.
            ProtokolPhase += 1;

            T_TraceClient.TraceMessDateTime(TraceEventType.Stop, "BIS_V_TCPIP_DLL.Commands.T_RESP_WriteUserDataBulkExt", "ReadBytes01", "");
        }

        private void ReadBytes02(Stream stream)
        {
            T_TraceClient.TraceMessDateTime(TraceEventType.Start, "BIS_V_TCPIP_DLL.Commands.T_RESP_WriteUserDataBulkExt", "ReadBytes02", "");

            string logStr = "";

            byte[] buffer = new byte[0];

            IsAck = false;

            buffer = new byte[1];
            stream.Read(buffer, 0, buffer.Length);
            if (buffer[0] == T_SharedPoolDLL.ACK)
            {
                IsAck = true;
            }
            else
            {
                // On NAK the next byte is the status, and the method returns before reading the
                // record fields, which keep their previous values.
                stream.Read(buffer, 0, buffer.Length);
                Statusnumber = (char)buffer[0];
                ProtocolDone = true;

                logStr += "IsAck: " + IsAck.ToString();
                Status_str = T_SharedPoolDLL.GetErrMess_007(Statusnumber);
                logStr += ", Status: " + Status_str;
                T_TraceClient.TraceMessDateTime(TraceEventType.Information, "BIS_V_TCPIP_DLL.Commands.T_RESP_WriteUserDataBulkExt", "ReadBytes02", "", logStr);
                return;
            }

            logStr += "IsAck: " + IsAck.ToString();

            // The record after ACK is 11 bytes: a 1-digit head number, a 3-digit tag count and a
            // 4-digit written count in ASCII, 2 bytes for the ID count, and 1 pending-status
            // character.
            buffer = new byte[1];
            stream.Read(buffer, 0, buffer.Length);
            // TryParse sets the field to 0 for a non-numeric character; for example, '2' yields 2
            // and a space yields 0.
            int.TryParse(System.Text.Encoding.ASCII.GetString(buffer), NumberStyles.Integer, CultureInfo.InvariantCulture, out _headNumber);
            logStr += ", HeadNumber: " + _headNumber.ToString();


            buffer = new byte[3];
            stream.Read(buffer, 0, buffer.Length);
            // Three ASCII digits, so "012" yields 12; a malformed field yields 0.
            int.TryParse(System.Text.Encoding.ASCII.GetString(buffer), NumberStyles.Integer, CultureInfo.InvariantCulture, out _numberOfTags);
            logStr += ", NumberOfTags: " + _numberOfTags.ToString();

            buffer = new byte[4];
            stream.Read(buffer, 0, buffer.Length);
            int.TryParse(System.Text.Encoding.ASCII.GetString(buffer), NumberStyles.Integer, CultureInfo.InvariantCulture, out _numberOfWrittenTags);
            logStr += ", NumberOfWrittenTags: " + _numberOfWrittenTags.ToString();

            buffer = new byte[2];
            stream.Read(buffer, 0, buffer.Length);
            // Only the first of the two bytes is used, and it is taken as a raw binary value
            // rather than ASCII; for example, 0x08 gives 8.
            _numberOfIDBytes = buffer[0];
            logStr += ", NumberOfIDBytes: " + _numberOfIDBytes.ToString();

            buffer = new byte[1];
            stream.Read(buffer, 0, buffer.Length);
            _pendingStatus = (char)buffer[0];
            logStr += ", PendingStatus: " + _pendingStatus.ToString();

            // Any other character leaves ProtocolDone false and the phase at 2, so the next
            // ReadBytes call parses another record.
            if (_pendingStatus == 'F')
            {
                ProtocolDone = true;
            }

            T_TraceClient.TraceMessDateTime(TraceEventType.Verbose, "BIS_V_TCPIP_DLL.Commands.T_RESP_WriteUserDataBulkExt", "ReadBytes02", "", logStr);

            T_TraceClient.TraceMessDateTime(TraceEventType.Stop, "BIS_V_TCPIP_DLL.Commands.T_RESP_WriteUserDataBulkExt", "ReadBytes02", "");
        }

        public override string ToString()
        {
            string s = "";
            s += "HeadNumber: " + this.HeadNumber.ToString() 
                + ", NumberOfTags:" + this.NumberOfTags.ToString()
                + ", NumberOfWrittenTags: " + this.NumberOfWrittenTags.ToString()
                + ", NumberOf ID Bytes: " + NumberOfIDBytes.ToString()
                + ", PendingStatus: " + this.PendingStatus.ToString();
            return s;
        }

        public void NAK_Observer()
        {
            if (!this.IsAck) { throw new Ex_ElnovexProtocol(IsAck, (byte)Statusnumber); }
        }
    }
}
