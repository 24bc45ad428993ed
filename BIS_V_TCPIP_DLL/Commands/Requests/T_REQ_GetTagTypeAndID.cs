/*
 * Writes a single-phase request that consists only of the ASCII command character "U". PhaseIndex
 * always reads 1 and throws on any assignment, so code that advances phases must not set it for
 * this command.
 */
using System;
using System.IO;
using System.Text;

using BIS_V_TCPIP_DLL.Communication;
using BIS_V_TCPIP_DLL.Helpers;

namespace BIS_V_TCPIP_DLL.Commands.Requests {
	internal class T_REQ_GetTagTypeAndID : TA_ElnovexRequest, IF_ByteArraySerializable {
		#region Publics

		#region Propierties
		internal override int PhaseCount {
			get {
				return 1;
			}
		}

		internal override int PhaseIndex {
			get {
				return 1;
			}
			set {
				throw new NotImplementedException("This command contains only one phase!");
			}
		}

		internal override ENum_IMPL_FUNCTIONS Name {
			get {
				return ENum_IMPL_FUNCTIONS.GetTagTypeAndID;
			}
		}

		internal override string CommandId {
			get {
				return "U";
			}
		}


		#endregion

		#endregion

		#region Constructors
		public T_REQ_GetTagTypeAndID(T_Configuration cfg)
		: base(cfg) { }
		#endregion


		#region Publics-Methods
		public void ReadBytes(Stream stream) {
			throw new NotImplementedException();
		}


		/// <summary>
		/// No parameters and no STX byte follow, so the whole request is one byte long.
		/// </summary>
		public void WriteBytes(Stream stream) {
			Byte[] b = Encoding.ASCII.GetBytes(this.CommandId);
			stream.Write(b, 0, b.Length);
		}
		#endregion


		#region Overrides
		public override string ToString() {
			string s = "";

			s += "CommandID: " + this.CommandId;
			return s;
		}
		#endregion
	}
}
