/*
 * Sends the ">" request: phase 1 writes a header of one head digit, a six-digit address, a
 * six-digit length, the Subset text, a three-digit tag count and the Bank text, then advances
 * PhaseIndex to 2. Phase 2 writes a single STX byte and changes neither PhaseIndex nor
 * ProtocolDone. As a result, every further WriteBytes call writes another STX until something else
 * changes the index.
 */
using System;
using System.IO;
using System.Text;

using BIS_V_TCPIP_DLL.Communication;
using BIS_V_TCPIP_DLL.Helpers;

namespace BIS_V_TCPIP_DLL.Commands.Requests {
	class T_REQ_ReadUserDataBulkExt : TA_ElnovexRequest, IF_ByteArraySerializable {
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
				return ENum_IMPL_FUNCTIONS.ReadUserDataBulkExt;
			}
		}

		internal override string CommandId {
			get {
				return ">";
			}
		}

		/// <summary>
		/// HeadNumber 0..9
		/// </summary>
		public int HeadNumber {
			get;
			set;
		}

		public uint UserData_Address { get; set; }

		public uint UserData_Length { get; set; }

		/// <summary>
		/// Subset and Bank are written as raw ASCII without padding or a length prefix, so their
		/// lengths shift everything after them. Both must be set before phase 1, because
		/// Encoding.GetBytes rejects a null string.
		/// </summary>
		public string Subset { get; set; }

		public int MaxNumberOfTags { get; set; }

		public string Bank {
			get;
			set;
		}


		/// <summary>
		/// Starts at 1, so the first WriteBytes call sends the header.
		/// </summary>
		int _phaseIndex = 1;


		#endregion

		#endregion

		#region	Constructors 
		public T_REQ_ReadUserDataBulkExt(int headnumber, T_Configuration cfg)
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
					// Any PhaseIndex other than 1 or 2 reaches this exception.
					throw new Ex_ElnovexProtocol(false, (byte)ENum_ErrCodes.PROTOCOL_ERROR);
			}
		}
		#endregion



		#region Overrides
		public override string ToString() {
			string s = "";
			s += "CommandID: " + this.CommandId;
			s += ", HeadNumber: " + this.HeadNumber.ToString();
			s += ", StartAddress: " + this.UserData_Address.ToString();
			s += ", Length: " + this.UserData_Length.ToString();
			s += ", Subset: " + this.Subset;
			s += ", MaxNumberOfTags: " + this.MaxNumberOfTags.ToString();
			s += ", Bank: " + this.Bank;
			return s;
		}
		#endregion

		#region Privates-Methods
		void WriteBytes01(Stream stream) {
			Byte[] b = Encoding.ASCII.GetBytes(this.CommandId);
			stream.Write(b, 0, b.Length);
			// "D1" never truncates, so head numbers above 9 would add extra digits to the header.
			b = Encoding.ASCII.GetBytes(this.HeadNumber.ToString("D1"));
			stream.Write(b, 0, b.Length);
			// Both fields are zero-padded to six digits. Address 100 with length 32 gives
			// "000100000032".
			b = Encoding.ASCII.GetBytes(this.UserData_Address.ToString("D6"));
			stream.Write(b, 0, b.Length);
			b = Encoding.ASCII.GetBytes(this.UserData_Length.ToString("D6"));
			stream.Write(b, 0, b.Length);
			b = Encoding.ASCII.GetBytes(this.Subset);
			stream.Write(b, 0, b.Length);
			// "D3" gives three digits for 0..999, so 5 tags is sent as "005".
			b = Encoding.ASCII.GetBytes(this.MaxNumberOfTags.ToString("D3"));
			stream.Write(b, 0, b.Length);
			b = Encoding.ASCII.GetBytes(this.Bank);
			stream.Write(b, 0, b.Length);
			PhaseIndex++;
		}
		void WriteBytes02(Stream stream) {
			Byte[] b = new byte[1] { T_SharedPoolDLL.STX };
			// Only STX is written here, and PhaseIndex stays at 2.
			stream.Write(b, 0, b.Length);
		}
		#endregion
	}
}
