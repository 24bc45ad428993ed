using BIS_V_TCPIP_DLL.Helpers;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using static BIS_V_TCPIP_DLL.Helpers.T_TraceClient;

namespace BIS_V_TCPIP_DLL.Commands.Responses
{
	/// <summary>
	/// Parses the two-phase reply to an RSSI request: phase 1 reads the ACK/NAK byte and a status
	/// byte, and phase 2 reads the ACK and a 7-byte parameter block.
	/// </summary>
	class T_RESP_GetRSSI : IF_ByteArraySerializable, IF_Response
	{
		private bool _protocolDone;
		private bool _isAck;
		private object _responseInstance;

		public bool ProtocolDone { get => _protocolDone; private set => _protocolDone = value; }
		public bool IsAck { get => _isAck; private set => _isAck = value; }
		public char Statusnumber { get; private set; }
		public string Status_str { get; private set; }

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

		public readonly T_RSSI_Parameters RSSI_Params = new T_RSSI_Parameters();
		#region IF_Response
		/// <summary>
		/// Only the phase counter and the done flag are copied from the assigned instance. The cast
		/// throws InvalidCastException if the value is not a T_RESP_GetRSSI.
		/// </summary>
		public object ResponseInstance { get => _responseInstance; set { _responseInstance = value; T_RESP_GetRSSI responseInstance = (T_RESP_GetRSSI)_responseInstance; if (_responseInstance != null) { if (responseInstance != null) { ProtokolPhase = responseInstance.ProtokolPhase; ProtocolDone = responseInstance.ProtocolDone; } } } }
		#endregion

		/// <summary>
		/// Call this before reusing the instance for a new command; otherwise ReadBytes continues
		/// from the phase left by the last exchange.
		/// </summary>
		public void InitClass()
		{
			ProtokolPhase = 1;
			ProtocolDone = false;
		}
		public void ReadBytes(Stream stream)
		{
			T_TraceClient.TraceMessDateTime(TraceEventType.Verbose, "BIS_V_TCPIP_DLL.Commands." + nameof(T_RESP_GetRSSI), nameof(ReadBytes), "", "ProtokolPhase: " + ProtokolPhase.ToString());
			// The phase selects how many bytes to expect. Any value other than 1 or 2 ends with
			// the protocol exception carrying status 7.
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
			// This runs after both phases, so any non-ACK reply raises Ex_ElnovexProtocol with
			// the reader's status number.
			NAK_Observer();
		}
		public void WriteBytes(Stream stream)
		{
			throw new NotSupportedException();
		}
		private void ReadBytes01(Stream stream)
		{
			T_TraceClient.TraceMessDateTime(TraceEventType.Start, "BIS_V_TCPIP_DLL.Commands." + nameof(T_RESP_GetRSSI), nameof(ReadBytes01), "");
			byte[] readbuffer = new byte[2];
			IsAck = false;

			// The reader always sends two bytes here: an ACK (0x06) or a NAK, followed by an ASCII
			// status character.
			stream.Read(readbuffer, 0, readbuffer.Length);
			if (readbuffer[0] == T_SharedPoolDLL.ACK)
			{
				IsAck = true;
			}

			Statusnumber = Convert.ToChar(readbuffer[1]);
			Status_str = T_SharedPoolDLL.GetErrMess_007(Statusnumber);
			// The phase advances even on NAK. ProtocolDone then stops the exchange, and
			// NAK_Observer throws.
			ProtokolPhase++;

			if (!IsAck)
			{
				ProtocolDone = true;
			}
			T_TraceClient.TraceMessDateTime(TraceEventType.Stop, "BIS_V_TCPIP_DLL.Commands." + nameof(T_RESP_GetRSSI), nameof(ReadBytes01), "");
		}
		private void ReadBytes02(Stream stream)
		{
			T_TraceClient.TraceMessDateTime(TraceEventType.Start, "BIS_V_TCPIP_DLL.Commands." + nameof(T_RESP_GetRSSI), nameof(ReadBytes02), "");
			byte[] readbuffer = new byte[1];
			stream.Read(readbuffer, 0, readbuffer.Length);
			IsAck = false;

			if (readbuffer[0] == T_SharedPoolDLL.ACK)
			{
				IsAck = true;
			}
			else
			{
				// After a NAK, the next byte is the ASCII status character, and it reuses the
				// one-byte buffer.
				stream.Read(readbuffer, 0, readbuffer.Length);
				Statusnumber = Convert.ToChar(readbuffer[0]);
				Status_str = T_SharedPoolDLL.GetErrMess_007(Statusnumber);

			}
			if (IsAck)
			{
				// The RSSI block is a fixed 7 bytes. T_RSSI_Parameters receives the raw array
				// unchanged.
				readbuffer = new byte[7];
				stream.Read(readbuffer, 0, readbuffer.Length);
				RSSI_Params.ParamBytes_ba = readbuffer;
			}

			// Phase 2 always ends the protocol, whether the reply was ACK or NAK.
			ProtocolDone = true;
			T_TraceClient.TraceMessDateTime(TraceEventType.Stop, "BIS_V_TCPIP_DLL.Commands." + nameof(T_RESP_GetRSSI), nameof(ReadBytes02), "");

		}
		public override string ToString()
		{
			string returnstr = ""
				+ "ProtokolPhase:" + ProtokolPhase.ToString() + "|";
			returnstr += RSSI_Params.ToString();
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
