using System;
using System.Diagnostics;
using System.Text;
using System.Threading;
using BIS_V_TCPIP_DLL.Helpers;
using BIS_V_TCPIP_DLL.Commands;

namespace BIS_V_TCPIP_DLL.Communication
{
    internal sealed class T_CommunicationController : IF_OutputChannel, IF_InputChannel, IDisposable
    {
        #region internal fields 
        /// <summary>
        /// assigned params data object.
        /// </summary>
        T_SharedPoolDLL SharedPool_obj;

        /// <summary>
        /// BIS protocol message encoder instance.
        /// </summary>
        IF_Encoder Encoder_obj;

        /// <summary>
        /// channel instance at transfer start.
        /// </summary>
        IF_OutputChannel FirstOutputChannel_obj;

        /// <summary>
        /// channel instance at response start.
        /// </summary>
        IF_InputChannel FirstInputChannel_obj;

        /// <summary>
        /// transport channel instance, serial or ethernet data channel.
        /// </summary>
        IF_TransportChannel TransportChannel_obj;

        /// <summary>
        /// first thread dispose indicator.
        /// </summary>
        bool IsDisposed;

        /// <summary>
        /// raw data to write
        /// </summary>
        byte[] Data_OUT_ba;
        #endregion internal fields 

        #region internal properties 
        /// <summary>
        /// link to previous input channel element.
        /// </summary>
        IF_InputChannel IF_InputChannel.PreviousChannel_obj { get; set; }

        /// <summary>
        /// link to next output channel element.
        /// </summary>
        IF_OutputChannel IF_OutputChannel.NextChannel_obj { get; set; }
        #endregion internal properties 

        #region private fields 
        /// <summary>
        /// send access locker.
        /// </summary>
        object Send_Lock = new object();
        #endregion private fields

        /// <summary>
        /// constructor, create communication channel class and assigns given communication channel 
        /// </summary>
        /// <param name="shared_pool">data common share pool data</param>
        /// <param name="transportChannel">communication channel for raw data transfer</param>
        public T_CommunicationController(T_SharedPoolDLL shared_pool, IF_TransportChannel transportChannel)
        {
            T_TraceClient.TraceMessDateTime(TraceEventType.Start, this.GetType().FullName, "T_CommunicationController", "");

            this.SharedPool_obj = shared_pool;
            this.TransportChannel_obj = transportChannel;
            // Attached once here and detached only in Dispose, so the command handler stays
            // attached across Close and Open.
            this.TransportChannel_obj.BytesReceived += OnBytesReceived_Command;

            T_TraceClient.TraceMessDateTime(TraceEventType.Stop, this.GetType().FullName, "T_CommunicationController", "");
        }

        /// <summary>
        /// object destructor, call general destructor 
        /// </summary>
        ~T_CommunicationController()
        {
            T_TraceClient.TraceMessDateTime(TraceEventType.Start, this.GetType().FullName, "~T_CommunicationController", "");

            Dispose(false);

            T_TraceClient.TraceMessDateTime(TraceEventType.Stop, this.GetType().FullName, "~T_CommunicationController", "");
        }

        /// <summary>
        /// The destructor for this class.  Calls the general Dispose() method that disposes executes objects for this class
        /// </summary>
        public void Dispose()
        {
            T_TraceClient.TraceMessDateTime(TraceEventType.Start, this.GetType().FullName, "Dispose1", "");

            Dispose(true);
            GC.SuppressFinalize(this);

            T_TraceClient.TraceMessDateTime(TraceEventType.Stop, this.GetType().FullName, "Dispose1", "");
        }
        
