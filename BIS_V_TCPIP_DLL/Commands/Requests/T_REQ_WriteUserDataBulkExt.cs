/*
 * Sends the "<" bulk write in two phases. Phase 1 writes the header in the same layout as the bulk
 * read (head digit, six-digit address, six-digit length, Subset, three-digit tag count, Bank) and
 * advances PhaseIndex to 2. Phase 2 writes STX, a six-digit count taken from the stored array, and
 * the whole array in one write, then sets ProtocolDone. InitClass puts the phase back to 1 and
 * clears the flag, so the same object can be sent again.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;

using BIS_V_TCPIP_DLL.Communication;
using BIS_V_TCPIP_DLL.Helpers;

namespace BIS_V_TCPIP_DLL.Commands.Requests {
	class T_REQ_WriteUserDataBulkExt : TA_ElnovexRequest, IF_ByteArraySerializable {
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
				return ENum_IMPL_FUNCTIONS.WriteUserDataBulkExt;
			}
		}

		internal override string CommandId {
			get {
				return "<";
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

		public string Subset { get; set; }

		public int MaxNumberOfTags { get; set; }

		public string Bank {
			get;
			set;
		}
		/// <summary>
		/// A null or empty value is ignored, and the previous array stays. Any other value is
		/// copied into a new array, so later edits by the caller do not change what phase 2 sends.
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
				// An oversized array is only reported through T_TraceClient as a warning, and it
				// is still stored. With 1,000,000 bytes, phase 2 then writes the seven-digit count
				// "1000000".
				if (len > MAX_BYTES_COUNT) {
					uint dataCount = len;
					string m = "Data bytes count is beyond the maximum! MAX: " + MAX_BYTES_COUNT.ToString() + ", data bytes count: " + dataCount.ToString();
					T_TraceClient.TraceMessDateTime(TraceEventType.Warning, "BIS_V_TCPIP_DLL.Commands.T_REQ_WriteUserDataBulkExt", "UserData_Bytes", "", m);
				}

				_userData_Bytes = new byte[len];
				Array.Copy(data, 0, _userData_Bytes, 0, len);
			}
		}
		byte[] _userData_Bytes;

		/// <summary>
		/// 999999 is the largest number that fits the six-digit count field written in phase 2.
		/// </summary>
		uint MAX_BYTES_COUNT = 999999;


		/// <summary>
		/// Starts at 1, so the first WriteBytes call sends the header.
		/// </summary>
		int _phaseIndex = 1;


		#endregion

		#endregion

		#region Constructors

		public T_REQ_WriteUserDataBulkExt(int headnumber, T_Configuration cfg)
		: base(cfg) {
			this.HeadNumber = headnumber;
		}

		#endregion
		#region Publics-Methods
		/// <summary>
		/// Resets the request so that the next WriteBytes starts again with the header.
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
					// Thrown for any phase other than 1 or 2.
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
			s += "|Subset: " + this.Subset;
			s += ", Max. Number of Tags: " + this.MaxNumberOfTags.ToString();
			s += ", Bank: " + this.Bank;
			return s;
		}
		#endregion

		#region Privates-Methods
		void WriteBytes01(Stream stream) {
			Byte[] b = Encoding.ASCII.GetBytes(this.CommandId);
			stream.Write(b, 0, b.Length);
			b = Encoding.ASCII.GetBytes(this.HeadNumber.ToString("D1"));
			stream.Write(b, 0, b.Length);
			// Address and length are zero-padded to six digits. Address 0 with length 64 gives
			// "000000000064".
			b = Encoding.ASCII.GetBytes(this.UserData_Address.ToString("D6"));
			stream.Write(b, 0, b.Length);
			b = Encoding.ASCII.GetBytes(this.UserData_Length.ToString("D6"));
			stream.Write(b, 0, b.Length);
			b = Encoding.ASCII.GetBytes(this.Subset);
			stream.Write(b, 0, b.Length);
			// Three digits for 0..999, so 12 tags becomes "012". Values of 1000 or more get four
			// digits and shift the Bank field.
			b = Encoding.ASCII.GetBytes(this.MaxNumberOfTags.ToString("D3"));
			stream.Write(b, 0, b.Length);
			b = Encoding.ASCII.GetBytes(this.Bank);
			stream.Write(b, 0, b.Length);
			PhaseIndex++;
		}
		/// <summary>
		/// The length sent here comes from the array, not from UserData_Length, so the two can
		/// disagree. This method leaves the phase index unchanged, so the caller can send it again
		/// for each reply, and marks the request done.
		/// </summary>
		void WriteBytes02(Stream stream) {
			Byte[] b = new byte[1] { T_SharedPoolDLL.STX };
			stream.Write(b, 0, b.Length);
			// UserData_Bytes must have been set before phase 2. If it was never set, the array is
			// null and reading its Length throws.
			Int32 n = this.UserData_Bytes.Length;
			b = Encoding.ASCII.GetBytes(n.ToString("D6"));
			stream.Write(b, 0, b.Length);
			stream.Write(this.UserData_Bytes, 0, this.UserData_Bytes.Length);
			ProtocolDone = true;
		}
		#endregion
	}
}
