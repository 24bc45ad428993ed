/*
 * Sends an IO-Link output command in two phases. Phase 1 writes "/" followed by one pin character
 * and one value character, and phase 2 writes an STX byte and sets ProtocolDone. WriteBytes
 * dispatches on PhaseIndex, and each writer increments it. InitClass puts PhaseIndex back to 1 and
 * clears ProtocolDone, which lets the same object send the command again.
 */
using System;
using System.IO;
using System.Text;

using BIS_V_TCPIP_DLL.Communication;
using BIS_V_TCPIP_DLL.Helpers;

namespace BIS_V_TCPIP_DLL.Commands.Requests {
	class T_REQ_IOlinkSetOutput : TA_ElnovexRequest, IF_ByteArraySerializable {
		#region Publics

		#region Propierties

		bool _protocolDone;
		/// <summary>
		/// Marks all sending process as done.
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
				// Values up to PhaseCount + 1, that is 3, are accepted, because phase 2 increments
				// the index to 3. Anything larger throws.
				if (value > PhaseCount + 1) {
					throw new NotImplementedException("This command contains only " + PhaseCount.ToString() + " phase!");
				}
				_phaseIndex = value;
			}
		}

		internal override ENum_IMPL_FUNCTIONS Name {
			get {
				return ENum_IMPL_FUNCTIONS.IOlink_SetOutput;
			}
		}

		internal override string CommandId {
			get {
				return "/";
			}
		}

		public uint PinNumber {
			get;
			set;
		}

		public uint PinValue {
			get;
			set;
		}

		int _phaseIndex = 1;


		#endregion

		#endregion

		#region Constructors

		public T_REQ_IOlinkSetOutput(uint _pin_number, uint _pin_value, T_Configuration cfg)
		: base(cfg) {
			this.PinNumber = _pin_number;
			this.PinValue = _pin_value;
		}


		#endregion


		#region Publics-Methods
		/// <summary>
		/// Call this before reusing the object. Without it, PhaseIndex stays at 3 and the next
		/// WriteBytes throws.
		/// </summary>
		public void InitClass() {
			PhaseIndex = 1;
			ProtocolDone = false;
		}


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
					// Any PhaseIndex other than 1 or 2 ends here, including the 3 left after a
					// finished send.
					throw new Ex_ElnovexProtocol(false, (byte)ENum_ErrCodes.PROTOCOL_ERROR);
			}
		}
		#endregion



		#region Overrides
		public override string ToString() {
			string s = "";

			s += "CommandID: " + this.CommandId;
			s += ", PinNumber: " + this.PinNumber.ToString();
			s += ", Pinvalue: " + this.PinValue.ToString();
			return s;
		}
		#endregion

		#region Privates-Methods
		void WriteBytes01(Stream stream) {
			Byte[] b = Encoding.ASCII.GetBytes(this.CommandId);
			stream.Write(b, 0, b.Length);
			// Each value contributes only its first character. Pin 2 with value 1 gives "/21", so
			// both are expected to be single digits.
			b = Encoding.ASCII.GetBytes(this.PinNumber.ToString("D1"));
			stream.Write(b, 0, 1);
			b = Encoding.ASCII.GetBytes(this.PinValue.ToString("D1"));
			stream.Write(b, 0, 1);
			PhaseIndex++;
		}
		void WriteBytes02(Stream stream) {
			Byte[] b = new byte[1] { T_SharedPoolDLL.STX };
			stream.Write(b, 0, b.Length);
			PhaseIndex++;
			// Set together with the index step, so a caller can check this flag instead of
			// comparing PhaseIndex with PhaseCount.
			ProtocolDone = true;
		}
		#endregion
	}
}