        /// <summary>
        /// destructor of data transfer interfaces.
        /// </summary>
        /// <param name="disposing">flag for general destructor and execution destructor</param>
        void Dispose(bool disposing)
        {
            T_TraceClient.TraceMessDateTime(TraceEventType.Start, this.GetType().FullName, "Dispose2", "");

            if (!this.IsDisposed)
            {
                // Set before the transport is torn down so other parts that read DoSkipCycles stop
                // their cycles first.
                SharedPool_obj.DoSkipCycles = true;
                // Only an explicit Dispose touches the managed objects; the finalizer leaves them.
                if (disposing && this.TransportChannel_obj != null)
                {
                    // Raises an empty completion so a caller still waiting for a reply is released
                    // before the channel goes away.
                    Raise_SendCompleted_Command(null, null);
                    // Unsubscribes before disposing so no late receive callback reaches a
                    // half-disposed controller.
                    this.TransportChannel_obj.BytesReceived -= OnBytesReceived_Command;
                    this.TransportChannel_obj.Dispose();
                    this.TransportChannel_obj = null;
                }
                // Later Dispose calls and the finalizer do nothing after this.
                this.IsDisposed = true;
            }

            T_TraceClient.TraceMessDateTime(TraceEventType.Stop, this.GetType().FullName, "Dispose2", "");
        }

        /// <summary>
        /// open the data channel.
        /// </summary>
        public void Open()
        {
            T_TraceClient.TraceMessDateTime(TraceEventType.Start, this.GetType().FullName, "Open", "");

            this.TransportChannel_obj.Open();

            if (this.SharedPool_obj.IsTCPIP_connection)
            {
                T_TransportChannelSocket transport_channel_socket_obj = this.TransportChannel_obj as T_TransportChannelSocket;
                if (transport_channel_socket_obj != null)
                {
                    if (this.SharedPool_obj.IsSepDataChannel)
                    {
                        // The data handler is attached only for a TCP/IP socket transport
                        // configured with a separate data channel; every other transport delivers
                        // everything through the command handler.
                        transport_channel_socket_obj.BytesReceived_SepChannel += OnBytesReceived_Data;
                    }
                }
            }

            T_TraceClient.TraceMessDateTime(TraceEventType.Stop, this.GetType().FullName, "Open", "");
        }

        /// <summary>
        /// close the data channel
        /// </summary>
        public void Close()
        {
            T_TraceClient.TraceMessDateTime(TraceEventType.Start, this.GetType().FullName, "Close", "");

            if (this.SharedPool_obj.IsTCPIP_connection)
            {
                T_TransportChannelSocket transport_channel_socket_obj = this.TransportChannel_obj as T_TransportChannelSocket;
                if (transport_channel_socket_obj != null)
                {
                    if (this.SharedPool_obj.IsSepDataChannel)
                    {
                        // Mirrors Open: detaches the data handler under the same conditions. The
                        // flags stay set, so a later Open attaches it again.
                        transport_channel_socket_obj.BytesReceived_SepChannel -= OnBytesReceived_Data;
                    }
                }
            }
    
            // Releases any caller still waiting on a reply before the transport is closed.
            Raise_SendCompleted_Command(null, null);

            TransportChannel_obj.Close();

            T_TraceClient.TraceMessDateTime(TraceEventType.Stop, this.GetType().FullName, "Close", "");
        }

        /// <summary>
        /// inject a request to the channel stack per threads
        /// </summary>
        /// <param name="request_obj">request message: instance of child class derived from IF_Request, given by calling process</param>
        /// <param name="response_obj">response message: instance of child class derived from IF_Response, or null, given by calling process </param>
        internal void Send_Threaded(IF_Request request_obj, IF_Response response_obj)
        {
            T_TraceClient.TraceMessDateTime(TraceEventType.Start, this.GetType().FullName, "Send_Threaded", "");

            // Returns at once; the send runs on a thread pool thread and its result or error
            // arrives only through SendCompleted_Command_Event. Several queued sends run one after
            // another because SendWorker holds Send_Lock.
            ThreadPool.QueueUserWorkItem((state) =>
            {
                SendWorker(request_obj, response_obj);

            });

            T_TraceClient.TraceMessDateTime(TraceEventType.Stop, this.GetType().FullName, "Send_Threaded", "");

        }

        /// <summary>
        /// separated data channel: write request data
        /// </summary>
        /// <param name="request_obj">request message: instance of child class derived from IF_Request, given by calling process </param>
        internal void Send_SepChannel(IF_Request request_obj)
        {
            T_TraceClient.TraceMessDateTime(TraceEventType.Start, this.GetType().FullName, "Send_SepChannel", "");

            // Shares Send_Lock with SendWorker so a data channel write never interleaves with a
            // command send. The encoder comes from the request itself, so Encoder_obj, which
            // Receive uses, is left unchanged.
            lock (Send_Lock)
            {
                IF_Encoder encoder_obj = request_obj.GetEncoder();
                byte[] buffer = encoder_obj.Encode(request_obj);
                TransportChannel_obj.Send_SepChannel(buffer);
            }

            T_TraceClient.TraceMessDateTime(TraceEventType.Stop, this.GetType().FullName, "Send_SepChannel", "");
        }

