using System;
using System.Linq;
using System.IO.Ports;
using System.Threading;
using System.Diagnostics;

using BIS_V_TCPIP_DLL.Helpers;

namespace BIS_V_TCPIP_DLL.Communication
{
	/// <summary>
	/// Serial port communication channel.
	/// Derived from abstract class
	/// </summary>
	internal class T_TransportChannelSerialPort : TA_TransportChannel
	{
		/// <summary>
		/// Object reference to .NET system lib. serial port 
		/// </summary>
		private SerialPort  SPort               = null;

		/// <summary>
		/// Flag to indicate whether the instance has already been disposed of.
		/// </summary>
		private bool        disposed            = false;

		// Deconstructor / Finalize function

		~T_TransportChannelSerialPort()
		{
			// Runs on the finalizer thread, so Dispose(false) still detaches the handler and
			// closes the port if the owner never called Dispose().
			T_TraceClient.TraceMessDateTime(TraceEventType.Start, GetType().ToString(), "~T_TransportChannelSerialPort");
			Dispose(false);          
			T_TraceClient.TraceMessDateTime(TraceEventType.Stop, GetType().ToString(), "~T_TransportChannelSerialPort");
		}

		// #################################################################################

		/// <summary>
		/// Constructor, attaches the channel to the serial port.
		/// </summary>
		public T_TransportChannelSerialPort(T_SharedPoolDLL shared_pool, SerialPort port, T_Configuration cfg)
			:base(cfg)
		{
			T_TraceClient.TraceMessDateTime(TraceEventType.Start, GetType().ToString(), GetType().ToString());
			SharedPool_obj  = shared_pool;

			SPort           = port;
			// The handler stays attached until Dispose; a port passed to a second channel would
			// deliver each chunk to both.
			SPort.DataReceived += new SerialDataReceivedEventHandler(OnDataReceived);

			T_TraceClient.TraceMessDateTime(TraceEventType.Stop, GetType().ToString(), GetType().ToString());
		}
		
		// #################################################################################
		
		/// <summary>
		/// Sends data to the port.
		/// </summary>
		public override void Send(byte[] data)
		{
			// The delay runs before every write, so each Send blocks the caller for at least
			// T_Constants.SendDelay milliseconds.
			System.Threading.Thread.Sleep(T_Constants.SendDelay);
			// Write throws if the port is not open; Open() must be called first.
			this.SPort.Write(data, 0, data.Length);

			string trace = "Port: " + this.SPort.PortName;
			trace += ", delay: "+T_Constants.SendDelay.ToString()+"[ms]";
			trace += "|sent data length:" + data.Length.ToString() + " |";
			trace += ", data: |";
			trace += T_Constants.ByteArrayToDisplayString(ref data);
			
			T_TraceClient.TraceMessDateTime(TraceEventType.Information, GetType().ToString(), "Send", "", trace);
		}

		// #################################################################################
		
		public override void Send_SepChannel(byte[] data)
		{
		}

		// #################################################################################

		/// <summary>
		/// Called when serial port receive new data.
		/// Store received byte to byte buffer in shared pool.
		/// </summary>
		private void OnDataReceived(object sender, SerialDataReceivedEventArgs e)
		{
            T_TraceClient.TraceMessDateTime(TraceEventType.Start, GetType().ToString(), "OnDataReceived");

			string trace     = "";
			Exception ex_obj = null;

			byte[] temp_buffer = null;
			int receiveCount   = 0;
            try
            {
				// DataReceived can fire with nothing left to read when an earlier event already
				// drained the buffer, so zero is a normal case here.
				receiveCount     = this.SPort.BytesToRead;
				// non-meaningful calls are ignored
				if (receiveCount==0)
				{
					return;
				}

				int receiveData  = 0;
				// The buffer is sized once from BytesToRead; bytes arriving during the loop are
				// left for the next event.
				temp_buffer      = new byte[receiveCount];
				while (receiveData < receiveCount)
				{
					// Read may return fewer bytes than asked for, so the loop keeps going until
					// exactly receiveCount bytes are in the buffer.
					receiveData += SPort.Read(temp_buffer, receiveData, receiveCount - receiveData);
				}
				
				// trace receive data
				trace += "|<----|";

				// ASYNC processing: if event arrived out of the sync command execution, it is async event!
				if (!this.SharedPool_obj.IsCommandExecution)
				{
					trace   += "ASYNC message!|";
				}

				trace += "Port: " + this.SPort.PortName;
				trace += "|rec count: ";
				trace += temp_buffer.Length.ToString("D");
				trace += ", data: |";
				trace += T_Constants.ByteArrayToDisplayString(ref temp_buffer);
				trace += "<-----|";

				T_TraceClient.TraceMessDateTime(TraceEventType.Information, GetType().ToString(), "OnDataReceived", "", trace);
            }
            catch (Exception ex)
            {
				// The exception is traced and passed on in ex_obj, so listeners can tell that this
				// read failed.
				T_TraceClient.TraceMessDateTime(TraceEventType.Warning, GetType().ToString(), "OnDataReceived", "", ex.Message);
				ex_obj = ex;
            }
            finally
            {
				// raise event, only if data were received
				if (receiveCount > 0)
				{
					// Runs even after an exception once receiveCount is above zero; ex_obj then
					// tells that temp_buffer may be only partly filled or still null.
					RaiseBytesReceived(ex_obj, temp_buffer);
				}
				else
				{
					T_TraceClient.TraceMessDateTime(TraceEventType.Verbose, GetType().ToString(), "OnDataReceived", "", "zero byte count");
				}
                
				T_TraceClient.TraceMessDateTime(TraceEventType.Stop, GetType().ToString(), "OnDataReceived");
            }
		}

