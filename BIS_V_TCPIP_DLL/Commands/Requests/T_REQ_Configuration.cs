/*
 * Builds outgoing configuration request frames on a Stream, in two phases: the one-character ASCII
 * command id with any parameters, then the single byte T_SharedPoolDLL.STX. A caller calls
 * WriteBytes repeatedly; it dispatches on PhaseIndex, and phase 1 moves PhaseIndex from 1 to 2 so
 * the next call emits phase 2. Numbers such as head digits, addresses and lengths go out as ASCII
 * decimal text, while parameter-set objects supply their own byte arrays. ReadBytes throws
 * NotImplementedException in every class, so these objects only write. The Set classes and
 * IOlinkSyncWrite set ProtocolDone in phase 2 and offer InitClass to rewind; the other classes
 * leave ProtocolDone false and stay on phase 2.
 */
using BIS_V_TCPIP_DLL.Communication;
using BIS_V_TCPIP_DLL.Helpers;
using System;
using System.IO;
using System.Text;

namespace BIS_V_TCPIP_DLL.Commands.Requests
{
    /// <summary>
    /// BIS SetAntennaPower
    /// </summary>
    internal class T_REQ_SetAntennaPower : TA_ElnovexRequest, IF_ByteArraySerializable
    {
        #region EVENTS

        #endregion EVENTS

        #region PROPERTIES

        /// <summary>
        /// number of head to be configurated
        /// </summary>
        public int HeadNumber { get; set; }

        /// <summary>
        /// PorocolDone
        /// </summary>
        private bool _protocolDone;
        /// <summary>
        /// Set to true only by WriteBytes02, after the STX byte has been written; InitClass is the
        /// only method that clears it again.
        /// </summary>
        public bool ProtocolDone { get { return _protocolDone; } private set { _protocolDone = value; } }

        /// <summary>
        /// Phase 1 writes the command body and phase 2 the STX byte. WriteBytes maps any other
        /// PhaseIndex to a protocol error.
        /// </summary>
        internal override int PhaseCount { get { return 2; } }

        /// <summary>
        /// Starts at 1 so that the first WriteBytes call on a new object emits the command body.
        /// </summary>
        private int _phaseIndex = 1;
        internal override int PhaseIndex 
        {
            get 
            {
                return _phaseIndex;
            }
            set 
            {
                // The guard tests the incoming value. One past PhaseCount, where the last phase
                // leaves it, is allowed; a higher value throws.
                if (value > PhaseCount + 1) { throw new NotImplementedException("This command contains only " + PhaseCount.ToString() + " phase!"); }
                _phaseIndex = value;
            }
        }
        internal override ENum_IMPL_FUNCTIONS Name { get { return ENum_IMPL_FUNCTIONS.SetAntennaPower; } }

        /// <summary>
        /// Encoded as ASCII and written first in phase 1. With head 1 and AntPower_str "5", phase 1
        /// writes the four bytes 'p', '1', '0', '5'.
        /// </summary>
        internal override string CommandId { get { return "p"; } }

        /// <summary>
        /// only AntPower_str is used and copied to _data!
        /// </summary>
        public byte[] Data { get { return _data; } private set { byte[] b = value; if (b == default(byte[])) return; Array.Copy(b, 0, _data, 0, b.Length); AntPower_str = Encoding.ASCII.GetString(_data); } }
        /// <summary>
        /// Holds the two bytes sent as the power value. The array is created once, always stays two
        /// bytes long and starts as zeros. The Data getter returns this array itself, so a caller
        /// that changes its bytes changes what is sent. The private Data setter copies its argument
        /// into this array, so an argument longer than two bytes makes Array.Copy throw.
        /// </summary>
        private byte[] _data = new byte[2];

        /// <summary>
        /// Keeps the text exactly as last assigned, while _data receives at most two bytes. "5" is
        /// padded to "05" and stored as the bytes 0x30 0x35. "123" is not shortened by PadLeft, so
        /// only "12" reaches _data while this field still shows "123". An empty string is stored
        /// here but copies nothing, so the previous bytes are still sent. Encoding.ASCII turns
        /// non-ASCII characters into '?' bytes.
        /// </summary>
        private string _antPower_str = "";
        /// <summary>
        /// AntenanPower (2byte, could be empty, then Data will not be changed! One char is sent with a leading '0')
        /// </summary>
        public string AntPower_str { get { return _antPower_str; } set { string s = value; if (s == default(string)) { return; } _antPower_str = s; int length = s.Length == 0 ? 0 : 2; byte[] data = Encoding.ASCII.GetBytes(s.PadLeft(2, '0')); Array.Copy(data, 0, _data, 0, length); } }
        #endregion PROPERTIES

        #region CONSTRUCTOR
        /// <summary>
        /// HeadNumber is later written with format D1, which sets a minimum of one digit. Head 3
        /// becomes "3" and head 12 becomes the two bytes "12", so the width of the head field
        /// depends on the value.
        /// </summary>
        public T_REQ_SetAntennaPower(int headNumber, BIS_V_TCPIP_DLL.Communication.T_Configuration cfg)
            : base(cfg)
        {
            HeadNumber = headNumber;
        }
        #endregion CONSTRUCTOR

        #region METHODS

