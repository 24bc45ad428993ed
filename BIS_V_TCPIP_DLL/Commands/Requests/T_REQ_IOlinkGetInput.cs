/*
 * Sends an IO-Link input query in two phases. Phase 1 writes "*" followed by one character of the
 * pin number, and phase 2 writes an STX byte and marks the request done. WriteBytes chooses the
 * writer from PhaseIndex, and each writer increments it, so the two calls must come in order. This
 * class has no reset method, so sending again means setting PhaseIndex back to 1 from inside the
 * assembly.
 */
using System;
using System.IO;
using System.Text;

using BIS_V_TCPIP_DLL.Communication;
using BIS_V_TCPIP_DLL.Helpers;

namespace BIS_V_TCPIP_DLL.Commands.Requests {
	class T_REQ_IOlinkGetInput : TA_ElnovexRequest, IF_ByteArraySerializable {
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
				if (_phaseIndex > PhaseCount) {
					throw new NotImplementedException("This command contains only " + PhaseCount.ToString() + " phase!");
				}
				_phaseIndex = value;
			}
		}

		internal override ENum_IMPL_FUNCTIONS Name {
			get {
				return ENum_IMPL_FUNCTIONS.IOlink_GetInput;
			}
		}

		internal override string CommandId {
			get {
				return "*";
			}
		}

		public uint PinNumber {
			get;
			set;
		}

		/// <summary>
		/// Starts at 1, so the first WriteBytes call writes the command and pin.
		/// </summary>
		int _phaseIndex = 1;


		#endregion

		#endregion

		#region Constructors

		public T_REQ_IOlinkGetInput(uint _pin_number, T_Configuration cfg)
		: base(cfg) {
			this.PinNumber = _pin_number;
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
					// Thrown for any phase other than 1 or 2, such as the 3 left after the STX
					// byte was sent.
					throw new Ex_ElnovexProtocol(false, (byte)ENum_ErrCodes.PROTOCOL_ERROR);
			}
		}
		#endregion



		#region Overrides
		public override string ToString() {
			string s = "";

			s += "CommandID: " + this.CommandId;
			s += ", PinNumber: " + this.PinNumber.ToString();
			return s;
		}
		#endregion

		#region Privates-Methods
		void WriteBytes01(Stream stream) {
			Byte[] b = Encoding.ASCII.GetBytes(this.CommandId);
			stream.Write(b, 0, b.Length);
			// Only the first formatted character is written. Pin 4 sends "4", but pin 12 would
			// send just "1", so the pin number is expected to lie in 0..9.
			b = Encoding.ASCII.GetBytes(this.PinNumber.ToString("D1"));
			stream.Write(b, 0, 1);
			PhaseIndex++;
		}
		void WriteBytes02(Stream stream) {
			Byte[] b = new byte[1] { T_SharedPoolDLL.STX };
			stream.Write(b, 0, b.Length);
			PhaseIndex++;
			// ProtocolDone stays true from here on, because no method in this class clears it.
			ProtocolDone = true;
		}
		#endregion
	}
}