		// #################################################################################

		// #################################################################################

		/// <summary>
		/// Opens the port
		/// </summary>
		public override void Open()
		{
			T_TraceClient.TraceMessDateTime(TraceEventType.Start, GetType().ToString(), "Open");
			// Calling Open on a port that is already open is a no-op and leaves IsConnected as it
			// is.
			if (SPort.IsOpen == false)
			{
				string trace = "Serial port: ";
				trace += SPort.PortName;
				trace += ", baudRate: ";
				trace += SPort.BaudRate.ToString("D");
				trace += ", parity: ";
				trace += SPort.Parity.ToString();
				trace += ", dataBits: ";
				trace += SPort.DataBits.ToString("D");
				trace += ", stopBits: ";
				trace += SPort.StopBits.ToString();
				
				T_TraceClient.TraceMessDateTime(TraceEventType.Verbose, GetType().ToString(), "Open", "", trace);

				SPort.Open();
				// Set only after SPort.Open succeeds; if it throws, IsConnected keeps its old
				// value.
				SharedPool_obj.IsConnected = true;
			}
			T_TraceClient.TraceMessDateTime(TraceEventType.Stop, GetType().ToString(), "Open");
		}

		/// <summary>
		/// Closes the port
		/// </summary>
		public override void Close()
		{
			T_TraceClient.TraceMessDateTime(TraceEventType.Start, GetType().ToString(), "Close");
			if (SPort.IsOpen == true)
			{
				try
				{
					// A failed close is only traced; IsConnected is cleared in finally either way,
					// so the pool reports disconnected afterwards.
					SPort.Close();
				}
				catch (Exception ex)
				{
					T_TraceClient.TraceMessDateTime(TraceEventType.Warning, GetType().ToString(), "Close", "", ex.Message);
				}
				finally
				{
					SharedPool_obj.IsConnected = false;
				}
			}
			T_TraceClient.TraceMessDateTime(TraceEventType.Stop, GetType().ToString(), "Close");
		}

		// #################################################################################

        /// <summary>
        /// Implement IDisposable.
        /// </summary>
        public override void Dispose()
        {
            T_TraceClient.TraceMessDateTime(TraceEventType.Start, GetType().ToString(), "Dispose");
            // Release the port.
            Dispose(true);

            // This object will be cleaned up by the Dispose method.
            // Therefore, you should call GC.SupressFinalize to
            // take this object off the finalization queue
            // and prevent finalization code for this object
            // from executing a second time.
            GC.SuppressFinalize(this);
            T_TraceClient.TraceMessDateTime(TraceEventType.Stop, GetType().ToString(), "Dispose");
        }

		// #################################################################################

        /// <summary>
        /// Dispose(bool disposing) executes in two distinct scenarios.
        /// If disposing equals true, the method has been called directly
        /// or indirectly by a user's code.
        /// If disposing equals false, the method has been called by the
        /// runtime from inside the finalizer.
        /// In both cases the port is detached and closed.
        /// </summary>
        private void Dispose(bool disposing)
        {
            T_TraceClient.TraceMessDateTime(TraceEventType.Start, GetType().ToString(), "Disposeb");
            // Check to see if Dispose has already been called.
            if(!this.disposed)
            {
                if (SPort != null)
                {
                    // A new delegate built from the same target and method compares equal, so this
                    // removes the handler added in the constructor.
                    SPort.DataReceived -= new SerialDataReceivedEventHandler(OnDataReceived);
                    this.Close();
                }
            }
            // Set even when SPort is null, so a second Dispose, or the finalizer after Dispose,
            // does nothing.
            disposed = true;         
            T_TraceClient.TraceMessDateTime(TraceEventType.Stop, GetType().ToString(), "Disposeb");
        }
		
		// #################################################################################


	}
}