        /// <summary>
        /// Resets the request so it can be sent again. Phase 1 is rewritten and ProtocolDone is
        /// cleared. The setter guard tests the new value, so this works after any send.
        /// </summary>
        public void InitClass()
        {
            PhaseIndex = 1;
            ProtocolDone = false;
        }
        #region communication methods
        /// <summary>
        /// Always throws, so this request is only ever serialized outward.
        /// </summary>
        public void ReadBytes(Stream stream)
        {
            throw new NotImplementedException();
        }
        public void WriteBytes(Stream stream)
        {
            // Each call writes exactly one phase, and the phase methods decide whether to advance.
            // From a fresh object, two calls produce the full frame. An index of 3, or one set to
            // 0 or below, reaches the default case and throws Ex_ElnovexProtocol with
            // PROTOCOL_ERROR.
            switch (PhaseIndex)
            {
                case 1: { WriteBytes01(stream); break; }
                case 2: { WriteBytes02(stream); break; }
                default: throw new Ex_ElnovexProtocol(false, (byte)ENum_ErrCodes.PROTOCOL_ERROR);
            }
        }
        /// <summary>
        /// Writes the command id, the head digits and the power bytes, then advances. If a Write
        /// throws first, PhaseIndex stays 1 and the next call writes the whole body again.
        /// </summary>
        private void WriteBytes01(Stream stream)
        {
            //RequestID
            byte[] outBuffer = Encoding.ASCII.GetBytes(CommandId);
            stream.Write(outBuffer, 0, outBuffer.Length);
            //Head
            outBuffer = Encoding.ASCII.GetBytes(HeadNumber.ToString("D1"));
            stream.Write(outBuffer, 0, outBuffer.Length);
            //Antenna Power
            if (Data != default(byte[]) && Data.Length != 0) stream.Write(Data, 0, Data.Length);
            // Moving to 2 passes the guard, because 2 is not above PhaseCount + 1.
            PhaseIndex++;
        }
        /// <summary>
        /// Leaves PhaseIndex at 2, so a further WriteBytes call sends another STX byte and does not
        /// throw. InitClass is needed before the body can be sent again.
        /// </summary>
        private void WriteBytes02(Stream stream)
        {
            byte[] outBuffer = new byte[] { T_SharedPoolDLL.STX };
            stream.Write(outBuffer, 0, outBuffer.Length);
            ProtocolDone = true;
        }
        #endregion communication methods
        #region overrides object
        public override string ToString()
        {
            // BitConverter.ToString prints the raw power bytes as hyphen-separated hex pairs.
            // After AntPower_str is set to "5", the text shows "Antenna Power: 5, (30-35)", giving
            // both the assigned text and the bytes actually sent.
            return "PhaseIndex:" + PhaseIndex.ToString() + "//" + PhaseCount.ToString() + "|" + "CommandID: " + CommandId + ", head: " + HeadNumber.ToString() + ", Antenna Power: " + AntPower_str + ", (" + BitConverter.ToString(Data) + ")";
        }
        #endregion overrides
        #endregion METHODS
    }
    /// <summary>
    /// BIS GetAntennaPower
    /// </summary>
    internal class T_REQ_GetAntennaPower : TA_ElnovexRequest, IF_ByteArraySerializable
    {
        #region EVENTS

        #endregion EVENTS

        #region PROPERTIES

        /// <summary>
        /// number of head to be configurated
        /// </summary>
        public int HeadNumber { get; set; }

        /// <summary>
        /// PorocolDone
        /// </summary>
        private bool _protocolDone;
        /// <summary>
        /// No method of this class assigns it, so it stays false after both phases.
        /// </summary>
        public bool ProtocolDone { get { return _protocolDone; } private set { _protocolDone = value; } }

        /// <summary>
        /// Same two-phase layout as the Set requests: the command body first, then the STX byte.
        /// </summary>
        internal override int PhaseCount { get { return 2; } }

        private int _phaseIndex = 1;
        internal override int PhaseIndex
        {
            get
            {
                return _phaseIndex;
            }
            set
            {
                // This guard tests the stored index before the assignment, not the incoming value.
                // It throws only when the current index already exceeds PhaseCount, so any new
                // value, including 0 or 7, is accepted once. Only the assignment after that one
                // throws.
                if (_phaseIndex > PhaseCount) { throw new NotImplementedException("This command contains only " + PhaseCount.ToString() + " phase!"); }
                _phaseIndex = value;
            }
        }
        internal override ENum_IMPL_FUNCTIONS Name { get { return ENum_IMPL_FUNCTIONS.GetAntennaPower; } }

        /// <summary>
        /// The frame for head 2 is 'o', '2' in phase 1, then the STX byte in phase 2.
        /// </summary>
        internal override string CommandId { get { return "o"; } }
        

        /// <summary>
        /// only AntPower_str is used and copied to _data!
        /// </summary>
        public byte[] Data { get { return _data; } private set { byte[] b = value; if (b == default(byte[])) return; Array.Copy(b, 0, _data, 0, b.Length); AntPower_str = Encoding.ASCII.GetString(_data); } }
        /// <summary>
        /// Two-byte buffer filled through AntPower_str or the private Data setter. Neither
        /// WriteBytes01 nor ToString reads it, so the value is reachable only through Data.
        /// </summary>
        private byte[] _data = new byte[2];

        /// <summary>
        /// This setter applies no padding. "5" copies the single byte '5' into _data[0] and leaves
        /// _data[1] unchanged, and a string longer than two characters is cut to its first two
        /// bytes. An empty string copies nothing.
        /// </summary>
        private string _antPower_str = "";
        /// <summary>
        /// AntenanPower (2byte, could be empty, then Data will not be changed!)
        /// </summary>
        public string AntPower_str { get { return _antPower_str; } set { string s = value; if (s == default(string)) { return; } _antPower_str = s; int length = s.Length; if (length > 2) length = 2; byte[] data = Encoding.ASCII.GetBytes(s); Array.Copy(data, 0, _data, 0, length); } }
        #endregion PROPERTIES

        #region CONSTRUCTOR
        /// <summary>
        /// HeadNumber goes out with format D1, which is one digit for heads 0 to 9 and more digits
        /// for larger numbers.
        /// </summary>
        public T_REQ_GetAntennaPower(int headnumber, BIS_V_TCPIP_DLL.Communication.T_Configuration cfg)
            : base(cfg)
        {
            HeadNumber = headnumber;
        }
        #endregion CONSTRUCTOR

        #region METHODS

        #region communication methods
        public void ReadBytes(Stream stream)
        {
            // Always throws, so this request only writes.
            throw new NotImplementedException();
        }
        public void WriteBytes(Stream stream)
        {
            // PhaseIndex 1 writes the body and 2 writes STX. Any other value throws
            // Ex_ElnovexProtocol with PROTOCOL_ERROR.
            switch (PhaseIndex)
            {
                case 1: { WriteBytes01(stream); break; }
                case 2: { WriteBytes02(stream); break; }
                default: throw new Ex_ElnovexProtocol(false, (byte)ENum_ErrCodes.PROTOCOL_ERROR);
            }
        }
        /// <summary>
        /// Phase 1 carries only the command id and the head digits. The power value held in _data
        /// is not part of this frame.
        /// </summary>
        private void WriteBytes01(Stream stream)
        {
            //RequestID
            byte[] outBuffer = Encoding.ASCII.GetBytes(CommandId);
            stream.Write(outBuffer, 0, outBuffer.Length);
            //Head
            outBuffer = Encoding.ASCII.GetBytes(HeadNumber.ToString("D1"));
            stream.Write(outBuffer, 0, outBuffer.Length);
            // The guard reads the old index 1, which is not above 2, so the move to 2 succeeds.
            PhaseIndex++;
        }
        /// <summary>
        /// PhaseIndex stays 2 and ProtocolDone stays false, so every later call writes one more STX
        /// byte.
        /// </summary>
        private void WriteBytes02(Stream stream)
        {
            byte[] outBuffer = new byte[] { T_SharedPoolDLL.STX };
            stream.Write(outBuffer, 0, outBuffer.Length);
        }
        #endregion communication methods
        #region overrides object
        public override string ToString()
        {
            // The text has no phase state and no power value, only the command id and the head
            // number.
            return "" + "CommandID: " + CommandId + ", head: " + HeadNumber.ToString();
        }
        #endregion overrides
        #endregion METHODS
    }

