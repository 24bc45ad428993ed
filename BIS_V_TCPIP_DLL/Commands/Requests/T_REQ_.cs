/*
 * Builds a two-phase request: the first WriteBytes call writes the command character "?" followed
 * by the head number as ASCII digits, and the second writes a single STX byte. WriteBytes chooses
 * the phase from PhaseIndex, and each private writer increments it, so the calls must come in
 * order 1 then 2. After phase 2, PhaseIndex is 3 and ProtocolDone is true. A further call then
 * throws the protocol exception unless PhaseIndex is first set back to 1.
 */
using System;
using System.IO;
using System.Text;

using BIS_V_TCPIP_DLL.Communication;
using BIS_V_TCPIP_DLL.Helpers;

namespace BIS_V_TCPIP_DLL.Commands.Requests {
	class T_REQ_ : TA_ElnovexRequest, IF_ByteArraySerializable {
		#region Publics

		#region Properties

		/// <summary>
		/// Marks all sending process as done.
		/// </summary>
		private bool _protocolDone;
		/// <summary>
		/// Becomes true only at the end of phase 2, and nothing in this class sets it back to
		/// false.
		/// </summary>
		public bool ProtocolDone {
			get { return _protocolDone; }
			private set { _protocolDone = value; }
		}

		internal override int PhaseCount {
			get {
				return 2;
			}
		}

		internal override int PhaseIndex {
			get {
				return _phaseIndex;
			}
			set {
				// The new value is checked: one past PhaseCount, where the last phase leaves it, is
				// allowed, and setting it back to 1 works.
				if (value > PhaseCount + 1) {
					throw new NotImplementedException("This command contains only " + PhaseCount.ToString() + " phase!");
				}
				_phaseIndex = value;
			}
		}

		internal override ENum_IMPL_FUNCTIONS Name {
			get {
				return ENum_IMPL_FUNCTIONS._Nothing;
			}
		}

		internal override string CommandId {
			get {
				return "?";
			}
		}

		/// <summary>
		/// 1 stelliges Integer statt X[1]
		/// </summary>
		public Int32 HeadNumber {
			get;
			set;
		}

		/// <summary>
		/// Starts at 1, so the first WriteBytes call sends the command text.
		/// </summary>
		int _phaseIndex = 1;


		#endregion

		#endregion

		#region	Constructors 

		public T_REQ_(int headnumber, T_Configuration cfg)
			: base(cfg) {
			this.HeadNumber = headnumber;
		}

		#endregion


		#region Publics-Methods
		public void ReadBytes(Stream stream) {
			throw new NotImplementedException();
		}


		public void WriteBytes(Stream stream) {
			switch (this.PhaseIndex) {
				case 1:
					WriteBytes01(stream);
					break;
				case 2:
					WriteBytes02(stream);
					break;
				default:
					// Reached for any phase other than 1 or 2, for example the 3 that phase 2
					// leaves behind.
					throw new Ex_ElnovexProtocol(false, (byte)ENum_ErrCodes.PROTOCOL_ERROR);
			}
		}
		#endregion


		#region Privates-Methods
		void WriteBytes01(Stream stream) {
			Byte[] b = Encoding.ASCII.GetBytes(this.CommandId);
			stream.Write(b, 0, b.Length);
			// "D1" pads to at least one digit but does not truncate, so head 7 writes "7" while
			// head 12 writes the two bytes "12".
			b = Encoding.ASCII.GetBytes(this.HeadNumber.ToString("D1"));
			stream.Write(b, 0, b.Length);
			PhaseIndex++;
		}
		void WriteBytes02(Stream stream) {
			Byte[] b = new byte[1] { T_SharedPoolDLL.STX };
			stream.Write(b, 0, b.Length);
			// Moves the index to 3, past the last phase, which the setter's bound still allows.
			PhaseIndex++;
			ProtocolDone = true;
		}

		#endregion

		#region Overrides
		public override string ToString() {
			string s = "";
			s += "CommandID: " + this.CommandId;
			s += ", HeadNumber: " + this.HeadNumber.ToString();
			return s;
		}
		#endregion
	}
}