        /// <summary>
        /// injects raw response data to the transport channel 
        /// </summary>
        /// <param name="data_out">raw response data from server application</param>
        internal void InjectBytes(byte[] data_out)
        {
            T_TraceClient.TraceMessDateTime(TraceEventType.Start, this.GetType().FullName, "InjectBytes", "");

            // Shares Send_Lock with SendWorker, so it cannot overwrite the buffer SendWorker is
            // using at the same moment.
            lock (Send_Lock)
            {
                Data_OUT_ba = data_out;
                TransportChannel_obj.Send(data_out);
            }

            T_TraceClient.TraceMessDateTime(TraceEventType.Stop, this.GetType().FullName, "InjectBytes", "");
        }

        /// <summary>
        /// data receiver from TCP/IP client 
        /// </summary>
        /// <param name="data">Rx Buffer</param>
        STR_RecBufferState IF_InputChannel.Receive(byte[] data, bool is_ACK_NAK = false)
        {
            T_TraceClient.TraceMessDateTime(TraceEventType.Start, this.GetType().FullName, "IF_InputChannel.Receive", "");

            STR_RecBufferState state_struct = new STR_RecBufferState();

            // Decodes with the encoder of the latest SendWorker call; a reply that arrives before
            // any send finds Encoder_obj null.
            object message_obj = Encoder_obj.Decode(data);
            // Whatever Decode returns, including null, is delivered as a successful completion.
            Raise_SendCompleted_Command(null, message_obj);

            T_TraceClient.TraceMessDateTime(TraceEventType.Stop, this.GetType().FullName, "IF_InputChannel.Receive", "");

            return state_struct;
        }

        /// <summary>
        /// main method for sending framework responses
        /// </summary>
        /// <param name="data">raw output data</param>
        void IF_OutputChannel.Send(byte[] data)
        {
            T_TraceClient.TraceMessDateTime(TraceEventType.Start, this.GetType().FullName, "IF_OutputChannel.Send", "");

            TransportChannel_obj.Send(data);

            T_TraceClient.TraceMessDateTime(TraceEventType.Stop, this.GetType().FullName, "IF_OutputChannel.Send", "");
        }

        #region EC side: command data
        /// <summary>
        /// command receiver: event handler for result or error states
        /// </summary>
        public event SendCompletedEventHandler SendCompleted_Command_Event;

        /// <summary>
        /// raise command receiver event
        /// </summary>
        /// <param name="ex"></param>
        /// <param name="message"></param>
        void Raise_SendCompleted_Command(Exception ex, object message)
        {
            // Returns quietly when nobody subscribes, so completions and errors are lost rather
            // than thrown.
            if (SendCompleted_Command_Event != null)
            {
                T_TraceClient.TraceMessDateTime(TraceEventType.Verbose, this.GetType().FullName, "Raise_SendCompleted_Command", "", "OK");

                SendCompleted_Command_Event(this, new EArg_SendCompleted(ex, message));
            }
        }