    /// <summary>
    /// BIS SetHeadParameter
    /// </summary>
    internal class T_REQ_SetHeadParameter : TA_ElnovexRequest, IF_ByteArraySerializable
    {
        #region EVENTS

        #endregion EVENTS

        #region PROPERTIES

        /// <summary>
        /// Head Parameters
        /// </summary>
        private T_HeadParameters CurrentParams;


        /// <summary>
        /// PorocolDone
        /// </summary>
        private bool _protocolDone;
        /// <summary>
        /// Becomes true only at the end of WriteBytes02 and is cleared only by InitClass.
        /// </summary>
        public bool ProtocolDone { get { return _protocolDone; } private set { _protocolDone = value; } }

        internal override int PhaseCount { get { return 2; } }

        private int _phaseIndex = 1;
        internal override int PhaseIndex
        {
            get
            {
                return _phaseIndex;
            }
            set
            {
                // This guard tests the incoming value, so 3 is the highest index accepted. Values
                // of 0 or below pass here, but WriteBytes then throws Ex_ElnovexProtocol.
                if (value > PhaseCount + 1) { throw new NotImplementedException("This command contains only " + PhaseCount.ToString() + " phase!"); }
                _phaseIndex = value;
            }
        }
        internal override ENum_IMPL_FUNCTIONS Name { get { return ENum_IMPL_FUNCTIONS.SetHeadParameter; } }

        /// <summary>
        /// Sent first in phase 1. The bytes from the T_HeadParameters object follow it directly,
        /// with no separate head field.
        /// </summary>
        internal override string CommandId { get { return "h"; } }
        
        #endregion PROPERTIES

        #region CONSTRUCTOR
        /// <summary>
        /// Stores the reference as given. A null parameter set is accepted here and throws a
        /// NullReferenceException later, in WriteBytes01 or ToString.
        /// </summary>
        public T_REQ_SetHeadParameter(T_HeadParameters paramset, BIS_V_TCPIP_DLL.Communication.T_Configuration cfg)
            : base(cfg)
        {
            CurrentParams = paramset;
        }
        #endregion CONSTRUCTOR

        #region METHODS

        /// <summary>
        /// Rewinds to phase 1 and clears ProtocolDone so the same parameter set can be sent again.
        /// The guard accepts 1 because it tests the new value.
        /// </summary>
        public void InitClass()
        {
            PhaseIndex = 1;
            ProtocolDone = false;
        }
        #region communication methods
        public void ReadBytes(Stream stream)
        {
            // Always throws, so this request only writes.
            throw new NotImplementedException();
        }
        public void WriteBytes(Stream stream)
        {
            // Dispatches on PhaseIndex. Two calls from phase 1 send the body and then STX, and an
            // index outside 1 and 2 throws Ex_ElnovexProtocol.
            switch (PhaseIndex)
            {
                case 1: { WriteBytes01(stream); break; }
                case 2: { WriteBytes02(stream); break; }
                default: throw new Ex_ElnovexProtocol(false, (byte)ENum_ErrCodes.PROTOCOL_ERROR);
            }
        }
        /// <summary>
        /// Frame body is the ASCII id 'h' followed by ParamBytes_ba unchanged. The length and
        /// layout of the body come entirely from T_HeadParameters.
        /// </summary>
        private void WriteBytes01(Stream stream)
        {
            //RequestID
            byte[] outBuffer = Encoding.ASCII.GetBytes(CommandId);
            stream.Write(outBuffer, 0, outBuffer.Length);
            //Headparameters
            stream.Write(CurrentParams.ParamBytes_ba, 0, CurrentParams.ParamBytes_ba.Length);
            // Advances to phase 2 only after both writes return. A Write that throws leaves the
            // index at 1.
            PhaseIndex++;
        }
        /// <summary>
        /// Leaves PhaseIndex at 2, so a repeated call writes another STX byte. ProtocolDone is set
        /// after the Write, so it stays false if the Write throws.
        /// </summary>
        private void WriteBytes02(Stream stream)
        {
            byte[] outBuffer = new byte[] { T_SharedPoolDLL.STX };
            stream.Write(outBuffer, 0, outBuffer.Length);
            ProtocolDone = true;
        }
        #endregion communication methods
        #region overrides object
        public override string ToString()
        {
            // Delegates the parameter text to T_HeadParameters.ToString, so the output format is
            // defined there.
            return "PhaseIndex:" + PhaseIndex.ToString() + "//" + PhaseCount.ToString() + "|" + CurrentParams.ToString();
        }
        #endregion overrides
        #endregion METHODS
    }
    /// <summary>
    /// BIS GetHeadParameter
    /// </summary>
    internal class T_REQ_GetHeadParameter : TA_ElnovexRequest, IF_ByteArraySerializable
    {
        #region EVENTS

        #endregion EVENTS

        #region PROPERTIES

        /// <summary>
        /// number of head to be configurated
        /// </summary>
        public int HeadNumber { get; set; }

        /// <summary>
        /// PorocolDone
        /// </summary>
        private bool _protocolDone;
        /// <summary>
        /// No method of this class assigns it, so it stays false after the STX byte is sent.
        /// </summary>
        public bool ProtocolDone { get { return _protocolDone; } private set { _protocolDone = value; } }

        internal override int PhaseCount { get { return 2; } }

        private int _phaseIndex = 1;
        internal override int PhaseIndex
        {
            get
            {
                return _phaseIndex;
            }
            set
            {
                // Tests the current index, not the new value. Here it never exceeds 2, because
                // WriteBytes01 moves it from 1 to 2 and nothing raises it further.
                if (_phaseIndex > PhaseCount) { throw new NotImplementedException("This command contains only " + PhaseCount.ToString() + " phase!"); }
                _phaseIndex = value;
            }
        }
        internal override ENum_IMPL_FUNCTIONS Name { get { return ENum_IMPL_FUNCTIONS.GetHeadParameter; } }

        /// <summary>
        /// The frame for head 4 is 't', '4' in phase 1, then STX in phase 2.
        /// </summary>
        internal override string CommandId { get { return "t"; } }
        
        #endregion PROPERTIES

        #region CONSTRUCTOR
        /// <summary>
        /// The head number is written with format D1 and is not range-checked.
        /// </summary>
        public T_REQ_GetHeadParameter(int headnumber, BIS_V_TCPIP_DLL.Communication.T_Configuration cfg)
            : base(cfg)
        {
            HeadNumber = headnumber;
        }
        #endregion CONSTRUCTOR

        #region METHODS

