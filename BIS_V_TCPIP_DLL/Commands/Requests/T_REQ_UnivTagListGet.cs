using System.IO;
using System.Text;

using BIS_V_TCPIP_DLL.Communication;
using BIS_V_TCPIP_DLL.Helpers;

namespace BIS_V_TCPIP_DLL.Commands.Requests {
	/// <summary>
	/// Lists the tags in range ("-" followed by "L"), sent in a single write.
	/// </summary>
	class T_REQ_UnivTagListGet : TA_ElnovexRequest, IF_ByteArraySerializable {
		#region Publics

		#region Propierties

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
				throw new System.NotImplementedException("This command contains only one phase!");
			}
		}

		internal override ENum_IMPL_FUNCTIONS Name {
			get {
				return ENum_IMPL_FUNCTIONS.UnivTagListGet;
			}
		}

		internal override string CommandId {
			get {
				return "-";
			}
		}

		internal string SubCommandId {
			get {
				return "L";
			}
		}

		/// <summary>
		/// HeadNumber 0..9
		/// </summary>
		public int HeadNumber {
			get;
			set;
		}

		/// <summary>
		/// The input value defines the maximum number  of  the response telegrams acc. to AcTypM?, The output  value corresponds to the actual number  of of response telegrams.
		/// </summary>
		public int MaxNumberOfTags { get; set; }

		/// <summary>
		/// Defines the destination  host  for the data  part of  the response  sent to PLC  via the bus controller
		/// </summary>
		public ENum_OutChannels OutChannel {
			get;
			set;
		}
		
		#endregion



		#endregion

		#region Constructors

		public T_REQ_UnivTagListGet(int headnum, T_Configuration cfg)
		: base(cfg) {
			this.HeadNumber = headnum;
		}

		#endregion


		#region Publics-Methods
		public void ReadBytes(Stream stream) {
			throw new System.NotImplementedException();
		}


		/// <summary>
		/// Layout: "-", "L", the head digit, MaxNumberOfTags as 3 digits, the OutChannel value,
		/// then the raw AckType byte.
		/// </summary>
		public void WriteBytes(Stream stream) {
			byte[] b = null;

			b = Encoding.ASCII.GetBytes(this.CommandId);
			stream.Write(b, 0, b.Length);
			b = Encoding.ASCII.GetBytes(this.SubCommandId);
			stream.Write(b, 0, b.Length);
			b = Encoding.ASCII.GetBytes(this.HeadNumber.ToString("D1"));
			stream.Write(b, 0, b.Length);
			// "D3" pads with leading zeros, so 5 is sent as "005". A value of 1000 or more writes
			// four digits and breaks the fixed layout.
			b = Encoding.ASCII.GetBytes(this.MaxNumberOfTags.ToString("D3"));
			stream.Write(b, 0, b.Length);
			int i = (int)this.OutChannel;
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
			s += "| MaxNumberOfTags: " + this.MaxNumberOfTags.ToString();
			s += ", OutChannel: " + this.OutChannel.ToString();
			s += ", AckType: " + this.AckType.ToString();
			return s;
		}
		#endregion
	}
}
