/*
 * Builds an IO-Link asynchronous read request, addressed by Index and SubIndex and written in two
 * phases. Phase one sends the command character followed by both numbers as four-digit uppercase
 * hex. Phase two sends an STX byte, advances PhaseIndex to 3 and sets ProtocolDone. Index and
 * SubIndex are set through their properties after construction and are 0 until then.
 */
using System;
using System.Text;
using System.IO;

using BIS_V_TCPIP_DLL.Communication;
using BIS_V_TCPIP_DLL.Helpers;


namespace BIS_V_TCPIP_DLL.Commands.Requests
{
	/// <summary>
	/// i(Iiiii)(S)(Rrrr)|=nnnss
	/// </summary>
	internal class T_REQ_IOlinkAsyncRead : TA_ElnovexRequest, IF_ByteArraySerializable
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
				if (_phaseIndex > PhaseCount)
					throw new NotImplementedException("This command contains only " + PhaseCount.ToString() + " phase!");

				_phaseIndex = value;
			}
		}
		internal override ENum_IMPL_FUNCTIONS Name
		{
			get { return ENum_IMPL_FUNCTIONS.IOlink_AsyncRead; }
		}
		internal override string CommandId
		{
			get { return "i"; }
		}

		public uint Index { get; set; }
		public uint SubIndex { get; set; }





		public T_REQ_IOlinkAsyncRead(T_Configuration cfg)
			: base(cfg)
		{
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
			// X4 gives at least four uppercase hex digits, so 26 becomes "001A" and an unset Index
			// becomes "0000".
			stream.Write(b, 0, b.Length);

			//SubIndex
			b = Encoding.ASCII.GetBytes(SubIndex.ToString("X4"));
			// The same formatting applies to SubIndex, so a value above 0xFFFF takes more than
			// four digits.
			stream.Write(b, 0, b.Length);

			{ int i = PhaseIndex; PhaseIndex = i + 1; }
		}
		private void WriteBytes02(Stream stream)
		{
			byte[] b = new byte[] { T_SharedPoolDLL.STX };		//get STX
			stream.Write(b, 0, b.Length);
			{ int i = PhaseIndex; PhaseIndex = i + 1; }
			// With PhaseIndex now 3, a further WriteBytes call reaches the default branch and
			// throws Ex_ElnovexProtocol.
			ProtocolDone = true;
		}

		public override string ToString()
		{
			string _s;

			_s = "";
			_s += "CommandID: " + CommandId;
			// ToString shows both numbers in decimal, although the wire carries them as hex.
			_s += ", Index: " + Index.ToString();
			_s += ", SubIndex: " + SubIndex.ToString();

			return _s;
		}
	}
}