        #region communication methods
        public void ReadBytes(Stream stream)
        {
            // Always throws, so this request only writes.
            throw new NotImplementedException();
        }
        public void WriteBytes(Stream stream)
        {
            // The same dispatch as the other requests: 1 writes the body, 2 writes STX, and
            // anything else throws Ex_ElnovexProtocol.
            switch (PhaseIndex)
            {
                case 1: { WriteBytes01(stream); break; }
                case 2: { WriteBytes02(stream); break; }
                default: throw new Ex_ElnovexProtocol(false, (byte)ENum_ErrCodes.PROTOCOL_ERROR);
            }
        }
        /// <summary>
        /// Writes the id and the head digits, then advances to phase 2.
        /// </summary>
        private void WriteBytes01(Stream stream)
        {
            //RequestID
            byte[] outBuffer = Encoding.ASCII.GetBytes(CommandId);
            stream.Write(outBuffer, 0, outBuffer.Length);
            //Head
            outBuffer = Encoding.ASCII.GetBytes(HeadNumber.ToString("D1"));
            stream.Write(outBuffer, 0, outBuffer.Length);
            PhaseIndex++;
        }
        /// <summary>
        /// Leaves the index at 2, so every further call repeats the STX byte.
        /// </summary>
        private void WriteBytes02(Stream stream)
        {
            byte[] outBuffer = new byte[] { T_SharedPoolDLL.STX };
            stream.Write(outBuffer, 0, outBuffer.Length);
        }
        #endregion communication methods
        #region overrides object
        public override string ToString()
        {
            // Reports only the command id and the head, without phase state.
            return "" + "CommandID: " + CommandId + ", Head: " + HeadNumber.ToString();
        }
        #endregion overrides
        #endregion METHODS
    }

    /// <summary>
    /// BIS SetNetParameter
    /// </summary>
    internal class T_REQ_SetNetParameter : TA_ElnovexRequest, IF_ByteArraySerializable
    {
        #region EVENTS

        #endregion EVENTS

        #region PROPERTIES

        /// <summary>
        /// Net Parameters (DHCP, IP etc.)
        /// </summary>
        private T_NetParameters CurrentParams;


        /// <summary>
        /// PorocolDone
        /// </summary>
        private bool _protocolDone;
        /// <summary>
        /// Set to true by WriteBytes02 and cleared by InitClass.
        /// </summary>
        public bool ProtocolDone { get { return _protocolDone; } private set { _protocolDone = value; } }

        internal override int PhaseCount { get { return 2; } }

        private int _phaseIndex = 1;
        internal override int PhaseIndex
        {
            get
            {
                return _phaseIndex;
            }
            set
            {
                // This guard tests the incoming value and allows up to PhaseCount + 1, the same
                // rule as the other Set requests.
                if (value > PhaseCount + 1) { throw new NotImplementedException("This command contains only " + PhaseCount.ToString() + " phase!"); }
                _phaseIndex = value;
            }
        }
        internal override ENum_IMPL_FUNCTIONS Name { get { return ENum_IMPL_FUNCTIONS.SetNetParameter; } }

        /// <summary>
        /// The id 'j' is followed directly by the bytes of T_NetParameters.ParamBytes_ba.
        /// </summary>
        internal override string CommandId { get { return "j"; } }
       

        #endregion PROPERTIES

        #region CONSTRUCTOR
        /// <summary>
        /// Keeps the reference to the T_NetParameters object without copying it, so changes to that
        /// object before WriteBytes01 are what is sent.
        /// </summary>
        public T_REQ_SetNetParameter(T_NetParameters paramset, BIS_V_TCPIP_DLL.Communication.T_Configuration cfg)
            : base(cfg)
        {
            CurrentParams = paramset;
        }
        #endregion CONSTRUCTOR

        #region METHODS

        /// <summary>
        /// Resets to phase 1 and clears ProtocolDone, allowing the same network parameters to be
        /// resent on this object.
        /// </summary>
        public void InitClass()
        {
            PhaseIndex = 1;
            ProtocolDone = false;
        }
        #region communication methods
        public void ReadBytes(Stream stream)
        {
            // Always throws, so this request only writes.
            throw new NotImplementedException();
        }
        public void WriteBytes(Stream stream)
        {
            // Two calls from phase 1 send the body and then STX. An index outside 1 and 2 throws
            // Ex_ElnovexProtocol.
            switch (PhaseIndex)
            {
                case 1: { WriteBytes01(stream); break; }
                case 2: { WriteBytes02(stream); break; }
                default: throw new Ex_ElnovexProtocol(false, (byte)ENum_ErrCodes.PROTOCOL_ERROR);
            }
        }
        /// <summary>
        /// Writes the id, then the raw network parameter bytes, then moves to phase 2. A null
        /// CurrentParams throws before anything after the id is written.
        /// </summary>
        private void WriteBytes01(Stream stream)
        {
            //RequestID
            byte[] outBuffer = Encoding.ASCII.GetBytes(CommandId);
            stream.Write(outBuffer, 0, outBuffer.Length);
            //Netparameters
            stream.Write(CurrentParams.ParamBytes_ba, 0, CurrentParams.ParamBytes_ba.Length);
            PhaseIndex++;
        }
        /// <summary>
        /// Writes STX and marks the protocol done. PhaseIndex stays 2, so a repeated call sends STX
        /// again.
        /// </summary>
        private void WriteBytes02(Stream stream)
        {
            byte[] outBuffer = new byte[] { T_SharedPoolDLL.STX };
            stream.Write(outBuffer, 0, outBuffer.Length);
            ProtocolDone = true;
        }
        #endregion communication methods
        #region overrides object
        public override string ToString()
        {
            // Uses T_NetParameters.ToString for the parameter part and prefixes the phase, for
            // example "PhaseIndex:2//2|" once phase 1 has run.
            return "PhaseIndex:" + PhaseIndex.ToString() + "//" + PhaseCount.ToString() + "|" + CurrentParams.ToString();
        }
        #endregion overrides
        #endregion METHODS
    }
    /// <summary>
    /// BIS GetNetParameter
    /// </summary>
    internal class T_REQ_GetNetParameter : TA_ElnovexRequest, IF_ByteArraySerializable
    {
        #region EVENTS

        #endregion EVENTS

        #region PROPERTIES


        /// <summary>
        /// PorocolDone
        /// </summary>
        private bool _protocolDone;
        /// <summary>
        /// No method of this class assigns it, so it stays false after the STX byte is sent.
        /// </summary>
        public bool ProtocolDone { get { return _protocolDone; } private set { _protocolDone = value; } }

        internal override int PhaseCount { get { return 2; } }

        private int _phaseIndex = 1;
        internal override int PhaseIndex
        {
            get
            {
                return _phaseIndex;
            }
            set
            {
                // Tests the stored index before assigning, so any new value is taken once. A value
                // of 0 then makes WriteBytes throw Ex_ElnovexProtocol.
                if (_phaseIndex > PhaseCount) { throw new NotImplementedException("This command contains only " + PhaseCount.ToString() + " phase!"); }
                _phaseIndex = value;
            }
        }
        internal override ENum_IMPL_FUNCTIONS Name { get { return ENum_IMPL_FUNCTIONS.GetNetParameter; } }

