/*
 * Builds the request that selects a custom parameter on one head, sent in two phases. Phase one
 * writes the command character, the head number and CustomParameter as decimal digits. Phase two
 * writes an STX byte, advances PhaseIndex to 3 and sets ProtocolDone. The head comes from the
 * constructor, while CustomParameter is assigned afterwards and is 0 if never set. InitClass puts
 * the phase state back to its start so the request can be written again.
 */
using System;
using System.Text;
using System.IO;

using BIS_V_TCPIP_DLL.Communication;
using BIS_V_TCPIP_DLL.Helpers;


namespace BIS_V_TCPIP_DLL.Commands.Requests
{
	/// <summary>
	/// $(x,E|=(Hdummy)Nxx/sssss(Hdummy)nnn==
	/// </summary>
	internal class T_REQ_SetCustomParam : TA_ElnovexRequest, IF_ByteArraySerializable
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
				// The limit of PhaseCount + 1 lets the final phase store 3 as its completion mark.
				// A value of 4 or more throws NotImplementedException.
				if (value > PhaseCount + 1)
					throw new NotImplementedException("This command contains only " + PhaseCount.ToString() + " phase!");

				_phaseIndex = value;
			}
		}
		internal override ENum_IMPL_FUNCTIONS Name
		{
			get { return ENum_IMPL_FUNCTIONS.SetCustomParam; }
		}
		internal override string CommandId
		{
			get { return "$"; }
		}

		public int HeadNumber { get; set; }
		// 0...4 -> Custom parameter
		public int CustomParameter { get; set; }




		public T_REQ_SetCustomParam(int headnumber, T_Configuration cfg)
			: base(cfg)
		{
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

			//CustomParameter(1 byte)
			b = Encoding.ASCII.GetBytes(CustomParameter.ToString("D1"));
			// Parameter 4 is written as "4". D1 is only a minimum width, so values of 10 or more
			// would add digits.
			stream.Write(b, 0, b.Length);

			{ int i = PhaseIndex; PhaseIndex = i + 1; }
		}
		private void WriteBytes02(Stream stream)
		{
			byte[] b = new byte[] { T_SharedPoolDLL.STX };		//get STX
			stream.Write(b, 0, b.Length);

			{ int i = PhaseIndex; PhaseIndex = i + 1; }
			// A later WriteBytes call falls to the default branch and throws Ex_ElnovexProtocol
			// until InitClass runs.
			ProtocolDone = true;
		}

		public override string ToString()
		{
			string _s;

			_s = "";
			_s += "CommandID: " + CommandId;
			_s += ", HeadNumber: " + HeadNumber.ToString();
			_s += ", CustomParameter: " + CustomParameter.ToString();

			return _s;
		}
	}
}