        /// <summary>
        /// event handler for command channel buffer received
        /// </summary>
        /// <param name="sender">object who raises the event</param>
        /// <param name="e_obj">bytes received</param>
        void OnBytesReceived_Command(object sender, EArg_BytesReceived e_obj)
        {
            T_TraceClient.TraceMessDateTime(TraceEventType.Start, this.GetType().FullName, "OnBytesReceived_Command", "");

            string info_str = "";

            if (e_obj.Error != null)
            {
                info_str = "communication error: ";
                info_str += e_obj.Error.ToString();
                T_TraceClient.TraceMessDateTime(TraceEventType.Warning, this.GetType().FullName, "OnBytesReceived_Command", "", info_str);

                // Transport errors are forwarded as the event's exception with a null message, and
                // decoding is not attempted.
                Raise_SendCompleted_Command(e_obj.Error, null); // send exception error
                return;
            }
            else
            {
                try
                {
                    // usecase: tag uploader
                    if (SharedPool_obj.IsMultiTagCommand == true
                        && SharedPool_obj.IsSepDataChannel == false)
                    {
                        // raw response data.
                        Raise_SendCompleted_Command(null, e_obj);
                    }
                    else
                    {
                        // receive response from server
                        FirstInputChannel_obj.Receive(e_obj.Data, false);
                    }
                }
                catch (Exception e)
                {
                    Raise_SendCompleted_Command(e, null); // send exception error
                }
                finally
                {
                    T_TraceClient.TraceMessDateTime(TraceEventType.Stop, this.GetType().FullName, "OnBytesReceived_Command", "");
                }
            }
        }
        #endregion

        #region EC side: data 
        /// <summary>
        /// data receiver: event handler for result or error states
        /// </summary>
        public event SendCompletedEventHandler SendCompleted_Data_Event;

        /// <summary>
        /// raise data receiver event
        /// </summary>
        /// <param name="ex"></param>
        /// <param name="message"></param>
        void Raise_SendCompleted_Data(Exception ex, object message)
        {
            if (SendCompleted_Data_Event != null)
            {
                T_TraceClient.TraceMessDateTime(TraceEventType.Verbose, this.GetType().FullName, "Raise_SendCompleted_Data", "", "OK");

                SendCompleted_Data_Event(this, new EArg_SendCompleted(ex, message));
            }
        }

        /// <summary>
        /// event handler for data channel buffer received
        /// </summary>
        /// <param name="sender">object who raises the event</param>
        /// <param name="e_obj">bytes received</param>
        void OnBytesReceived_Data(object sender, EArg_BytesReceived e_obj)
        {
            T_TraceClient.TraceMessDateTime(TraceEventType.Start, this.GetType().FullName, "OnBytesReceived_Data", "");

            string info_str = "";

            if (e_obj.Error != null)
            {
                info_str = "communication error: ";
                info_str += e_obj.Error.ToString();
                T_TraceClient.TraceMessDateTime(TraceEventType.Warning, this.GetType().FullName, "OnBytesReceived_Data", "", info_str);

                Raise_SendCompleted_Data(e_obj.Error, null); // send exception error
                return;
            }
            else
            {
                try
                {
                    // Data channel bytes are never decoded; the caller gets the raw event args.
                    // Exceptions thrown by subscribers are only traced, unlike on the command
                    // side.
                    Raise_SendCompleted_Data(null, e_obj);
                }
                catch (Exception e)
                {
                    T_TraceClient.TraceMessDateTime(TraceEventType.Warning, this.GetType().FullName, "OnBytesReceived_Data", "", e.Message);
                }
                finally
                {
                    T_TraceClient.TraceMessDateTime(TraceEventType.Stop, this.GetType().FullName, "OnBytesReceived_Data", "");
                }
            }
        }
        #endregion

