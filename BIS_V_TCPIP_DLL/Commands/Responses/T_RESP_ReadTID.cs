using BIS_V_TCPIP_DLL.Helpers;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using static BIS_V_TCPIP_DLL.Helpers.T_TraceClient;

namespace BIS_V_TCPIP_DLL.Commands.Responses
{
	/// <summary>
	/// Parses the reply to a TID read. Phase 2 carries a one-digit head index followed by the
	/// identifier bytes, which run to the end of the stream.
	/// </summary>
	class T_RESP_ReadTID : IF_ByteArraySerializable, IF_Response
	{
		private bool _protocolDone;
		private bool _isAck;
		private uint _headIndex;
		private uint _numberOfBytes;
		private object _responseInstance;

		public bool ProtocolDone { get => _protocolDone; private set => _protocolDone = value; }
		public bool IsAck { get => _isAck; private set => _isAck = value; }
		public char Statusnumber { get; private set; }
		public string Status_str { get; private set; }
		public uint HeadIndex { get => _headIndex; private set => _headIndex = value; }
		public uint NumberOfBytes { get => _numberOfBytes; private set => _numberOfBytes = value; }
		public byte[] ID_Bytes { get; private set; }


		/// <summary>
		///<para> </para>
		///<para> 1. Most commands consist of 2 phases:</para>
		///<para>    In the first phase the consumer issues his command.</para>
		///<para>    Reader answers. </para>
		///<para>    The answer indicates whether the operation was started or whether</para>
		///<para>    a NAK error occurred. An ASC II character containing the status number</para>
		///<para>     follows a NAK. </para>
		///<para>    Exception: The WRITE_USER_DATA command (without bulk operation) always</para>
		///<para>    sends an ACK regardless of whether the head null was valid. </para>
		///<para>    In this case, the required information is read from the answer to</para>
		///<para>    the status request.</para>
		///<para> 2. The second phase starts if the operation was actually started.</para>
		///<para>    Then the first response contained the ACK. </para>
		///<para>    The second phase ends only after the transaction before the reader</para>
		///<para>    is ready to execute new commands.</para>
		///<para> 3. For the standard commands </para>
		///<para>    READ_USER_DATA </para>
		///<para>    WRITE_USER_DATA</para>
		///<para>    READ_IDENT_DATA</para>
		///<para>    WRITE_IDENT_DATA</para>
		///<para>    DEVICE_CONTROL</para>
		///<para>    there are error-free responses of the reader in the second </para>
		///<para>    phase that indicate a protocol cancellation. </para>
		///<para>    In these cases, the protocol can be canceled by sending a STOP command.</para>
		///<para>    So it can also be canceled outside the response phase specially:</para>
		///<para> 4. If there is an ACK at the first answer, a STOP has no effect </para>
		///<para>    even within the response phase, and the reader does not answer.</para>
		///<para> 5. The bulk operations are a little bit different. So the Answer</para>
		///<para>    of those commands have a pending status they indicate that </para>
		///<para>    there are more information waiting. This is only valid </para>
		///<para>    for IO-Link protocoll.</para> 
		///</summary>
		/// 
		public int ProtokolPhase = 1;
		#region IF_Response
		/// <summary>
		/// HeadIndex and NumberOfBytes are carried over together with the phase state. ID_Bytes is
		/// not carried over.
		/// </summary>
		public object ResponseInstance { get => _responseInstance; set { _responseInstance = value; T_RESP_ReadTID responseInstance = (T_RESP_ReadTID)_responseInstance; if (_responseInstance != null) { if (responseInstance != null) { ProtokolPhase = responseInstance.ProtokolPhase; ProtocolDone = responseInstance.ProtocolDone; HeadIndex = responseInstance.HeadIndex; NumberOfBytes = responseInstance.NumberOfBytes; } } } }
		#endregion