        /// <summary>
        /// The whole phase-1 frame is this single ASCII byte.
        /// </summary>
        internal override string CommandId { get { return "m"; } }
        #endregion PROPERTIES

        #region CONSTRUCTOR
        /// <summary>
        /// Needs no arguments beyond the configuration passed to the base class, because the
        /// request carries no parameters.
        /// </summary>
        public T_REQ_GetNetParameter(BIS_V_TCPIP_DLL.Communication.T_Configuration cfg)
            : base(cfg)
        {
        }
        #endregion CONSTRUCTOR

        #region METHODS

        #region communication methods
        public void ReadBytes(Stream stream)
        {
            // Always throws, so this request only writes.
            throw new NotImplementedException();
        }
        public void WriteBytes(Stream stream)
        {
            // Dispatches on PhaseIndex. Phase 1 writes the id, phase 2 writes STX, and anything
            // else throws Ex_ElnovexProtocol.
            switch (PhaseIndex)
            {
                case 1: { WriteBytes01(stream); break; }
                case 2: { WriteBytes02(stream); break; }
                default: throw new Ex_ElnovexProtocol(false, (byte)ENum_ErrCodes.PROTOCOL_ERROR);
            }
        }
        /// <summary>
        /// Sends only the id 'm', then advances to phase 2.
        /// </summary>
        private void WriteBytes01(Stream stream)
        {
            //RequestID
            byte[] outBuffer = Encoding.ASCII.GetBytes(CommandId);
            stream.Write(outBuffer, 0, outBuffer.Length);
            PhaseIndex++;
        }
        /// <summary>
        /// Stays on phase 2, so every later call writes another STX byte.
        /// </summary>
        private void WriteBytes02(Stream stream)
        {
            byte[] outBuffer = new byte[] { T_SharedPoolDLL.STX };
            stream.Write(outBuffer, 0, outBuffer.Length);
        }
        #endregion communication methods
        #region overrides object
        public override string ToString()
        {
            // Reports only the command id.
            return "" + "CommandID: " + CommandId;
        }
        #endregion overrides
        #endregion METHODS
    }

    /// <summary>
    /// BIS IOlinkConfigWrite
    /// </summary>
    internal class T_REQ_IOlinkConfigWrite : TA_ElnovexRequest, IF_ByteArraySerializable
    {
        #region EVENTS

        #endregion EVENTS

        #region PROPERTIES

        /// <summary>
        /// IO-Link configuration
        /// </summary>
        private T_IOLinkConfig IOConfig_Params;


        /// <summary>
        /// PorocolDone
        /// </summary>
        private bool _protocolDone;
        /// <summary>
        /// Set to true by WriteBytes02 and cleared by InitClass.
        /// </summary>
        public bool ProtocolDone { get { return _protocolDone; } private set { _protocolDone = value; } }

        internal override int PhaseCount { get { return 2; } }

        private int _phaseIndex = 1;
        internal override int PhaseIndex
        {
            get
            {
                return _phaseIndex;
            }
            set
            {
                // This guard tests the incoming value, so 3 is the highest index accepted.
                if (value > PhaseCount + 1) { throw new NotImplementedException("This command contains only " + PhaseCount.ToString() + " phase!"); }
                _phaseIndex = value;
            }
        }
        internal override ENum_IMPL_FUNCTIONS Name { get { return ENum_IMPL_FUNCTIONS.IOlink_ConfigWrite; } }

        /// <summary>
        /// The id 'g' is followed by the configuration bytes from T_IOLinkConfig.ConfigBytes_ba.
        /// </summary>
        internal override string CommandId { get { return "g"; } }
        #endregion PROPERTIES

        #region CONSTRUCTOR
        /// <summary>
        /// Stores the configuration reference without checking it. A null set throws a
        /// NullReferenceException in WriteBytes01 or ToString.
        /// </summary>
        public T_REQ_IOlinkConfigWrite(T_IOLinkConfig paramset, BIS_V_TCPIP_DLL.Communication.T_Configuration cfg)
            : base(cfg)
        {
            IOConfig_Params = paramset;
        }
        #endregion CONSTRUCTOR

        #region METHODS

        /// <summary>
        /// Returns to phase 1 and clears ProtocolDone so the same configuration can be sent again.
        /// </summary>
        public void InitClass()
        {
            PhaseIndex = 1;
            ProtocolDone = false;
        }
        #region communication methods
        public void ReadBytes(Stream stream)
        {
            // Always throws, so this request only writes.
            throw new NotImplementedException();
        }
        public void WriteBytes(Stream stream)
        {
            // The same two-phase dispatch. An index outside 1 and 2 throws Ex_ElnovexProtocol.
            switch (PhaseIndex)
            {
                case 1: { WriteBytes01(stream); break; }
                case 2: { WriteBytes02(stream); break; }
                default: throw new Ex_ElnovexProtocol(false, (byte)ENum_ErrCodes.PROTOCOL_ERROR);
            }
        }
        /// <summary>
        /// Writes the id and the raw configuration bytes, then moves to phase 2.
        /// </summary>
        private void WriteBytes01(Stream stream)
        {
            //RequestID
            byte[] outBuffer = Encoding.ASCII.GetBytes(CommandId);
            stream.Write(outBuffer, 0, outBuffer.Length);
            //IO Configuration
            stream.Write(IOConfig_Params.ConfigBytes_ba, 0, IOConfig_Params.ConfigBytes_ba.Length);
            PhaseIndex++;
        }
        /// <summary>
        /// Writes STX and sets ProtocolDone. PhaseIndex stays 2.
        /// </summary>
        private void WriteBytes02(Stream stream)
        {
            byte[] outBuffer = new byte[] { T_SharedPoolDLL.STX };
            stream.Write(outBuffer, 0, outBuffer.Length);
            ProtocolDone = true;
        }
        #endregion communication methods
        #region overrides object
        public override string ToString()
        {
            // Delegates the configuration text to T_IOLinkConfig.ToString.
            return "PhaseIndex:" + PhaseIndex.ToString() + "//" + PhaseCount.ToString() + "|" + IOConfig_Params.ToString();
        }
        #endregion overrides
        #endregion METHODS
    }
    /// <summary>
    /// BIS IOlinkConfigRead
    /// </summary>
    internal class T_REQ_IOlinkConfigRead : TA_ElnovexRequest, IF_ByteArraySerializable
    {
        #region EVENTS

        #endregion EVENTS

        #region PROPERTIES


        /// <summary>
        /// PorocolDone
        /// </summary>
        private bool _protocolDone;
        /// <summary>
        /// No method of this class assigns it, so it stays false after the STX byte is sent.
        /// </summary>
        public bool ProtocolDone { get { return _protocolDone; } private set { _protocolDone = value; } }

