/*
 * Builds the request that asks one head for several tags and writes it to a stream in two phases.
 * The first WriteBytes call sends the ASCII header: the command character, the head number, an E
 * or T selector, a three-digit tag limit and the subset text. It then moves PhaseIndex to 2. The
 * second call sends a single STX byte and sets ProtocolDone.
 */
using System;
using System.Text;
using System.IO;

using BIS_V_TCPIP_DLL.Communication;
using BIS_V_TCPIP_DLL.Helpers;


namespace BIS_V_TCPIP_DLL.Commands.Requests
{
	/// <summary>
	/// ,(x,E|=(Hdummy)Nxx/sssss(Hdummy)ttttttttdd(ssssssssssss...)(dd(ssssssssssss...))...
	/// </summary>
	internal class T_REQ_GetMultipleTagsExt : TA_ElnovexRequest, IF_ByteArraySerializable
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
				// The guard tests the stored index before the new value is assigned, so it throws
				// only once a number above PhaseCount is already held.
				if (_phaseIndex > PhaseCount)
					throw new NotImplementedException("This command contains only " + PhaseCount.ToString() + " phase!");

				_phaseIndex = value;
			}
		}
		internal override ENum_IMPL_FUNCTIONS Name
		{
			get { return ENum_IMPL_FUNCTIONS.GetMultipleTagsExt; }
		}
		internal override string CommandId
		{
			get { return ","; }
		}


		public int HeadNumber { get; set; }
		// Default: false -> TID
		public bool IsEPC { get; set; }
		// 1...255 or 0 -> for maximum possible
		public int MaxNumberOfTags { get; set; }
		// aa[TA][IO][st] -> Tag ID
		public string Subset { get; set; }


		public T_REQ_GetMultipleTagsExt(int headnumber, bool isepc, int maxnumoftags, string subset, T_Configuration cfg)
			: base(cfg)
		{
			HeadNumber = headnumber;
			IsEPC = isepc;
			MaxNumberOfTags = maxnumoftags;
			Subset = subset;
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

		public override string ToString()
		{
			string _s;

			_s = "";
			_s += "CommandID: " + CommandId;
			_s += ", HeadNumber: " + HeadNumber.ToString();
			_s += ", IsEPC: " + IsEPC.ToString();
			_s += ", MaxNumberOfTags: " + MaxNumberOfTags.ToString();
			_s += ", Subset: " + Subset;

			return _s;
		}


		private void WriteBytes01(Stream stream)
		{
			byte[] b;

			//Name (1 byte) 
			b = Encoding.ASCII.GetBytes(CommandId);
			stream.Write(b, 0, b.Length);

			//HeadNumber(1 byte)
			b = Encoding.ASCII.GetBytes(HeadNumber.ToString("D1"));
			// D1 sets only a minimum width: head 3 is written as "3" and head 12 as "12", so this
			// field is one character only for 0 to 9.
			stream.Write(b, 0, b.Length);

			// EPC or TID
			if (IsEPC)
			{
				// IsEPC picks the single selector letter: true sends "E" and false sends "T".
				b = Encoding.ASCII.GetBytes("E");
				stream.Write(b, 0, b.Length);
			}
			else
			{
				b = Encoding.ASCII.GetBytes("T");
				stream.Write(b, 0, b.Length);
			}

			//MaxNumberOfTags(3 bytes)
			b = Encoding.ASCII.GetBytes(MaxNumberOfTags.ToString("D3"));
			// D3 pads with zeros, so 5 becomes "005" and 0 becomes "000".
			stream.Write(b, 0, b.Length);

			//Subset()
			b = Encoding.ASCII.GetBytes(Subset);
			// Subset goes out as plain ASCII with no length prefix or padding, and a null Subset
			// makes GetBytes throw. After this write, PhaseIndex moves to 2 so the next call takes
			// the STX branch.
			stream.Write(b, 0, b.Length);

			{ int i = PhaseIndex; PhaseIndex = i + 1; }
		}

		private void WriteBytes02(Stream stream)
		{
			byte[] b = new byte[] { T_SharedPoolDLL.STX };		//get STX
			stream.Write(b, 0, b.Length);
			// ProtocolDone tells the caller the last phase is written; PhaseIndex is left at 2
			// here.
			ProtocolDone = true;
		}
	}
}
