using System;
using System.Collections.Generic;
using System.Threading;
using BIS_V_TCPIP_DLL.Helpers;

namespace BIS_V_TCPIP_DLL.Communication
{
	/// <summary>
	/// Abstract base TCP communication channel class
	/// </summary>
	/// <remarks>
	/// This is the abstract base class for all TCP based communication channels.
	/// It contains the common code and fields to operate all TCP connections.
	/// </remarks>

	
	internal abstract class TA_TransportChannel : IF_TransportChannel, IDisposable
	{
		//============================================================
		// public functions
		//============================================================

		//============================================================
		#region public events
		/// <summary>
		/// event topic published by TCP channel classes
		/// </summary>
		/// <remarks>
		/// The subscriber e.g. a TCP protocol class frame work has to subscribe to the bytes received event in order to process the received byte stream.
		/// </remarks>
		public event EventHandler<EArg_BytesReceived> BytesReceived;
		public event EventHandler<EArg_BytesReceived> BytesReceived_SepChannel;

		#endregion public events


		/// <summary>
		/// Set by derived channels; the base class never reads it.
		/// </summary>
		protected T_SharedPoolDLL SharedPool_obj;

		private T_Configuration Config;


		// Constructor
		public TA_TransportChannel(T_Configuration cfg)
		{

			Config = cfg;
		}


		/// <summary>
		/// Sends on the main link; the separate link has its own Send_SepChannel.
		/// </summary>
		public abstract void Send(byte[] data);

		public abstract void Send_SepChannel(byte[] data);

		public abstract void Open();

		public abstract void Close();


		public abstract void Dispose();


		#region Fields shared by the transport channels


		// queue to hold BISV packet which received incomplete
		private Queue<Byte> ResponseBuffer = new Queue<byte>(17);

		// set this semaphore upon detection of HandShake (BISV_Detected), to give HandShake funcs a chance to complete 
		private ManualResetEvent HandshakeCompleted_Semaphore = new ManualResetEvent(false);

		/// <summary>
		/// Passed to the display as the socket number; both main and separate link send the same
		/// value.
		/// </summary>
		protected int Sock_Index = 1;

	
		#endregion Fields shared by the transport channels


		#region protected functions
		protected void RaiseBytesReceived(Exception ex, byte[] data)
		{
			T_TraceClient.TraceMessDateTime(System.Diagnostics.TraceEventType.Start, "BIS_V_TCPIP_DLL.Communication.TA_TransportChannel", "RaiseBytesReceived", "");

			// Null data returns before the warning and the Stop trace, so only a Start trace is
			// written for it.
			if (data == null)
			{
				return;
			}

			// Empty arrays and a missing subscriber both go to the warning branch, so the
			// controller display is fed only when someone subscribed.
			if (BytesReceived != null && data.Length != 0)
			{
				BytesReceived(this, new EArg_BytesReceived(ex, false, null, data));
				if (Config != null)
				{

					// Config is checked but CurrController_obj is not, so it must be set before
					// bytes arrive.
					Config.CurrController_obj.DisplayReceivedByteArray(ex, false, null, data, Sock_Index);

				}
			}
			else
			{
				T_TraceClient.TraceMessDateTime(System.Diagnostics.TraceEventType.Warning, "BIS_V_TCPIP_DLL.Communication.TA_TransportChannel", "RaiseBytesReceived", "", "zero length data");
			}
			T_TraceClient.TraceMessDateTime(System.Diagnostics.TraceEventType.Stop, "BIS_V_TCPIP_DLL.Communication.TA_TransportChannel", "RaiseBytesReceived", "");


		}

		protected void RaiseBytesReceived_SepChannel(Exception ex, byte[] data)
		{
			T_TraceClient.TraceMessDateTime(System.Diagnostics.TraceEventType.Start, "BIS_V_TCPIP_DLL.Communication.TA_TransportChannel", "RaiseBytesReceived_SepChannel", "");

			if (data == null)
			{
				return;
			}

			// Same rules as the main link, but only BytesReceived_SepChannel subscribers are
			// notified.
			if (BytesReceived_SepChannel != null && data.Length != 0)
			{
				// Handlers run on the caller's thread, so the display call waits until every
				// subscriber returns.
				BytesReceived_SepChannel(this, new EArg_BytesReceived(ex, false, null, data));
				if (Config != null)
				{

					Config.CurrController_obj.DisplayReceivedByteArray(ex, false, null, data, Sock_Index);

				}
			}
			else
			{
				T_TraceClient.TraceMessDateTime(System.Diagnostics.TraceEventType.Warning, "BIS_V_TCPIP_DLL.Communication.TA_TransportChannel", "RaiseBytesReceived_SepChannel", "", "zero length data");
			}
			T_TraceClient.TraceMessDateTime(System.Diagnostics.TraceEventType.Stop, "BIS_V_TCPIP_DLL.Communication.TA_TransportChannel", "RaiseBytesReceived_SepChannel", "");

		} //RaiseBytesReceived_SepChannel()
		#endregion protected functions
	}
}
