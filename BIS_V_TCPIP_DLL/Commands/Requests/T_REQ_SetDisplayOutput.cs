/*
 * Builds a request that sends up to 99 bytes of display data in two phases. Phase one writes the
 * command character and the data length as two decimal digits. Phase two writes an STX byte
 * followed by the data itself and sets ProtocolDone. When the data is assigned through Data_Bytes,
 * its setter also updates Data_Length, so the header and the payload agree. InitClass rewinds the
 * phase state so the instance can be reused.
 */
using System;
using System.Text;
using System.IO;

using BIS_V_TCPIP_DLL.Communication;
using BIS_V_TCPIP_DLL.Helpers;


namespace BIS_V_TCPIP_DLL.Commands.Requests
{
	/// <summary>
	/// d|=nn(Ssssss)
	/// </summary>
	internal class T_REQ_SetDisplayOutput : TA_ElnovexRequest, IF_ByteArraySerializable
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
				// Accepting up to PhaseCount + 1 lets phase two record 3 as done. A value of 4 or
				// more throws NotImplementedException.
				if (value > PhaseCount + 1)
					throw new NotImplementedException("This command contains only " + PhaseCount.ToString() + " phase!");

				_phaseIndex = value;
			}
		}
		internal override ENum_IMPL_FUNCTIONS Name
		{
			get { return ENum_IMPL_FUNCTIONS.SetDisplayOutput; }
		}
		internal override string CommandId
		{
			get { return "d"; }
		}

		public uint Data_Length { get; set; }

		private byte[] _data_Bytes;
		public byte[] Data_Bytes
		{
			get { return _data_Bytes; }
			set
			{
				// Null or empty input is ignored, which keeps the earlier data and length. Longer
				// input is cut to its first 99 bytes, so a 150-byte array stores 99 bytes and sets
				// Data_Length to 99, the most two digits can show.
				byte[] source = value;
				// check input
				if ((source == null) || (source.Length == 0))
					return;
				int _length = source.Length;
				if (_length > 99) _length = 99;

				// create new array, copy the data and store it
				_data_Bytes = new byte[_length];
				Array.Copy(source, 0, _data_Bytes, 0, _length);
				Data_Length = (uint)_length;
			}
		}



		public T_REQ_SetDisplayOutput(T_Configuration cfg)
			: base(cfg)
		{
		}
		public void InitClass()
		{
			// Setting 1 passes the guard, and ProtocolDone returns to false for the next send.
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

			//Data_Length (2 bytes)
			b = Encoding.ASCII.GetBytes(Data_Length.ToString("D2"));
			// D2 pads with zeros, so 7 bytes become "07". With no data assigned, the length stays
			// 0 and "00" is sent.
			stream.Write(b, 0, b.Length);

			{ int i = PhaseIndex; PhaseIndex = i + 1; }
		}
		private void WriteBytes02(Stream stream)
		{
			byte[] b = new byte[] { T_SharedPoolDLL.STX };		//get STX
			stream.Write(b, 0, b.Length);

			//Data_Bytes
			if ((Data_Bytes != null) && (Data_Bytes.Length != 0))
				stream.Write(Data_Bytes, 0, Data_Bytes.Length);

			{ int i = PhaseIndex; PhaseIndex = i + 1; }
			// PhaseIndex is now 3, so further WriteBytes calls throw until InitClass is called.
			ProtocolDone = true;
		}

		public override string ToString()
		{
			string _s;

			_s = "";
			_s += "CommandID: " + CommandId;
			_s += ", Data Bytes: |" + T_SharedPoolDLL.ByteArrayToStringLineBreak(true, Data_Bytes);

			return _s;
		}
	}
}
