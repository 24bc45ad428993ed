/*
 * Builds an IO-Link asynchronous write request in two phases. Phase one sends the command
 * character, Index and SubIndex as four-digit hex, and UserData_Length as three decimal digits.
 * Phase two sends an STX byte followed by the stored user data, then sets ProtocolDone.
 * UserData_Length is sent exactly as the caller set it and is not derived from UserData_Bytes.
 * InitClass rewinds the phase state so the same instance can be written again.
 */
using System;
using System.Text;
using System.IO;

using BIS_V_TCPIP_DLL.Communication;
using BIS_V_TCPIP_DLL.Helpers;


namespace BIS_V_TCPIP_DLL.Commands.Requests
{
	/// <summary>
	/// e(Iiiii)(S)(Rrrr)(U)(T)(X)|=nnn
	/// </summary>
	internal class T_REQ_IOlinkAsyncWrite : TA_ElnovexRequest, IF_ByteArraySerializable
	{
		private bool _protocolDone;
		public bool ProtocolDone
		{
			get { return _protocolDone; }
			private set { _protocolDone = value; }
		}
		internal override int PhaseCount
		{
			get { return 2; }
		}
		private int _phaseIndex = 1;
		internal override int PhaseIndex
		{
			get { return _phaseIndex; }
			set
			{
				// Values up to PhaseCount + 1 are accepted, so phase two can move the index to 3
				// to mark completion. A value of 4 or more throws NotImplementedException.
				if (value > PhaseCount + 1)
					throw new NotImplementedException("This command contains only " + PhaseCount.ToString() + " phase!");

				_phaseIndex = value;
			}
		}
		internal override ENum_IMPL_FUNCTIONS Name
		{
			get { return ENum_IMPL_FUNCTIONS.IOlink_AsyncWrite; }
		}
		internal override string CommandId
		{
			get { return "e"; }
		}

		public uint Index { get; set; }
		public uint SubIndex { get; set; }
		public uint UserData_Length { get; set; }

		private byte[] _userData_Bytes;
		public byte[] UserData_Bytes
		{
			get { return _userData_Bytes; }
			set
			{
				// A null or empty array is ignored and the earlier data is kept. Otherwise a
				// private copy is stored, so later changes to the caller's array are not sent.
				byte[] source = value;
				// check input
				if ((source == null) || (source.Length == 0))
					return;

				uint _length = (uint)source.Length;

				// create new array, copy the data and store it
				_userData_Bytes = new byte[_length];
				Array.Copy(source, 0, _userData_Bytes, 0, _length);
			}
		}



		public T_REQ_IOlinkAsyncWrite(T_Configuration cfg)
			: base(cfg)
		{
		}
		public void InitClass()
		{
			// Setting 1 passes the setter's guard, and ProtocolDone returns to false so the next
			// run counts as unfinished.
			PhaseIndex = 1;
			ProtocolDone = false;
		}

		public void ReadBytes(Stream stream)
		{
			throw new NotImplementedException();
		}
		public void WriteBytes(Stream stream)
		{
			switch (PhaseIndex)
			{
				case 1:
					WriteBytes01(stream);
					break;
				case 2:
					WriteBytes02(stream);
					break;
				default:
					throw new Ex_ElnovexProtocol(false, 7);
			}
		}

		private void WriteBytes01(Stream stream)
		{
			byte[] b;

			//Name (1 byte) 
			b = Encoding.ASCII.GetBytes(CommandId);
			stream.Write(b, 0, b.Length);

			//Index
			b = Encoding.ASCII.GetBytes(Index.ToString("X4"));
			stream.Write(b, 0, b.Length);

			//SubIndex
			b = Encoding.ASCII.GetBytes(SubIndex.ToString("X4"));
			stream.Write(b, 0, b.Length);

			//UserData_Length
			b = Encoding.ASCII.GetBytes(UserData_Length.ToString("D3"));
			// D3 pads the declared length, so 12 becomes "012".
			stream.Write(b, 0, b.Length);

			{ int i = PhaseIndex; PhaseIndex = i + 1; }
		}
		private void WriteBytes02(Stream stream)
		{
			byte[] b = new byte[] { T_SharedPoolDLL.STX };		//get STX
			stream.Write(b, 0, b.Length);

			//User_Data
			if ((UserData_Bytes != null) && (UserData_Bytes.Length != 0))
				stream.Write(UserData_Bytes, 0, UserData_Bytes.Length);

			{ int i = PhaseIndex; PhaseIndex = i + 1; }
			// PhaseIndex is now 3, so another WriteBytes call throws until InitClass resets it.
			ProtocolDone = true;
		}

		public override string ToString()
		{
			string _s;

			_s = "";
			_s += "CommandID: " + CommandId;
			_s += ", Index: " + Index.ToString();
			_s += ", SubIndex: " + SubIndex.ToString();
			_s += ", UserData_Length: " + UserData_Length.ToString();
			_s += ", User_Data: |" + T_SharedPoolDLL.ByteArrayToStringLineBreak(true, UserData_Bytes);

			return _s;
		}

	}
}
