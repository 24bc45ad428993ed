/*
 * Builds a lock request for one head that carries a mask and an action, each split into a high and
 * a low part, written in two phases. Phase one writes the command character, the head number, then
 * MaskHigh, MaskLow, ActionHigh and ActionLow as raw bytes. Phase two writes only an STX byte,
 * advances PhaseIndex to 3 and sets ProtocolDone. Each part setter stores a private copy of at
 * most two bytes, and InitClass resets the phase state for another send.
 */
using System;
using System.Text;
using System.IO;

using BIS_V_TCPIP_DLL.Communication;
using BIS_V_TCPIP_DLL.Helpers;


namespace BIS_V_TCPIP_DLL.Commands.Requests
{
	/// <summary>
	/// l(x)ttmmmmmmmmmmmmmmmmmmmmmmmmmmaaaaaaaaaaaaaaaaaaaaaaaaaa==
	/// </summary>
	internal class T_REQ_SetLock : TA_ElnovexRequest, IF_ByteArraySerializable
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
				// Allowing up to PhaseCount + 1 lets phase two store 3 as its completion mark. A
				// value of 4 or more throws NotImplementedException.
				if (value > PhaseCount + 1)
					throw new NotImplementedException("This command contains only " + PhaseCount.ToString() + " phase!");

				_phaseIndex = value;
			}
		}
		internal override ENum_IMPL_FUNCTIONS Name
		{
			get { return ENum_IMPL_FUNCTIONS.SetLock; }
		}
		internal override string CommandId
		{
			get { return "l"; }
		}


		public int HeadNumber { get; set; }

		private byte[] _maskLow_ba;
		public byte[] MaskLow_ba
		{
			get { return _maskLow_ba; }
			set
			{
				// Null or empty input keeps the previous value. Longer input keeps only its first
				// two bytes, so {0x00, 0xFF, 0x01} stores {0x00, 0xFF}. Copying keeps later
				// changes to the caller's array out of the request.
				byte[] source = value;
				// check input
				if ((source == null) || (source.Length == 0))
					return;
				int _length = source.Length;
				if (_length > 2) _length = 2;
				// create new array, copy the data and store it
				_maskLow_ba = new byte[_length];
				Array.Copy(source, 0, _maskLow_ba, 0, _length);
			}
		}
		private byte[] _maskHigh_ba;
		public byte[] MaskHigh_ba
		{
			get { return _maskHigh_ba; }
			set
			{
				// This follows the same rule as MaskLow_ba: null or empty input is ignored, and
				// anything past two bytes is dropped.
				byte[] source = value;
				// check input
				if ((source == null) || (source.Length == 0))
					return;
				int _length = source.Length;
				if (_length > 2) _length = 2;
				// create new array, copy the data and store it
				_maskHigh_ba = new byte[_length];
				Array.Copy(source, 0, _maskHigh_ba, 0, _length);
			}
		}
		private byte[] _actionLow_ba;
		public byte[] ActionLow_ba
		{
			get { return _actionLow_ba; }
			set
			{
				// This also follows the MaskLow_ba rule, keeping a copy of at most two bytes.
				byte[] source = value;
				// check input
				if ((source == null) || (source.Length == 0))
					return;
				int _length = source.Length;
				if (_length > 2) _length = 2;
				// create new array, copy the data and store it
				_actionLow_ba = new byte[_length];
				Array.Copy(source, 0, _actionLow_ba, 0, _length);
			}
		}
		private byte[] _actionHigh_ba;
		public byte[] ActionHigh_ba
		{
			get { return _actionHigh_ba; }
			set
			{
				// This also follows the MaskLow_ba rule, keeping a copy of at most two bytes.
				byte[] source = value;
				// check input
				if ((source == null) || (source.Length == 0))
					return;
				int _length = source.Length;
				if (_length > 2) _length = 2;
				// create new array, copy the data and store it
				_actionHigh_ba = new byte[_length];
				Array.Copy(source, 0, _actionHigh_ba, 0, _length);
			}
		}



		public T_REQ_SetLock(int headnumber, T_Configuration cfg)
			: base(cfg)
		{
			// The mask and action parts start as null and are left out of the packet until
			// assigned.
			HeadNumber = headnumber;
		}
		public void InitClass()
		{
			// Setting 1 passes the guard, and clearing ProtocolDone marks the new run as
			// unfinished.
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

			//Mask (2 bytes)
			if ((MaskHigh_ba != null) && (MaskHigh_ba.Length != 0))
				stream.Write(MaskHigh_ba, 0, MaskHigh_ba.Length);
			// MaskLow follows MaskHigh, and the action parts below keep the same high-then-low
			// order. When all four parts hold two bytes, phase one carries eight raw bytes after
			// the head digit. A part that is unset is left out rather than padded.
			if ((MaskLow_ba != null) && (MaskLow_ba.Length != 0))
				stream.Write(MaskLow_ba, 0, MaskLow_ba.Length);

			//Action (2 bytes)
			if ((ActionHigh_ba != null) && (ActionHigh_ba.Length != 0))
				stream.Write(ActionHigh_ba, 0, ActionHigh_ba.Length);
			if ((ActionLow_ba != null) && (ActionLow_ba.Length != 0))
				stream.Write(ActionLow_ba, 0, ActionLow_ba.Length);

			{ int i = PhaseIndex; PhaseIndex = i + 1; }
		}
		private void WriteBytes02(Stream stream)
		{
			byte[] b = new byte[] { T_SharedPoolDLL.STX };		//get STX
			stream.Write(b, 0, b.Length);
			//no data to send

			{ int i = PhaseIndex; PhaseIndex = i + 1; }
			// PhaseIndex is now 3, so another WriteBytes call throws Ex_ElnovexProtocol until
			// InitClass runs.
			ProtocolDone = true;
		}

		public override string ToString()
		{
			string _s;

			_s = "";
			_s += "CommandID: " + CommandId;
			_s += ", HeadNumber: " + HeadNumber.ToString();
			// The high parts are listed before the low parts, which matches the order on the wire.
			_s += "|Mask High: " + T_SharedPoolDLL.HEXByteArrayTo_String(MaskHigh_ba);
			_s += ", Mask Low: " + T_SharedPoolDLL.HEXByteArrayTo_String(MaskLow_ba);
			_s += "|Action High: " + T_SharedPoolDLL.HEXByteArrayTo_String(ActionHigh_ba);
			_s += ", Action Low: " + T_SharedPoolDLL.HEXByteArrayTo_String(ActionLow_ba);

			return _s;
		}
	}
}
