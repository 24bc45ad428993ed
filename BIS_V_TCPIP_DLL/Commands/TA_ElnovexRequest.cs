using System.Xml.Serialization;
using System.Security.Cryptography;
using System.Linq.Expressions;

using BIS_V_TCPIP_DLL.Commands.Requests;
using BIS_V_TCPIP_DLL.Communication;
using BIS_V_TCPIP_DLL.Helpers;

namespace BIS_V_TCPIP_DLL.Commands
{
	// #################################################################################
	#region TA_ElnovexRequest

	/// <summary>
	/// Common abstract base for all elnovex requests.
	/// </summary>
	internal abstract class TA_ElnovexRequest : IF_Request 
	{
		// #################################################################################
		#region Fields & props

		protected T_MessageTerminatorHandler  TerminatorHandler;
		protected T_Configuration Config;

		internal T_Configuration GetConfig()
		{
			// Exposes the configuration given at construction so that objects built from the
			// request share it.
			return Config;
		}

		/// <summary>
		/// Number of phases the command requires for complete execution.
		/// <para>Most of commands has just one phase. Some of them requires more phases (i.e. TAG.Read, TAG.Write, etc.).
		/// Number phases also represents Count of responses command execution will return.</para>
		/// </summary>
		internal abstract int PhaseCount { get; }

		/// <summary>
		/// Currently executed request phase.
		/// </summary>
		internal abstract int PhaseIndex { get; set; }

		/// <summary>
		/// Command name
		/// </summary>
		internal abstract ENum_IMPL_FUNCTIONS Name { get; }

		/// <summary>
		/// Command Id
		/// </summary>
		internal abstract string CommandId 
		{ 
			get; 
		}

		// ##########################################################
		/// <summary>
		/// Level of acknowledge information. 
		/// </summary>
		internal ENum_UnivAcks AckType { get; set; }

		// ##########################################################

		#endregion
		// #################################################################################
		#region Ctors
		/// <summary>
		/// Initialize defaults
		/// </summary>
		protected TA_ElnovexRequest(T_Configuration cfg)
		{
			this.Config  = cfg;
		}

		#endregion
		// #################################################################################
		#region Public Methods
		
		public virtual IF_Encoder GetEncoder()
		{
			// A fresh encoder for each call, so the request type stored by Encode is held per
			// command and not shared.
			return new T_ElnovexEncoder();
		}

		// #################################################################################

		public virtual IF_OutputChannel GetOutputChannelStack()
		{
			// Built on first use and reused, so later calls on this request return the same output
			// handler.
			if (TerminatorHandler == null)
			{
                TerminatorHandler = new T_MessageTerminatorHandler(this.Config);
			}

			return TerminatorHandler;
		}

		// #################################################################################

		public virtual IF_InputChannel GetInputChannelStack()
		{
			// Built anew on every call, so each execution starts with a fresh NAK monitor and
			// terminator handler.
			T_ElnovexNakFrameMonitor nakMonitor = new T_ElnovexNakFrameMonitor(this.Name, this.Config);
			T_MessageTerminatorHandler terminatorHandler = new T_MessageTerminatorHandler(this.Config);
			// Links the terminator handler in as the previous channel of the NAK monitor, and the
			// monitor is what the caller gets.
			nakMonitor.PreviousChannel_obj = terminatorHandler;

			return nakMonitor;
		}
		#endregion
	}
	#endregion
	// #################################################################################
}
