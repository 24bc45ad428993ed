using System;
using System.Xml.Serialization;
using System.Security.Cryptography;
using System.Text;
using System.Linq.Expressions;
using System.IO;

using BIS_V_TCPIP_DLL.Commands;
using BIS_V_TCPIP_DLL.Commands.Responses_UHF;
using BIS_V_TCPIP_DLL.Communication;

namespace BIS_V_TCPIP_DLL.Commands.Requests_UHF
{
	// #################################################################################
	#region REQUESTS
	
	/// <summary>
	/// Check synchrodata of UHF communication
	/// </summary>
	internal class T_REQ_UHF_CheckSynchron : TA_ElnovexRequest, IF_ByteArraySerializable
	{
		/// <summary>
		/// Initialize defaults
		/// </summary>
		/// <param name="headnumber">Number of UHF head</param>
		/// <param name="isepc">EPC = TRUE / TID = FALSE</param>
		/// <param name="maxnumoftags">Maximum number of tags to check</param>
		public T_REQ_UHF_CheckSynchron(int headnumber, bool isepc, int maxnumoftags, T_Configuration cfg)
			:base(cfg)
		{
			this.HeadNumber   = headnumber;
			this.IsEPC        = isepc;
			this.NumberOfTags = maxnumoftags;
		}

		// #################################################################################
		/// <summary>
		/// Number of phases the command requires for complete execution.
		/// <para>Most of commands has just one phase. Some of them requires more phases.
		/// Number phases also represents Count of responses command execution will return.</para>
		/// </summary>
		internal override int PhaseCount
		{
			// One phase, so exactly one response is expected.
			get { return 1; }
		}
		
		/// <summary>
		/// Currently executed request phase.
		/// </summary>
		internal override int PhaseIndex
		{
			get { return 1; }
			// Throws on any assignment, so callers must not set the phase index on this command.
			set { throw new NotImplementedException("This command contains only one phase!"); }
		}
		
		/// <summary>
		/// Return C# Enum item of this command.
		/// </summary>
		internal override ENum_IMPL_FUNCTIONS Name 	
		{ 
			get { return ENum_IMPL_FUNCTIONS.UHF_CheckSynchron; } 
		}
		
		/// <summary>
		/// Return command ID.
		/// </summary>
		internal override string CommandId 
		{ 
			get { return "S"; } 
		}

		// #################################################################################
		/// <summary>
		/// Number of UHF head
		/// </summary>
		public int HeadNumber { get; set; }

		/// <summary>
		/// EPC tags or TID
		/// </summary>
		public bool IsEPC { get; set; }

		/// <summary>
		/// Number of tags to be checked
		/// </summary>
		public int NumberOfTags { get; set; }

		// #################################################################################
		/// <summary>
		/// Has not to be implemented
		/// </summary>
		public void ReadBytes(Stream stream)
		{
			// Only requests are written; decoding goes through the response class.
			throw new NotSupportedException();
		}

		/// <summary>
		/// Writes message to stream according protocol specification.
		/// </summary>
		public void WriteBytes(Stream stream)
		{
			// COMMAND ID
			byte[] serialNumberBytes = System.Text.Encoding.ASCII.GetBytes(CommandId);
			stream.Write(serialNumberBytes, 0, serialNumberBytes.Length);

			// HEAD NUMBER
			serialNumberBytes = System.Text.Encoding.ASCII.GetBytes(HeadNumber.ToString("D1"));
			stream.Write(serialNumberBytes, 0, serialNumberBytes.Length);

			// EPC or TID
			if (IsEPC)
			{
				serialNumberBytes = System.Text.Encoding.ASCII.GetBytes("E");
				stream.Write(serialNumberBytes, 0, serialNumberBytes.Length);
			}
			else
			{
				serialNumberBytes = System.Text.Encoding.ASCII.GetBytes("T");
				stream.Write(serialNumberBytes, 0, serialNumberBytes.Length);
			}

			// TAG NUMBER
			serialNumberBytes = System.Text.Encoding.ASCII.GetBytes(NumberOfTags.ToString("D3"));
			stream.Write(serialNumberBytes, 0, serialNumberBytes.Length);

		}
		
		// #################################################################################

		public override IF_Encoder GetEncoder()
		{
			// Replaces the base encoder with the one for this command. It decodes straight into
			// T_RESP_UHF_CheckSynchron without the table lookup.
			return new T_ENC_UHF_CheckSynchron(HeadNumber);
		}
		
		// #################################################################################

		public override string  ToString()
		{
			string ret = "";

			ret += "CommandID: " + CommandId;
			ret += ", HeadNumber: " + HeadNumber.ToString();
			ret += ", IsEPC: " + IsEPC.ToString();
			ret += ", NumberOfTags: " + NumberOfTags.ToString();

			return ret;
		}
		
		// #################################################################################
	}
	#endregion
	// #################################################################################

}
