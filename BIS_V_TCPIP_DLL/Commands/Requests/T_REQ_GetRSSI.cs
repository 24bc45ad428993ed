/*
 * Builds the RSSI query for one head as a two-phase write. Phase one sends the command character,
 * the head number and the RSSI type as three zero-padded digits, then moves PhaseIndex to 2. Phase
 * two sends an STX byte and sets ProtocolDone.
 */
using System;
using System.Text;
using System.IO;

using BIS_V_TCPIP_DLL.Communication;
using BIS_V_TCPIP_DLL.Helpers;


namespace BIS_V_TCPIP_DLL.Commands.Requests
{
	/// <summary>
	/// r(x,E2=(Hdummy)Nxx/sssss==
	/// </summary>
	internal class T_REQ_GetRSSI : TA_ElnovexRequest, IF_ByteArraySerializable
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
				// The guard compares the stored index, not the incoming value, with PhaseCount.
				if (_phaseIndex > PhaseCount)
					throw new NotImplementedException("This command contains only " + PhaseCount.ToString() + " phase!");

				_phaseIndex = value;
			}
		}
		internal override ENum_IMPL_FUNCTIONS Name
		{
			get { return ENum_IMPL_FUNCTIONS.GetRSSI; }
		}
		internal override string CommandId
		{
			get { return "r"; }
		}

		public int HeadNumber { get; set; }
		// 0,1,2
		public int RSSI_type { get; set; }




		public T_REQ_GetRSSI(int headnumber, string rssi_type_str, T_Configuration cfg)
			: base(cfg)
		{
			HeadNumber = headnumber;
			int _value = 0;
			// The type arrives as text. Anything int.TryParse rejects, such as "abc" or null,
			// leaves RSSI_type at 0, while "2" gives 2.
			if (int.TryParse(rssi_type_str, out _value))
				RSSI_type = _value;
			else
				RSSI_type = 0;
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
			// D1 is only a minimum width, so a head number of 10 or more adds digits.
			stream.Write(b, 0, b.Length);

			//RSSI_Type(3 bytes)
			b = Encoding.ASCII.GetBytes(RSSI_type.ToString("D3"));
			// Type 2 is sent as "002", which keeps this field three characters wide for 0 to 999.
			stream.Write(b, 0, b.Length);

			{ int i = PhaseIndex; PhaseIndex = i + 1; }
		}
		private void WriteBytes02(Stream stream)
		{
			byte[] b = new byte[] { T_SharedPoolDLL.STX };		//get STX
			stream.Write(b, 0, b.Length);

			ProtocolDone = true;
		}

		public override string ToString()
		{
			string _s;

			_s = "";
			_s += "CommandID: " + CommandId;
			_s += ", HeadNumber: " + HeadNumber.ToString();
			// ToString pads the type the same way as the wire format, so it shows "002" rather
			// than "2".
			_s += ", RSSI_type: " + RSSI_type.ToString("D3");

			return _s;
		}
	}
}
