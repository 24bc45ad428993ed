using System;
using System.IO;
using System.Text;

using BIS_V_TCPIP_DLL.Communication;
using BIS_V_TCPIP_DLL.Helpers;

namespace BIS_V_TCPIP_DLL.Commands.Requests {
	/// <summary>
	/// Universal tag read ("-" followed by "R"), sent in a single write. The phase index is fixed
	/// at 1 and cannot be set.
	/// </summary>
	class T_REQ_UnivTagRead : TA_ElnovexRequest, IF_ByteArraySerializable {
		#region Publics

		#region Properties

		/// <summary>
		/// Always just one phase in this command!
		/// </summary>
		internal override int PhaseCount {
			get {
				return 1;
			}
		}

		/// <summary>
		/// Always just one phase in this command!
		/// </summary>
		internal override int PhaseIndex {
			get {
				return 1;
			}
			set {
				// Any attempt to change the phase throws, because this command has only one phase.
				throw new NotImplementedException("This command contains only one phase!");
			}
		}

		internal override ENum_IMPL_FUNCTIONS Name {
			get {
				return ENum_IMPL_FUNCTIONS.UnivTagRead;
			}
		}

		internal override string CommandId {
			get {
				return "-";
			}
		}

		internal string SubCommandId {
			get {
				return "R";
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
		/// Defines the destination host for the data part of the response sent to PLC  via the bus controller
		/// </summary>
		public ENum_OutChannels OutChannel { get; set; }
		#endregion

		#endregion

		#region Constructors

		public T_REQ_UnivTagRead(int headnum, T_Configuration cfg)
			: base(cfg) {
			this.HeadNumber = headnum;
			this.Reserved = 0;
		}

		#endregion


		#region Publics-Methods
		public void ReadBytes(Stream stream) {
			throw new NotImplementedException();
		}


		/// <summary>
		/// Layout: "-", "R", the head digit, Reserved as 3 digits, the OutChannel value as at least
		/// one digit, then AckType as one raw byte. For example, head 1 and channel 0 give
		/// "-R10000" followed by the ack byte.
		/// </summary>
		public void WriteBytes(Stream stream) {
			Byte[] b = null;

			b = Encoding.ASCII.GetBytes(this.CommandId);
			stream.Write(b, 0, b.Length);
			b = System.Text.Encoding.ASCII.GetBytes(this.SubCommandId);
			stream.Write(b, 0, b.Length);
			b = Encoding.ASCII.GetBytes(this.HeadNumber.ToString("D1"));
			stream.Write(b, 0, b.Length);
			b = Encoding.ASCII.GetBytes(this.Reserved.ToString("D3"));
			stream.Write(b, 0, b.Length);
			Int32 i = (int)this.OutChannel;
			b = Encoding.ASCII.GetBytes(i.ToString("D1"));
			stream.Write(b, 0, b.Length);
			b = new byte[1] { (byte)this.AckType };
			stream.Write(b, 0, b.Length);
		}
		#endregion



		#region Overrides
		public override string ToString() {
			string s = "";
			s += "CommandID: " + this.CommandId;
			s += ", SubCommandID: " + this.SubCommandId;
			s += ", HeadNumber: " + this.HeadNumber.ToString();
			s += "| Reserved: " + this.Reserved.ToString("D3");
			s += ", OutChannel: " + this.OutChannel.ToString();
			s += ", AckType: " + this.AckType.ToString();

			return s;
		}
		#endregion
	}
}