        internal override int PhaseCount { get { return 2; } }

        private int _phaseIndex = 1;
        internal override int PhaseIndex
        {
            get
            {
                return _phaseIndex;
            }
            set
            {
                // Tests the current index rather than the new value, so an out-of-range assignment
                // is caught only by the next assignment or by WriteBytes.
                if (_phaseIndex > PhaseCount) { throw new NotImplementedException("This command contains only " + PhaseCount.ToString() + " phase!"); }
                _phaseIndex = value;
            }
        }
        internal override ENum_IMPL_FUNCTIONS Name { get { return ENum_IMPL_FUNCTIONS.IOlink_ConfigRead; } }

        /// <summary>
        /// The whole phase-1 frame is this single ASCII byte.
        /// </summary>
        internal override string CommandId { get { return "#"; } }
        #endregion PROPERTIES

        #region CONSTRUCTOR
        /// <summary>
        /// Carries no parameters, so the configuration passed to the base class is the only input.
        /// </summary>
        public T_REQ_IOlinkConfigRead(T_Configuration cfg)
            : base(cfg)
        {
        }
        #endregion CONSTRUCTOR

        #region METHODS

        #region communication methods
        public void ReadBytes(Stream stream)
        {
            // Always throws, so this request only writes.
            throw new NotImplementedException();
        }
        public void WriteBytes(Stream stream)
        {
            // Phase 1 writes the id and phase 2 writes STX. Any other index throws
            // Ex_ElnovexProtocol.
            switch (PhaseIndex)
            {
                case 1: { WriteBytes01(stream); break; }
                case 2: { WriteBytes02(stream); break; }
                default: throw new Ex_ElnovexProtocol(false, (byte)ENum_ErrCodes.PROTOCOL_ERROR);
            }
        }
        /// <summary>
        /// Sends only the id '#', then advances to phase 2.
        /// </summary>
        private void WriteBytes01(Stream stream)
        {
            //RequestID
            byte[] outBuffer = Encoding.ASCII.GetBytes(CommandId);
            stream.Write(outBuffer, 0, outBuffer.Length);
            PhaseIndex++;
        }
        /// <summary>
        /// Stays on phase 2, so each later call repeats STX.
        /// </summary>
        private void WriteBytes02(Stream stream)
        {
            byte[] outBuffer = new byte[] { T_SharedPoolDLL.STX };
            stream.Write(outBuffer, 0, outBuffer.Length);
        }
        #endregion communication methods
        #region overrides object
        public override string ToString()
        {
            return "" + "CommandID: " + CommandId;
        }
        #endregion overrides
        #endregion METHODS
    }

    /// <summary>
    /// BIS SetDeviceParameter
    /// </summary>
    internal class T_REQ_SetDeviceParameter : TA_ElnovexRequest, IF_ByteArraySerializable
    {
        #region EVENTS

        #endregion EVENTS

        #region PROPERTIES

        /// <summary>
        /// Device Parameters
        /// </summary>
        private T_DeviceParameters CurrentParams;


        /// <summary>
        /// PorocolDone
        /// </summary>
        private bool _protocolDone;
        /// <summary>
        /// Set to true by WriteBytes02 and cleared by InitClass.
        /// </summary>
        public bool ProtocolDone { get { return _protocolDone; } private set { _protocolDone = value; } }

        internal override int PhaseCount { get { return 2; } }

        private int _phaseIndex = 1;
        internal override int PhaseIndex
        {
            get
            {
                return _phaseIndex;
            }
            set
            {
                // This guard tests the incoming value and allows up to PhaseCount + 1.
                if (value > PhaseCount + 1) { throw new NotImplementedException("This command contains only " + PhaseCount.ToString() + " phase!"); }
                _phaseIndex = value;
            }
        }
        internal override ENum_IMPL_FUNCTIONS Name { get { return ENum_IMPL_FUNCTIONS.SetDeviceParameter; } }

        /// <summary>
        /// The id 'f' is followed by two parameter blocks, which are encoded differently.
        /// </summary>
        internal override string CommandId { get { return "f"; } }
        

        #endregion PROPERTIES

        #region CONSTRUCTOR
        /// <summary>
        /// Keeps the T_DeviceParameters reference. Both ParamBytes1_ba and ParamBytes2_ba are read
        /// from it at send time, not here.
        /// </summary>
        public T_REQ_SetDeviceParameter(T_DeviceParameters paramset, BIS_V_TCPIP_DLL.Communication.T_Configuration cfg)
            : base(cfg)
        {
            CurrentParams = paramset;
        }
        #endregion CONSTRUCTOR

        #region METHODS

        /// <summary>
        /// Rewinds to phase 1 and clears ProtocolDone, allowing the same device parameters to be
        /// resent.
        /// </summary>
        public void InitClass()
        {
            PhaseIndex = 1;
            ProtocolDone = false;
        }
        #region communication methods
        public void ReadBytes(Stream stream)
        {
            // Always throws, so this request only writes.
            throw new NotImplementedException();
        }
        public void WriteBytes(Stream stream)
        {
            // Two calls from phase 1 send the body and then STX. An index outside 1 and 2 throws
            // Ex_ElnovexProtocol.
            switch (PhaseIndex)
            {
                case 1: { WriteBytes01(stream); break; }
                case 2: { WriteBytes02(stream); break; }
                default: throw new Ex_ElnovexProtocol(false, (byte)ENum_ErrCodes.PROTOCOL_ERROR);
            }
        }
        /// <summary>
        /// Body order is the id, then the first block as text, then the second block as raw bytes.
        /// Only after all three writes does it move to phase 2.
        /// </summary>
        private void WriteBytes01(Stream stream)
        {
            string hex_str = "";
            //RequestID
            byte[] outBuffer = Encoding.ASCII.GetBytes(CommandId);
            stream.Write(outBuffer, 0, outBuffer.Length);
            //Param1
            hex_str = T_SharedPoolDLL.ByteArrayTo_HEX_String(CurrentParams.ParamBytes1_ba);
            // ParamBytes1_ba goes out as the ASCII text returned by
            // T_SharedPoolDLL.ByteArrayTo_HEX_String, so its length on the wire is set by that
            // helper's output, not by the array length.
            outBuffer = Encoding.ASCII.GetBytes(hex_str);
            stream.Write(outBuffer, 0, outBuffer.Length);
            //Param2
            stream.Write(CurrentParams.ParamBytes2_ba, 0, CurrentParams.ParamBytes2_ba.Length);
            PhaseIndex++;
        }
        /// <summary>
        /// Writes STX and sets ProtocolDone. PhaseIndex stays 2.
        /// </summary>
        private void WriteBytes02(Stream stream)
        {
            byte[] outBuffer = new byte[] { T_SharedPoolDLL.STX };
            stream.Write(outBuffer, 0, outBuffer.Length);
            ProtocolDone = true;
        }
        #endregion communication methods
        #region overrides object
        public override string ToString()
        {
            // Delegates the parameter text to T_DeviceParameters.ToString, prefixed by the current
            // and total phase count.
            return "PhaseIndex:" + PhaseIndex.ToString() + "//" + PhaseCount.ToString() + "|" + CurrentParams.ToString();
        }
        #endregion overrides
        #endregion METHODS
    }
    /// <summary>
    /// BIS GetDeviceParameter
    /// </summary>
    internal class T_REQ_GetDeviceParameter : TA_ElnovexRequest, IF_ByteArraySerializable
    {
        #region EVENTS

