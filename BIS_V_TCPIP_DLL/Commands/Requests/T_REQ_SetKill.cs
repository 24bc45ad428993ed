/*
 * Builds a request that carries four password fields for one head, written in two phases. Phase
 * one writes the command character, the head number and then PW1_ba to PW4_ba in that order as raw
 * bytes. Phase two writes only an STX byte, advances PhaseIndex to 3 and sets ProtocolDone. Each
 * password setter keeps a private copy of at most two bytes. InitClass resets the phase state so
 * the same instance can be sent again.
 */
using System;
using System.Text;
using System.IO;

using BIS_V_TCPIP_DLL.Communication;
using BIS_V_TCPIP_DLL.Helpers;


namespace BIS_V_TCPIP_DLL.Commands.Requests
{
	/// <summary>
	/// k(x)pppppppppppppppppppppppppppppppppppppppppppppppppppppppppppppppppppppppppppppppppppppppppppppppppppppppppppppppp..
	/// </summary>
	internal class T_REQ_SetKill : TA_ElnovexRequest, IF_ByteArraySerializable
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
				// The limit is PhaseCount + 1 so that phase two can store 3. A value of 4 or more
				// throws NotImplementedException.
				if (value > PhaseCount + 1)
					throw new NotImplementedException("This command contains only " + PhaseCount.ToString() + " phase!");

				_phaseIndex = value;
			}
		}
		internal override ENum_IMPL_FUNCTIONS Name
		{
			get { return ENum_IMPL_FUNCTIONS.SetKill; }
		}
		internal override string CommandId
		{
			get { return "k"; }
		}


		public int HeadNumber { get; set; }

		private byte[] _pW1_ba;
		public byte[] PW1_ba
		{
			get { return _pW1_ba; }
			set
			{
				// Null or empty input leaves the earlier value in place. Longer input is cut to
				// its first two bytes, so {0x12, 0x34, 0x56} stores {0x12, 0x34}. Because the
				// bytes are copied, later edits to the caller's array do not reach the request.
				byte[] source = value;
				// check input
				if ((source == null) || (source.Length == 0))
					return;
				int _length = source.Length;
				if (_length > 2) _length = 2;
				// create new array, copy the data and store it
				_pW1_ba = new byte[_length];
				Array.Copy(source, 0, _pW1_ba, 0, _length);
			}
		}
		private byte[] _pW2_ba;
		public byte[] PW2_ba
		{
			get { return _pW2_ba; }
			set
			{
				// This follows the same rule as PW1_ba: null or empty input is ignored, and
				// anything past two bytes is dropped.
				byte[] source = value;
				// check input
				if ((source == null) || (source.Length == 0))
					return;
				int _length = source.Length;
				if (_length > 2) _length = 2;
				// create new array, copy the data and store it
				_pW2_ba = new byte[_length];
				Array.Copy(source, 0, _pW2_ba, 0, _length);
			}
		}
		private byte[] _pW3_ba;
		public byte[] PW3_ba
		{
			get { return _pW3_ba; }
			set
			{
				// This also follows the PW1_ba rule, keeping a copy of at most two bytes.
				byte[] source = value;
				// check input
				if ((source == null) || (source.Length == 0))
					return;
				int _length = source.Length;
				if (_length > 2) _length = 2;
				// create new array, copy the data and store it
				_pW3_ba = new byte[_length];
				Array.Copy(source, 0, _pW3_ba, 0, _length);
			}
		}
		private byte[] _pW4_ba;
		public byte[] PW4_ba
		{
			get { return _pW4_ba; }
			set
			{
				// This also follows the PW1_ba rule, keeping a copy of at most two bytes.
				byte[] source = value;
				// check input
				if ((source == null) || (source.Length == 0))
					return;
				int _length = source.Length;
				if (_length > 2) _length = 2;
				// create new array, copy the data and store it
				_pW4_ba = new byte[_length];
				Array.Copy(source, 0, _pW4_ba, 0, _length);
			}
		}



		public T_REQ_SetKill(int headnumber, T_Configuration cfg)
			: base(cfg)
		{
			// The passwords are not set here and stay null until assigned.
			HeadNumber = headnumber;
		}
		public void InitClass()
		{
			// Setting 1 passes the setter's guard, and ProtocolDone returns to false for the next
			// send.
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

			//HeadNumber(1 byte)
			b = Encoding.ASCII.GetBytes(HeadNumber.ToString("D1"));
			stream.Write(b, 0, b.Length);

			//Passwords (2 bytes each)
			if ((PW1_ba != null) && (PW1_ba.Length != 0))
				stream.Write(PW1_ba, 0, PW1_ba.Length);
			// An unset password is skipped rather than padded, and a one-byte password sends one
			// byte. Either way, each later field moves forward in the packet.
			if ((PW2_ba != null) && (PW2_ba.Length != 0))
				stream.Write(PW2_ba, 0, PW2_ba.Length);
			if ((PW3_ba != null) && (PW3_ba.Length != 0))
				stream.Write(PW3_ba, 0, PW3_ba.Length);
			if ((PW4_ba != null) && (PW4_ba.Length != 0))
				stream.Write(PW4_ba, 0, PW4_ba.Length);

			{ int i = PhaseIndex; PhaseIndex = i + 1; }
		}
		private void WriteBytes02(Stream stream)
		{
			byte[] b = new byte[] { T_SharedPoolDLL.STX };		//get STX
			stream.Write(b, 0, b.Length);
			//no data to send

			{ int i = PhaseIndex; PhaseIndex = i + 1; }
			// A further WriteBytes call now throws Ex_ElnovexProtocol until InitClass runs.
			ProtocolDone = true;
		}

		public override string ToString()
		{
			string _s;

			_s = "";
			_s += "CommandID: " + CommandId;
			_s += ", HeadNumber: " + HeadNumber.ToString();
			// The four passwords follow a bar and are joined by colons, in the same order as on
			// the wire.
			_s += "|Passwords: " + T_SharedPoolDLL.HEXByteArrayTo_String(PW1_ba);
			_s += ":" + T_SharedPoolDLL.HEXByteArrayTo_String(PW2_ba);
			_s += ":" + T_SharedPoolDLL.HEXByteArrayTo_String(PW3_ba);
			_s += ":" + T_SharedPoolDLL.HEXByteArrayTo_String(PW4_ba);
			return _s;
		}
	}
}