        #region private methods
        /// <summary>
        /// thread worker method for send data
        /// </summary>
        /// <param name="request_obj">request message: instance of child class derived from IF_Request, given by calling process</param>
        /// <param name="response_obj">response message: instance of child class derived from IF_Response, or null, given by calling process</param>
        void SendWorker(IF_Request request_obj, IF_Response response_obj)
        {
            T_TraceClient.TraceMessDateTime(TraceEventType.Start, this.GetType().FullName, "SendWorker", "");

            try
            {
                if (request_obj == null)
                {
                    // A null request is dropped without any event, so the caller waits for a
                    // completion that never comes.
                    return;
                }

                // create access block for this thread.
                lock (Send_Lock)
                {
                    // Encoder_obj, the channel stack and Data_OUT_ba are shared fields, so they
                    // are set and used only under Send_Lock; otherwise two queued requests could
                    // swap encoders between encode and send. Receive decodes with whatever encoder
                    // was stored last, so a reply is matched to the most recent request, not
                    // necessarily its own.
                    this.Encoder_obj = request_obj.GetEncoder();
                    this.BuildUpChannels(request_obj); 

                    // inject current response class if necessary. 
                    if (response_obj != null) 
                    {
                        // Only set when the caller supplied a response object; with null the
                        // encoder keeps whatever response instance it already holds.
                        this.Encoder_obj.SetResponse_Instance(response_obj);           
                    }

                    // Inbound message send 
                    // Encode framework message
                    Data_OUT_ba = this.Encoder_obj.Encode(request_obj);
                    // ASCII decoding is used only for the trace text; bytes above 127 show as '?'
                    // in the log and the sent buffer is not changed.
                    string d_str = Encoding.ASCII.GetString(Data_OUT_ba, 0, Data_OUT_ba.Length);
                    T_TraceClient.TraceMessDateTime(TraceEventType.Verbose, this.GetType().FullName, "SendWorker", "", "send data: " + d_str);
                    // send message to application
                    this.FirstOutputChannel_obj.Send(Data_OUT_ba);

                    // tag write acknowledge
                    if (this.SharedPool_obj.CurrentRequestTypeName == ENum_IMPL_FUNCTIONS.UnivTagWrite && this.SharedPool_obj.Current_AckType == ENum_UnivAcks.NO)
                    {
                        Raise_SendCompleted_Command(null, null);
                    }
                }
            }
            catch (Exception e)
            {
                T_TraceClient.TraceMessDateTime(TraceEventType.Warning, this.GetType().FullName, "SendWorker", "", e.Message);

                // Any failure in encoding or sending reaches the caller only through the command
                // event, because the worker runs on a pool thread with no caller to catch it.
                this.Raise_SendCompleted_Command(e, null);
            }
            finally
            {
                T_TraceClient.TraceMessDateTime(TraceEventType.Stop, this.GetType().FullName, "SendWorker", "");

            }
            return;
        }

        /// <summary>
        /// build up communication channel stack
        /// </summary>
        /// <param name="request">request message: instance of child class derived from IF_Request, given by calling process</param>
        void BuildUpChannels(IF_Request request)
        {
            T_TraceClient.TraceMessDateTime(TraceEventType.Start, this.GetType().FullName, "BuildUpChannels", "");

            this.Encoder_obj = request.GetEncoder();

            this.FirstOutputChannel_obj = request.GetOutputChannelStack(); // first instance of odd channels, or null
            if (this.FirstOutputChannel_obj == null)
            {
                // With no request channels, this controller is both the first and the last output
                // element, and encoded data goes straight to the transport channel.
                this.FirstOutputChannel_obj = this; // last odd channel
            }
            else
            {
                // The request's output stack ends in this controller, so whatever its channels
                // produce finally reaches the transport channel through IF_OutputChannel.Send.
                this.FirstOutputChannel_obj.NextChannel_obj = this;
            }

            this.FirstInputChannel_obj = request.GetInputChannelStack(); // first instance of even channels, or null
            if (this.FirstInputChannel_obj == null)
            {
                this.FirstInputChannel_obj = this; // last even channel
            }
            else
            {
                IF_InputChannel channel = this.FirstInputChannel_obj;
                while (channel.PreviousChannel_obj != null)
                {
                    channel = channel.PreviousChannel_obj;
                }
                // Appends this controller after the oldest link of the request's input chain, so
                // decoded replies travel back through every request channel before reaching
                // Receive here. The loop assumes the chain has no cycle; a request that reuses a
                // stack already linked to this controller stops at the existing link and points it
                // back here.
                channel.PreviousChannel_obj = this;
            }

            T_TraceClient.TraceMessDateTime(TraceEventType.Stop, this.GetType().FullName, "BuildUpChannels", "");
        }
        #endregion
    }

    /// <summary>
    /// business status event: command progress
    /// </summary>
    public class EArg_CommandStatus : EventArgs
    {
        /// <summary>
        /// current command status
        /// </summary>
        public ENum_CommandStatus Current_Status { get; set; }

        /// <summary>
        /// hide default constructor
        /// </summary>
        private EArg_CommandStatus()              
        {
        }

        /// <summary>
        /// constructor with params
        /// </summary>
        /// <param name="status">current command status</param>
        public EArg_CommandStatus(ENum_CommandStatus status)         
        {
            this.Current_Status = status;       
        }
    }
}
