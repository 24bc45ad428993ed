/*
 * Sends the "&" command in two stages. Phase 1 writes a header of six-digit address, six-digit
 * length, one head digit and the bank text, and sets up chunking. Each later phase-2 call writes
 * STX, a six-digit byte count and the next chunk of at most 1024 bytes from UserData_Bytes,
 * advancing offset. Once offset plus the chunk reaches UserData_Length, PhaseIndex goes to 3 and
 * ProtocolDone is set. UserData_Bytes must hold at least UserData_Length bytes before phase 2
 * starts.
 */
using System;
using System.IO;
using System.Text;

using BIS_V_TCPIP_DLL.Communication;
using BIS_V_TCPIP_DLL.Helpers;

namespace BIS_V_TCPIP_DLL.Commands.Requests {
	class T_REQ_InitCRCExt : TA_ElnovexRequest, IF_ByteArraySerializable {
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
				if (value > PhaseCount + 1) {
					throw new NotImplementedException("This command contains only " + PhaseCount.ToString() + " phase!");
				}
				_phaseIndex = value;
			}
		}

		internal override ENum_IMPL_FUNCTIONS Name {
			get {
				return ENum_IMPL_FUNCTIONS.InitCRCExt;
			}
		}

		internal override string CommandId {
			get {
				return "&";
			}
		}

		public uint UserData_Address { get; set; }

		public uint UserData_Length { get; set; }

		/// <summary>
		/// These carry the chunk position between phase-2 calls. Only WriteBytes01 initialises
		/// them, so phase 2 relies on phase 1 having run first.
		/// </summary>
		uint offset, packet_size;

		int _phaseIndex = 1;

		/// <summary>
		/// HeadNumber 0..9
		/// </summary>
		public int HeadNumber {
			get;
			set;
		}

		/// <summary>
		/// Defaults to "U" and is sent unpadded, so a one-character value keeps the header layout
		/// fixed.
		/// </summary>
		string _bank = "U";
		/// <summary>
		/// Memory Bank: {R:Reserved; U:User; T:TId; E:Epc}
		/// </summary>
		public string Bank {
			get {
				return _bank;
			}
			set {
				_bank = value;
			}
		}

		/// <summary>
		/// Holds the size of the most recent chunk, which each phase-2 call updates.
		/// </summary>
		public uint NumberOfBytes {
			get;
			private set;
		}

		/// <summary>
		/// The setter ignores null or empty arrays and keeps the previous contents. Otherwise it
		/// stores its own copy, so later changes to the caller's array do not alter what is sent.
		/// </summary>
		public byte[] UserData_Bytes {
			get {
				return _userData_Bytes;
			}
			set {
				byte[] data = value;
				if (data == null || data.Length == 0) {
					return;
				}
				uint len = (uint)data.Length;
				_userData_Bytes = new byte[len];
				Array.Copy(data, 0, _userData_Bytes, 0, len);
			}
		}
		byte[] _userData_Bytes;




		#endregion

		#endregion

		#region Constructors

		public T_REQ_InitCRCExt(int headnumber, T_Configuration cfg)
		: base(cfg) {
			this.HeadNumber = headnumber;
		}

		#endregion

		#region Publics-Methods
		/// <summary>
		/// Resets the phase and done flag for another send. offset and packet_size are reset only
		/// when phase 1 runs again.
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
					throw new Ex_ElnovexProtocol(false, (byte)ENum_ErrCodes.PROTOCOL_ERROR);
			}
		}
		#endregion



		#region Overrides
		public override string ToString() {
			string s = "";
			s += "CommandID: " + this.CommandId;
			s += ", Head: " + this.HeadNumber.ToString();
			s += ", StartAddress: " + this.UserData_Address.ToString();
			s += ", Length: " + this.UserData_Length.ToString();
			s += ", UserData_Bytes: |" + T_SharedPoolDLL.ByteArrayToStringLineBreak(true, this.UserData_Bytes);
			s += ", Bank: " + this.Bank;
			return s;
		}
		#endregion

		#region Privates-Methods
		void WriteBytes01(Stream stream) {
			Byte[] b = Encoding.ASCII.GetBytes(this.CommandId);
			stream.Write(b, 0, b.Length);
			// "D6" pads to six digits, so address 42 is sent as "000042". Values above 999999 come
			// out longer.
			b = Encoding.ASCII.GetBytes(this.UserData_Address.ToString("D6"));
			stream.Write(b, 0, b.Length);
			b = Encoding.ASCII.GetBytes(this.UserData_Length.ToString("D6"));
			stream.Write(b, 0, b.Length);
			b = Encoding.ASCII.GetBytes(this.HeadNumber.ToString("D1"));
			stream.Write(b, 0, b.Length);
			b = Encoding.ASCII.GetBytes(this.Bank);
			stream.Write(b, 0, b.Length);
			offset = 0;
			// The first chunk is capped at 1024 bytes. Length 2500 gives 1024, and length 300
			// gives 300.
			if (this.UserData_Length > 1024) {
				packet_size = 1024;
			} else {
				packet_size = this.UserData_Length;
			}

			PhaseIndex++;
		}
		void WriteBytes02(Stream stream) {
			Byte[] b = new byte[1] { T_SharedPoolDLL.STX };
			stream.Write(b, 0, b.Length);
			// The count field repeats the chunk size, so a full chunk is announced as "001024".
			this.NumberOfBytes = (uint)packet_size;
			b = Encoding.ASCII.GetBytes(this.NumberOfBytes.ToString("D6"));
			stream.Write(b, 0, b.Length);
			b = new byte[packet_size];
			Array.Copy(this.UserData_Bytes, offset, b, 0, packet_size);
			stream.Write(b, 0, (int)packet_size);
			// Worked example for length 2500: chunks of 1024 bytes at offset 0, 1024 bytes at
			// offset 1024 and 452 bytes at offset 2048. At the last one, 2048 + 452 = 2500, so the
			// third phase-2 call finishes the request.
			if ((offset + packet_size) == this.UserData_Length) {
				PhaseIndex++;
				ProtocolDone = true;
			} else {
				offset += packet_size;
				if ((this.UserData_Length - offset) > 1024) {
					packet_size = 1024;
				} else {
					packet_size = (this.UserData_Length - offset);
				}
			}
		}
		#endregion
	}
}
