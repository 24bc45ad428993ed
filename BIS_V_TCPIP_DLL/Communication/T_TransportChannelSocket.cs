/*
 * Carries bytes between this program and a remote TCP peer over a command socket and, when the
 * shared pool asks for a separate data channel, over a second socket on the same address at the
 * command port plus 10. Open pings the peer, connects the sockets and starts one asynchronous
 * receive per socket. Each receive callback copies the bytes out of that channel's fixed buffer,
 * traces them, passes them to RaiseBytesReceived or RaiseBytesReceived_SepChannel, and only then
 * starts the next receive. Send and Send_SepChannel write synchronously after a configured delay.
 * A zero-byte read raises Connection_Event with Disconnected and ends that channel's receive loop.
 * Close tears down the data socket before the command socket and clears
 * SharedPool_obj.IsConnected, and Dispose runs that teardown at most once.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Net.NetworkInformation;
using System.Diagnostics;
using BIS_V_TCPIP_DLL.Helpers;
using System.Threading;
using BIS_V_TCPIP_DLL;

namespace BIS_V_TCPIP_DLL.Communication
{
    class T_TransportChannelSocket : TA_TransportChannel
    {
        #region Fields

        /// <summary>
        /// Counts consecutive zero-byte reads on the command socket. Every non-empty read sets it
        /// back to 0, so the check in OnDataReceived sees 1 on the first empty read.
        /// </summary>
        private int Zerobyte_event_counter = 0;
        /// <summary>
        /// Same counter as above, kept separately for the data socket so that each channel's reads
        /// only affect its own count.
        /// </summary>
        private int Zerobyte_event_counter_sep = 0;
        /// <summary>
        /// 131072 bytes is 128 KiB. That is the most one receive callback can deliver; a larger
        /// burst arrives over several callbacks.
        /// </summary>
        private const int RECEIVE_BUFFER_SIZE = 131072;     // bytes
        /// <summary>
        /// Reused by every BeginReceive on the command socket, which is why OnDataReceived copies
        /// the received bytes into a new array before it starts the next receive into the same
        /// buffer.
        /// </summary>
        private byte[] ReceiveBuffer_Command = new byte[RECEIVE_BUFFER_SIZE];
        /// <summary>
        /// Receive buffer for the data socket, reused in the same way by OnDataReceived_SepChannel.
        /// </summary>
        private byte[] ReceiveBuffer_Data = new byte[RECEIVE_BUFFER_SIZE];

        /// <summary>
        /// Guards only the read and write of the command socket reference, not calls made on the
        /// socket itself.
        /// </summary>
        private object lockCommandSocket = new object();
        private Socket _commandSocket;
        /// <summary>
        /// Callers read the socket through this property. A value read once can still be replaced
        /// by another thread right after, which is why the receive callback works on a local copy.
        /// </summary>
        private Socket CommandSocket
        {
            get
            {
                lock (lockCommandSocket)
                {
                    return _commandSocket;
                }
            }
            set
            {
                lock (lockCommandSocket)
                {
                    _commandSocket = value;
                }
                // Runs outside the lock and pauses the calling thread for about a millisecond on
                // every assignment, including the assignments of null in Close, Dispose and Open's
                // failure path.
                Thread.Sleep(1);
            }
        }

        /// <summary>
        /// Guards only the data socket reference, the same way lockCommandSocket guards the command
        /// socket.
        /// </summary>
        private object lockdataSocket = new object();
        private Socket _dataSocket;
        private Socket DataSocket
        {
            get
            {
                lock (lockdataSocket)
                {
                    return _dataSocket;
                }
            }
            set
            {
                lock (lockdataSocket)
                {
                    _dataSocket = value;
                }
                Thread.Sleep(1);
            }
        }

        /// <summary>
        /// Fixed at construction. Open uses it to ping, connect and build a new command socket, and
        /// the trace messages use it.
        /// </summary>
        private IPEndPoint CommandEndpoint;
        /// <summary>
        /// Same address as CommandEndpoint at port plus 10, used only when the shared pool reports
        /// a separate data channel.
        /// </summary>
        private IPEndPoint DataEndpoint;

        /// <summary>
        /// Set once by Dispose(bool) so that later Dispose calls, including the finalizer, skip the
        /// teardown.
        /// </summary>
        private bool disposed = false;
        #endregion

        #region TA_TransportChannel implementation

        #region Construction and destruction
        /// <summary>
        /// Construct a transport channel using a socket connection
        /// </summary>
        /// <param name="socket">Socket for data transport</param>
        public T_TransportChannelSocket(Helpers.T_SharedPoolDLL shared_pool, Socket socket, IPEndPoint endPoint, T_Configuration cfg, int sock_index = 1, bool is_sep_data_channel = false) : base(cfg)
        {
            // The pool is shared with the rest of the library; this class reads IsCommandExecution
            // and IsSepDataChannel from it and writes IsConnected.
            SharedPool_obj = shared_pool;
            // The given socket is stored as-is and may be unconnected; Open connects it if needed.
            // A null socket or endpoint fails with NullReferenceException on the lines below.
            CommandSocket = socket;
            CommandEndpoint = endPoint;
            // For example, a command port of 5000 gives a data port of 5010. A command port above
            // 65525 pushes the data port past 65535, and the IPEndPoint constructor then throws
            // ArgumentOutOfRangeException.
            DataEndpoint = new IPEndPoint(endPoint.Address, endPoint.Port + 10);
            // Blocking mode makes Connect and Send in this class wait until they finish instead of
            // returning early.
            CommandSocket.Blocking = true;
            Sock_Index = sock_index;

        } // constructor

        ~T_TransportChannelSocket()
        {
            // do not re-create Dispose clean-up code here.
            // Calling Dispose(false) is optimal for readability and maintainability.
            Dispose(false);
        } // destructor
        #endregion

        #region Data exchange
        /// <summary>
        /// Send data
        /// </summary>
        /// <param name="data"></param>
        public override void Send(Byte[] data)
        {
            int iBytesSent = 0;

            // The delay is applied before every send, so back-to-back sends are spaced at least
            // SendDelay milliseconds apart.
            Thread.Sleep(T_Constants.SendDelay);

            // Socket.Send returns how many bytes it took, so the loop continues from that offset
            // until the whole array is written. An empty array sends nothing but is still traced,
            // and a null array throws at data.Length.
            while (iBytesSent < data.Length)
            {
                iBytesSent += CommandSocket.Send(data, iBytesSent, data.Length - iBytesSent, SocketFlags.None);
            }

            // The trace is built only after every byte was sent, so a send that throws leaves no
            // Information entry.
            string str = "IP: " + CommandEndpoint.Address?.ToString() + ":" + CommandEndpoint.Port.ToString();
            str += ", delay: " + T_Constants.SendDelay.ToString() + "[ms]";
            str += ", sent data length:" + data.Length.ToString() + " |";
            str += ", data: |";
            str += T_Constants.ByteArrayToDisplayString(ref data);
            T_TraceClient.TraceMessDateTime(TraceEventType.Information, "BIS_V_TCPIP_DLL.Communication.T_TransportChannelSocket", "Send", "", str);

        } // method Send


        /// <summary>
        /// Send data
        /// </summary>
        /// <param name="data"></param>
        public override void Send_SepChannel(Byte[] data)
        {
            int iBytesSent = 0;

            // Same delay and loop as Send, but on the data socket. That socket exists only after
            // Open created it because SharedPool_obj.IsSepDataChannel was true; otherwise
            // DataSocket is null here.
            Thread.Sleep(T_Constants.SendDelay);

            while (iBytesSent < data.Length)
            {
                iBytesSent += DataSocket.Send(data, iBytesSent, data.Length - iBytesSent, SocketFlags.None);
            }

            string str = "IP: " + DataEndpoint.Address?.ToString() + ":" + DataEndpoint.Port.ToString();
            str += ", delay: " + T_Constants.SendDelay.ToString() + "[ms]";
            str += ", sent data length:" + data.Length.ToString() + " |";
            str += ", data: |";
            str += T_Constants.ByteArrayToDisplayString(ref data);
            T_TraceClient.TraceMessDateTime(TraceEventType.Information, "BIS_V_TCPIP_DLL.Communication.T_TransportChannelSocket", "Send_SepChannel", "", str);

        } // method Send_SepChannel


        /// <summary>
        /// Raised with a null sender and Disconnected when either socket reads zero bytes. Both
        /// channels share this one event, so a handler cannot tell which socket closed.
        /// </summary>
        internal event EventHandler<EArg_ConnectionState> Connection_Event;
        /// <summary>
        /// Handle byte stream events, notifying all consumers of bytes in receive queue
        /// </summary>
        /// <param name="asyncResult"></param>
        private void OnDataReceived(IAsyncResult asyncResult)
        {
            T_TraceClient.TraceMessDateTime(TraceEventType.Start, "BIS_V_TCPIP_DLL.Communication.T_TransportChannelSocket", "OnDataReceived", "");

            // The callback can still run after Close has set the socket to null. Returning here
            // ends the loop. A local copy keeps a Close on another thread from nulling it below.
            Socket socket = CommandSocket;
            if (socket == null)
            {
                return;
            }

            // When the socket is no longer connected, the callback only traces and starts no new
            // receive, so the command receive loop stops here until Open starts a new one.
            if (socket.Connected)
            {
                string str = "";

                try
                {
                    //get the number of available bytes
                    int recNumOfBytes = socket.EndReceive(asyncResult);

                    // read from the socket buffer the 
                    // number of availible bytes
                    byte[] recBytes = null;
                    // EndReceive returns the count actually written into ReceiveBuffer_Command.
                    // For example, 12 bytes gives a new 12-byte array holding buffer positions 0
                    // to 11.
                    if (recNumOfBytes > 0)
                    {
                        Zerobyte_event_counter = 0;
                        recBytes = new byte[recNumOfBytes];
                        Array.Copy(ReceiveBuffer_Command, recBytes, recNumOfBytes);

                        str += "|<----|";
                        // The ASYNC marker is only for the trace. It tags bytes that arrive while
                        // the shared pool reports no command in progress.
                        if (!SharedPool_obj.IsCommandExecution)
                        {
                            str += "ASYNC message!|";
                        }
                        str += "IP: " + CommandEndpoint.Address?.ToString() + ":" + CommandEndpoint.Port.ToString();
                        str += ", rec count: ";
                        str += recBytes.Length.ToString("D");
                        str += ", data: |";
                        str += T_Constants.ByteArrayToDisplayString(ref recBytes);
                        str += "<-----|";
                        T_TraceClient.TraceMessDateTime(TraceEventType.Information, "BIS_V_TCPIP_DLL.Communication.T_TransportChannelSocket", "OnDataReceived", "", str);

                        // pass on the data, to an
                        // event that will just take it
                        // and send it down the line
                        RaiseBytesReceived(null, recBytes);
                    }
                    else
                    {
                        Zerobyte_event_counter++;
                        T_TraceClient.TraceMessDateTime(TraceEventType.Information, "BIS_V_TCPIP_DLL.Communication.T_TransportChannelSocket", "OnDataReceived", "", "0 bytes arrived!");
                        // The counter was just incremented, so the first zero-byte read raises
                        // Disconnected. A zero-byte result is how a stream socket reports that the
                        // peer closed, so no new receive is armed after it.
                        if (Zerobyte_event_counter >= 1 && Connection_Event != null)
                            Connection_Event(null, new EArg_ConnectionState(ENum_ConnectionState.Disconnected));
                        return;
                    }

                } // try
                catch (Exception ex)
                {
                    // A failed EndReceive is passed on as the exception argument with null bytes,
                    // and the loop ends without a new receive.
                    T_TraceClient.TraceMessDateTime(TraceEventType.Warning, "BIS_V_TCPIP_DLL.Communication.T_TransportChannelSocket", "OnDataReceived1", "", ex.Message);
                    RaiseBytesReceived(ex, null);
                    return; // No reason to rethrow
                } // catch

                try
                {
                    // The property is read again instead of using the local copy, so a Close that
                    // nulled the socket during the event handlers stops the loop instead of
                    // starting a receive on a discarded socket.
                    if (CommandSocket != null)
                    {
                        CommandSocket.BeginReceive(
                            ReceiveBuffer_Command,
                            0,
                            RECEIVE_BUFFER_SIZE,
                            SocketFlags.None,
                            OnDataReceived,
                            CommandSocket);
                    }
                } // try
                catch (Exception ex)
                {
                    T_TraceClient.TraceMessDateTime(TraceEventType.Warning, "BIS_V_TCPIP_DLL.Communication.T_TransportChannelSocket", "OnDataReceived2", "", ex.Message);
                    return; // No reason to rethrow
                }
            } // if
            else
            {
                // The final Stop trace is written only on this path and after a successful new
                // receive; the early returns above skip it.
                T_TraceClient.TraceMessDateTime(TraceEventType.Information, "BIS_V_TCPIP_DLL.Communication.T_TransportChannelSocket", "OnDataReceived", "", "socket not connected!");
            } // else

            T_TraceClient.TraceMessDateTime(TraceEventType.Stop, "BIS_V_TCPIP_DLL.Communication.T_TransportChannelSocket", "OnDataReceived", "");
        } // method OnDataReceived


        /// <summary>
        /// Handle byte stream events, notifying all consumers of bytes in receive queue
        /// </summary>
        /// <param name="asyncResult"></param>
        private void OnDataReceived_SepChannel(IAsyncResult asyncResult)
        {
            T_TraceClient.TraceMessDateTime(TraceEventType.Start, "BIS_V_TCPIP_DLL.Communication.T_TransportChannelSocket", "OnDataReceived_SepChannel", "");

            Socket socket = DataSocket;
            if (socket == null)
            {
                return;
            }

            // Mirrors OnDataReceived step by step for the data socket, its buffer and its
            // zero-byte counter, and hands bytes to RaiseBytesReceived_SepChannel.
            if (socket.Connected)
            {
                string str = "";

                try
                {
                    //get the number of available bytes
                    int recNumOfBytes = socket.EndReceive(asyncResult);

                    // read from the socket buffer the 
                    // number of availible bytes
                    byte[] recBytes = null;
                    // For example, 300 received bytes are copied from ReceiveBuffer_Data positions
                    // 0 to 299 before the next receive can overwrite them.
                    if (recNumOfBytes > 0)
                    {
                        Zerobyte_event_counter_sep = 0;
                        recBytes = new byte[recNumOfBytes];
                        Array.Copy(ReceiveBuffer_Data, recBytes, recNumOfBytes);

                        str += "|<----|";
                        if (!SharedPool_obj.IsCommandExecution)
                        {
                            str += "ASYNC message!|";
                        }
                        str += "IP: " + DataEndpoint.Address?.ToString() + ":" + DataEndpoint.Port.ToString();
                        str += ", rec count: ";
                        str += recBytes.Length.ToString("D");
                        str += ", data: |";
                        str += T_Constants.ByteArrayToDisplayString(ref recBytes);
                        str += "<-----|";
                        T_TraceClient.TraceMessDateTime(TraceEventType.Information, "BIS_V_TCPIP_DLL.Communication.T_TransportChannelSocket", "OnDataReceived_SepChannel", "", str);

                        // pass on the data, to an
                        // event that will just take it
                        // and send it down the line
                        RaiseBytesReceived_SepChannel(null, recBytes);
                    }
                    else
                    {
                        Zerobyte_event_counter_sep++;
                        T_TraceClient.TraceMessDateTime(TraceEventType.Information, "BIS_V_TCPIP_DLL.Communication.T_TransportChannelSocket", "OnDataReceived_SepChannel", "", "0 bytes arrived!");
                        // Same rule as the command channel. The first zero-byte read on the data
                        // socket raises the shared Disconnected event, and no new receive follows.
                        if (Zerobyte_event_counter_sep >= 1 && Connection_Event != null)
                            Connection_Event(null, new EArg_ConnectionState(ENum_ConnectionState.Disconnected));
                        return;
                    }

                } // try
                catch (Exception ex)
                {
                    T_TraceClient.TraceMessDateTime(TraceEventType.Warning, "BIS_V_TCPIP_DLL.Communication.T_TransportChannelSocket", "OnDataReceived_SepChannel", "", ex.Message);
                    // The exception is passed on with null bytes and no further receive is started
                    // on the data socket.
                    RaiseBytesReceived_SepChannel(ex, null);
                    return; // No reason to rethrow
                } // catch

                try
                {
                    // Read through the property again so that a data socket closed and nulled by
                    // Close during the handlers gets no new receive.
                    if (DataSocket != null)
                    {
                        DataSocket.BeginReceive(
                            ReceiveBuffer_Data,
                            0,
                            RECEIVE_BUFFER_SIZE,
                            SocketFlags.None,
                            OnDataReceived_SepChannel,
                            DataSocket);
                    }
                } // try
                catch (Exception ex)
                {
                    T_TraceClient.TraceMessDateTime(TraceEventType.Warning, "BIS_V_TCPIP_DLL.Communication.T_TransportChannelSocket", "OnDataReceived_SepChannel", "", ex.Message);
                    return; // No reason to rethrow
                }
            } // if
            else
            {
                // A data socket that is no longer connected ends its receive loop here without
                // raising Connection_Event.
                T_TraceClient.TraceMessDateTime(TraceEventType.Information, "BIS_V_TCPIP_DLL.Communication.T_TransportChannelSocket", "OnDataReceived_SepChannel", "", "Socket not connected!");
            } // else

            T_TraceClient.TraceMessDateTime(TraceEventType.Stop, "BIS_V_TCPIP_DLL.Communication.T_TransportChannelSocket", "OnDataReceived_SepChannel", "");
        } // method OnDataReceived_SepChannel

        #endregion

        #region Control
        /// <summary>
        /// Open the channel for business.  
        /// Connect the socket(s) and start receiving data.
        /// </summary>      
        public override void Open()
        {
            T_TraceClient.TraceMessDateTime(TraceEventType.Start, "BIS_V_TCPIP_DLL.Communication.T_TransportChannelSocket", "Open", "");

            // Close drops the closed command socket, so a reopen connects a new one.
            if (CommandSocket == null)
            {
                T_TraceClient.TraceMessDateTime(TraceEventType.Information, "BIS_V_TCPIP_DLL.Communication.T_TransportChannelSocket", "Open", "", "CommandSocket == null");
                // A newly created Socket is in blocking mode by default, matching what the
                // constructor sets on the socket it is given.
                CommandSocket = new Socket(CommandEndpoint.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
            } // if

            string str = CommandEndpoint.ToString();

            // If the command socket is already connected, Open skips everything below, including
            // creating the data socket.
            if (!CommandSocket.Connected)
            {
                string Message = "Socket connects to: " + str;
                T_TraceClient.TraceMessDateTime(TraceEventType.Verbose, "BIS_V_TCPIP_DLL.Communication.T_TransportChannelSocket", "Open", "", Message);

                Ping pingSender = new Ping();
                // The ping waits at most 1000 ms. Any status other than Success throws before a
                // connect is tried, and the sockets are left as they are.
                PingReply reply = pingSender.Send(CommandEndpoint.Address, 1000);
                if (reply.Status != IPStatus.Success)
                {
                    throw new Exception(String.Format("Ping failed: {0}", CommandEndpoint.Address.ToString()));
                }
                T_TraceClient.TraceMessDateTime(TraceEventType.Information, "BIS_V_TCPIP_DLL.Communication.T_TransportChannelSocket", "Open", "", "Ping succeed: " + CommandEndpoint.Address.ToString());

                try
                {
                    // The receive is started only after Connect returns, and the data socket is
                    // only set up after that, so a failed command connect never touches the data
                    // endpoint.
                    CommandSocket.Connect(CommandEndpoint);
                    // Start async read of data
                    CommandSocket.BeginReceive(
                        ReceiveBuffer_Command,
                        0,
                        RECEIVE_BUFFER_SIZE,
                        SocketFlags.None,
                        OnDataReceived,
                        CommandSocket);

                    // The data socket is created only when none is held. It shares the catch
                    // below, so a failed data connect also tears down the command socket that has
                    // just connected.
                    if (SharedPool_obj.IsSepDataChannel && DataSocket == null)
                    {
                        DataSocket = new Socket(DataEndpoint.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
                        DataSocket.Connect(DataEndpoint);
                        // Start async read of data
                        DataSocket.BeginReceive(
                            ReceiveBuffer_Data,
                            0,
                            RECEIVE_BUFFER_SIZE,
                            SocketFlags.None,
                            OnDataReceived_SepChannel,
                            DataSocket);

                        T_TraceClient.TraceMessDateTime(TraceEventType.Information, "BIS_V_TCPIP_DLL.Communication.T_TransportChannelSocket", "Open", "", "Command channel: \t" + CommandEndpoint.ToString());
                        T_TraceClient.TraceMessDateTime(TraceEventType.Information, "BIS_V_TCPIP_DLL.Communication.T_TransportChannelSocket", "Open", "", "Data channel: \t\t" + DataEndpoint.ToString());
                    }

                    // Set only after every connect and receive start has succeeded; the catch
                    // below clears it again.
                    SharedPool_obj.IsConnected = true;

                }
                catch (Exception ex)
                {
                    // A disconnected socket cannot connect to the same endpoint again, so both
                    // sockets are closed and dropped, and a later Open makes new ones, as after
                    // Close.
                    CommandSocket.Shutdown(SocketShutdown.Both);
                    CommandSocket.Disconnect(true);
                    CommandSocket.Close();
                    CommandSocket = null;
                    DataSocket?.Close();
                    DataSocket = null;
                    SharedPool_obj.IsConnected = false;
                    throw ex; // rethrow upwards
                }
            }
            T_TraceClient.TraceMessDateTime(TraceEventType.Stop, "BIS_V_TCPIP_DLL.Communication.T_TransportChannelSocket", "Open", "");
        }// method Open


        /// <summary>
        /// Close the connection down.  
        /// NOTE: If the channel is not reopened, the socket will be disposed, and 
        /// everything will get groovy in the bin.
        /// </summary>
        public override void Close()
        {
            T_TraceClient.TraceMessDateTime(TraceEventType.Start, "BIS_V_TCPIP_DLL.Communication.T_TransportChannelSocket", "Close", "");

            // The data socket is torn down first. Its finally clears IsConnected even if
            // Disconnect or Close throws, in which case the reference stays set.
            if (DataSocket != null)
            {
                try
                {
                    string Message = "close data channel socket: ";
                    Message += DataEndpoint.ToString();
                    T_TraceClient.TraceMessDateTime(TraceEventType.Verbose, "BIS_V_TCPIP_DLL.Communication.T_TransportChannelSocket", "Close", "", Message);
                    DataSocket.Disconnect(true);
                    DataSocket.Close();
                    DataSocket = null;
                    // Runs a full garbage collection after each socket is closed. Close can
                    // trigger two such collections.
                    System.GC.Collect();
                }
                catch (Exception ex)
                {
                    T_TraceClient.TraceMessDateTime(TraceEventType.Warning, "BIS_V_TCPIP_DLL.Communication.T_TransportChannelSocket", "Close", "", ex.Message);
                }
                finally
                {
                    SharedPool_obj.IsConnected = false;
                }
            }

            // Returns before the Stop trace. With no command socket held, only the data socket
            // teardown above has run.
            if (CommandSocket == null)
            {
                T_TraceClient.TraceMessDateTime(TraceEventType.Warning, "BIS_V_TCPIP_DLL.Communication.T_TransportChannelSocket", "Close", "", "CommandSocket == null");
                return;
            } // if

            // Only a connected command socket is disconnected, closed and set to null here; one
            // that is not connected keeps its reference.
            if (CommandSocket.Connected)
            {
                try
                {
                    string Message = "close socket: ";
                    Message += CommandEndpoint.ToString();
                    T_TraceClient.TraceMessDateTime(TraceEventType.Verbose, "BIS_V_TCPIP_DLL.Communication.T_TransportChannelSocket", "Close", "", Message);
                    CommandSocket.Disconnect(true);
                    CommandSocket.Close();
                    CommandSocket = null;
                    System.GC.Collect();
                }
                catch (Exception ex)
                {
                    T_TraceClient.TraceMessDateTime(TraceEventType.Warning, "BIS_V_TCPIP_DLL.Communication.T_TransportChannelSocket", "Close", "", ex.Message);
                }
                finally
                {
                    SharedPool_obj.IsConnected = false;
                }
            }

            T_TraceClient.TraceMessDateTime(TraceEventType.Stop, "BIS_V_TCPIP_DLL.Communication.T_TransportChannelSocket", "Close", "");
        }// method Close


        /// <summary>
        /// Disposes the transport channel
        /// </summary>
        public override void Dispose()
        {
            T_TraceClient.TraceMessDateTime(TraceEventType.Start, "BIS_V_TCPIP_DLL.Communication.T_TransportChannelSocket", "Dispose", "");

            // Runs the shared teardown; SuppressFinalize then keeps the finalizer from running it
            // a second time.
            Dispose(true);

            GC.SuppressFinalize(this);

            T_TraceClient.TraceMessDateTime(TraceEventType.Start, "BIS_V_TCPIP_DLL.Communication.T_TransportChannelSocket", "Dispose", "");
        }// method Dispose


        private void Dispose(bool disposing)
        {
            T_TraceClient.TraceMessDateTime(TraceEventType.Start, "BIS_V_TCPIP_DLL.Communication.T_TransportChannelSocket", "Dispose2", "");
            // The flag makes every call after the first one a no-op, whether it comes from Dispose
            // or from the finalizer.
            if (!disposed)
            {
                // Close runs only while a command socket is held. A data socket held without a
                // command socket is not closed on this path.
                if (CommandSocket != null)
                {
                    Close();
                    // Clears the reference even when Close left it set, for example because the
                    // socket was not connected or its Disconnect threw.
                    CommandSocket = null;
                }
                disposed = true;
            }

            T_TraceClient.TraceMessDateTime(TraceEventType.Stop, "BIS_V_TCPIP_DLL.Communication.T_TransportChannelSocket", "Dispose2", "");
        } // method Dispose


        #endregion

        #endregion
    } // class T_TransportChannelSocket
} // namespace 