		public void InitClass()
		{
			ProtokolPhase = 1;
			ProtocolDone = false;
		}
		/// <summary>
		/// Dispatches on ProtokolPhase, then throws through NAK_Observer if the reply was not an
		/// ACK.
		/// </summary>
		public void ReadBytes(Stream stream)
		{
			T_TraceClient.TraceMessDateTime(TraceEventType.Verbose, "BIS_V_TCPIP_DLL.Commands." + nameof(T_RESP_ReadTID), nameof(ReadBytes), "", "ProtokolPhase: " + ProtokolPhase.ToString());
			switch (ProtokolPhase)
			{
				case 1:
					ReadBytes01(stream);
					break;
				case 2:
					ReadBytes02(stream);
					break;
				default:
					throw new Ex_ElnovexProtocol(false, 7);
			}
			NAK_Observer();
		}
		public void WriteBytes(Stream stream)
		{
			throw new NotSupportedException();
		}
		private void ReadBytes01(Stream stream)
		{
			T_TraceClient.TraceMessDateTime(TraceEventType.Start, "BIS_V_TCPIP_DLL.Commands." + nameof(T_RESP_ReadTID), nameof(ReadBytes01), "");
			string message = "";
			byte[] readbuffer = new byte[2];
			IsAck = false;

			// Phase 1 is always two bytes: ACK or NAK, then the status character, which is decoded
			// even on ACK.
			stream.Read(readbuffer, 0, readbuffer.Length);
			if (readbuffer[0] == T_SharedPoolDLL.ACK)
			{
				IsAck = true;
			}
			message += "IsAck: " + IsAck.ToString();
			Statusnumber = Convert.ToChar(readbuffer[1]);
			Status_str = T_SharedPoolDLL.GetErrMess_007(Statusnumber);
			message += ", Status: " + Status_str;

			T_TraceClient.TraceMessDateTime(TraceEventType.Verbose, "BIS_V_TCPIP_DLL.Commands." + nameof(T_RESP_ReadTID), nameof(ReadBytes01), "", message);
			// The phase advances regardless of ACK, and a NAK marks the protocol done so no
			// phase-2 read follows.
			ProtokolPhase++;

			if (!IsAck)
			{
				ProtocolDone = true;
			}
			T_TraceClient.TraceMessDateTime(TraceEventType.Stop, "BIS_V_TCPIP_DLL.Commands." + nameof(T_RESP_ReadTID), nameof(ReadBytes01), "");
		}
		private void ReadBytes02(Stream stream)
		{
			T_TraceClient.TraceMessDateTime(TraceEventType.Start, "BIS_V_TCPIP_DLL.Commands." + nameof(T_RESP_ReadTID), nameof(ReadBytes02), "");
			string message = "";
			byte[] readbuffer = new byte[0];
			IsAck = false;
			readbuffer = new byte[1];
			stream.Read(readbuffer, 0, readbuffer.Length);

			if (readbuffer[0] == T_SharedPoolDLL.ACK)
			{
				IsAck = true;
			}
			else
			{
				// On NAK, one more byte holds the ASCII status. The method returns early without
				// reading any ID data.
				stream.Read(readbuffer, 0, readbuffer.Length);
				Statusnumber = Convert.ToChar(readbuffer[0]);
				ProtocolDone = true;
				message += "IsAck: " + IsAck.ToString();
				Status_str = T_SharedPoolDLL.GetErrMess_007(Statusnumber);
				message += ", Status: " + Status_str;
				T_TraceClient.TraceMessDateTime(TraceEventType.Information, "BIS_V_TCPIP_DLL.Commands." + nameof(T_RESP_ReadTID), nameof(ReadBytes02), "", message);
				return;
			}

			message += "IsAck: " + IsAck.ToString();
			readbuffer = new byte[1];
			stream.Read(readbuffer, 0, readbuffer.Length);
			// The head index is a single ASCII digit, so "2" gives 2. If TryParse fails,
			// _headIndex is left at 0 and no error is raised.
			UInt32.TryParse(Encoding.ASCII.GetString(readbuffer), System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out _headIndex);
			message += ", HeadIndex: " + _headIndex.ToString();

			byte[] allInstRemainedbytes = null;

			using (MemoryStream s = new MemoryStream())
			{
				// Everything left in the stream becomes the ID. This relies on the stream holding
				// exactly one reply, and an empty remainder yields an empty array.
				stream.CopyTo(s);
				allInstRemainedbytes = s.ToArray();
			}
			ID_Bytes = allInstRemainedbytes;
			message += "|ID_Bytes: |" + T_SharedPoolDLL.ByteArrayToStringLineBreak(true, ID_Bytes);
			T_TraceClient.TraceMessDateTime(TraceEventType.Verbose, "BIS_V_TCPIP_DLL.Commands." + nameof(T_RESP_ReadTID), nameof(ReadBytes02), "", message);

			// Reaching this line means a complete ACK reply, so the read is finished.
			ProtocolDone = true;
			T_TraceClient.TraceMessDateTime(TraceEventType.Stop, "BIS_V_TCPIP_DLL.Commands." + nameof(T_RESP_ReadTID), nameof(ReadBytes02), "");
		}
		public override string ToString()
		{
			string returnstr = "";
			returnstr += "EPC ID: |" + T_SharedPoolDLL.ByteArrayToStringLineBreak(true, ID_Bytes);
			return returnstr;
		}
		public void NAK_Observer()
		{
			if (!IsAck)
			{
				throw new Ex_ElnovexProtocol(IsAck, (byte)Statusnumber);
			}
		}
	}
}