        #endregion EVENTS

        #region PROPERTIES


        /// <summary>
        /// PorocolDone
        /// </summary>
        private bool _protocolDone;
        /// <summary>
        /// No method of this class assigns it, so it stays false after the STX byte is sent.
        /// </summary>
        public bool ProtocolDone { get { return _protocolDone; } private set { _protocolDone = value; } }

        internal override int PhaseCount { get { return 2; } }

        private int _phaseIndex = 1;
        internal override int PhaseIndex
        {
            get
            {
                return _phaseIndex;
            }
            set
            {
                // Tests the stored index before the assignment, not the incoming value.
                if (_phaseIndex > PhaseCount) { throw new NotImplementedException("This command contains only " + PhaseCount.ToString() + " phase!"); }
                _phaseIndex = value;
            }
        }
        internal override ENum_IMPL_FUNCTIONS Name { get { return ENum_IMPL_FUNCTIONS.GetDeviceParameter; } }

        /// <summary>
        /// Upper-case 'T' is a separate id from the lower-case 't' used by T_REQ_GetHeadParameter,
        /// because the comparison is on the exact ASCII byte.
        /// </summary>
        internal override string CommandId { get { return "T"; } }
        #endregion PROPERTIES

        #region CONSTRUCTOR
        /// <summary>
        /// Carries no parameters beyond the configuration passed to the base class.
        /// </summary>
        public T_REQ_GetDeviceParameter(T_Configuration cfg)
            : base(cfg)
        {
        }
        #endregion CONSTRUCTOR

        #region METHODS

        #region communication methods
        public void ReadBytes(Stream stream)
        {
            // Always throws, so this request only writes.
            throw new NotImplementedException();
        }
        public void WriteBytes(Stream stream)
        {
            // Phase 1 writes the id and phase 2 writes STX. Any other index throws
            // Ex_ElnovexProtocol.
            switch (PhaseIndex)
            {
                case 1: { WriteBytes01(stream); break; }
                case 2: { WriteBytes02(stream); break; }
                default: throw new Ex_ElnovexProtocol(false, (byte)ENum_ErrCodes.PROTOCOL_ERROR);
            }
        }
        /// <summary>
        /// Sends only the id, then advances to phase 2.
        /// </summary>
        private void WriteBytes01(Stream stream)
        {
            //RequestID
            byte[] outBuffer = Encoding.ASCII.GetBytes(CommandId);
            stream.Write(outBuffer, 0, outBuffer.Length);
            PhaseIndex++;
        }
        /// <summary>
        /// Stays on phase 2, so each later call repeats STX.
        /// </summary>
        private void WriteBytes02(Stream stream)
        {
            byte[] outBuffer = new byte[] { T_SharedPoolDLL.STX };
            stream.Write(outBuffer, 0, outBuffer.Length);
        }
        #endregion communication methods
        #region overrides object
        public override string ToString()
        {
            return "" + "CommandID: " + CommandId;
        }
        #endregion overrides
        #endregion METHODS
    }

    /// <summary>
    /// BIS IOlinkSyncRead
    /// </summary>
    internal class T_REQ_IOlinkSyncRead : TA_ElnovexRequest, IF_ByteArraySerializable
    {
        #region EVENTS

        #endregion EVENTS

        #region PROPERTIES

        /// <summary>
        /// Address
        /// </summary>
        public UInt32 UserData_Address { get; set; }

        /// <summary>
        /// Length
        /// </summary>
        public UInt32 UserData_Length { get; set; }

        
       
        /// <summary>
        /// PorocolDone
        /// </summary>
        private bool _protocolDone;
        /// <summary>
        /// No method of this class assigns it, so it stays false after the STX byte is sent.
        /// </summary>
        public bool ProtocolDone { get { return _protocolDone; } private set { _protocolDone = value; } }

        internal override int PhaseCount { get { return 2; } }

        private int _phaseIndex = 1;
        internal override int PhaseIndex
        {
            get
            {
                return _phaseIndex;
            }
            set
            {
                // Tests the current index before assigning, so any single new value is accepted.
                if (_phaseIndex > PhaseCount) { throw new NotImplementedException("This command contains only " + PhaseCount.ToString() + " phase!"); }
                _phaseIndex = value;
            }
        }
        internal override ENum_IMPL_FUNCTIONS Name { get { return ENum_IMPL_FUNCTIONS.IOlink_SyncRead; } }

        /// <summary>
        /// The id 'Y' is followed by the address and the length as decimal text.
        /// </summary>
        internal override string CommandId { get { return "Y"; } }
        #endregion PROPERTIES

        #region CONSTRUCTOR
        /// <summary>
        /// UserData_Address and UserData_Length are not constructor arguments. They default to 0
        /// and are sent as "000" unless set before WriteBytes.
        /// </summary>
        public T_REQ_IOlinkSyncRead(T_Configuration cfg)
            : base(cfg)
        {
        }
        #endregion CONSTRUCTOR

        #region METHODS

        #region communication methods
        public void ReadBytes(Stream stream)
        {
            // Always throws, so this request only writes.
            throw new NotImplementedException();
        }
        public void WriteBytes(Stream stream)
        {
            // Phase 1 writes the id, address and length, and phase 2 writes STX. Any other index
            // throws Ex_ElnovexProtocol.
            switch (PhaseIndex)
            {
                case 1: { WriteBytes01(stream); break; }
                case 2: { WriteBytes02(stream); break; }
                default: throw new Ex_ElnovexProtocol(false, (byte)ENum_ErrCodes.PROTOCOL_ERROR);
            }
        }
        /// <summary>
        /// With address 5 and length 16, phase 1 writes "Y005016".
        /// </summary>
        private void WriteBytes01(Stream stream)
        {
            //RequestID
            byte[] outBuffer = Encoding.ASCII.GetBytes(CommandId);
            stream.Write(outBuffer, 0, outBuffer.Length);
            //Address
            outBuffer = Encoding.ASCII.GetBytes(UserData_Address.ToString("D3"));
            stream.Write(outBuffer, 0, outBuffer.Length);
            //Length
            outBuffer = Encoding.ASCII.GetBytes(UserData_Length.ToString("D3"));
            stream.Write(outBuffer, 0, outBuffer.Length);
            // Moves from 1 to 2, and the guard accepts it because the old index is not above 2.
            PhaseIndex++;
        }
        /// <summary>
        /// Stays on phase 2, so each later call writes another STX byte.
        /// </summary>
        private void WriteBytes02(Stream stream)
        {
            byte[] outBuffer = new byte[] { T_SharedPoolDLL.STX };
            stream.Write(outBuffer, 0, outBuffer.Length);
        }
        #endregion communication methods
        #region overrides object
        public override string ToString()
        {
            // The text labels the address "Index" and the length "SubIndex". The values are the
            // same ones sent as D3 fields.
            return "" + "CommandID: " + CommandId + ", Index: " + UserData_Address.ToString() + ", SubIndex: " + UserData_Length.ToString();
        }
        #endregion overrides
        #endregion METHODS
    }

