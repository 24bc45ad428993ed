/*
 * Builds the universal tag write in two phases. Phase 1 writes "-" and "W", one head digit, the
 * three-digit Reserved field, one InChannel digit and the AckType as a raw byte. Phase 2 writes
 * DataString as ASCII and sets ProtocolDone. Unlike the other two-phase requests here, no STX byte
 * is written. The PhaseIndex setter accepts any value, so a caller can set it back to 1 to resend,
 * while any value other than 1 or 2 makes WriteBytes throw.
 */
using System;
using System.IO;
using System.Text;

using BIS_V_TCPIP_DLL.Communication;
using BIS_V_TCPIP_DLL.Helpers;

namespace BIS_V_TCPIP_DLL.Commands.Requests {
	class T_REQ_UnivTagWrite : TA_ElnovexRequest, IF_ByteArraySerializable {
		#region Publics

		#region Properties

		bool _protocolDone;
		/// <summary>
		/// Marks all sending process as done.
		/// </summary>
		internal bool ProtocolDone {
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
			// No range check is done here, so the bound is enforced only by the default branch in
			// WriteBytes.
			set {
				_phaseIndex = value;
			}
		}

		internal override ENum_IMPL_FUNCTIONS Name {
			get {
				return ENum_IMPL_FUNCTIONS.UnivTagWrite;
			}
		}

		internal override string CommandId {
			get {
				return "-";
			}
		}

		internal string SubCommandId {
			get {
				return "W";
			}
		}


		/// <summary>
		/// HeadNumber 0..9
		/// </summary>
		public Int32 HeadNumber {
			get;
			set;
		}

		/// <summary>
		/// Reserved: output value is always 0, input value must be a maximum of 0.
		/// </summary>
		public Int32 Reserved { get; set; }

		/// <summary>
		/// Defines how to send the data part via the bus controller
		/// </summary>
		public ENum_InChannels InChannel { get; set; }


		
		/// <summary>
		/// ASCII hexadecimal input value  of the out chanel
		/// </summary>
		public String DataString { get; set; }

		/// <summary>
		/// Starts at 1, so the first WriteBytes call sends the header.
		/// </summary>
		int _phaseIndex = 1;

		#endregion

		#endregion

		#region Constructors

		public T_REQ_UnivTagWrite(int headnum, T_Configuration cfg)
			: base(cfg) {
			this.HeadNumber = headnum;
			this.Reserved = 0; // Reserved: output value is always 0, input value must be a maximum of 0.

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
					// Thrown when PhaseIndex is anything other than 1 or 2, for example 3 after
					// DataString has been sent.
					throw new Ex_ElnovexProtocol(false, (byte)ENum_ErrCodes.PROTOCOL_ERROR);
			}
		}
		#endregion



		#region Privates-Methods
		/// <summary>
		/// Public, so a direct call also advances PhaseIndex, and the next WriteBytes goes straight
		/// to phase 2.
		/// </summary>
		public void WriteBytes01(Stream stream) {
			Byte[] b = null;

			b = Encoding.ASCII.GetBytes(this.CommandId);
			stream.Write(b, 0, b.Length);
			b = Encoding.ASCII.GetBytes(this.SubCommandId);
			stream.Write(b, 0, b.Length);
			b = Encoding.ASCII.GetBytes(this.HeadNumber.ToString("D1"));
			stream.Write(b, 0, b.Length);
			// Reserved is zero-padded to three digits, so the constructor's 0 is sent as "000".
			b = Encoding.ASCII.GetBytes(this.Reserved.ToString("D3"));
			stream.Write(b, 0, b.Length);
			// The enum's numeric value is sent as one ASCII digit. A channel value of 3 becomes
			// "3".
			Int32 i = (int)this.InChannel;
			b = Encoding.ASCII.GetBytes(i.ToString("D1"));
			stream.Write(b, 0, b.Length);
			// AckType goes out as its numeric value in a single byte, not as ASCII digits.
			b = new byte[1] { (byte)this.AckType };
			stream.Write(b, 0, b.Length);

			PhaseIndex++;
		}
		private void WriteBytes02(Stream stream) {
			Byte[] b = null;

			// DataString is sent with no length field and no STX before it. A null DataString
			// makes GetBytes throw.
			b = Encoding.ASCII.GetBytes(this.DataString);
			stream.Write(b, 0, b.Length);
			PhaseIndex++;
			ProtocolDone = true;
		}

		#endregion

		#region Overrides
		/// <summary>
		/// DataString is not included in this text.
		/// </summary>
		public override string ToString() {
			string s = "";
			s += "CommandID: " + this.CommandId;
			s += ", SubCommandID: " + this.SubCommandId;
			s += ", HeadNumber: " + this.HeadNumber.ToString();
			s += "| Reserved: " + this.Reserved.ToString("D3");
			s += ", InChannel: " + this.InChannel.ToString();
			s += ", AckType: " + this.AckType.ToString();

			return s;
		}
		#endregion
	}
}
