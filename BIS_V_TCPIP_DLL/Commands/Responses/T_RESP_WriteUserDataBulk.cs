using BIS_V_TCPIP_DLL.Helpers;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using static BIS_V_TCPIP_DLL.Helpers.T_TraceClient;

namespace BIS_V_TCPIP_DLL.Commands.Responses
{
	/// <summary>
	/// Parses bulk-write progress replies. Phase 2 may repeat: each reply reports head number, tag
	/// counts and a pending flag, and only 'F' ends the protocol.
	/// </summary>
	class T_RESP_WriteUserDataBulk : IF_ByteArraySerializable, IF_Response
	{
		private bool _protocolDone;
		private bool _isAck;
		private int _headNumber;
		private int _numberOfTags;
		private int _numberOfWrittenTags;
		char _pendingStatus;
		private object _responseInstance;

		public bool ProtocolDone { get => _protocolDone; private set => _protocolDone = value; }
		public bool IsAck { get => _isAck; private set => _isAck = value; }
		public char Statusnumber { get; private set; }
		public string Status_str { get; private set; }
		public int HeadNumber { get => _headNumber; private set => _headNumber = value; }
		public int NumberOfTags { get => _numberOfTags; private set => _numberOfTags = value; }
		public int NumberOfWrittenTags { get => _numberOfWrittenTags; private set => _numberOfWrittenTags = value; }
		public char PendingStatus { get => _pendingStatus; private set => _pendingStatus = value; }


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
		/// Only the phase and done flag are copied; the progress counters are not.
		/// </summary>
		public object ResponseInstance { get => _responseInstance; set { _responseInstance = value; T_RESP_WriteUserDataBulk responseInstance = (T_RESP_WriteUserDataBulk)_responseInstance; if (_responseInstance != null) { if (responseInstance != null) { ProtokolPhase = responseInstance.ProtokolPhase; ProtocolDone = responseInstance.ProtocolDone; } } } }
		#endregion

		public void InitClass()
		{
			ProtokolPhase = 1;
			ProtocolDone = false;
		}
		public void ReadBytes(Stream stream)
		{
			T_TraceClient.TraceMessDateTime(TraceEventType.Verbose, "BIS_V_TCPIP_DLL.Commands." + nameof(T_RESP_WriteUserDataBulk), nameof(ReadBytes), "", "ProtokolPhase: " + ProtokolPhase.ToString());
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
			T_TraceClient.TraceMessDateTime(TraceEventType.Start, "BIS_V_TCPIP_DLL.Commands." + nameof(T_RESP_WriteUserDataBulk), nameof(ReadBytes01), "");
			string message = "";
			byte[] readbuffer = new byte[1];
			// Unlike the other replies, phase 1 resets the done flag, and the ACK byte and status
			// byte are read in two single-byte reads.
			_protocolDone = false;

			IsAck = false;

			stream.Read(readbuffer, 0, readbuffer.Length);
			if (readbuffer[0] == T_SharedPoolDLL.ACK)
			{
				IsAck = true;

			}
			else
			{
				// A NAK ends the protocol at once, but the status byte still follows and is read
				// below.
				ProtocolDone = true;
			}
			message += "IsAck: " + IsAck.ToString();

			stream.Read(readbuffer, 0, readbuffer.Length);
			Statusnumber = Convert.ToChar(readbuffer[0]);
			Status_str = T_SharedPoolDLL.GetErrMess_007(Statusnumber);
			message += ", Status: " + Status_str;

			T_TraceClient.TraceMessDateTime(TraceEventType.Verbose, "BIS_V_TCPIP_DLL.Commands." + nameof(T_RESP_WriteUserDataBulk), nameof(ReadBytes01), "", message);
			// The phase stays at 2 after this, so every later ReadBytes call parses another
			// progress reply until PendingStatus is 'F'.
			ProtokolPhase++;
			T_TraceClient.TraceMessDateTime(TraceEventType.Stop, "BIS_V_TCPIP_DLL.Commands." + nameof(T_RESP_WriteUserDataBulk), nameof(ReadBytes01), "");
		}
		private void ReadBytes02(Stream stream)
		{
			T_TraceClient.TraceMessDateTime(TraceEventType.Start, "BIS_V_TCPIP_DLL.Commands." + nameof(T_RESP_WriteUserDataBulk), nameof(ReadBytes02), "");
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
				// On NAK, the status character follows and no progress fields are sent.
				stream.Read(readbuffer, 0, readbuffer.Length);
				Statusnumber = Convert.ToChar(readbuffer[0]);
				ProtocolDone = true;
				message += "IsAck: " + IsAck.ToString();
				Status_str = T_SharedPoolDLL.GetErrMess_007(Statusnumber);
				message += ", Status: " + Status_str;
				T_TraceClient.TraceMessDateTime(TraceEventType.Information, "BIS_V_TCPIP_DLL.Commands." + nameof(T_RESP_WriteUserDataBulk), nameof(ReadBytes02), "", message);
				return;
			}
			message += "IsAck: " + IsAck.ToString();

			readbuffer = new byte[1];
			stream.Read(readbuffer, 0, readbuffer.Length);
			// Fields are fixed-width ASCII: 1 digit for the head, 3 for the tag count, and 4 for
			// the written count, for example "1","010","0007". A failed parse leaves the field at
			// 0.
			int.TryParse(Encoding.ASCII.GetString(readbuffer), System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out _headNumber);
			message += ", HeadNumber: " + _headNumber.ToString();
			readbuffer = new byte[3];
			stream.Read(readbuffer, 0, readbuffer.Length);
			int.TryParse(Encoding.ASCII.GetString(readbuffer), System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out _numberOfTags);
			message += ", NumberOfTags: " + _numberOfTags.ToString();

			readbuffer = new byte[4];
			stream.Read(readbuffer, 0, readbuffer.Length);
			int.TryParse(Encoding.ASCII.GetString(readbuffer), System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out _numberOfWrittenTags);
			message += ", NumberOfWrittenTags: " + _numberOfWrittenTags.ToString();

			readbuffer = new byte[1];
			stream.Read(readbuffer, 0, readbuffer.Length);
			_pendingStatus =Convert.ToChar(readbuffer[0]);
			message += ", PendingStatus: " +  _pendingStatus.ToString();
      // Only 'F' marks the last reply. Any other character leaves ProtocolDone false, so the
      // caller reads again.
      if (_pendingStatus == 'F')
			{
				ProtocolDone = true;
			}

			T_TraceClient.TraceMessDateTime(TraceEventType.Verbose, "BIS_V_TCPIP_DLL.Commands." + nameof(T_RESP_WriteUserDataBulk), nameof(ReadBytes02), "", message);
			T_TraceClient.TraceMessDateTime(TraceEventType.Stop, "BIS_V_TCPIP_DLL.Commands." + nameof(T_RESP_WriteUserDataBulk), nameof(ReadBytes02), "");
		}
		public override string ToString()
		{
			string returnstr = "";
			returnstr += "HeadNumber: "+HeadNumber.ToString();
			returnstr += ", NumberOfTags:" + NumberOfTags.ToString();
			returnstr += ", NumberOfWrittenTags: " + NumberOfWrittenTags.ToString();
			returnstr += ", PendingStatus: " + PendingStatus.ToString();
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