    /// <summary>
    /// BIS IOlinkSyncWrite
    /// </summary>
    internal class T_REQ_IOlinkSyncWrite : TA_ElnovexRequest, IF_ByteArraySerializable
    {
        #region EVENTS

        #endregion EVENTS

        #region PROPERTIES

        /// <summary>
        /// Address
        /// </summary>
        public UInt32 UserData_Address { get; set; }

        /// <summary>
        /// Length
        /// </summary>
        public UInt32 UserData_Length { get; set; }

        /// <summary>
        /// Payload (null or empty leaves it unchanged)
        /// </summary>
        public byte[] UserData_Bytes { get { return _userData_Bytes; } set { byte[] b = value; if (b == default(byte[]) || b.Length == 0) return; uint length = (uint)b.Length; _userData_Bytes = new byte[length]; Array.Copy(b, 0, _userData_Bytes, 0, length); } }
        /// <summary>
        /// Null until a non-empty array is assigned. The setter stores a fresh copy, so later
        /// changes to the caller's array do not alter what is sent. UserData_Length is not derived
        /// from this array and is sent as set, so the two can disagree.
        /// </summary>
        private byte[] _userData_Bytes;


        /// <summary>
        /// PorocolDone
        /// </summary>
        private bool _protocolDone;
        /// <summary>
        /// Set to true at the end of WriteBytes02 and cleared by InitClass.
        /// </summary>
        public bool ProtocolDone { get { return _protocolDone; } private set { _protocolDone = value; } }

        internal override int PhaseCount { get { return 2; } }

        private int _phaseIndex = 1;
        internal override int PhaseIndex
        {
            get
            {
                return _phaseIndex;
            }
            set
            {
                // This guard tests the incoming value, so WriteBytes02 may move the index to 3.
                if (value > PhaseCount + 1) { throw new NotImplementedException("This command contains only " + PhaseCount.ToString() + " phase!"); }
                _phaseIndex = value;
            }
        }
        internal override ENum_IMPL_FUNCTIONS Name { get { return ENum_IMPL_FUNCTIONS.IOlink_SyncWrite; } }

        /// <summary>
        /// With address 12, length 2 and payload {0xAA, 0xBB}, phase 1 writes "X012002" and phase 2
        /// writes the STX byte followed by 0xAA and 0xBB.
        /// </summary>
        internal override string CommandId { get { return "X"; } }
        #endregion PROPERTIES

        #region CONSTRUCTOR
        /// <summary>
        /// Address, length and payload are all set through properties after construction.
        /// </summary>
        public T_REQ_IOlinkSyncWrite(T_Configuration cfg)
            : base(cfg)
        {
        }
        #endregion CONSTRUCTOR

        #region METHODS

        /// <summary>
        /// Needed before a resend, because WriteBytes02 leaves PhaseIndex at 3, where WriteBytes
        /// throws. The guard accepts 1 because it tests the new value.
        /// </summary>
        public void InitClass()
        {
            PhaseIndex = 1;
            ProtocolDone = false;
        }
        #region communication methods
        public void ReadBytes(Stream stream)
        {
            // Always throws, so this request only writes.
            throw new NotImplementedException();
        }
        public void WriteBytes(Stream stream)
        {
            // Phase 1 writes the header and phase 2 writes STX plus the payload. Index 3, the
            // state left after phase 2, throws Ex_ElnovexProtocol.
            switch (PhaseIndex)
            {
                case 1: { WriteBytes01(stream); break; }
                case 2: { WriteBytes02(stream); break; }
                default: throw new Ex_ElnovexProtocol(false, (byte)ENum_ErrCodes.PROTOCOL_ERROR);
            }
        }
        /// <summary>
        /// Writes the id, the D3 address and the D3 length. The payload is held back for phase 2.
        /// </summary>
        private void WriteBytes01(Stream stream)
        {
            //RequestID
            byte[] outBuffer = Encoding.ASCII.GetBytes(CommandId);
            stream.Write(outBuffer, 0, outBuffer.Length);
            //Address
            outBuffer = Encoding.ASCII.GetBytes(UserData_Address.ToString("D3"));
            stream.Write(outBuffer, 0, outBuffer.Length);
            //Length
            outBuffer = Encoding.ASCII.GetBytes(UserData_Length.ToString("D3"));
            stream.Write(outBuffer, 0, outBuffer.Length);
            PhaseIndex++;
        }
        private void WriteBytes02(Stream stream)
        {
            byte[] outBuffer = new byte[] { T_SharedPoolDLL.STX };
            stream.Write(outBuffer, 0, outBuffer.Length);
            // The payload follows STX in the same phase. While no payload has been assigned, the
            // STX byte goes out alone.
            if (UserData_Bytes != default(byte[]) && UserData_Bytes.Length != 0) stream.Write(UserData_Bytes, 0, UserData_Bytes.Length);
            // This moves PhaseIndex from 2 to 3, which the setter guard allows. A later WriteBytes
            // then reaches the default case and throws Ex_ElnovexProtocol, unless InitClass resets
            // the phase first.
            PhaseIndex++;
            // Set after the index moves to 3, so if a Write throws earlier, ProtocolDone stays
            // false and PhaseIndex stays 2.
            ProtocolDone = true;
        }
        #endregion communication methods
        #region overrides object
        public override string ToString()
        {
            // Adds the payload through T_SharedPoolDLL.ByteArrayToStringLineBreak after the
            // address and length.
            return "" + "CommandID: " + CommandId + ", UserData_Address: " + UserData_Address.ToString() + ", UserData_Length: " + UserData_Length.ToString() + ", User_Data: |" + T_SharedPoolDLL.ByteArrayToStringLineBreak(true, UserData_Bytes);
        }
        #endregion overrides
        #endregion METHODS
    }
}
