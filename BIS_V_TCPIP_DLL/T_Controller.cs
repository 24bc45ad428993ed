/*
 * Drives a device over a serial port or a TCP socket through blocking command methods. Each method
 * builds a request object and sends it through a T_CommunicationController. Most go through
 * SendAndUnwrapResponse, which takes a lock, resets RespReceived_Command_mre, sends on the
 * threaded path and waits until OnRespReceived_Command stores the cloned reply in the shared pool
 * and sets that event. Multi-phase commands repeat that call until ProtocolDone or a pool skip
 * flag, which Close, Dispose and failed sends raise. Universal tag commands run a two-packet
 * exchange, optionally over a separate data channel, and wrapped IO-Link transfers move long data
 * through a short buffer in handshaked chunks.
 */
using System;
using System.Text;
using System.Threading;
using System.Net.Sockets;
using System.Diagnostics;

using BIS_V_TCPIP_DLL.Communication;
using BIS_V_TCPIP_DLL.Helpers;
using BIS_V_TCPIP_DLL.Commands;
using BIS_V_TCPIP_DLL.Commands.Requests;
using BIS_V_TCPIP_DLL.Commands.Requests_UHF;
using BIS_V_TCPIP_DLL.Commands.Responses;
using BIS_V_TCPIP_DLL.Commands.Responses_UHF;

namespace BIS_V_TCPIP_DLL
{
    public class T_Controller : IDisposable
    {
        #region Fields...
        /// <summary>
        /// Poll interval, in milliseconds, for the one wait that sleeps instead of blocking on an
        /// event: UnivTagWrite with acknowledgement NO in Univ_Waiting_ForFirstResponse. That wait
        /// uses a 100000 ms timeout and counts its sleeps in cyc_step. It throws only once cyc_step
        /// times this value exceeds the timeout, which happens after roughly ten thousand sleeps,
        /// about 100 seconds. Changing this constant changes the poll rate but not the overall
        /// timeout.
        /// </summary>
        private const int CYC_STEP_DELAY = 10; // msec.

        //===============================================
        public static string DEFAULT_USER_NAME_STR = "user";
        internal static string DEFAULT_EXPERT_NAME_STR = "expert";
        internal static string DEFAULT_ADMIN_NAME_STR = "admin";
        //
        internal static string DEFAULT_USER_PASSWORD_STR = "user";
        //===============================================
        #endregion Fields...

        #region Private...
        #region Fields...
        internal T_SharedPoolDLL SharedPool_obj;

        /// <summary>
        /// Set only by the serial and TCP constructors. The protected constructor leaves it null,
        /// which is why Open and Close return early when it is missing and Dispose checks it before
        /// unsubscribing. The command methods, SendAndUnwrapResponse and InjectBytes use it without
        /// such a check.
        /// </summary>
        private T_CommunicationController CommController_obj;

        /// <summary>
        /// Configuration object handed to the transport and to every request. It is built with this
        /// controller as its owner, which SendAndUnwrapResponse_Universal reaches through
        /// CurrController_obj. It also carries the message terminator type that Open sets and the
        /// auto-execute flag that Set_AutoExecute sets.
        /// </summary>
        private T_Configuration Config_obj;

        /// <summary>
        /// Guards Dispose(bool), so raising the flags, detaching the handlers and disposing
        /// CommController_obj happen at most once, whether the call comes from Dispose or from the
        /// finalizer.
        /// </summary>
        private bool IsDisposed;

        /// <summary>
        /// Public delegate field rather than an event, so outside code can also assign or invoke
        /// it. OnConnectionChanged invokes it with a null sender for each connection change that
        /// the socket transport reports. The serial constructor never hooks OnConnectionChanged, so
        /// serial connections never invoke it.
        /// </summary>
        public EventHandler<EArg_ConnectionState> Connection_Event;

        /// <summary>
        /// Serializes SendAndUnwrapResponse. Only one thread at a time resets
        /// RespReceived_Command_mre, sends and waits, so a reply cannot be taken by the wrong
        /// waiter among callers that use this path.
        /// </summary>
        private object SendAndUnwrapResponse_Lock = new Object();

        /// <summary>
        /// Serializes SendAndUnwrapResponse_Universal, so two universal exchanges do not clear and
        /// read the shared response slots and events at the same time.
        /// </summary>
        private object SendAndUnwrapResponseUniversal_Lock = new Object();

        /// <summary>
        /// Exchange-buffer length last passed to a wrapped IO-Link transfer, starting at 10. The
        /// wrapped methods assign it before validating the length, so it also records sizes that
        /// were then rejected for being under 6.
        /// </summary>
        private uint Current_IOLink_bufflength = 10;
        #endregion Fields...

        #region Methods...
        /// <summary>
        /// Builds only the shared pool and the configuration, with no transport. The public
        /// constructors chain to it and then replace both objects with their own before wiring the
        /// transport.
        /// </summary>
        protected T_Controller()
        {
            #region T_TRACE...
            T_TraceClient.TraceMessDateTime.Invoke(
                                                    TraceEventType.Start,
                                                    "BIS_V_TCPIP_DLL.T_Controller",
                                                    "Controller1"
                                                );
            #endregion T_TRACE...

            // Default pool. Both public constructors overwrite it right after chaining, so only an
            // instance built directly through this constructor keeps it.
            SharedPool_obj = new T_SharedPoolDLL();

            Config_obj = new T_Configuration(this);

            #region T_TRACE...
            T_TraceClient.TraceMessDateTime.Invoke(
                                                    TraceEventType.Stop,
                                                    "BIS_V_TCPIP_DLL.T_Controller",
                                                    "Controller1"
                                                );
            #endregion T_TRACE...
        }

        /// <summary>
        /// Serial-port variant. It wraps a new SerialPort in a T_TransportChannelSerialPort, builds
        /// the communication controller around it and subscribes to command completions only.
        /// RespReceived_Data_mre is therefore never signalled through this wiring, and
        /// OnConnectionChanged is not attached, so Connection_Event stays silent for serial links.
        /// </summary>
        public T_Controller(
                            String portName,
                            int baudRate,
                            System.IO.Ports.Parity parity,
                            int dataBits,
                            System.IO.Ports.StopBits stopBits
                        )
            :
                this()
        {
            #region T_TRACE...
            T_TraceClient.TraceMessDateTime.Invoke(
                                                    TraceEventType.Start,
                                                    "BIS_V_TCPIP_DLL.T_Controller",
                                                    "T_Controller2"
                                                );
            #endregion T_TRACE...

            // Replaces the pool and configuration made by the chained constructor. The transport
            // and the communication controller below receive these new instances, and the earlier
            // ones are no longer referenced by this class.
            SharedPool_obj = new T_SharedPoolDLL();

            Config_obj = new T_Configuration(this);

            #region T_TRACE...
            // The trace line lists every serial setting, for example "portName: COM3, baudRate:
            // 9600, parity: None, dataBits: 8, stopBits: One". The integers use the "D" format,
            // and the two enums print their member names.
            String tmpmess = "portName: ";
            tmpmess += portName;
            tmpmess += ", baudRate: ";
            tmpmess += baudRate.ToString("D");
            tmpmess += ", parity: ";
            tmpmess += parity.ToString();
            tmpmess += ", dataBits: ";
            tmpmess += dataBits.ToString("D");
            tmpmess += ", stopBits: ";
            tmpmess += stopBits.ToString();

            T_TraceClient.TraceMessDateTime.Invoke(
                                                    TraceEventType.Verbose,
                                                    "BIS_V_TCPIP_DLL.T_Controller",
                                                    "T_Controller2",
                                                    tmpmess
                                                );
            #endregion T_TRACE...

            // SerialPort's constructor only stores these settings and does not open the port.
            // Opening is left to CommController_obj.Open, which the public Open calls.
            var port = new System.IO.Ports.SerialPort(portName, baudRate, parity, dataBits, stopBits);

            CommController_obj =
                    new T_CommunicationController(
                                                SharedPool_obj, 
                                                new T_TransportChannelSerialPort(
                                                                                SharedPool_obj,
                                                                                port,
                                                                                Config_obj
                                                                            )
                                                );

            // Routes every command completion to OnRespReceived_Command, which stores the reply
            // and sets RespReceived_Command_mre. Without this subscription every
            // SendAndUnwrapResponse call would wait out its timeout and throw TimeoutException.
            CommController_obj.SendCompleted_Command_Event += this.OnRespReceived_Command;

            #region T_TRACE...
            T_TraceClient.TraceMessDateTime.Invoke(
                                                    TraceEventType.Stop,
                                                    "BIS_V_TCPIP_DLL.T_Controller",
                                                    "T_Controller2"
                                                );
            #endregion T_TRACE...
        }

        /// <summary>
        /// TCP variant. sock_index and is_sep_data_channel are passed to the socket transport.
        /// is_sep_data_channel is also written into the pool, where the universal tag methods read
        /// it to choose between one reply channel and two. The socket is created here but not
        /// connected.
        /// </summary>
        public T_Controller(
                                System.Net.IPEndPoint endpoint, 
                                int sock_index = 1,
                                bool is_sep_data_channel = false
                            )
            :
                this()
        { 
            #region T_TRACE...
            T_TraceClient.TraceMessDateTime.Invoke(
                                                    TraceEventType.Start,
                                                    "BIS_V_TCPIP_DLL.T_Controller",
                                                    "Controller3"
                                                );
            #endregion T_TRACE...

            // The pool is rebuilt with IsTCPIP_connection and IsSepDataChannel already set, before
            // any component sees it. The transport, the communication controller and the universal
            // tag logic therefore all read the same flags from the same object.
            SharedPool_obj = 
                new T_SharedPoolDLL()
                {
                    IsTCPIP_connection = true,
                    IsSepDataChannel = is_sep_data_channel
                };

            // A new configuration follows the new pool, so the transport and every later request
            // share it with this controller.
            Config_obj = new T_Configuration(this);

            #region T_TRACE...
            String tmpmess = "endpoint: ";
            tmpmess += endpoint.ToString();

            T_TraceClient.TraceMessDateTime.Invoke(
                                                    TraceEventType.Verbose,
                                                    "BIS_V_TCPIP_DLL.T_Controller",
                                                    "Controller3",
                                                    tmpmess
                                                );
            #endregion T_TRACE...

            // The socket takes the endpoint's address family, so IPv4 and IPv6 endpoints both get
            // a stream TCP socket. The Socket constructor does not connect, so connecting is left
            // to the transport.
            var socket = new System.Net.Sockets.Socket(
                                            endpoint.AddressFamily,
                                            System.Net.Sockets.SocketType.Stream,
                                            System.Net.Sockets.ProtocolType.Tcp
                                        );

            var trans_channel_obj =
                    new T_TransportChannelSocket(
                                                SharedPool_obj,
                                                socket,
                                                endpoint,
                                                Config_obj,
                                                sock_index,
                                                is_sep_data_channel
                                            );
            // The socket transport's connection changes are forwarded to the public
            // Connection_Event through OnConnectionChanged. The handler is attached before the
            // communication controller is built around the transport.
            trans_channel_obj.Connection_Event += this.OnConnectionChanged;

            CommController_obj =
                    new T_CommunicationController(
                                                SharedPool_obj,
                                                trans_channel_obj
                                                );

            // As in the serial constructor, command completions release the waits in
            // SendAndUnwrapResponse and in the universal exchange.
            CommController_obj.SendCompleted_Command_Event += this.OnRespReceived_Command;

            // The data-channel handler is attached only when a separate channel was requested.
            // Without a separate channel RespReceived_Data_mre is never set by a reply, and the
            // universal methods never wait on it because the pool's IsSepDataChannel is false.
            if (is_sep_data_channel)
            {
                CommController_obj.SendCompleted_Data_Event += this.OnRespReceived_Data;
            }

            #region T_TRACE...
            T_TraceClient.TraceMessDateTime.Invoke(
                                                    TraceEventType.Stop,
                                                    "BIS_V_TCPIP_DLL.T_Controller",
                                                    "Controller3"
                                                );
            #endregion T_TRACE...
        }

        /// <summary>
        /// Runs only when Dispose was not called, because Dispose suppresses finalization. It takes
        /// the same Dispose(bool) path, guarded by IsDisposed.
        /// </summary>
        ~T_Controller()
        {
            #region T_TRACE...
            T_TraceClient.TraceMessDateTime.Invoke(
                                                    TraceEventType.Start,
                                                    "BIS_V_TCPIP_DLL.T_Controller",
                                                    "~T_Controller"
                                                );
            #endregion T_TRACE...

            Dispose(false);

            #region T_TRACE...
            T_TraceClient.TraceMessDateTime.Invoke(
                                                    TraceEventType.Stop,
                                                    "BIS_V_TCPIP_DLL.T_Controller",
                                                    "~T_Controller"
                                                );
            #endregion T_TRACE...
        }

        /// <summary>
        /// Public dispose. It runs the shared cleanup and then suppresses the finalizer so the
        /// cleanup is not attempted a second time.
        /// </summary>
        public void Dispose()
        {
            #region T_TRACE...
            T_TraceClient.TraceMessDateTime.Invoke(
                                                    TraceEventType.Start,
                                                    "BIS_V_TCPIP_DLL.T_Controller",
                                                    "Dispose1"
                                                );
            #endregion T_TRACE...

            Dispose(true);

            GC.SuppressFinalize(this);

            #region T_TRACE...
            T_TraceClient.TraceMessDateTime.Invoke(
                                                    TraceEventType.Stop,
                                                    "BIS_V_TCPIP_DLL.T_Controller",
                                                    "Dispose1"
                                                );
            #endregion T_TRACE...
        }

        /// <summary>
        /// Raises all three skip flags first, so command loops and wrapped IO-Link loops stop at
        /// their next check. It then detaches both completion handlers and disposes the
        /// communication controller. The whole body runs only while IsDisposed is still false.
        /// </summary>
        private void Dispose(bool disposing)
        {
            #region T_TRACE...
            T_TraceClient.TraceMessDateTime.Invoke(
                                                    TraceEventType.Start,
                                                    "BIS_V_TCPIP_DLL.T_Controller",
                                                    "Dispose2"
                                                );
            #endregion T_TRACE...

            if (!IsDisposed)
            {
                // The flags go up before the controller is disposed, so a loop still running on
                // another thread leaves at its next check instead of starting another send on a
                // disposed transport.
                SharedPool_obj.DoSkipCycles = true;
                SharedPool_obj.DoSkipCommandCycles = true;
                SharedPool_obj.DoSkipWrapCycles = true;

                if (CommController_obj != null)
                {
                    // Detaching the handlers first means a late completion from the controller can
                    // no longer touch this instance's events or pool.
                    CommController_obj.SendCompleted_Command_Event -= this.OnRespReceived_Command;

                    // Removing a handler that was never added is a no-op for C# events, so this
                    // line also covers the serial and single-channel cases where the data handler
                    // was never attached.
                    CommController_obj.SendCompleted_Data_Event -= this.OnRespReceived_Data;

                    CommController_obj.Dispose();
                }

                this.IsDisposed = true;
            }

            #region T_TRACE...
            T_TraceClient.TraceMessDateTime.Invoke(
                                                    TraceEventType.Stop,
                                                    "BIS_V_TCPIP_DLL.T_Controller",
                                                    "Dispose2"
                                                );
            #endregion T_TRACE...
        }

        /// <summary>
        /// Opens the port.
        /// </summary>
        public void Open()
        {
            #region T_TRACE...
            T_TraceClient.TraceMessDateTime.Invoke(
                                                TraceEventType.Start,
                                                "BIS_V_TCPIP_DLL.T_Controller",
                                                "Open"
                                            );
            #endregion T_TRACE...

            // Without a communication controller, which happens only with the protected
            // constructor, Open does nothing, not even set the terminator or the READY status.
            if (CommController_obj == null) return;

            //---------------
            // Command/Resp. terminator character is 'BCC'
            Config_obj.MessageTerminatorType = ENum_MessageTerminatorType.BCC;
            //---------------

            //----------------
            // Open the port...
            CommController_obj.Open();
            //----------------

            DisplayCommandStatus(ENum_CommandStatus.READY);

            #region T_TRACE...
            // The terminator type is logged after the transport opens. Get_EOT later reads the
            // same setting to size the trailing terminator of a universal list frame: one byte for
            // BCC, two otherwise.
            T_TraceClient.TraceMessDateTime.Invoke(
                                                TraceEventType.Information,
                                                "BIS_V_TCPIP_DLL.T_Controller",
                                                "Open",
                                                "Termination type: " + Config_obj.MessageTerminatorType.ToString()
                                            );
            #endregion T_TRACE...

            #region T_TRACE...
            T_TraceClient.TraceMessDateTime.Invoke(
                                                TraceEventType.Stop,
                                                "BIS_V_TCPIP_DLL.T_Controller",
                                                "Open"
                                            );
            #endregion T_TRACE...
        }

        /// <summary>
        /// Closes the port.
        /// </summary>
        public void Close()
        {
            #region T_TRACE...
            T_TraceClient.TraceMessDateTime.Invoke(
                                                TraceEventType.Start,
                                                "BIS_V_TCPIP_DLL.T_Controller",
                                                "Close"
                                            );
            #endregion T_TRACE...

            // Same early exit as Open when no transport was built. The flags and events are then
            // left untouched.
            if (CommController_obj == null) return;

            T_TraceClient.TraceMessDateTime.Invoke(
                                                TraceEventType.Verbose,
                                                "BIS_V_TCPIP_DLL.T_Controller",
                                                "Close",
                                                "SendCompleted.Set()"
                                            );

            // Cycle flags are raised before the wake-up so that woken loops see them and leave on
            // their next check.
            SharedPool_obj.DoSkipCycles = true;
            SharedPool_obj.DoSkipCommandCycles = true;
            SharedPool_obj.DoSkipWrapCycles = true;

            // Setting both events releases any thread blocked in SendAndUnwrapResponse or in a
            // universal wait at once, instead of leaving it until its timeout. Because the skip
            // flags were raised first, a released command loop sees them when it checks its loop
            // condition.
            RespReceived_Command_mre.Set();

            // The data event is set even for serial or single-channel controllers, where nothing
            // waits on it. Setting it there changes nothing.
            RespReceived_Data_mre.Set();

            // The 100 ms pause gives the woken threads time to leave their waits before the
            // transport is closed underneath them.
            System.Threading.Thread.Sleep(100);

            //----------------
            // Close the port...
            CommController_obj.Close();
            //----------------

            #region T_TRACE...
            T_TraceClient.TraceMessDateTime.Invoke(
                                                TraceEventType.Stop,
                                                "BIS_V_TCPIP_DLL.T_Controller",
                                                "Close"
                                            );
            #endregion T_TRACE...
        }

        /// <summary>
        /// Lets a caller stop a running IOlink_SyncWrite_Wrapped or IOlink_SyncRead_Wrapped from
        /// another thread. The outer chunk loop checks this flag only after each round, so the
        /// round in progress, including its status polling, finishes first. The wrapped methods
        /// clear the flag when they start, so it cannot be raised in advance.
        /// </summary>
        public void DoSkipWrapCycles()
        {
            this.SharedPool_obj.DoSkipWrapCycles = true;
        }

        /// <summary>
        /// Stored in the configuration that every request receives. This class never reads it, so
        /// its effect depends on the request and transport classes.
        /// </summary>
        public void Set_AutoExecute(bool doautoexec)
        {
            Config_obj.DoAutoexecute = doautoexec;
        }

        /// <summary>
        /// Passes raw bytes straight to the communication controller. It bypasses the lock,
        /// RespReceived_Command_mre, the command status and the skip flags that every command
        /// method uses, so nothing here waits for or interprets a reply.
        /// </summary>
        public void InjectBytes(byte[] data_out)
        {
            #region T_TRACE...
            T_TraceClient.TraceMessDateTime.Invoke(
                                                TraceEventType.Start,
                                                "BIS_V_TCPIP_DLL.T_Controller",
                                                "InjectBytes"
                                            );
            #endregion T_TRACE...

            CommController_obj.InjectBytes(data_out);

            #region T_TRACE...
            T_TraceClient.TraceMessDateTime.Invoke(
                                                TraceEventType.Stop,
                                                "BIS_V_TCPIP_DLL.T_Controller",
                                                "InjectBytes"
                                            );
            #endregion T_TRACE...
        }
        #endregion Methods...

        #endregion Private...

        #region Public...
        #region Fields...
        /// <summary>
        /// Signalled by OnRespReceived_Command after the reply is stored in the pool. It is reset
        /// before each send, and it is set by Close and by a failing SendAndUnwrapResponse to
        /// release waiters. It starts unsignalled.
        /// </summary>
        internal ManualResetEvent RespReceived_Command_mre = new ManualResetEvent(false);

        /// <summary>
        /// Data-channel counterpart, signalled by OnRespReceived_Data. Only
        /// SendAndUnwrapResponse_Universal resets it, and only when the pool reports a separate
        /// data channel.
        /// </summary>
        internal ManualResetEvent RespReceived_Data_mre= new ManualResetEvent(false);
        #endregion Fields...

        #region Methods...

        #region System...
        /// <summary>
        /// Accepts head index 0 to 4 inclusive and stores it together with a connection flag.
        /// IsConnected is the flag that most command methods check before sending. Calling this
        /// with is_connected false therefore makes those methods return null, an empty string or
        /// nothing without contacting the device.
        /// </summary>
        public void Set_BIS_V_Head(int current_BIS_V_Head, bool is_connected = true)
        {
            #region T_TRACE...
            T_TraceClient.TraceMessDateTime.Invoke(
                                                TraceEventType.Start,
                                                "BIS_V_TCPIP_DLL.T_Controller",
                                                "Set_BIS_V_Head"
                                            );
            #endregion T_TRACE...

            if (current_BIS_V_Head >= 0 && current_BIS_V_Head <= 4)
            {
                // GetMultipleTags, GetMultipleTagsExt and UHF_CheckSynchron send to this stored
                // head. SetHeadParameter, GetTagTypeAndID and the universal tag methods only
                // require it to be non-negative.
                SharedPool_obj.Current_BIS_V_Head = current_BIS_V_Head;
                SharedPool_obj.IsConnected = is_connected;

                #region T_TRACE...
                T_TraceClient.TraceMessDateTime.Invoke(TraceEventType.Verbose,
                                                "BIS_V_TCPIP_DLL.T_Controller",
                                                "Set_BIS_V_Head",
                                                "Current Head: " + current_BIS_V_Head.ToString() + ", IsConnected: " + is_connected.ToString()
                                            );
                #endregion T_TRACE...
            }
            else
            {
                // For example, 5 or -1 reaches this throw. The previous head and the connection
                // flag stay as they were, because the assignments above run only on the accepted
                // path.
                throw new InvalidOperationException("Invalid BIS_V head index: " + current_BIS_V_Head.ToString());
            }

            #region T_TRACE...
            T_TraceClient.TraceMessDateTime.Invoke(
                                                TraceEventType.Stop,
                                                "BIS_V_TCPIP_DLL.T_Controller",
                                                "Set_BIS_V_Head"
                                            );
            #endregion T_TRACE...
        }

        public int Get_BIS_V_Head()
        {
            // Returns the head last accepted by Set_BIS_V_Head, or the pool's initial value if
            // none was ever set.
            return this.SharedPool_obj.Current_BIS_V_Head;
        }
        #endregion System...

        #region Read...

        #region ReadVersion... 
        /// <summary>
        /// Single-phase command with no connection or head check, so it sends even while
        /// IsConnected is false. Besides returning the version text, it hands that text to the
        /// pool's DetectHeadTypes_from_Version.
        /// </summary>
        public string ReadVersion()
        {
            #region T_TRACE...
            T_TraceClient.TraceMessDateTime.Invoke(
                                                TraceEventType.Start,
                                                "BIS_V_TCPIP_DLL.T_Controller",
                                                "ReadVersion"
                                            );
            #endregion T_TRACE...

            #region T_TRACE...
            // ONWORK with a message sets IsCommandExecution, so bytes arriving during the exchange
            // are not reported as unsolicited data by DisplayReceivedByteArray.
            DisplayCommandStatus(ENum_CommandStatus.ONWORK, nameof(ReadVersion));
            #endregion T_TRACE...

            String strOut = "";

            // The request is built from the configuration alone and carries no head number.
            T_REQ_ReadVersion reqOut = new T_REQ_ReadVersion(Config_obj);

            T_RESP_ReadVersion respIn = null;

            #region T_TRACE...
            T_TraceClient.TraceMessDateTime.Invoke(
                                                TraceEventType.Verbose,
                                                "BIS_V_TCPIP_DLL.T_Controller",
                                                "ReadVersion",
                                                reqOut.ToString()
                                            );
            #endregion T_TRACE...

            // Null is passed as the previous response because this exchange has a single phase.
            // The cast requires the reply to be a T_RESP_ReadVersion, otherwise an
            // InvalidCastException leaves the method.
            respIn = (T_RESP_ReadVersion)SendAndUnwrapResponse(reqOut, null);

            #region T_TRACE...
            // DONE without a message clears IsCommandExecution and writes the generic "Transaction
            // - Done!" trace.
            DisplayCommandStatus(ENum_CommandStatus.DONE);
            #endregion T_TRACE...

            #region T_TRACE...
            T_TraceClient.TraceMessDateTime.Invoke(
                                                TraceEventType.Verbose,
                                                "BIS_V_TCPIP_DLL.T_Controller",
                                                "ReadVersion",
                                                respIn.ToString()
                                            );
            #endregion T_TRACE...

            strOut = respIn.VersionString;

            //----------------------------
            // get current head type(CLMU/BIS_V)
            SharedPool_obj.DetectHeadTypes_from_Version(strOut);
            //----------------------------

            #region T_TRACE...
            T_TraceClient.TraceMessDateTime.Invoke(
                                                TraceEventType.Stop,
                                                "BIS_V_TCPIP_DLL.T_Controller",
                                                "ReadVersion"
                                            );
            #endregion T_TRACE...

            return strOut;
        }
        #endregion ReadVersion...

        #region GetNumberOfTags...
        /// <summary>
        /// Counts the tags for headnum and subset through a response-driven loop. Unlike most
        /// commands it checks neither IsConnected nor a negative head before sending.
        /// </summary>
        public int GetNumberOfTags(int headnum, String subset)
        {
            #region T_TRACE...
            T_TraceClient.TraceMessDateTime.Invoke(
                                                TraceEventType.Start,
                                                "BIS_V_TCPIP_DLL.T_Controller",
                                                "GetNumberOfTags"
                                            );
            #endregion T_TRACE...

            int intout = 0;

            #region T_TRACE...
            DisplayCommandStatus(ENum_CommandStatus.ONWORK, "Get Number Of Tags");
            #endregion T_TRACE...

            T_REQ_GetNumberOfTags reqOut =
                    new T_REQ_GetNumberOfTags(Config_obj)
                    {
                        HeadNumber = headnum,
                        Subset = subset
                    };

            T_RESP_GetNumberOfTags respIn = null;

            #region T_TRACE...
            T_TraceClient.TraceMessDateTime.Invoke(
                                                TraceEventType.Verbose,
                                                "BIS_V_TCPIP_DLL.T_Controller",
                                                "GetNumberOfTags",
                                                reqOut.ToString()
                                            );
            #endregion T_TRACE...

            // Clearing the skip flag first lets this loop run even when an earlier abort, Close or
            // failed send left the flag raised.
            SharedPool_obj.DoSkipCommandCycles = false;
            do
            {
                // Each pass hands back the previous response, so the response object carries the
                // protocol phase. The loop ends when that response reports ProtocolDone, when it
                // is null, or when another thread raises DoSkipCommandCycles. A failed send throws
                // straight out of the loop, leaving the flag raised by SendAndUnwrapResponse.
                respIn = (T_RESP_GetNumberOfTags)SendAndUnwrapResponse(reqOut, respIn);

            } while (respIn != null && (!respIn.ProtocolDone && !SharedPool_obj.DoSkipCommandCycles));

            // Cleared again on the normal path, so an abort raised during this command does not
            // stop the next command's first check.
            SharedPool_obj.DoSkipCommandCycles = false;

            #region T_TRACE...
            DisplayCommandStatus(ENum_CommandStatus.DONE);
            #endregion T_TRACE...

            #region T_TRACE...
            T_TraceClient.TraceMessDateTime.Invoke(
                                                TraceEventType.Verbose,
                                                "BIS_V_TCPIP_DLL.T_Controller",
                                                "GetNumberOfTags",
                                                respIn.ToString()
                                            );
            #endregion T_TRACE...

            // The count is taken from the last response of the loop.
            intout = respIn.NumberOfTags;

            #region T_TRACE...
            T_TraceClient.TraceMessDateTime.Invoke(
                                                TraceEventType.Stop,
                                                "BIS_V_TCPIP_DLL.T_Controller",
                                                "GetNumberOfTags"
                                            );
            #endregion T_TRACE...

            return intout;
        }
        #endregion GetNumberOfTags...

        #region GetMultipleTags...
        /// <summary>
        /// Reads up to maxnumoftags tag IDs from the head stored by Set_BIS_V_Head rather than from
        /// a parameter. It returns null when not connected or when no valid head is stored. The
        /// reply's tag array, count, ID length and ID type are copied into a new T_TagList.
        /// </summary>
        public T_TagList GetMultipleTags(
                                            bool isepc,
                                            int maxnumoftags,
                                            String subset
                                        )
        {
            #region T_TRACE...
            T_TraceClient.TraceMessDateTime.Invoke(
                                                TraceEventType.Start,
                                                "BIS_V_TCPIP_DLL.T_Controller",
                                                "GetMultipleTags"
                                            );
            #endregion T_TRACE...

            T_TagList tagout = null;

            #region T_TRACE...
            // Returns null before any status change or send when IsConnected is false.
            if (!this.SharedPool_obj.IsConnected) return tagout;
            #endregion T_TRACE...

            #region T_TRACE...
            // A negative stored head also returns null before anything is sent.
            if (this.SharedPool_obj.Current_BIS_V_Head < 0) return tagout;
            #endregion T_TRACE...

            #region T_TRACE...
            DisplayCommandStatus(ENum_CommandStatus.ONWORK, "Get Multiple Tags");
            #endregion T_TRACE...

            // The head number comes from the pool at this moment, so a concurrent Set_BIS_V_Head
            // changes which head a later call addresses, not this one.
            T_REQ_GetMultipleTags reqOut =
                new T_REQ_GetMultipleTags(
                                            this.SharedPool_obj.Current_BIS_V_Head,
                                            isepc,
                                            maxnumoftags,
                                            subset,
                                            Config_obj
                                        );

            T_RESP_GetMultipleTags respIn = null;

            #region T_TRACE...
            T_TraceClient.TraceMessDateTime.Invoke(
                                                TraceEventType.Verbose,
                                                "BIS_V_TCPIP_DLL.T_Controller",
                                                "GetMultipleTags",
                                                reqOut.ToString()
                                            );
            #endregion T_TRACE...

            // The skip flag is cleared before the response-driven loop so a stale abort does not
            // end it after the first pass.
            SharedPool_obj.DoSkipCommandCycles = false;
            do
            {
                // Passing respIn back in lets each phase continue from the state of the previous
                // reply until it reports ProtocolDone.
                respIn = (T_RESP_GetMultipleTags)SendAndUnwrapResponse(reqOut, respIn);

            } while (respIn != null && (!respIn.ProtocolDone && !SharedPool_obj.DoSkipCommandCycles));

            SharedPool_obj.DoSkipCommandCycles = false;

            #region T_TRACE...
            DisplayCommandStatus(ENum_CommandStatus.DONE);
            #endregion T_TRACE...

            #region T_TRACE...
            T_TraceClient.TraceMessDateTime.Invoke(
                                                TraceEventType.Verbose,
                                                "BIS_V_TCPIP_DLL.T_Controller",
                                                "GetMultipleTags",
                                                respIn.ToString()
                                            );
            #endregion T_TRACE...

            // The list is built from the last phase's response.
            tagout = new T_TagList(
                                    respIn.Tags,
                                    respIn.NumberOfTags,
                                    respIn.IDLength,
                                    respIn.IDType
                                );

            #region T_TRACE...
            T_TraceClient.TraceMessDateTime.Invoke(
                                                TraceEventType.Stop,
                                                "BIS_V_TCPIP_DLL.T_Controller",
                                                "GetMultipleTags"
                                            );
            #endregion T_TRACE...

            return tagout;
        }
        #endregion GetMultipleTags...

        #region GetMultipleTagsExt...
        /// <summary>
        /// Same flow as GetMultipleTags, with the extended request and response types. It also uses
        /// the stored head and returns null under the same two conditions.
        /// </summary>
        public T_TagList GetMultipleTagsExt(
                                            bool isepc,
                                            int maxnumoftags,
                                            String subset
                                        )
        {
            #region T_TRACE...
            T_TraceClient.TraceMessDateTime.Invoke(
                                                TraceEventType.Start,
                                                "BIS_V_TCPIP_DLL.T_Controller",
                                                "GetMultipleTagsExt"
                                            );
            #endregion T_TRACE...

            T_TagList tagout = null;

            #region T_TRACE...
            if (!this.SharedPool_obj.IsConnected) return tagout;
            #endregion T_TRACE...

            #region T_TRACE...
            if (this.SharedPool_obj.Current_BIS_V_Head < 0) return tagout;
            #endregion T_TRACE...

            #region T_TRACE...
            DisplayCommandStatus(ENum_CommandStatus.ONWORK, "Get Multiple Tags Extended");
            #endregion T_TRACE...

            T_REQ_GetMultipleTagsExt reqOut =
                new T_REQ_GetMultipleTagsExt(
                                            this.SharedPool_obj.Current_BIS_V_Head,
                                            isepc,
                                            maxnumoftags,
                                            subset,
                                            Config_obj
                                        );

            T_RESP_GetMultipleTagsExt respIn = null;

            #region T_TRACE...
            T_TraceClient.TraceMessDateTime.Invoke(
                                                TraceEventType.Verbose,
                                                "BIS_V_TCPIP_DLL.T_Controller",
                                                "GetMultipleTagsExt",
                                                reqOut.ToString()
                                            );
            #endregion T_TRACE...

            SharedPool_obj.DoSkipCommandCycles = false;
            do
            {
                // Response-driven loop as in GetMultipleTags, ending on ProtocolDone, a null
                // response or the skip flag.
                respIn = (T_RESP_GetMultipleTagsExt)SendAndUnwrapResponse(reqOut, respIn);

            } while ((respIn != null) && (!respIn.ProtocolDone && !SharedPool_obj.DoSkipCommandCycles));

            SharedPool_obj.DoSkipCommandCycles = false;

            #region T_TRACE...
            DisplayCommandStatus(ENum_CommandStatus.DONE);
            #endregion T_TRACE...

            #region T_TRACE...
            T_TraceClient.TraceMessDateTime.Invoke(
                                                TraceEventType.Verbose,
                                                "BIS_V_TCPIP_DLL.T_Controller",
                                                "GetMultipleTagsExt",
                                                respIn.ToString()
                                            );
            #endregion T_TRACE...

            tagout = new T_TagList(
                                    respIn.Tags,
                                    respIn.NumberOfTags,
                                    respIn.IDLength,
                                    respIn.IDType
                                );

            #region T_TRACE...
            T_TraceClient.TraceMessDateTime.Invoke(
                                                TraceEventType.Stop,
                                                "BIS_V_TCPIP_DLL.T_Controller",
                                                "GetMultipleTagsExt"
                                            );
            #endregion T_TRACE...

            return tagout;
        }
        #endregion GetMultipleTagsExt...

        #region Select...
        /// <summary>
        /// Single-phase selection. One request carries the ID type, the ID bytes and a user-data
        /// range with its bytes, and the reply must be a plain ACK. No connection or head check is
        /// made, and nothing is returned. A failed exchange surfaces as an exception from
        /// SendAndUnwrapResponse.
        /// </summary>
        public void Select(
                                int headnum,
                                ENum_DataTypes idtype,
                                int idlength,
                                byte[] id_bytes,
                                uint uaddress,
                                uint ulength,
                                byte[] udata
                            )
        {
            #region T_TRACE...
            T_TraceClient.TraceMessDateTime.Invoke(
                                                TraceEventType.Start,
                                                "BIS_V_TCPIP_DLL.T_Controller",
                                                "Select"
                                            );
            #endregion T_TRACE...

            #region T_TRACE...
            DisplayCommandStatus(ENum_CommandStatus.ONWORK, "Select");
            #endregion T_TRACE...

            // All seven values are copied into the request as given; this method checks none of
            // them, so lengths and arrays are checked, if at all, by the request class.
            T_REQ_Select reqOut =
                new T_REQ_Select(headnum, Config_obj)
                {
                    ID_Type = idtype,
                    ID_BytesLength = idlength,
                    ID_Bytes = id_bytes,
                    UserData_Address = uaddress,
                    UserData_Length = ulength,
                    UserData_Bytes = udata,
                };

            T_RESP_ACK respIn = null;

            #region T_TRACE...
            T_TraceClient.TraceMessDateTime.Invoke(
                                                TraceEventType.Verbose,
                                                "BIS_V_TCPIP_DLL.T_Controller",
                                                "Select",
                                                reqOut.ToString()
                                            );
            #endregion T_TRACE...


            // The cast requires a T_RESP_ACK reply. A different reply type throws
            // InvalidCastException after the exchange has completed.
            respIn = (T_RESP_ACK)SendAndUnwrapResponse(reqOut, null);

            #region T_TRACE...
            DisplayCommandStatus(ENum_CommandStatus.DONE);
            #endregion T_TRACE...

            #region T_TRACE...
            T_TraceClient.TraceMessDateTime.Invoke(
                                                TraceEventType.Verbose,
                                                "BIS_V_TCPIP_DLL.T_Controller",
                                                "Select",
                                                respIn.ToString()
                                            );
            #endregion T_TRACE...

            #region T_TRACE...
            T_TraceClient.TraceMessDateTime.Invoke(
                                                TraceEventType.Stop,
                                                "BIS_V_TCPIP_DLL.T_Controller",
                                                "Select"
                                            );
            #endregion T_TRACE...
        }
        #endregion Select...

        #region Unselect...
        /// <summary>
        /// Single-phase release of a selection on headnum. It follows the same unchecked, ACK-only
        /// pattern as Select.
        /// </summary>
        public void Unselect(int headnum)
        {
            #region T_TRACE...
            T_TraceClient.TraceMessDateTime.Invoke(
                                                TraceEventType.Start,
                                                "BIS_V_TCPIP_DLL.T_Controller",
                                                "Unselect"
                                            );
            #endregion T_TRACE...

            #region T_TRACE...
            DisplayCommandStatus(ENum_CommandStatus.ONWORK, "Unselect");
            #endregion T_TRACE...

            T_REQ_Unselect reqOut =
                    new T_REQ_Unselect(headnum, Config_obj);

            T_RESP_ACK respIn = null;

            #region T_TRACE...
            T_TraceClient.TraceMessDateTime.Invoke(
                                                TraceEventType.Verbose,
                                                "BIS_V_TCPIP_DLL.T_Controller",
                                                "Unselect",
                                                reqOut.ToString()
                                            );
            #endregion T_TRACE...


            // Null previous response and a required ACK reply, as in Select.
            respIn = (T_RESP_ACK)SendAndUnwrapResponse(reqOut, null);

            #region T_TRACE...
            DisplayCommandStatus(ENum_CommandStatus.DONE);
            #endregion T_TRACE...

            #region T_TRACE...
            T_TraceClient.TraceMessDateTime.Invoke(
                                                TraceEventType.Verbose,
                                                "BIS_V_TCPIP_DLL.T_Controller",
                                                "Unselect",
                                                respIn.ToString()
                                            );
            #endregion T_TRACE...

            #region T_TRACE...
            T_TraceClient.TraceMessDateTime.Invoke(
                                                TraceEventType.Stop,
                                                "BIS_V_TCPIP_DLL.T_Controller",
                                                "Unselect"
                                            );
            #endregion T_TRACE...
        }
        #endregion Unselect...

        #region ReadUserData...
        /// <summary>
        /// Reads ulength bytes at uaddress from bank bankParam, default "U", on headnum. It returns
        /// null without sending when not connected or when headnum is negative. Otherwise it
        /// returns the Data of the last response after the response-driven loop.
        /// </summary>
        public byte[] ReadUserData(int headnum, uint uaddress, uint ulength, String bankParam = "U")
        {
            #region T_TRACE...
            T_TraceClient.TraceMessDateTime.Invoke(
                                                TraceEventType.Start,
                                                "BIS_V_TCPIP_DLL.T_Controller",
                                                "ReadUserData"
                                            );
            #endregion T_TRACE...

            byte[] barout = null;

            #region T_TRACE...
            if (!this.SharedPool_obj.IsConnected) return barout;
            #endregion T_TRACE...

            // Only negative head numbers are rejected here; there is no upper bound.
            if (headnum < 0) return barout;

            #region T_TRACE...
            DisplayCommandStatus(ENum_CommandStatus.ONWORK, "Read User Data ");
            #endregion T_TRACE...

            // The bank is a free string passed through to the request, and this method does not
            // validate it.
            T_REQ_ReadUserData reqOut =
                    new T_REQ_ReadUserData(headnum, Config_obj)
                    {
                        UserData_Address = uaddress,
                        UserData_Length = ulength,
                        Bank = bankParam
                    };


            T_RESP_ReadUserData respIn = null;

            #region T_TRACE...
            T_TraceClient.TraceMessDateTime.Invoke(
                                                TraceEventType.Verbose,
                                                "BIS_V_TCPIP_DLL.T_Controller",
                                                "ReadUserData",
                                                reqOut.ToString()
                                            );
            #endregion T_TRACE...

            SharedPool_obj.DoSkipCommandCycles = false;
            do
            {
                // Each pass continues from the previous response, so a read spread over several
                // phases is completed before the loop ends.
                respIn = (T_RESP_ReadUserData)SendAndUnwrapResponse(reqOut, respIn);

            } while (respIn != null && (!respIn.ProtocolDone && !SharedPool_obj.DoSkipCommandCycles));

            SharedPool_obj.DoSkipCommandCycles = false;

            #region T_TRACE...
            DisplayCommandStatus(ENum_CommandStatus.DONE);
            #endregion T_TRACE...

            #region T_TRACE...
            T_TraceClient.TraceMessDateTime.Invoke(
                                                TraceEventType.Verbose,
                                                "BIS_V_TCPIP_DLL.T_Controller",
                                                "ReadUserData",
                                                respIn.ToString()
                                            );
            #endregion T_TRACE...

            // The result is the Data of the final response.
            barout = respIn.Data;

            #region T_TRACE...
            T_TraceClient.TraceMessDateTime.Invoke(
                                                TraceEventType.Stop,
                                                "BIS_V_TCPIP_DLL.T_Controller",
                                                "ReadUserData"
                                            );
            #endregion T_TRACE...

            return barout;
        }
        #endregion ReadUserData...

        #region ReadUserDataExt...
        /// <summary>
        /// Extended-request variant of ReadUserData. Its two early exits also write a warning trace
        /// naming the reason, which the other read methods do not.
        /// </summary>
        public byte[] ReadUserDataExt(int headnum, uint uaddress, uint ulength, string bankParam = "U")
        {
            #region T_TRACE...
            T_TraceClient.TraceMessDateTime.Invoke(
                                                TraceEventType.Start,
                                                "BIS_V_TCPIP_DLL.T_Controller",
                                                "ReadUserDataExt"
                                            );
            #endregion T_TRACE...

            byte[] barout = null;

            #region T_TRACE...
            if (!this.SharedPool_obj.IsConnected)
            {
                #region T_TRACE...
                T_TraceClient.TraceMessDateTime.Invoke(
                                                    TraceEventType.Warning,
                                                    "BIS_V_TCPIP_DLL.T_Controller",
                                                    "ReadUserDataExt",
                                                    "Not connected!"
                                                );
                #endregion T_TRACE...
                return barout;
            }
            #endregion T_TRACE...

            if (headnum < 0)
            {
                #region T_TRACE...
                // The rejected head number appears in the warning, for example "headnum: -1!".
                T_TraceClient.TraceMessDateTime.Invoke(
                                                    TraceEventType.Warning,
                                                    "BIS_V_TCPIP_DLL.T_Controller",
                                                    "ReadUserDataExt",
                                                    "headnum: " + headnum.ToString() + "!"
                                                );
                #endregion T_TRACE...
                return barout;
            }

            #region T_TRACE...
            DisplayCommandStatus(ENum_CommandStatus.ONWORK, "Read User Data Extended");
            #endregion T_TRACE...

            T_REQ_ReadUserDataExt reqOut =
                    new T_REQ_ReadUserDataExt(headnum, Config_obj)
                    {
                        UserData_Address = uaddress,
                        UserData_Length = ulength,
                        Bank = bankParam
                    };


            T_RESP_ReadUserDataExt respIn = null;

            #region T_TRACE...
            T_TraceClient.TraceMessDateTime.Invoke(
                                                TraceEventType.Verbose,
                                                "BIS_V_TCPIP_DLL.T_Controller",
                                                "ReadUserDataExt",
                                                reqOut.ToString()
                                            );
            #endregion T_TRACE...

            // The skip flag is reset before the loop for the same reason as in ReadUserData.
            SharedPool_obj.DoSkipCommandCycles = false;
            do
            {
                respIn = (T_RESP_ReadUserDataExt)SendAndUnwrapResponse(reqOut, respIn);

            } while (respIn != null && (!respIn.ProtocolDone && !SharedPool_obj.DoSkipCommandCycles));

            SharedPool_obj.DoSkipCommandCycles = false;

            #region T_TRACE...
            DisplayCommandStatus(ENum_CommandStatus.DONE);
            #endregion T_TRACE...

            // Data is taken before the response trace, the reverse of the order in ReadUserData;
            // both traces show the same object.
            barout = respIn.Data;

            #region T_TRACE...
            T_TraceClient.TraceMessDateTime.Invoke(
                                                TraceEventType.Verbose,
                                                "BIS_V_TCPIP_DLL.T_Controller",
                                                "ReadUserDataExt",
                                                respIn.ToString()
                                            );
            #endregion T_TRACE...

            #region T_TRACE...
            T_TraceClient.TraceMessDateTime.Invoke(
                                                TraceEventType.Stop,
                                                "BIS_V_TCPIP_DLL.T_Controller",
                                                "ReadUserDataExt"
                                            );
            #endregion T_TRACE...

            return barout;
        }
        #endregion ReadUserDataExt...

        #region ReadUserDataBulk...
        /// <summary>
        /// Bulk read across up to maxnumoftags tags in subset. It returns the response's Result_ba
        /// rather than Data. SendAndUnwrapResponse gives bulk requests a 100000 ms wait per phase
        /// instead of the usual 16000 ms.
        /// </summary>
        public byte[] ReadUserDataBulk(int headnum, uint uaddress, uint ulength, String subset, int maxnumoftags)
        {
            #region T_TRACE...
            T_TraceClient.TraceMessDateTime.Invoke(
                                                TraceEventType.Start,
                                                "BIS_V_TCPIP_DLL.T_Controller",
                                                "ReadUserDataBulk"
                                            );
            #endregion T_TRACE...

            byte[] barout = null;

            #region T_TRACE...
            if (!this.SharedPool_obj.IsConnected) return barout;
            #endregion T_TRACE...

            if (headnum < 0) return barout;

            #region T_TRACE...
            DisplayCommandStatus(ENum_CommandStatus.ONWORK, "Read User Data Bulk");
            #endregion T_TRACE...

            // MaxNumberOfTags and Subset narrow which tags answer; the address and length apply to
            // each tag.
            T_REQ_ReadUserDataBulk reqOut =
                    new T_REQ_ReadUserDataBulk(headnum, Config_obj)
                    {
                        UserData_Address = uaddress,
                        UserData_Length = ulength,
                        Subset = subset,
                        MaxNumberOfTags = maxnumoftags
                    };

            T_RESP_ReadUserDataBulk respIn = null;

            #region T_TRACE...
            T_TraceClient.TraceMessDateTime.Invoke(
                                                TraceEventType.Verbose,
                                                "BIS_V_TCPIP_DLL.T_Controller",
                                                "ReadUserDataBulk",
                                                reqOut.ToString()
                                            );
            #endregion T_TRACE...

            SharedPool_obj.DoSkipCommandCycles = false;
            do
            {
                // Response-driven loop; each phase may wait up to 100000 ms because of the bulk
                // timeout selection in SendAndUnwrapResponse.
                respIn = (T_RESP_ReadUserDataBulk)SendAndUnwrapResponse(reqOut, respIn);

            } while (respIn != null && (!respIn.ProtocolDone && !SharedPool_obj.DoSkipCommandCycles));

            SharedPool_obj.DoSkipCommandCycles = false;

            #region T_TRACE...
            DisplayCommandStatus(ENum_CommandStatus.DONE);
            #endregion T_TRACE...

            #region T_TRACE...
            T_TraceClient.TraceMessDateTime.Invoke(
                                                TraceEventType.Verbose,
                                                "BIS_V_TCPIP_DLL.T_Controller",
                                                "ReadUserDataBulk",
                                                respIn.ToString()
                                            );
            #endregion T_TRACE...

            // Result_ba holds the combined result built by the response class.
            barout = respIn.Result_ba;

            #region T_TRACE...
            T_TraceClient.TraceMessDateTime.Invoke(
                                                TraceEventType.Stop,
                                                "BIS_V_TCPIP_DLL.T_Controller",
                                                "ReadUserDataBulk"
                                            );
            #endregion T_TRACE...

            return barout;
        }
        #endregion ReadUserDataBulk...

        #region ReadUserDataBulkExt...
        /// <summary>
        /// Bulk read with an explicit bank, which has no default here. The name ReadUserDataBulkExt
        /// is in the list that SendAndUnwrapResponse gives the longer 100000 ms wait.
        /// </summary>
        public byte[] ReadUserDataBulkExt(
                                            int headnum,
                                            uint uaddress,
                                            uint ulength,
                                            String subset,
                                            int maxnumoftags,
                                            String bank
                                        )
        {
            #region T_TRACE...
            T_TraceClient.TraceMessDateTime.Invoke(
                                                TraceEventType.Start,
                                                "BIS_V_TCPIP_DLL.T_Controller",
                                                "ReadUserDataBulkExt"
                                            );
            #endregion T_TRACE...

            byte[] barout = null;

            #region T_TRACE...
            if (!this.SharedPool_obj.IsConnected) return barout;
            #endregion T_TRACE...

            if (headnum < 0) return barout;

            #region T_TRACE...
            DisplayCommandStatus(ENum_CommandStatus.ONWORK, "Extended Read User Data Bulk");
            #endregion T_TRACE...

            T_REQ_ReadUserDataBulkExt reqOut =
                    new T_REQ_ReadUserDataBulkExt(headnum, Config_obj)
                    {
                        UserData_Address = uaddress,
                        UserData_Length = ulength,
                        Subset = subset,
                        MaxNumberOfTags = maxnumoftags,
                        Bank = bank
                    };

            T_RESP_ReadUserDataBulkExt respIn = null;

            #region T_TRACE...
            T_TraceClient.TraceMessDateTime.Invoke(
                                                TraceEventType.Verbose,
                                                "BIS_V_TCPIP_DLL.T_Controller",
                                                "ReadUserDataBulkExt",
                                                reqOut.ToString()
                                            );
            #endregion T_TRACE...

            SharedPool_obj.DoSkipCommandCycles = false;
            do
            {
                // Same response-driven continuation as ReadUserDataBulk.
                respIn = (T_RESP_ReadUserDataBulkExt)SendAndUnwrapResponse(reqOut, respIn);

            } while (respIn != null && (!respIn.ProtocolDone && !SharedPool_obj.DoSkipCommandCycles));

            SharedPool_obj.DoSkipCommandCycles = false;

            #region T_TRACE...
            DisplayCommandStatus(ENum_CommandStatus.DONE);
            #endregion T_TRACE...

            #region T_TRACE...
            T_TraceClient.TraceMessDateTime.Invoke(
                                                TraceEventType.Verbose,
                                                "BIS_V_TCPIP_DLL.T_Controller",
                                                "ReadUserDataBulkExt",
                                                respIn.ToString()
                                            );
            #endregion T_TRACE...

            // As with the non-extended bulk read, Result_ba is returned.
            barout = respIn.Result_ba;

            #region T_TRACE...
            T_TraceClient.TraceMessDateTime.Invoke(
                                                TraceEventType.Stop,
                                                "BIS_V_TCPIP_DLL.T_Controller",
                                                "ReadUserDataBulkExt"
                                            );
            #endregion T_TRACE...

            return barout;
        }
        #endregion ReadUserDataBulk...

        #region ReadEPC...
        /// <summary>
        /// Response-driven read of the ID bytes from headnum. It returns null when not connected or
        /// when headnum is negative, otherwise the response's ID_Bytes.
        /// </summary>
        public byte[] ReadEPC(int headnum)
        {
            #region T_TRACE...
            T_TraceClient.TraceMessDateTime.Invoke(
                                                TraceEventType.Start,
                                                "BIS_V_TCPIP_DLL.T_Controller",
                                                "ReadEPC"
                                            );
            #endregion T_TRACE...

            byte[] barout = null;

            #region T_TRACE...
            if (!this.SharedPool_obj.IsConnected) return barout;
            #endregion T_TRACE...

            if (headnum < 0) return barout;

            #region T_TRACE...
            DisplayCommandStatus(ENum_CommandStatus.ONWORK, "Read EPC");
            #endregion T_TRACE...

            // The request is built from the head number and configuration alone.
            T_REQ_ReadEPC reqOut = new T_REQ_ReadEPC(headnum,Config_obj);
            T_RESP_ReadEPC respIn = null;

            #region T_TRACE...
            T_TraceClient.TraceMessDateTime.Invoke(
                                                TraceEventType.Verbose,
                                                "BIS_V_TCPIP_DLL.T_Controller",
                                                "ReadEPC",
                                                reqOut.ToString()
                                            );
            #endregion T_TRACE...

            SharedPool_obj.DoSkipCommandCycles = false;
            do
            {
                // Previous response passed back each pass, ending on ProtocolDone, a null response
                // or an abort.
                respIn = (T_RESP_ReadEPC)SendAndUnwrapResponse(reqOut, respIn);

            } while (respIn != null && (!respIn.ProtocolDone && !SharedPool_obj.DoSkipCommandCycles));

            SharedPool_obj.DoSkipCommandCycles = false;

            #region T_TRACE...
            DisplayCommandStatus(ENum_CommandStatus.DONE);
            #endregion T_TRACE...

            #region T_TRACE...
            T_TraceClient.TraceMessDateTime.Invoke(
                                                TraceEventType.Verbose,
                                                "BIS_V_TCPIP_DLL.T_Controller",
                                                "ReadEPC",
                                                respIn.ToString()
                                            );
            #endregion T_TRACE...

            barout = respIn.ID_Bytes;

            #region T_TRACE...
            T_TraceClient.TraceMessDateTime.Invoke(
                                                TraceEventType.Stop,
                                                "BIS_V_TCPIP_DLL.T_Controller",
                                                "ReadEPC"
                                            );
            #endregion T_TRACE...

            return barout;
        }
        #endregion ReadEPC...

        #region ReadTID...
        /// <summary>
        /// Same shape as ReadEPC with the TID request. Both return the response's ID_Bytes.
        /// </summary>
        public byte[] ReadTID(int headnum)
        {
            #region T_TRACE...
            T_TraceClient.TraceMessDateTime.Invoke(
                                                TraceEventType.Start,
                                                "BIS_V_TCPIP_DLL.T_Controller",
                                                "ReadTID"
                                            );
            #endregion T_TRACE...

            byte[] barout = null;

            #region T_TRACE...
            if (!this.SharedPool_obj.IsConnected) return barout;
            #endregion T_TRACE...

            if (headnum < 0) return barout;

            #region T_TRACE...
            DisplayCommandStatus(ENum_CommandStatus.ONWORK, "Read TID");
            #endregion T_TRACE...

            T_REQ_ReadTID reqOut = new T_REQ_ReadTID(headnum, Config_obj);
            T_RESP_ReadTID respIn = null;

            #region T_TRACE...
            T_TraceClient.TraceMessDateTime.Invoke(
                                                TraceEventType.Verbose,
                                                "BIS_V_TCPIP_DLL.T_Controller",
                                                "ReadTID",
                                                reqOut.ToString()
                                            );
            #endregion T_TRACE...

            SharedPool_obj.DoSkipCommandCycles = false;

            do
            {
                // Continues from the previous response until ProtocolDone or an abort.
                respIn = (T_RESP_ReadTID)SendAndUnwrapResponse(reqOut, respIn);

            } while (respIn != null && (!respIn.ProtocolDone && !SharedPool_obj.DoSkipCommandCycles));

            SharedPool_obj.DoSkipCommandCycles = false;

            #region T_TRACE...
            DisplayCommandStatus(ENum_CommandStatus.DONE);
            #endregion T_TRACE...

            #region T_TRACE...
            T_TraceClient.TraceMessDateTime.Invoke(
                                                TraceEventType.Verbose,
                                                "BIS_V_TCPIP_DLL.T_Controller",
                                                "ReadTID",
                                                respIn.ToString()
                                            );
            #endregion T_TRACE...

            barout = respIn.ID_Bytes;

            #region T_TRACE...
            T_TraceClient.TraceMessDateTime.Invoke(
                                                TraceEventType.Stop,
                                                "BIS_V_TCPIP_DLL.T_Controller",
                                                "ReadTID"
                                            );
            #endregion T_TRACE...

            return barout;
        }
        #endregion ReadTID...

        #region ReadTypeAndSerial...
        /// <summary>
        /// Each round passes the previous response, so the next phase continues from its state.
        /// </summary>
        public byte[] ReadTypeAndSerial(int headnum)
        {
            #region T_TRACE...
            T_TraceClient.TraceMessDateTime.Invoke(
                                                TraceEventType.Start,
                                                "BIS_V_TCPIP_DLL.T_Controller",
                                                "ReadTypeAndSerial"
                                            );
            #endregion T_TRACE...

            byte[] barout = null;

            #region T_TRACE...
            if (!this.SharedPool_obj.IsConnected) return barout;
            #endregion T_TRACE...

            // Same guards as the other per-head reads: not connected or a negative headnum returns
            // null before any status change.
            if (headnum < 0) return barout;

            #region T_TRACE...
            DisplayCommandStatus(ENum_CommandStatus.ONWORK, "Read Type And Serial");
            #endregion T_TRACE...

            T_REQ_ReadTypeAndSerial reqOut = new T_REQ_ReadTypeAndSerial(headnum, Config_obj);
            T_RESP_ReadTypeAndSerial respIn = null;

            #region T_TRACE...
            T_TraceClient.TraceMessDateTime.Invoke(
                                                TraceEventType.Verbose,
                                                "BIS_V_TCPIP_DLL.T_Controller",
                                                "ReadTypeAndSerial",
                                                reqOut.ToString()
                                            );
            #endregion T_TRACE...

            SharedPool_obj.DoSkipCommandCycles = false;
            do
            {
                // The previous response is passed in on every pass, so the response object carries
                // the protocol phase across passes.
                respIn = (T_RESP_ReadTypeAndSerial)SendAndUnwrapResponse(reqOut, respIn);

            } while (respIn != null && (!respIn.ProtocolDone && !SharedPool_obj.DoSkipCommandCycles));

            SharedPool_obj.DoSkipCommandCycles = false;

            #region T_TRACE...
            DisplayCommandStatus(ENum_CommandStatus.DONE);
            #endregion T_TRACE...

            #region T_TRACE...
            T_TraceClient.TraceMessDateTime.Invoke(
                                                TraceEventType.Information,
                                                "BIS_V_TCPIP_DLL.T_Controller",
                                                "ReadTypeAndSerial",
                                                respIn.ToString()
                                            );
            #endregion T_TRACE...

            // Unlike ReadEPC and ReadTID, the result comes from Data, and the response above is
            // traced at Information level rather than Verbose.
            barout = respIn.Data;

            #region T_TRACE...
            T_TraceClient.TraceMessDateTime.Invoke(
                                                TraceEventType.Stop,
                                                "BIS_V_TCPIP_DLL.T_Controller",
                                                "ReadTypeAndSerial"
                                            );
            #endregion T_TRACE...

            return barout;
        }
        #endregion ReadTypeAndSerial...

        #region ReadParameter...
        /// <summary>
        /// Reads one parameter by numeric ID from headnum in a single exchange and returns its Data
        /// bytes. UHF_Get_UserName and Read_AutoSetup build on it. It returns null when not
        /// connected or when headnum is negative.
        /// </summary>
        public byte[] ReadParameter(int headnum, uint param_id)
        {
            #region T_TRACE...
            T_TraceClient.TraceMessDateTime.Invoke(
                                                TraceEventType.Start,
                                                "BIS_V_TCPIP_DLL.T_Controller",
                                                "ReadParameter"
                                            );
            #endregion T_TRACE...

            byte[] barout = null;

            #region T_TRACE...
            if (!this.SharedPool_obj.IsConnected) return barout;
            #endregion T_TRACE...

            if (headnum < 0) return barout;

            #region T_TRACE...
            DisplayCommandStatus(ENum_CommandStatus.ONWORK, "Read Parameter");
            #endregion T_TRACE...

            T_REQ_ReadParameter reqOut =
                                        new T_REQ_ReadParameter(headnum, Config_obj)
                                        {
                                            ParameterID = param_id
                                        };
            T_RESP_ReadParameter respIn = new T_RESP_ReadParameter();

            respIn.InitClass();

            #region T_TRACE...
            T_TraceClient.TraceMessDateTime.Invoke(
                                                TraceEventType.Verbose,
                                                "BIS_V_TCPIP_DLL.T_Controller",
                                                "ReadParameter",
                                                reqOut.ToString()
                                            );
            #endregion T_TRACE...
            
            SharedPool_obj.DoSkipCommandCycles = false;

            // Single exchange: the previous-response argument is null and there is no ProtocolDone
            // loop, unlike most reads.
            respIn = (T_RESP_ReadParameter)SendAndUnwrapResponse(reqOut, null);

            SharedPool_obj.DoSkipCommandCycles = false;

            #region T_TRACE...
            DisplayCommandStatus(ENum_CommandStatus.DONE);
            #endregion T_TRACE...

            #region T_TRACE...
            T_TraceClient.TraceMessDateTime.Invoke(
                                                TraceEventType.Information,
                                                "BIS_V_TCPIP_DLL.T_Controller",
                                                "ReadParameter",
                                                respIn.ToString()
                                            );
            #endregion T_TRACE...

            // The parameter's bytes come from the response's Data as sent by the device; this
            // method does not trim or check their length.
            barout = respIn.Data;

            #region T_TRACE...
            T_TraceClient.TraceMessDateTime.Invoke(
                                                TraceEventType.Stop,
                                                "BIS_V_TCPIP_DLL.T_Controller",
                                                "ReadParameter"
                                            );
            #endregion T_TRACE...

            return barout;
        }
        #endregion ReadParameter...
        #endregion Read...

        #region Write...

        #region WriteUserData...
        /// <summary>
        /// Writes udata, declared as ulength bytes, at uaddress in bank bankParam on headnum. For
        /// writes the request object tracks the protocol phase: each pass sends with a null
        /// previous response, and the loop repeats until reqOut.ProtocolDone or an abort. It
        /// returns nothing and does nothing when not connected or when headnum is negative.
        /// </summary>
        public void WriteUserData(int headnum, uint uaddress, uint ulength, byte[] udata, String bankParam = "U")
        {
            #region T_TRACE...
            T_TraceClient.TraceMessDateTime.Invoke(
                                                TraceEventType.Start,
                                                "BIS_V_TCPIP_DLL.T_Controller",
                                                "WriteUserData"
                                            );
            #endregion T_TRACE...

            #region T_TRACE...
            if (!this.SharedPool_obj.IsConnected) return;
            #endregion T_TRACE...

            if (headnum < 0) return;

            #region T_TRACE...
            DisplayCommandStatus(ENum_CommandStatus.ONWORK, "Write User Data");
            #endregion T_TRACE...

            // Address, length, bytes and bank go into the request unchanged; ulength is not
            // compared with udata.Length here.
            T_REQ_WriteUserData reqOut =
                        new T_REQ_WriteUserData(headnum, Config_obj)
                        {
                            UserData_Address = uaddress,
                            UserData_Length = ulength,
                            UserData_Bytes = udata,
                            Bank = bankParam
                        };

            T_RESP_ACK respIn = null;

            // InitClass runs once, before the loop. The loop condition then reads this request's
            // ProtocolDone after every pass.
            reqOut.InitClass();

            #region T_TRACE...
            T_TraceClient.TraceMessDateTime.Invoke(
                                                TraceEventType.Verbose,
                                                "BIS_V_TCPIP_DLL.T_Controller",
                                                "WriteUserData",
                                                reqOut.ToString()
                                            );
            #endregion T_TRACE...

            SharedPool_obj.DoSkipCommandCycles = false;
            do
            {
                // Only the last ACK is kept. Earlier phases' replies only pass the type check of
                // the cast.
                respIn = (T_RESP_ACK)SendAndUnwrapResponse(reqOut, null);

            } while (!reqOut.ProtocolDone && !SharedPool_obj.DoSkipCommandCycles);

            SharedPool_obj.DoSkipCommandCycles = false;

            #region T_TRACE...
            DisplayCommandStatus(ENum_CommandStatus.DONE);
            #endregion T_TRACE...

            #region T_TRACE...
            T_TraceClient.TraceMessDateTime.Invoke(
                                                TraceEventType.Verbose,
                                                "BIS_V_TCPIP_DLL.T_Controller",
                                                "WriteUserData",
                                                respIn.ToString()
                                            );
            #endregion T_TRACE...


            #region T_TRACE...
            T_TraceClient.TraceMessDateTime.Invoke(
                                                TraceEventType.Stop,
                                                "BIS_V_TCPIP_DLL.T_Controller",
                                                "WriteUserData"
                                            );
            #endregion T_TRACE...
        }
        #endregion WriteUserData...

        #region WriteUserDataExt...
        /// <summary>
        /// Extended write. Unlike WriteUserData it throws when ulength is zero or udata is empty, a
        /// check made after the connection and head checks have passed.
        /// </summary>
        public void WriteUserDataExt(int headnum, uint uaddress, uint ulength, byte[] udata, String bankParam = "U")
        {
            #region T_TRACE...
            T_TraceClient.TraceMessDateTime.Invoke(
                                                TraceEventType.Start,
                                                "BIS_V_TCPIP_DLL.T_Controller",
                                                "WriteUserDataExt"
                                            );
            #endregion T_TRACE...

            #region T_TRACE...
            if (!this.SharedPool_obj.IsConnected) return;
            #endregion T_TRACE...

            if (headnum < 0) return;

            // For example, ulength 4 with a zero-length array throws here. The check does not
            // compare ulength against udata.Length, so 4 with a 2-byte array passes.
            if ((ulength == 0) || (udata.Length == 0))
            {
                throw new Exception("Length is zero!");
            }

            #region T_TRACE...
            DisplayCommandStatus(ENum_CommandStatus.ONWORK, "Write User Data Extended");
            #endregion T_TRACE...

            T_REQ_WriteUserDataExt reqOut =
                        new T_REQ_WriteUserDataExt(headnum, Config_obj)
                        {
                            UserData_Address = uaddress,
                            UserData_Length = ulength,
                            UserData_Bytes = udata,
                            Bank = bankParam
                        };

            T_RESP_ACK respIn = null;

            // Prepared once before the loop, as in WriteUserData.
            reqOut.InitClass();

            #region T_TRACE...
            T_TraceClient.TraceMessDateTime.Invoke(
                                                TraceEventType.Verbose,
                                                "BIS_V_TCPIP_DLL.T_Controller",
                                                "WriteUserDataExt",
                                                reqOut.ToString()
                                            );
            #endregion T_TRACE...

            SharedPool_obj.DoSkipCommandCycles = false;
            do
            {
                // Request-driven loop: null previous response on every pass, ending on
                // reqOut.ProtocolDone or an abort.
                respIn = (T_RESP_ACK)SendAndUnwrapResponse(reqOut, null);

            } while (!reqOut.ProtocolDone && !SharedPool_obj.DoSkipCommandCycles);

            SharedPool_obj.DoSkipCommandCycles = false;

            #region T_TRACE...
            DisplayCommandStatus(ENum_CommandStatus.DONE);
            #endregion T_TRACE...

            #region T_TRACE...
            T_TraceClient.TraceMessDateTime.Invoke(
                                                TraceEventType.Verbose,
                                                "BIS_V_TCPIP_DLL.T_Controller",
                                                "WriteUserDataExt",
                                                respIn.ToString()
                                            );
            #endregion T_TRACE...

            #region T_TRACE...
            T_TraceClient.TraceMessDateTime.Invoke(
                                                TraceEventType.Stop,
                                                "BIS_V_TCPIP_DLL.T_Controller",
                                                "WriteUserDataExt"
                                            );
            #endregion T_TRACE...
        }
        #endregion WriteUserDataExt...

        #region WriteUserDataBulk...
        /// <summary>
        /// Bulk write of udata to up to maxnumoftags tags in subset. Unlike the single-tag writes
        /// it loops on the response's ProtocolDone, passing the previous bulk response back in. It
        /// also gets the 100000 ms per-phase wait.
        /// </summary>
        public void WriteUserDataBulk(
            int headnum,
            uint uaddress,
            uint ulength,
            String subset,
            int maxnumoftags,
            byte[] udata)
        {
            #region T_TRACE...
            T_TraceClient.TraceMessDateTime.Invoke(
                                                TraceEventType.Start,
                                                "BIS_V_TCPIP_DLL.T_Controller",
                                                "WriteUserDataBulk"
                                            );
            #endregion T_TRACE...

            #region T_TRACE...
            if (!this.SharedPool_obj.IsConnected) return;
            #endregion T_TRACE...

            if (headnum < 0) return;

            #region T_TRACE...
            DisplayCommandStatus(ENum_CommandStatus.ONWORK, "Write Bulk User Data");
            #endregion T_TRACE...

            T_REQ_WriteUserDataBulk reqOut =
                        new T_REQ_WriteUserDataBulk(headnum, Config_obj)
                        {
                            UserData_Address = uaddress,
                            UserData_Length = ulength,
                            Subset = subset,
                            MaxNumberOfTags = maxnumoftags,
                            UserData_Bytes = udata
                        };

            T_RESP_WriteUserDataBulk respIn = null;

            // InitClass is called even though the loop below is driven by the response rather than
            // the request.
            reqOut.InitClass();

            #region T_TRACE...
            T_TraceClient.TraceMessDateTime.Invoke(
                                                TraceEventType.Verbose,
                                                "BIS_V_TCPIP_DLL.T_Controller",
                                                "WriteUserDataBulk",
                                                reqOut.ToString()
                                            );
            #endregion T_TRACE...

            SharedPool_obj.DoSkipCommandCycles = false;
            do
            {
                // The previous bulk response goes back into each send, so its state drives the
                // phases.
                respIn = (T_RESP_WriteUserDataBulk)SendAndUnwrapResponse(reqOut, respIn);

            } while (respIn != null && (!respIn.ProtocolDone && !SharedPool_obj.DoSkipCommandCycles));

            SharedPool_obj.DoSkipCommandCycles = false;

            #region T_TRACE...
            DisplayCommandStatus(ENum_CommandStatus.DONE);
            #endregion T_TRACE...

            #region T_TRACE...
            T_TraceClient.TraceMessDateTime.Invoke(
                                                TraceEventType.Verbose,
                                                "BIS_V_TCPIP_DLL.T_Controller",
                                                "WriteUserDataBulk",
                                                respIn.ToString()
                                            );
            #endregion T_TRACE...

            #region T_TRACE...
            T_TraceClient.TraceMessDateTime.Invoke(
                                                TraceEventType.Stop,
                                                "BIS_V_TCPIP_DLL.T_Controller",
                                                "WriteUserDataBulk"
                                            );
            #endregion T_TRACE...
        }
        #endregion WriteUserDataBulk...

        #region WriteUserDataBulkExt...
        /// <summary>
        /// Bulk write with an explicit bank. It follows the same response-driven loop and 100000 ms
        /// wait as WriteUserDataBulk.
        /// </summary>
        public void WriteUserDataBulkExt(
            int headnum,
            uint uaddress,
            uint ulength,
            String subset,
            int maxnumoftags,
            byte[] udata,
            String bank)
        {
            #region T_TRACE...
            T_TraceClient.TraceMessDateTime.Invoke(
                                                TraceEventType.Start,
                                                "BIS_V_TCPIP_DLL.T_Controller",
                                                "WriteUserDataBulkExt"
                                            );
            #endregion T_TRACE...

            #region T_TRACE...
            if (!this.SharedPool_obj.IsConnected) return;
            #endregion T_TRACE...

            if (headnum < 0) return;

            #region T_TRACE...
            DisplayCommandStatus(ENum_CommandStatus.ONWORK, "Extended Write Bulk User Data");
            #endregion T_TRACE...

            T_REQ_WriteUserDataBulkExt reqOut =
                        new T_REQ_WriteUserDataBulkExt(headnum, Config_obj)
                        {
                            UserData_Address = uaddress,
                            UserData_Length = ulength,
                            Subset = subset,
                            MaxNumberOfTags = maxnumoftags,
                            UserData_Bytes = udata,
                            Bank = bank
                        };

            T_RESP_WriteUserDataBulkExt respIn = null;

            reqOut.InitClass();

            #region T_TRACE...
            T_TraceClient.TraceMessDateTime.Invoke(
                                                TraceEventType.Verbose,
                                                "BIS_V_TCPIP_DLL.T_Controller",
                                                "WriteUserDataBulkExt",
                                                reqOut.ToString()
                                            );
            #endregion T_TRACE...

            SharedPool_obj.DoSkipCommandCycles = false;
            do
            {
                // Continues from the previous response until ProtocolDone, a null response or an
                // abort.
                respIn = (T_RESP_WriteUserDataBulkExt)SendAndUnwrapResponse(reqOut, respIn);

            } while (respIn != null && (!respIn.ProtocolDone && !SharedPool_obj.DoSkipCommandCycles));

            SharedPool_obj.DoSkipCommandCycles = false;

            #region T_TRACE...
            DisplayCommandStatus(ENum_CommandStatus.DONE);
            #endregion T_TRACE...

            #region T_TRACE...
            T_TraceClient.TraceMessDateTime.Invoke(
                                                TraceEventType.Verbose,
                                                "BIS_V_TCPIP_DLL.T_Controller",
                                                "WriteUserDataBulkExt",
                                                respIn.ToString()
                                            );
            #endregion T_TRACE...

            #region T_TRACE...
            T_TraceClient.TraceMessDateTime.Invoke(
                                                TraceEventType.Stop,
                                                "BIS_V_TCPIP_DLL.T_Controller",
                                                "WriteUserDataBulkExt"
                                            );
            #endregion T_TRACE...
        }
        #endregion WriteUserDataBulkExt...

        #region InitCRC...
        /// <summary>
        /// Sends an init-CRC request carrying a data range and bytes for headnum. It uses the same
        /// zero-length rejection as WriteUserDataExt and a request-driven loop that expects an ACK
        /// on every pass.
        /// </summary>
        public void InitCRC(
                                int headnum,
                                uint uaddress,
                                uint ulength,
                                byte[] udata
                            )
        {
            #region T_TRACE...
            T_TraceClient.TraceMessDateTime.Invoke(
                                                TraceEventType.Start,
                                                "BIS_V_TCPIP_DLL.T_Controller",
                                                "InitCRC"
                                            );
            #endregion T_TRACE...

            #region T_TRACE...
            if (!this.SharedPool_obj.IsConnected) return;
            #endregion T_TRACE...

            if (headnum < 0) return;

            // A zero ulength or an empty udata throws before any status is raised, so no ONWORK or
            // DONE is reported for this rejection.
            if ((ulength == 0) || (udata.Length == 0))
            {
                throw new Exception("Length is zero!");
            }

            #region T_TRACE...
            DisplayCommandStatus(ENum_CommandStatus.ONWORK, "Init CRC");
            #endregion T_TRACE...

            T_REQ_InitCRC reqOut =
                        new T_REQ_InitCRC(headnum, Config_obj)
                        {
                            UserData_Address = uaddress,
                            UserData_Length = ulength,
                            UserData_Bytes = udata
                        };

            T_RESP_ACK respIn = null;

            reqOut.InitClass();

            #region T_TRACE...
            T_TraceClient.TraceMessDateTime.Invoke(
                                                TraceEventType.Verbose,
                                                "BIS_V_TCPIP_DLL.T_Controller",
                                                "InitCRC",
                                                reqOut.ToString()
                                            );
            #endregion T_TRACE...

            SharedPool_obj.DoSkipCommandCycles = false;
            do
            {
                // Null previous response; the request's ProtocolDone ends the loop.
                respIn = (T_RESP_ACK)SendAndUnwrapResponse(reqOut, null);

            } while (!reqOut.ProtocolDone && !SharedPool_obj.DoSkipCommandCycles);

            SharedPool_obj.DoSkipCommandCycles = false;

            #region T_TRACE...
            DisplayCommandStatus(ENum_CommandStatus.DONE);
            #endregion T_TRACE...

            #region T_TRACE...
            T_TraceClient.TraceMessDateTime.Invoke(
                                                TraceEventType.Verbose,
                                                "BIS_V_TCPIP_DLL.T_Controller",
                                                "InitCRC",
                                                respIn.ToString()
                                            );
            #endregion

            #region T_TRACE...
            T_TraceClient.TraceMessDateTime.Invoke(
                                                TraceEventType.Stop,
                                                "BIS_V_TCPIP_DLL.T_Controller",
                                                "InitCRC"
                                            );
            #endregion T_TRACE...
        }
        #endregion InitCRC...

        #region InitCRCExt...
        /// <summary>
        /// InitCRC with a bank, default "U", placed in the request.
        /// </summary>
        public void InitCRCExt(
                                int headnum,
                                uint uaddress,
                                uint ulength,
                                byte[] udata,
                                String bankParam = "U"
                            )
        {
            #region T_TRACE...
            T_TraceClient.TraceMessDateTime.Invoke(
                                                TraceEventType.Start,
                                                "BIS_V_TCPIP_DLL.T_Controller",
                                                "InitCRCExt"
                                            );
            #endregion T_TRACE...

            #region T_TRACE...
            if (!this.SharedPool_obj.IsConnected) return;
            #endregion T_TRACE...

            if (headnum < 0) return;

            // Same zero-length rejection as InitCRC, made before the request is built.
            if ((ulength == 0) || (udata.Length == 0))
            {
                throw new Exception("Length is zero!");
            }

            #region T_TRACE...
            DisplayCommandStatus(ENum_CommandStatus.ONWORK, " Init CRC Extended");
            #endregion T_TRACE...

            T_REQ_InitCRCExt reqOut =
                        new T_REQ_InitCRCExt(headnum, Config_obj)
                        {
                            UserData_Address = uaddress,
                            UserData_Length = ulength,
                            UserData_Bytes = udata,
                            Bank = bankParam
                        };

            T_RESP_ACK respIn = null;

            reqOut.InitClass();

            #region T_TRACE...
            T_TraceClient.TraceMessDateTime.Invoke(
                                                TraceEventType.Verbose,
                                                "BIS_V_TCPIP_DLL.T_Controller",
                                                "InitCRCExt",
                                                reqOut.ToString()
                                            );
            #endregion T_TRACE...

            SharedPool_obj.DoSkipCommandCycles = false;
            do
            {
                // Request-driven loop as in InitCRC.
                respIn = (T_RESP_ACK)SendAndUnwrapResponse(reqOut, null);

            } while (!reqOut.ProtocolDone && !SharedPool_obj.DoSkipCommandCycles);

            SharedPool_obj.DoSkipCommandCycles = false;

            #region T_TRACE...
            DisplayCommandStatus(ENum_CommandStatus.DONE);
            #endregion T_TRACE...

            #region T_TRACE...
            T_TraceClient.TraceMessDateTime.Invoke(
                                                TraceEventType.Verbose,
                                                "BIS_V_TCPIP_DLL.T_Controller",
                                                "InitCRCExt",
                                                respIn.ToString()
                                            );
            #endregion

            #region T_TRACE...
            T_TraceClient.TraceMessDateTime.Invoke(
                                                TraceEventType.Stop,
                                                "BIS_V_TCPIP_DLL.T_Controller",
                                                "InitCRCExt"
                                            );
            #endregion T_TRACE...
        }
        #endregion InitCRCExt...

        #region WriteEPC...
        /// <summary>
        /// Writes the EPC ID bytes to headnum. idbytes is passed to the request as given, and the
        /// request-driven loop runs until ProtocolDone or an abort.
        /// </summary>
        public void WriteEPC(int headnum, byte[] idbytes)
        {
            #region T_TRACE...
            T_TraceClient.TraceMessDateTime.Invoke(
                                                TraceEventType.Start,
                                                "BIS_V_TCPIP_DLL.T_Controller",
                                                "WriteEPC"
                                            );
            #endregion T_TRACE...

            #region T_TRACE...
            if (!this.SharedPool_obj.IsConnected) return;
            #endregion T_TRACE...

            if (headnum < 0) return;

            #region T_TRACE...
            DisplayCommandStatus(ENum_CommandStatus.ONWORK, "Write EPC");
            #endregion T_TRACE...

            T_REQ_WriteEPC reqOut =
                    new T_REQ_WriteEPC(headnum, Config_obj)
                    {
                        EPC_ID_Bytes = idbytes
                    };

            T_RESP_ACK respIn = null;

            reqOut.InitClass();

            #region T_TRACE...
            T_TraceClient.TraceMessDateTime.Invoke(
                                                TraceEventType.Verbose,
                                                "BIS_V_TCPIP_DLL.T_Controller",
                                                "WriteEPC",
                                                reqOut.ToString()
                                            );
            #endregion T_TRACE...

            SharedPool_obj.DoSkipCommandCycles = false;
            do
            {
                // Each pass must return an ACK; the request decides when the exchange is done.
                respIn = (T_RESP_ACK)SendAndUnwrapResponse(reqOut, null);

            } while (!reqOut.ProtocolDone && !SharedPool_obj.DoSkipCommandCycles);

            SharedPool_obj.DoSkipCommandCycles = false;

            #region T_TRACE...
            DisplayCommandStatus(ENum_CommandStatus.DONE);
            #endregion T_TRACE...

            #region T_TRACE...
            T_TraceClient.TraceMessDateTime.Invoke(
                                                TraceEventType.Verbose,
                                                "BIS_V_TCPIP_DLL.T_Controller",
                                                "WriteEPC",
                                                respIn.ToString()
                                            );
            #endregion T_TRACE...

            #region T_TRACE...
            T_TraceClient.TraceMessDateTime.Invoke(
                                                TraceEventType.Stop,
                                                "BIS_V_TCPIP_DLL.T_Controller",
                                                "WriteEPC"
                                            );
            #endregion T_TRACE...
        }
        #endregion WriteEPC...

        #region WriteConstant...
        /// <summary>
        /// Sends an address, a length and a single Data_Byte, rather than a buffer, in a
        /// request-driven write loop on headnum. It uses the same connection and head guards as the
        /// other writes.
        /// </summary>
        public void WriteConstant(int headnum, uint uaddress, uint ulength, byte data)
        {
            #region T_TRACE...
            T_TraceClient.TraceMessDateTime.Invoke(
                                                TraceEventType.Start,
                                                "BIS_V_TCPIP_DLL.T_Controller",
                                                "WriteConstant"
                                            );
            #endregion T_TRACE...

            #region T_TRACE...
            if (!this.SharedPool_obj.IsConnected) return;
            #endregion T_TRACE...

            if (headnum < 0) return;

            #region T_TRACE...
            DisplayCommandStatus(ENum_CommandStatus.ONWORK, "Write Constant");
            #endregion T_TRACE...

            T_REQ_WriteConstant reqOut =
                    new T_REQ_WriteConstant(headnum, Config_obj)
                    {
                        UserData_Address = uaddress,
                        UserData_Length = ulength,
                        Data_Byte = data
                    };

            T_RESP_ACK respIn = null;

            reqOut.InitClass();

            #region T_TRACE...
            T_TraceClient.TraceMessDateTime.Invoke(
                                                TraceEventType.Verbose,
                                                "BIS_V_TCPIP_DLL.T_Controller",
                                                "WriteConstant",
                                                reqOut.ToString()
                                            );
            #endregion T_TRACE...

            SharedPool_obj.DoSkipCommandCycles = false;
            do
            {
                // Null previous response each pass; the loop ends on the request's ProtocolDone or
                // an abort.
                respIn = (T_RESP_ACK)SendAndUnwrapResponse(reqOut, null);

            } while (!reqOut.ProtocolDone && !SharedPool_obj.DoSkipCommandCycles);

            SharedPool_obj.DoSkipCommandCycles = false;

            #region T_TRACE...
            DisplayCommandStatus(ENum_CommandStatus.DONE);
            #endregion T_TRACE...

            #region T_TRACE...
            T_TraceClient.TraceMessDateTime.Invoke(
                                                TraceEventType.Verbose,
                                                "BIS_V_TCPIP_DLL.T_Controller",
                                                "WriteConstant",
                                                respIn.ToString()
                                            );
            #endregion T_TRACE...

            #region T_TRACE...
            T_TraceClient.TraceMessDateTime.Invoke(
                                                TraceEventType.Stop,
                                                "BIS_V_TCPIP_DLL.T_Controller",
                                                "WriteConstant"
                                            );
            #endregion T_TRACE...
        }
        #endregion WriteConstant...

        #region WriteParameter...
        /// <summary>
        /// Writes data_bytes to parameter parameterid on headnum in a single exchange. data_bytes
        /// is a ref parameter, but this method never assigns it, so the caller's reference is
        /// unchanged. Write_AutoSetup and UHF_Login use it.
        /// </summary>
        public void WriteParameter(int headnum, uint parameterid, ref byte[] data_bytes)
        {
            #region T_TRACE...
            T_TraceClient.TraceMessDateTime.Invoke(
                                                TraceEventType.Start,
                                                "BIS_V_TCPIP_DLL.T_Controller",
                                                "WriteParameter"
                                            );
            #endregion T_TRACE...

            #region T_TRACE...
            if (!this.SharedPool_obj.IsConnected) return;
            #endregion T_TRACE...

            if (headnum < 0) return;

            #region T_TRACE...
            DisplayCommandStatus(ENum_CommandStatus.ONWORK, "Write Parameter");
            #endregion T_TRACE...

            T_REQ_WriteParameter reqOut =
                                new T_REQ_WriteParameter(headnum, Config_obj)
                                {
                                    ParameterID = parameterid,
                                    DATA_Bytes = data_bytes
                                };

            T_RESP_ACK respIn = null;

            reqOut.InitClass();

            #region T_TRACE...
            T_TraceClient.TraceMessDateTime.Invoke(
                                                TraceEventType.Verbose,
                                                "BIS_V_TCPIP_DLL.T_Controller",
                                                "WriteParameter",
                                                reqOut.ToString()
                                            );
            #endregion T_TRACE...
            
            SharedPool_obj.DoSkipCommandCycles = false;

            // One send with no ProtocolDone loop, unlike the other write commands. The reply must
            // be an ACK.
            respIn = (T_RESP_ACK)SendAndUnwrapResponse(reqOut, null);

            SharedPool_obj.DoSkipCommandCycles = false;

            #region T_TRACE...
            DisplayCommandStatus(ENum_CommandStatus.DONE);
            #endregion T_TRACE...

            #region T_TRACE...
            T_TraceClient.TraceMessDateTime.Invoke(
                                                TraceEventType.Verbose,
                                                "BIS_V_TCPIP_DLL.T_Controller",
                                                "WriteParameter",
                                                respIn.ToString()
                                            );
            #endregion T_TRACE...

            #region T_TRACE...
            T_TraceClient.TraceMessDateTime.Invoke(
                                                TraceEventType.Stop,
                                                "BIS_V_TCPIP_DLL.T_Controller",
                                                "WriteParameter"
                                            );
            #endregion T_TRACE...
        }
        #endregion WriteParameter...
        #endregion Write...

        #region Antenna power methods

        #region GetAntennaPower...
        /// <summary>
        /// Returns the antenna power as the response's text. It returns an empty string, not null,
        /// when not connected or when headnum is negative.
        /// </summary>
        public String GetAntennaPower(int headnum)
        {
            #region T_TRACE...
            T_TraceClient.TraceMessDateTime.Invoke(
                                                TraceEventType.Start,
                                                "BIS_V_TCPIP_DLL.T_Controller",
                                                "GetAntennaPower"
                                            );
            #endregion T_TRACE...

            String strout = "";

            #region T_TRACE...
            if (!this.SharedPool_obj.IsConnected) return strout;
            #endregion T_TRACE...

            if (headnum < 0) return strout;

            #region T_TRACE...
            DisplayCommandStatus(ENum_CommandStatus.ONWORK, "Get Antenna Power");
            #endregion T_TRACE...

            T_REQ_GetAntennaPower reqOut =
                    new T_REQ_GetAntennaPower(headnum, Config_obj);

            T_RESP_GetAntennaPower respIn = null;

            #region T_TRACE...
            T_TraceClient.TraceMessDateTime.Invoke(
                                                TraceEventType.Verbose,
                                                "BIS_V_TCPIP_DLL.T_Controller",
                                                "GetAntennaPower",
                                                reqOut.ToString()
                                            );
            #endregion T_TRACE...

            SharedPool_obj.DoSkipCommandCycles = false;
            do
            {
                // Response-driven loop, continuing from the previous reply until ProtocolDone or
                // an abort.
                respIn = (T_RESP_GetAntennaPower)SendAndUnwrapResponse(reqOut, respIn);

            } while (respIn != null && (!respIn.ProtocolDone && !SharedPool_obj.DoSkipCommandCycles));

            SharedPool_obj.DoSkipCommandCycles = false;

            #region T_TRACE...
            DisplayCommandStatus(ENum_CommandStatus.DONE);
            #endregion T_TRACE...

            #region T_TRACE...
            T_TraceClient.TraceMessDateTime.Invoke(
                                                TraceEventType.Verbose,
                                                "BIS_V_TCPIP_DLL.T_Controller",
                                                "GetAntennaPower",
                                                respIn.ToString()
                                            );
            #endregion T_TRACE...
            
            // AntPower_str is returned as the device reported it, with no parsing here.
            strout = respIn.AntPower_str;

            return strout;
        }
        #endregion GetAntennaPower...

        #region SetAntennaPower...
        /// <summary>
        /// Sends powerval as text in AntPower_str, and its format is left to the request class. The
        /// request-driven loop expects an ACK on each pass.
        /// </summary>
        public void SetAntennaPower(int headnum, String powerval)
        {
            #region T_TRACE...
            T_TraceClient.TraceMessDateTime.Invoke(
                                                TraceEventType.Start,
                                                "BIS_V_TCPIP_DLL.T_Controller",
                                                "SetAntennaPower"
                                            );
            #endregion T_TRACE...

            #region T_TRACE...
            if (!this.SharedPool_obj.IsConnected) return;
            #endregion T_TRACE...

            if (headnum < 0) return;

            #region T_TRACE...
            DisplayCommandStatus(ENum_CommandStatus.ONWORK, "Set Antenna Power");
            #endregion T_TRACE...

            T_REQ_SetAntennaPower reqOut =
                    new T_REQ_SetAntennaPower(headnum, Config_obj)
                    {
                        AntPower_str = powerval
                    };

            T_RESP_ACK respIn = null;

            reqOut.InitClass();

            #region T_TRACE...
            T_TraceClient.TraceMessDateTime.Invoke(
                                                TraceEventType.Verbose,
                                                "BIS_V_TCPIP_DLL.T_Controller",
                                                "SetAntennaPower",
                                                reqOut.ToString()
                                            );
            #endregion T_TRACE...

            SharedPool_obj.DoSkipCommandCycles = false;
            do
            {
                // The loop ends on the request's ProtocolDone or an abort.
                respIn = (T_RESP_ACK)SendAndUnwrapResponse(reqOut, null);

            } while (!reqOut.ProtocolDone && !SharedPool_obj.DoSkipCommandCycles);

            SharedPool_obj.DoSkipCommandCycles = false;

            #region T_TRACE...
            DisplayCommandStatus(ENum_CommandStatus.DONE);
            #endregion T_TRACE...

            #region T_TRACE...
            T_TraceClient.TraceMessDateTime.Invoke(
                                                TraceEventType.Verbose,
                                                "BIS_V_TCPIP_DLL.T_Controller",
                                                "SetAntennaPower",
                                                respIn.ToString()
                                            );
            #endregion T_TRACE...

            #region T_TRACE...
            T_TraceClient.TraceMessDateTime.Invoke(
                                                TraceEventType.Stop,
                                                "BIS_V_TCPIP_DLL.T_Controller",
                                                "SetAntennaPower"
                                            );
            #endregion T_TRACE...
        }
        #endregion SetAntennaPower...
        #endregion Antenna power methods

        #region Parameter methods

        #region GetDeviceParameter...
        /// <summary>
        /// Device-wide read with no head number. It returns null when not connected, otherwise the
        /// response's DevParams after a response-driven loop.
        /// </summary>
        public T_DeviceParameters GetDeviceParameter()
        {
            #region T_TRACE...
            T_TraceClient.TraceMessDateTime.Invoke(
                                                TraceEventType.Start,
                                                "BIS_V_TCPIP_DLL.T_Controller",
                                                "GetDeviceParameter"
                                            );
            #endregion T_TRACE...

            T_DeviceParameters parout = null;

            #region T_TRACE...
            if (!this.SharedPool_obj.IsConnected) return parout;
            #endregion T_TRACE...

            #region T_TRACE...
            DisplayCommandStatus(ENum_CommandStatus.ONWORK, "Get Device Parameter");
            #endregion T_TRACE...

            T_REQ_GetDeviceParameter reqOut =
                        new T_REQ_GetDeviceParameter(Config_obj);

            T_RESP_GetDeviceParameter respIn = null;

            #region T_TRACE...
            T_TraceClient.TraceMessDateTime.Invoke(
                                                TraceEventType.Verbose,
                                                "BIS_V_TCPIP_DLL.T_Controller",
                                                "GetDeviceParameter",
                                                reqOut.ToString()
                                            );
            #endregion T_TRACE...

            SharedPool_obj.DoSkipCommandCycles = false;
            do
            {
                // The previous reply is passed back in until it reports ProtocolDone.
                respIn = (T_RESP_GetDeviceParameter)SendAndUnwrapResponse(reqOut, respIn);

            } while (respIn != null && (!respIn.ProtocolDone && !SharedPool_obj.DoSkipCommandCycles));

            SharedPool_obj.DoSkipCommandCycles = false;

            #region T_TRACE...
            DisplayCommandStatus(ENum_CommandStatus.DONE);
            #endregion T_TRACE...

            #region T_TRACE...
            T_TraceClient.TraceMessDateTime.Invoke(
                                                TraceEventType.Verbose,
                                                "BIS_V_TCPIP_DLL.T_Controller",
                                                "GetDeviceParameter",
                                                respIn.ToString()
                                            );
            #endregion T_TRACE...
            
            parout = respIn.DevParams;

            return parout;
        }
        #endregion GetDeviceParameter...

        #region SetDeviceParameter...
        /// <summary>
        /// Sends a complete T_DeviceParameters set in a request-driven loop. Only the connection is
        /// checked, because no head number is involved.
        /// </summary>
        public void SetDeviceParameter(T_DeviceParameters paramset)
        {
            #region T_TRACE...
            T_TraceClient.TraceMessDateTime.Invoke(
                                                TraceEventType.Start,
                                                "BIS_V_TCPIP_DLL.T_Controller",
                                                "SetDeviceParameter"
                                            );
            #endregion T_TRACE...

            #region T_TRACE...
            if (!this.SharedPool_obj.IsConnected) return;
            #endregion T_TRACE...

            #region T_TRACE...
            DisplayCommandStatus(ENum_CommandStatus.ONWORK, "Set Device Parameter");
            #endregion T_TRACE...

            T_REQ_SetDeviceParameter reqOut =
                    new T_REQ_SetDeviceParameter(paramset, Config_obj);

            T_RESP_ACK respIn = null;

            reqOut.InitClass();

            #region T_TRACE...
            T_TraceClient.TraceMessDateTime.Invoke(
                                                TraceEventType.Verbose,
                                                "BIS_V_TCPIP_DLL.T_Controller",
                                                "SetDeviceParameter",
                                                reqOut.ToString()
                                            );
            #endregion T_TRACE...

            SharedPool_obj.DoSkipCommandCycles = false;
            do
            {
                // Null previous response; the request tracks the phases.
                respIn = (T_RESP_ACK)SendAndUnwrapResponse(reqOut, null);

            } while (!reqOut.ProtocolDone && !SharedPool_obj.DoSkipCommandCycles);

            SharedPool_obj.DoSkipCommandCycles = false;

            #region T_TRACE...
            DisplayCommandStatus(ENum_CommandStatus.DONE);
            #endregion T_TRACE...

            #region T_TRACE...
            T_TraceClient.TraceMessDateTime.Invoke(
                                                TraceEventType.Verbose,
                                                "BIS_V_TCPIP_DLL.T_Controller",
                                                "SetDeviceParameter",
                                                respIn.ToString()
                                            );
            #endregion T_TRACE...

            #region T_TRACE...
            T_TraceClient.TraceMessDateTime.Invoke(
                                                TraceEventType.Stop,
                                                "BIS_V_TCPIP_DLL.T_Controller",
                                                "SetDeviceParameter"
                                            );
            #endregion T_TRACE...
        }
        #endregion SetDeviceParameter...

        #region GetHeadParameter...
        /// <summary>
        /// Reads one head's parameters through a response-driven loop. It returns null when not
        /// connected or when headnum is negative.
        /// </summary>
        public T_HeadParameters GetHeadParameter(int headnum)
        {
            #region T_TRACE...
            T_TraceClient.TraceMessDateTime.Invoke(
                                                TraceEventType.Start,
                                                "BIS_V_TCPIP_DLL.T_Controller",
                                                "GetHeadParameter"
                                            );
            #endregion T_TRACE...

            T_HeadParameters parout = null;

            #region T_TRACE...
            if (!this.SharedPool_obj.IsConnected) return parout;
            #endregion T_TRACE...

            if (headnum < 0) return parout;

            #region T_TRACE...
            DisplayCommandStatus(ENum_CommandStatus.ONWORK, "Get Head Parameter");
            #endregion T_TRACE...

            T_REQ_GetHeadParameter reqOut =
                    new T_REQ_GetHeadParameter(headnum, Config_obj);

            T_RESP_GetHeadParameter respIn = null;

            #region T_TRACE...
            T_TraceClient.TraceMessDateTime.Invoke(
                                                TraceEventType.Verbose,
                                                "BIS_V_TCPIP_DLL.T_Controller",
                                                "GetHeadParameter",
                                                reqOut.ToString()
                                            );
            #endregion T_TRACE...

            SharedPool_obj.DoSkipCommandCycles = false;
            do
            {
                // Continues from the previous reply until ProtocolDone.
                respIn = (T_RESP_GetHeadParameter)SendAndUnwrapResponse(reqOut, respIn);

            } while (respIn != null && (!respIn.ProtocolDone && !SharedPool_obj.DoSkipCommandCycles));

            SharedPool_obj.DoSkipCommandCycles = false;

            #region T_TRACE...
            DisplayCommandStatus(ENum_CommandStatus.DONE);
            #endregion T_TRACE...

            #region T_TRACE...
            T_TraceClient.TraceMessDateTime.Invoke(
                                                TraceEventType.Verbose,
                                                "BIS_V_TCPIP_DLL.T_Controller",
                                                "GetHeadParameter",
                                                respIn.ToString()
                                            );
            #endregion T_TRACE...
            
            parout = respIn.HeadParams;

            return parout;
        }
        #endregion GetHeadParameter...

        #region SetHeadParameter...
        /// <summary>
        /// headparams carries its own target. The method only requires that Set_BIS_V_Head stored a
        /// non-negative head; that head is not passed to the request.
        /// </summary>
        public void SetHeadParameter(T_HeadParameters headparams)
        {
            #region T_TRACE...
            T_TraceClient.TraceMessDateTime.Invoke(
                                                TraceEventType.Start,
                                                "BIS_V_TCPIP_DLL.T_Controller",
                                                "SetHeadParameter"
                                            );
            #endregion T_TRACE...

            #region T_TRACE...
            if (!this.SharedPool_obj.IsConnected) return;
            #endregion T_TRACE...

            if (this.SharedPool_obj.Current_BIS_V_Head < 0) return;

            #region T_TRACE...
            DisplayCommandStatus(ENum_CommandStatus.ONWORK, "Set Head Parameter");
            #endregion T_TRACE...

            T_REQ_SetHeadParameter reqOut =
                    new T_REQ_SetHeadParameter(headparams, Config_obj);

            T_RESP_ACK respIn = null;

            reqOut.InitClass();

            #region T_TRACE...
            T_TraceClient.TraceMessDateTime.Invoke(
                                                TraceEventType.Verbose,
                                                "BIS_V_TCPIP_DLL.T_Controller",
                                                "SetHeadParameter",
                                                reqOut.ToString()
                                            );
            #endregion T_TRACE...

            SharedPool_obj.DoSkipCommandCycles = false;
            do
            {
                // Request-driven loop ending on ProtocolDone or an abort.
                respIn = (T_RESP_ACK)SendAndUnwrapResponse(reqOut, null);

            } while (!reqOut.ProtocolDone && !SharedPool_obj.DoSkipCommandCycles);

            SharedPool_obj.DoSkipCommandCycles = false;

            #region T_TRACE...
            DisplayCommandStatus(ENum_CommandStatus.DONE);
            #endregion T_TRACE...

            #region T_TRACE...
            T_TraceClient.TraceMessDateTime.Invoke(
                                                TraceEventType.Verbose,
                                                "BIS_V_TCPIP_DLL.T_Controller",
                                                "SetHeadParameter",
                                                respIn.ToString()
                                            );
            #endregion T_TRACE...

            #region T_TRACE...
            T_TraceClient.TraceMessDateTime.Invoke(
                                                TraceEventType.Stop,
                                                "BIS_V_TCPIP_DLL.T_Controller",
                                                "SetHeadParameter"
                                            );
            #endregion T_TRACE...
        }
        #endregion SetHeadParameter...

        #region GetNetParameter...
        /// <summary>
        /// Network settings read with no head number. It returns null when not connected.
        /// </summary>
        public T_NetParameters GetNetParameter()
        {
            #region T_TRACE...
            T_TraceClient.TraceMessDateTime.Invoke(
                                                TraceEventType.Start,
                                                "BIS_V_TCPIP_DLL.T_Controller",
                                                "GetNetParameter"
                                            );
            #endregion T_TRACE...

            T_NetParameters parout = null;

            #region T_TRACE...
            if (!this.SharedPool_obj.IsConnected) return parout;
            #endregion T_TRACE...

            #region T_TRACE...
            DisplayCommandStatus(ENum_CommandStatus.ONWORK, "Get Net Parameter");
            #endregion T_TRACE...

            T_REQ_GetNetParameter reqOut =
                        new T_REQ_GetNetParameter(Config_obj);

            T_RESP_GetNetParameter respIn = null;

            #region T_TRACE...
            T_TraceClient.TraceMessDateTime.Invoke(
                                                TraceEventType.Verbose,
                                                "BIS_V_TCPIP_DLL.T_Controller",
                                                "GetNetParameter",
                                                reqOut.ToString()
                                            );
            #endregion T_TRACE...

            SharedPool_obj.DoSkipCommandCycles = false;
            do
            {
                // The previous reply is passed back in until ProtocolDone.
                respIn = (T_RESP_GetNetParameter)SendAndUnwrapResponse(reqOut, respIn);

            } while (respIn != null && (!respIn.ProtocolDone && !SharedPool_obj.DoSkipCommandCycles));

            SharedPool_obj.DoSkipCommandCycles = false;

            #region T_TRACE...
            DisplayCommandStatus(ENum_CommandStatus.DONE);
            #endregion T_TRACE...

            #region T_TRACE...
            T_TraceClient.TraceMessDateTime.Invoke(
                                                TraceEventType.Verbose,
                                                "BIS_V_TCPIP_DLL.T_Controller",
                                                "GetNetParameter",
                                                respIn.ToString()
                                            );
            #endregion T_TRACE...
            
            parout = respIn.NetParams;

            return parout;
        }
        #endregion GetNetParameter...

        #region SetNetParameter...
        /// <summary>
        /// Sends a T_NetParameters set in a request-driven loop. Only the connection is checked.
        /// </summary>
        public void SetNetParameter(T_NetParameters netparams)
        {
            #region T_TRACE...
            T_TraceClient.TraceMessDateTime.Invoke(
                                                TraceEventType.Start,
                                                "BIS_V_TCPIP_DLL.T_Controller",
                                                "SetNetParameter"
                                            );
            #endregion T_TRACE...

            #region T_TRACE...
            if (!this.SharedPool_obj.IsConnected) return;
            #endregion T_TRACE...

            #region T_TRACE...
            DisplayCommandStatus(ENum_CommandStatus.ONWORK, "Set Net Parameter");
            #endregion T_TRACE...

            T_REQ_SetNetParameter reqOut =
                    new T_REQ_SetNetParameter(netparams, Config_obj);

            T_RESP_ACK respIn = new T_RESP_ACK();

            reqOut.InitClass();

            #region T_TRACE...
            T_TraceClient.TraceMessDateTime.Invoke(
                                                TraceEventType.Verbose,
                                                "BIS_V_TCPIP_DLL.T_Controller",
                                                "SetNetParameter",
                                                reqOut.ToString()
                                            );
            #endregion T_TRACE...

            SharedPool_obj.DoSkipCommandCycles = false;
            do
            {
                // Each pass replaces respIn with a fresh ACK; only the last one is traced.
                respIn = (T_RESP_ACK)SendAndUnwrapResponse(reqOut, null);

            } while (!reqOut.ProtocolDone && !SharedPool_obj.DoSkipCommandCycles);

            SharedPool_obj.DoSkipCommandCycles = false;

            #region T_TRACE...
            DisplayCommandStatus(ENum_CommandStatus.DONE);
            #endregion T_TRACE...

            #region T_TRACE...
            T_TraceClient.TraceMessDateTime.Invoke(
                                                TraceEventType.Verbose,
                                                "BIS_V_TCPIP_DLL.T_Controller",
                                                "SetNetParameter",
                                                respIn.ToString()
                                            );
            #endregion T_TRACE...

            #region T_TRACE...
            T_TraceClient.TraceMessDateTime.Invoke(
                                                TraceEventType.Stop,
                                                "BIS_V_TCPIP_DLL.T_Controller",
                                                "SetNetParameter"
                                            );
            #endregion T_TRACE...
        }
        #endregion SetNetParameter...
        #endregion Parameter methods

        #region KILL/COPY...

        #region Copy...

            #region Copy...
        /// <summary>
        /// Copies length bytes from source_addr on source_head to target_addr on target_head in one
        /// device-side request. Both heads must be non-negative and the controller must be
        /// connected, otherwise nothing is sent.
        /// </summary>
        public void Copy(
                            uint source_addr,
                            uint target_addr,
                            uint length,
                            int source_head,
                            int target_head
                        )
        {
            #region T_TRACE...
            T_TraceClient.TraceMessDateTime.Invoke(
                                                TraceEventType.Start,
                                                "BIS_V_TCPIP_DLL.T_Controller", nameof(Copy)
                                            );
            #endregion T_TRACE...

            #region T_TRACE...
            if (!this.SharedPool_obj.IsConnected) return;
            #endregion T_TRACE...

            #region T_TRACE...
            if (source_head < 0 || target_head < 0) return;
            #endregion T_TRACE...

            #region T_TRACE...
            DisplayCommandStatus(ENum_CommandStatus.ONWORK, "Copy");
            #endregion T_TRACE...

            // No head number is passed to the constructor; both heads travel as properties of the
            // request.
            T_REQ_Copy reqOut =
                    new T_REQ_Copy(Config_obj)
                    {
                        Source_Address = source_addr,
                        Target_Address = target_addr,
                        Length = length,
                        SourceHeadNumber = source_head,
                        TargetHeadNumber =  target_head
                    };

            T_RESP_ACK respIn = null;

            reqOut.InitClass();

            #region T_TRACE...
            T_TraceClient.TraceMessDateTime.Invoke(
                                                TraceEventType.Verbose,
                                                "BIS_V_TCPIP_DLL.T_Controller", nameof(Copy),
                                                reqOut.ToString()
                                            );
            #endregion T_TRACE...

            SharedPool_obj.DoSkipCommandCycles = false;
            do
            {
                // Request-driven loop expecting an ACK each pass.
                respIn = (T_RESP_ACK)SendAndUnwrapResponse(reqOut, null);

            } while (!reqOut.ProtocolDone && !SharedPool_obj.DoSkipCommandCycles);

            SharedPool_obj.DoSkipCommandCycles = false;

            #region T_TRACE...
            DisplayCommandStatus(ENum_CommandStatus.DONE);
            #endregion T_TRACE...

            #region T_TRACE...
            T_TraceClient.TraceMessDateTime.Invoke(
                                                TraceEventType.Verbose,
                                                "BIS_V_TCPIP_DLL.T_Controller", nameof(Copy),
                                                respIn.ToString()
                                            );
            #endregion T_TRACE...

            #region T_TRACE...
            T_TraceClient.TraceMessDateTime.Invoke(
                                                TraceEventType.Stop,
                                                "BIS_V_TCPIP_DLL.T_Controller", nameof(Copy)
                                            );
            #endregion T_TRACE...
        }
            #endregion Copy...
        #endregion Copy...

        #region KILL...
            #region SetDisplayOutput...
        /// <summary>
        /// Sends raw databytes to the display output with no head number. Only the connection is
        /// checked.
        /// </summary>
        public void SetDisplayOutput(byte[] databytes)
        {
            #region T_TRACE...
            T_TraceClient.TraceMessDateTime.Invoke(
                                                TraceEventType.Start,
                                                "BIS_V_TCPIP_DLL.T_Controller", nameof(SetDisplayOutput)
                                            );
            #endregion T_TRACE...

            #region T_TRACE...
            if (!this.SharedPool_obj.IsConnected) return;
            #endregion T_TRACE...

            #region T_TRACE...
            DisplayCommandStatus(ENum_CommandStatus.ONWORK, "Set Display OutPut");
            #endregion T_TRACE...

            T_REQ_SetDisplayOutput reqOut =
                    new T_REQ_SetDisplayOutput(Config_obj)
                    {
                        Data_Bytes = databytes
                    };

            T_RESP_ACK respIn = null;

            reqOut.InitClass();

            #region T_TRACE...
            T_TraceClient.TraceMessDateTime.Invoke(
                                                TraceEventType.Verbose,
                                                "BIS_V_TCPIP_DLL.T_Controller", nameof(SetDisplayOutput),
                                                reqOut.ToString()
                                            );
            #endregion T_TRACE...

            SharedPool_obj.DoSkipCommandCycles = false;
            do
            {
                // The request's ProtocolDone ends the loop.
                respIn = (T_RESP_ACK)SendAndUnwrapResponse(reqOut, null);

            } while (!reqOut.ProtocolDone && !SharedPool_obj.DoSkipCommandCycles);

            SharedPool_obj.DoSkipCommandCycles = false;

            #region T_TRACE...
            DisplayCommandStatus(ENum_CommandStatus.DONE);
            #endregion T_TRACE...

            #region T_TRACE...
            T_TraceClient.TraceMessDateTime.Invoke(
                                                TraceEventType.Verbose,
                                                "BIS_V_TCPIP_DLL.T_Controller", nameof(SetDisplayOutput),
                                                respIn.ToString()
                                            );
            #endregion T_TRACE...

            #region T_TRACE...
            T_TraceClient.TraceMessDateTime.Invoke(
                                                TraceEventType.Stop,
                                                "BIS_V_TCPIP_DLL.T_Controller", nameof(SetDisplayOutput)
                                            );
            #endregion T_TRACE...
        }
            #endregion SetDisplayOutput...

            #region SetKill...
        /// <summary>
        /// Sends the four arrays pw1 to pw4 with headnum in a request-driven loop. Only the
        /// connection is checked, not the head number. The response is traced before the DONE
        /// status, the reverse of the other writes.
        /// </summary>
        public void SetKill(
                            int headnum, 
                            byte[] pw1, 
                            byte[] pw2, 
                            byte[] pw3, 
                            byte[] pw4
                        )
        {
            #region T_TRACE...
            T_TraceClient.TraceMessDateTime.Invoke(
                                                TraceEventType.Start,
                                                "BIS_V_TCPIP_DLL.T_Controller", nameof(SetKill)
                                            );
            #endregion T_TRACE...

            #region T_TRACE...
            if (!this.SharedPool_obj.IsConnected) return;
            #endregion T_TRACE...

            #region T_TRACE...
            DisplayCommandStatus(ENum_CommandStatus.ONWORK, "Set Kill");
            #endregion T_TRACE...

            T_REQ_SetKill reqOut =
                        new T_REQ_SetKill(headnum, Config_obj)
                        {
                            PW1_ba = pw1,
                            PW2_ba = pw2,
                            PW3_ba = pw3,
                            PW4_ba = pw4
                        };

            T_RESP_ACK respIn = null;

            reqOut.InitClass();

            #region T_TRACE...
            T_TraceClient.TraceMessDateTime.Invoke(
                                                TraceEventType.Verbose,
                                                "BIS_V_TCPIP_DLL.T_Controller", nameof(SetKill),
                                                reqOut.ToString()
                                            );
            #endregion T_TRACE...

            SharedPool_obj.DoSkipCommandCycles = false;
            do
            {
                // Null previous response on every pass, as in the other request-driven writes.
                respIn = (T_RESP_ACK)SendAndUnwrapResponse(reqOut, null);

            } while (!reqOut.ProtocolDone && !SharedPool_obj.DoSkipCommandCycles);

            SharedPool_obj.DoSkipCommandCycles = false;

            #region T_TRACE...
            T_TraceClient.TraceMessDateTime.Invoke(
                                                TraceEventType.Verbose,
                                                "BIS_V_TCPIP_DLL.T_Controller", nameof(SetKill),
                                                respIn.ToString()
                                            );
            #endregion T_TRACE...

            #region T_TRACE...
            DisplayCommandStatus(ENum_CommandStatus.DONE);
            #endregion T_TRACE...

            #region T_TRACE...
            T_TraceClient.TraceMessDateTime.Invoke(
                                                TraceEventType.Stop,
                                                "BIS_V_TCPIP_DLL.T_Controller", nameof(SetKill)
                                            );
            #endregion T_TRACE...
        }
            #endregion SetKill...
        #endregion KILL...

        #region RSSI...

        #region GetRSSI...
        /// <summary>
        /// rssi_type_str defaults to "000", and a null or empty value is also replaced by "000"
        /// before the request is built. The method returns null when not connected or when headnum
        /// is negative, otherwise the response's RSSI_Params.
        /// </summary>
        public T_RSSI_Parameters GetRSSI(int headnum, String rssi_type_str = "000")
        {
            #region T_TRACE...
            T_TraceClient.TraceMessDateTime.Invoke(
                                                TraceEventType.Start,
                                                "BIS_V_TCPIP_DLL.T_Controller", nameof(GetRSSI)
                                            );
            #endregion T_TRACE...

            T_RSSI_Parameters paraout = null;

            #region T_TRACE...
            if (!this.SharedPool_obj.IsConnected) return paraout;
            #endregion T_TRACE...

            if (headnum < 0) return paraout;

            #region T_TRACE...
            DisplayCommandStatus(ENum_CommandStatus.ONWORK, "Get RSSI Parameters");
            #endregion T_TRACE...

            // The replacement happens after ONWORK, so an empty type still yields a normal
            // transaction with the default.
            if (String.IsNullOrEmpty(rssi_type_str)) rssi_type_str = "000";

            T_REQ_GetRSSI reqOut =
                        new T_REQ_GetRSSI(headnum, rssi_type_str, Config_obj);

            T_RESP_GetRSSI respIn = null;

            #region T_TRACE...
            T_TraceClient.TraceMessDateTime.Invoke(
                                                TraceEventType.Verbose,
                                                "BIS_V_TCPIP_DLL.T_Controller", nameof(GetRSSI),
                                                reqOut.ToString()
                                            );
            #endregion T_TRACE...

            SharedPool_obj.DoSkipCommandCycles = false;
            do
            {
                // Continues from the previous reply until ProtocolDone.
                respIn = (T_RESP_GetRSSI)SendAndUnwrapResponse(reqOut, respIn);

            } while (respIn != null && (!respIn.ProtocolDone && !SharedPool_obj.DoSkipCommandCycles));

            SharedPool_obj.DoSkipCommandCycles = false;

            #region T_TRACE...
            DisplayCommandStatus(ENum_CommandStatus.DONE);
            #endregion T_TRACE...

            #region T_TRACE...
            T_TraceClient.TraceMessDateTime.Invoke(
                                                TraceEventType.Verbose,
                                                "BIS_V_TCPIP_DLL.T_Controller", nameof(GetRSSI),
                                                respIn.ToString()
                                            );
            #endregion T_TRACE...

            paraout = respIn.RSSI_Params;

            return paraout;
        }
        #endregion GetRSSI...
        #endregion RSSI...

        #region LOCK...

        #region SetLock...
        /// <summary>
        /// Sends the high and low mask arrays and the high and low action arrays for headnum in a
        /// request-driven loop. Only the connection is checked.
        /// </summary>
        public void SetLock(
                            int headnum, 
                            byte[] maskhigh,
                            byte[] masklow, 
                            byte[] actionhigh, 
                            byte[] actionlow
                            )
        {
            #region T_TRACE...
            T_TraceClient.TraceMessDateTime.Invoke(
                                                TraceEventType.Start,
                                                "BIS_V_TCPIP_DLL.T_Controller", nameof(SetLock)
                                            );
            #endregion T_TRACE...

            #region T_TRACE...
            if (!this.SharedPool_obj.IsConnected) return;
            #endregion T_TRACE...

            #region T_TRACE...
            DisplayCommandStatus(ENum_CommandStatus.ONWORK, "Set Lock");
            #endregion T_TRACE...

            T_REQ_SetLock reqOut =
                    new T_REQ_SetLock(headnum, Config_obj)
                    {
                        MaskHigh_ba = maskhigh,
                        MaskLow_ba = masklow,
                        ActionHigh_ba = actionhigh,
                        ActionLow_ba = actionlow
                    };

            T_RESP_ACK respIn = null;

            reqOut.InitClass();

            #region T_TRACE...
            T_TraceClient.TraceMessDateTime.Invoke(
                                                TraceEventType.Verbose,
                                                "BIS_V_TCPIP_DLL.T_Controller", nameof(SetLock),
                                                reqOut.ToString()
                                            );
            #endregion T_TRACE...

            SharedPool_obj.DoSkipCommandCycles = false;
            do
            {
                // Request-driven loop expecting an ACK each pass.
                respIn = (T_RESP_ACK)SendAndUnwrapResponse(reqOut, null);

            } while (!reqOut.ProtocolDone && !SharedPool_obj.DoSkipCommandCycles);

            SharedPool_obj.DoSkipCommandCycles = false;

            #region T_TRACE...
            DisplayCommandStatus(ENum_CommandStatus.DONE);
            #endregion T_TRACE...

            #region T_TRACE...
            T_TraceClient.TraceMessDateTime.Invoke(
                                                TraceEventType.Verbose,
                                                "BIS_V_TCPIP_DLL.T_Controller", nameof(SetLock),
                                                respIn.ToString()
                                            );
            #endregion T_TRACE...

            #region T_TRACE...
            T_TraceClient.TraceMessDateTime.Invoke(
                                                TraceEventType.Stop,
                                                "BIS_V_TCPIP_DLL.T_Controller", nameof(SetLock)
                                            );
            #endregion T_TRACE...
        }
        #endregion SetLock...
        #endregion LOCK...

        #region TagTypeAndID...
        /// <summary>
        /// Single exchange that returns a T_TagList_CLMU built from the response's tag list. It
        /// needs a connection and a non-negative stored head, but sends no head number.
        /// </summary>
        public T_TagList_CLMU GetTagTypeAndID(int uhf_id_length = 8)
        {
            #region T_TRACE...
            T_TraceClient.TraceMessDateTime.Invoke(
                                                TraceEventType.Start,
                                                "BIS_V_TCPIP_DLL.T_Controller", nameof(GetTagTypeAndID)
                                            );
            #endregion T_TRACE...

            T_TagList_CLMU taglistout = null;

            #region T_TRACE...
            if (!this.SharedPool_obj.IsConnected) return taglistout;
            #endregion T_TRACE...

            #region T_TRACE...
            if (this.SharedPool_obj.Current_BIS_V_Head < 0) return taglistout;
            #endregion T_TRACE...

            #region T_TRACE...
            DisplayCommandStatus(ENum_CommandStatus.ONWORK, "Get TagTypeAndID");
            #endregion T_TRACE...

            // UHF_ID_LENGTH is static, so this value applies to every controller in the process,
            // not only to this call.
            T_TagData_CLMU.UHF_ID_LENGTH = uhf_id_length;

            T_REQ_GetTagTypeAndID reqOut =
                        new T_REQ_GetTagTypeAndID(Config_obj);

            T_RESP_GetTagTypeAndID respIn = null;

            #region T_TRACE...
            T_TraceClient.TraceMessDateTime.Invoke(
                                                TraceEventType.Verbose,
                                                "BIS_V_TCPIP_DLL.T_Controller", nameof(GetTagTypeAndID),
                                                reqOut.ToString()
                                            );
            #endregion T_TRACE...

            SharedPool_obj.DoSkipCommandCycles = false;
            // Single exchange with no ProtocolDone loop.
            respIn = (T_RESP_GetTagTypeAndID)SendAndUnwrapResponse(reqOut, null);
            SharedPool_obj.DoSkipCommandCycles = false;

            #region T_TRACE...
            DisplayCommandStatus(ENum_CommandStatus.DONE);
            #endregion T_TRACE...

            #region T_TRACE...
            T_TraceClient.TraceMessDateTime.Invoke(
                                                TraceEventType.Verbose,
                                                "BIS_V_TCPIP_DLL.T_Controller", nameof(GetTagTypeAndID),
                                                respIn.ToString()
                                            );
            #endregion T_TRACE...

            // Wraps the response's tag array in a new list.
            taglistout = new T_TagList_CLMU(respIn.TagList.Tags);

            #region T_TRACE...
            T_TraceClient.TraceMessDateTime.Invoke(
                                                TraceEventType.Stop,
                                                "BIS_V_TCPIP_DLL.T_Controller", nameof(GetTagTypeAndID)
                                            );
            #endregion T_TRACE...

            return taglistout;
        }
        #endregion TagTypeAndID...
        #endregion KILL/COPY...

        #region UNIV_COMMANDS...

        #region SetCustomParameter...
        /// <summary>
        /// Sends one integer custom parameter for headnum in a request-driven loop. Only the
        /// connection is checked.
        /// </summary>
        public void SetCustomParameter(int headnum, int customparameter)
        {
            #region T_TRACE...
            T_TraceClient.TraceMessDateTime.Invoke(
                                                TraceEventType.Start,
                                                "BIS_V_TCPIP_DLL.T_Controller",
                                                nameof(SetCustomParameter)
                                            );
            #endregion T_TRACE...

            #region T_TRACE...
            if (!this.SharedPool_obj.IsConnected) return;
            #endregion T_TRACE...

            #region T_TRACE...
            DisplayCommandStatus(ENum_CommandStatus.ONWORK, "Set Custom Parameter");
            #endregion T_TRACE...

            T_REQ_SetCustomParam reqOut =
                    new T_REQ_SetCustomParam(headnum, Config_obj)
                    {
                        CustomParameter = customparameter
                    };

            T_RESP_ACK respIn = null;

            reqOut.InitClass();

            #region T_TRACE...
            T_TraceClient.TraceMessDateTime.Invoke(
                                                TraceEventType.Verbose,
                                                "BIS_V_TCPIP_DLL.T_Controller",
                                                nameof(SetCustomParameter),
                                                reqOut.ToString()
                                            );
            #endregion T_TRACE...

            SharedPool_obj.DoSkipCommandCycles = false;
            do
            {
                // Null previous response each pass; the request's ProtocolDone ends the loop.
                respIn = (T_RESP_ACK)SendAndUnwrapResponse(reqOut, null);

            } while (!reqOut.ProtocolDone && !SharedPool_obj.DoSkipCommandCycles);

            SharedPool_obj.DoSkipCommandCycles = false;

            #region T_TRACE...
            DisplayCommandStatus(ENum_CommandStatus.DONE);
            #endregion T_TRACE...

            #region T_TRACE...
            T_TraceClient.TraceMessDateTime.Invoke(
                                                TraceEventType.Verbose,
                                                "BIS_V_TCPIP_DLL.T_Controller",
                                                nameof(SetCustomParameter),
                                                respIn.ToString()
                                            );
            #endregion T_TRACE...

            #region T_TRACE...
            T_TraceClient.TraceMessDateTime.Invoke(
                                                TraceEventType.Stop,
                                                "BIS_V_TCPIP_DLL.T_Controller",
                                                nameof(SetCustomParameter)
                                            );
            #endregion T_TRACE...
        }
        #endregion SetKill...
        #endregion UNIV_COMMANDS...

        #region UNIVERSAL_TAG...

        #region UniversalTagList_Get...
        /// <summary>
        /// Runs a universal tag-list exchange and returns its data part as ASCII text. It returns
        /// null when not connected or when no head is stored, and an empty string when no data part
        /// arrived. The head number sent is the parameter, while the stored head is only checked
        /// for being non-negative.
        /// </summary>
        public String UniversalTagList_Get(
                                            int headnum,
                                            int numoftags_i,
                                            int out_channel_i,
                                            char ack_type_ch
                                        )
        {
            #region T_TRACE...
            T_TraceClient.TraceMessDateTime.Invoke(
                                                TraceEventType.Start,
                                                "BIS_V_TCPIP_DLL.T_Controller", nameof(UniversalTagList_Get)
                                            );
            #endregion T_TRACE...

            String strout = null;

            #region T_TRACE...
            if (!this.SharedPool_obj.IsConnected) return strout;
            #endregion T_TRACE...

            #region T_TRACE...
            if (this.SharedPool_obj.Current_BIS_V_Head < 0) return strout;
            #endregion T_TRACE...

            #region T_TRACE...
            DisplayCommandStatus(ENum_CommandStatus.ONWORK, "Get UniversalTagList");
            #endregion T_TRACE...

            // The int and char are cast straight to their enums; casting to an enum accepts any
            // value, and the character code of ack_type_ch becomes the ENum_UnivAcks value.
            T_REQ_UnivTagListGet reqOut =
                        new T_REQ_UnivTagListGet(headnum, Config_obj)
                        {
                            MaxNumberOfTags = numoftags_i,
                            OutChannel = (ENum_OutChannels)out_channel_i,
                            AckType = (ENum_UnivAcks)ack_type_ch
                        };

            #region T_TRACE...
            T_TraceClient.TraceMessDateTime.Invoke(
                                                TraceEventType.Verbose,
                                                "BIS_V_TCPIP_DLL.T_Controller", nameof(UniversalTagList_Get),
                                                reqOut.ToString()
                                            );
            #endregion T_TRACE...

            T_RESP_ACK respIn = null;

            // respIn and tmp_resp_data_obj are passed as null, and the callee's changes to its
            // parameters do not reach them. Only the returned string carries the result.
            EArg_BytesReceived tmp_resp_data_obj = null;
            strout = SendAndUnwrapResponse_Universal(reqOut, respIn, tmp_resp_data_obj);

            #region T_TRACE...
            T_TraceClient.TraceMessDateTime.Invoke(
                                                TraceEventType.Stop,
                                                "BIS_V_TCPIP_DLL.T_Controller", nameof(UniversalTagList_Get)
                                            );
            #endregion T_TRACE...

            return strout;
        }
        #endregion UniversalTagList_Get...

        #region UniversalTag_Read...
        /// <summary>
        /// Universal read of one tag's data on the given output channel. It has the same guards and
        /// return values as UniversalTagList_Get, but sends no tag count.
        /// </summary>
        public String UniversalTag_Read(
                                        int headnum,
                                        int out_channel_i,
                                        char ack_type_ch
                                    )
        {
            #region T_TRACE...
            T_TraceClient.TraceMessDateTime.Invoke(
                                                TraceEventType.Start,
                                                "BIS_V_TCPIP_DLL.T_Controller", nameof(UniversalTag_Read)
                                            );
            #endregion T_TRACE...

            String strout = null;

            #region T_TRACE...
            if (!this.SharedPool_obj.IsConnected) return strout;
            #endregion T_TRACE...

            #region T_TRACE...
            if (this.SharedPool_obj.Current_BIS_V_Head < 0) return strout;
            #endregion T_TRACE...

            #region T_TRACE...
            DisplayCommandStatus(ENum_CommandStatus.ONWORK, "Universal Tag Read");
            #endregion T_TRACE...

            T_REQ_UnivTagRead reqOut =
                        new T_REQ_UnivTagRead(headnum, Config_obj)
                        {
                            OutChannel = (ENum_OutChannels)out_channel_i,
                            AckType = (ENum_UnivAcks)ack_type_ch
                        };

            #region T_TRACE...
            T_TraceClient.TraceMessDateTime.Invoke(
                                                TraceEventType.Verbose,
                                                "BIS_V_TCPIP_DLL.T_Controller", nameof(UniversalTag_Read),
                                                reqOut.ToString()
                                            );
            #endregion T_TRACE...

            T_RESP_ACK respIn = null;

            EArg_BytesReceived tmp_resp_data_obj = null;
            // The text comes from the first reply's data part; reads have no second packet.
            strout = SendAndUnwrapResponse_Universal(reqOut, respIn, tmp_resp_data_obj);

            #region T_TRACE...
            T_TraceClient.TraceMessDateTime.Invoke(
                                                TraceEventType.Stop,
                                                "BIS_V_TCPIP_DLL.T_Controller", nameof(UniversalTag_Read)
                                            );
            #endregion T_TRACE...

            return strout;
        }
        #endregion UniversalTag_Read...

        #region UniversalTag_Write...
        /// <summary>
        /// Universal write of data_str on the given input channel. A null or empty data_str returns
        /// null at once, before the connection check and without any status change.
        /// </summary>
        public String UniversalTag_Write(
                                            int headnum,
                                            int in_channel_i,
                                            char ack_type_ch,
                                            String data_str
                                        )
        {
            #region T_TRACE...
            T_TraceClient.TraceMessDateTime.Invoke(
                                                TraceEventType.Start,
                                                "BIS_V_TCPIP_DLL.T_Controller", nameof(UniversalTag_Write)
                                            );
            #endregion T_TRACE...

            String strout = null;

            if (String.IsNullOrEmpty(data_str))
            {
                #region T_TRACE...
                T_TraceClient.TraceMessDateTime.Invoke(
                                                    TraceEventType.Information,
                                                    "BIS_V_TCPIP_DLL.T_Controller", nameof(UniversalTag_Write),
                                                    "Nothing to write!"
                                                );
                #endregion T_TRACE...
                
                return strout;
            }

            #region T_TRACE...
            if (!this.SharedPool_obj.IsConnected) return strout;
            #endregion T_TRACE...

            #region T_TRACE...
            if (this.SharedPool_obj.Current_BIS_V_Head < 0) return strout;
            #endregion T_TRACE...

            #region T_TRACE...
            DisplayCommandStatus(ENum_CommandStatus.ONWORK, "Universal Tag Write");
            #endregion T_TRACE...

            // The data string travels in the request and is sent in the second packet of the
            // exchange.
            T_REQ_UnivTagWrite reqOut =
                        new T_REQ_UnivTagWrite(headnum, Config_obj)
                        {
                            InChannel = (ENum_InChannels)in_channel_i,
                            AckType = (ENum_UnivAcks)ack_type_ch,
                            DataString = data_str
                        };

            #region T_TRACE...
            T_TraceClient.TraceMessDateTime.Invoke(
                                                TraceEventType.Verbose,
                                                "BIS_V_TCPIP_DLL.T_Controller", nameof(UniversalTag_Write),
                                                reqOut.ToString()
                                            );
            #endregion T_TRACE...

            T_RESP_ACK respIn = null;

            EArg_BytesReceived tmp_resp_data_obj = null;
            // For writes the returned text is normally empty, because Univ_Process_FirstResponse
            // builds no data part for UnivTagWrite.
            strout = SendAndUnwrapResponse_Universal(reqOut, respIn, tmp_resp_data_obj);

            #region T_TRACE...
            T_TraceClient.TraceMessDateTime.Invoke(
                                                TraceEventType.Stop,
                                                "BIS_V_TCPIP_DLL.T_Controller", nameof(UniversalTag_Write)
                                            );
            #endregion T_TRACE...

            return strout;
        }
        #endregion UniversalTag_Write...
        #endregion UNIVERSAL_TAG...

        #region IO_LINK_ASYNC. BUFFER...

        #region IOlink_ConfigRead...
        /// <summary>
        /// Reads the IO-Link configuration through a response-driven loop. It returns null when not
        /// connected.
        /// </summary>
        public T_IOLinkConfig IOlink_ConfigRead()
        {
            #region T_TRACE...
            T_TraceClient.TraceMessDateTime.Invoke(
                                                TraceEventType.Start,
                                                "BIS_V_TCPIP_DLL.T_Controller", nameof(IOlink_ConfigRead)
                                            );
            #endregion T_TRACE...

            T_IOLinkConfig ioconfigout = null;

            #region T_TRACE...
            if (!this.SharedPool_obj.IsConnected) return ioconfigout;
            #endregion T_TRACE...

            #region T_TRACE...
            DisplayCommandStatus(ENum_CommandStatus.ONWORK, "IO-Link Configuration Read");
            #endregion T_TRACE...

            T_REQ_IOlinkConfigRead reqOut =
                                new T_REQ_IOlinkConfigRead(Config_obj);

            T_RESP_IOlinkConfigRead respIn = null;

            #region T_TRACE...
            T_TraceClient.TraceMessDateTime.Invoke(
                                                TraceEventType.Verbose,
                                                "BIS_V_TCPIP_DLL.T_Controller", nameof(IOlink_ConfigRead),
                                                reqOut.ToString()
                                            );
            #endregion T_TRACE...

            SharedPool_obj.DoSkipCommandCycles = false;
            do
            {
                // Continues from the previous reply until ProtocolDone.
                respIn = (T_RESP_IOlinkConfigRead)SendAndUnwrapResponse(reqOut, respIn);

            } while (respIn != null && (!respIn.ProtocolDone && !SharedPool_obj.DoSkipCommandCycles));

            SharedPool_obj.DoSkipCommandCycles = false;

            #region T_TRACE...
            DisplayCommandStatus(ENum_CommandStatus.DONE);
            #endregion T_TRACE...

            #region T_TRACE...
            T_TraceClient.TraceMessDateTime.Invoke(
                                                TraceEventType.Verbose,
                                                "BIS_V_TCPIP_DLL.T_Controller", nameof(IOlink_ConfigRead),
                                                respIn.ToString()
                                            );
            #endregion T_TRACE...

            ioconfigout = respIn.IOConfig_Params;

            return ioconfigout;
        }
        #endregion IOlink_ConfigRead...

        #region IOlink_ConfigWrite...
        /// <summary>
        /// Sends a T_IOLinkConfig in a request-driven loop. Only the connection is checked.
        /// </summary>
        public void IOlink_ConfigWrite(T_IOLinkConfig configset)
        {
            #region T_TRACE...
            T_TraceClient.TraceMessDateTime.Invoke(
                                                TraceEventType.Start,
                                                "BIS_V_TCPIP_DLL.T_Controller", nameof(IOlink_ConfigWrite)
                                            );
            #endregion T_TRACE...

            #region T_TRACE...
            if (!this.SharedPool_obj.IsConnected) return;
            #endregion T_TRACE...

            #region T_TRACE...
            DisplayCommandStatus(ENum_CommandStatus.ONWORK, "IO-Link Configuration Write");
            #endregion T_TRACE...

            T_REQ_IOlinkConfigWrite reqOut =
                    new T_REQ_IOlinkConfigWrite(configset, Config_obj);

            T_RESP_ACK respIn = null;

            reqOut.InitClass();

            #region T_TRACE...
            T_TraceClient.TraceMessDateTime.Invoke(
                                                TraceEventType.Verbose,
                                                "BIS_V_TCPIP_DLL.T_Controller", nameof(IOlink_ConfigWrite),
                                                reqOut.ToString()
                                            );
            #endregion T_TRACE...

            SharedPool_obj.DoSkipCommandCycles = false;
            do
            {
                // Request-driven loop expecting an ACK each pass.
                respIn = (T_RESP_ACK)SendAndUnwrapResponse(reqOut, null);

            } while (!reqOut.ProtocolDone && !SharedPool_obj.DoSkipCommandCycles);

            SharedPool_obj.DoSkipCommandCycles = false;

            #region T_TRACE...
            DisplayCommandStatus(ENum_CommandStatus.DONE);
            #endregion T_TRACE...

            #region T_TRACE...
            T_TraceClient.TraceMessDateTime.Invoke(
                                                TraceEventType.Verbose,
                                                "BIS_V_TCPIP_DLL.T_Controller", nameof(IOlink_ConfigWrite),
                                                respIn.ToString()
                                            );
            #endregion T_TRACE...

            #region T_TRACE...
            T_TraceClient.TraceMessDateTime.Invoke(
                                                TraceEventType.Stop,
                                                "BIS_V_TCPIP_DLL.T_Controller", nameof(IOlink_ConfigWrite)
                                            );
            #endregion T_TRACE...
        }
        #endregion IOlink_ConfigWrite...

        #region IOlink_SyncWrite...
        public void IOlink_SyncWrite(
                                        UInt32 uaddress,
                                        UInt32 ulength,
                                        byte[] udata
                                    )
        {
            // Write with full logging. The wrapped transfers call the same helper with logging
            // reduced.
            IOlink_SyncWrite_log(false, uaddress, ulength, udata);
        }
        #endregion IOlink_SyncWrite...

        #region IOlink_SyncRead...
        public byte[] IOlink_SyncRead(UInt32 uaddress, UInt32 ulength)
        {
            // Read with full logging, through the same helper the wrapped transfers use for their
            // polls.
            return IOlink_SyncRead_log(false, uaddress, ulength);
        }
        #endregion IOlink_SyncRead...

        #region IOlink_SyncWrite_Wrapped...
        /// <summary>
        /// Moves udata to the device through an exchange buffer of iolink_bufflength bytes. A
        /// header frame announces a WRITE with a 16-bit address and length. Each round then waits
        /// for the device's status and sends the next chunk of bufflength minus 2 bytes, and a
        /// closing frame clears the start marker. It throws on empty data, a length mismatch or a
        /// buffer under 6 bytes.
        /// </summary>
        public void IOlink_SyncWrite_Wrapped(
                        UInt32 iolink_bufflength,
                        UInt32 uaddress,
                        UInt32 ulength,
                        byte[] udata
                    )
        {
            #region T_TRACE...
            T_TraceClient.TraceMessDateTime.Invoke(
                                                TraceEventType.Start,
                                                "BIS_V_TCPIP_DLL.T_Controller", nameof(IOlink_SyncWrite_Wrapped)
                                            );
            T_TraceClient.TraceMessDateTime.Invoke(
                                                TraceEventType.Verbose,
                                                "BIS_V_TCPIP_DLL.T_Controller", nameof(IOlink_SyncWrite_Wrapped),
                                                "iolink_bufflength: " + iolink_bufflength.ToString() +
                                                    ", uaddress: " + uaddress.ToString() +
                                                    ", ulength: " + ulength.ToString()
                                            );
            #endregion T_TRACE...

            #region T_TRACE...
            if (!this.SharedPool_obj.IsConnected) return;
            #endregion T_TRACE...

            #region T_TRACE...
            // Null or empty data throws before the status becomes ONWORK, so no FAILED status
            // follows this rejection.
            if (udata == null || udata.Length == 0)
            {
                throw new Exception("User data array is empty!");
            }
            #endregion T_TRACE...

            #region T_TRACE...
            DisplayCommandStatus(ENum_CommandStatus.ONWORK, "IO-Link Sync Write Wrapped");
            #endregion T_TRACE...

            try
            {
                // ulength must equal udata.Length exactly. For example, 20 with a 19-byte array
                // throws, and the catch below reports FAILED before rethrowing.
                if (udata.Length != ulength)
                {
                    throw new Exception(
                            "The user data array length and the given length differs! " +
                                "Array length: " + udata.Length.ToString() +
                                ", Length: " + ulength.ToString()
                        );
                }

                // Both buffers are exchange-buffer sized; iolink_in_ba only receives the final
                // read-back.
                Byte[] iolink_out_ba = new Byte[iolink_bufflength];
                Byte[] iolink_in_ba = new Byte[iolink_bufflength];

                Current_IOLink_bufflength = iolink_bufflength;
                // Six bytes is the minimum because the header uses indexes 0 to 5.
                if (iolink_bufflength < 6)
                {
                    throw new Exception("Too small IO-Link buffer size! Size: " + iolink_bufflength.ToString());
                }

                // Address and length are written little-endian in two bytes each, and only their
                // low 16 bits are kept. For example, address 0x1234 with length 20 gives bytes
                // 0x34, 0x12, 0x14, 0x00 at indexes 2 to 5.
                iolink_out_ba[1] = (byte)ENum_IOLINK_OUT_CommandBits.WRITE;
                iolink_out_ba[2] = (byte)(uaddress & 0xff);
                iolink_out_ba[3] = (byte)(uaddress >> 8);
                iolink_out_ba[4] = (byte)(ulength & 0xff);
                iolink_out_ba[5] = (byte)(ulength >> 8);

                // Bit 0x01 in both the first and last byte marks the header frame. The closing
                // step clears it again.
                iolink_out_ba[0] = 0x01;
                iolink_out_ba[iolink_bufflength - 1] = 0x01;


                #region T_TRACE...
                T_TraceClient.TraceMessDateTime.Invoke(
                                                        TraceEventType.Verbose,
                                                        "BIS_V_TCPIP_DLL.T_Controller", nameof(IOlink_SyncWrite_Wrapped),
                                                        "IO-Link Write - start: |" +
                                                            T_SharedPoolDLL.ByteArrayToStringLineBreak(iolink_out_ba)
                                                    );
                #endregion T_TRACE...


                // metas a buffer elejere
                IOlink_SyncWrite_log(true, 0, iolink_bufflength, iolink_out_ba);

                // bytepos counts the data bytes already placed. Each round waits until the
                // device's status bit 0x20 differs from watchbit, then flips watchbit after
                // sending.
                UInt32 bytepos = 0;
                bool watchbit = false;
                bool ready_flag = false;

                // The outer loop stops when a round reports the last chunk, or when
                // DoSkipWrapCycles is raised by a failed send, Close, Dispose or the public
                // DoSkipWrapCycles.
                SharedPool_obj.DoSkipWrapCycles = false;
                do
                {
                    // Example with bufflength 10 and 20 data bytes: the rounds send 8, 8 and then
                    // 4 bytes, and the third round returns true.
                    ready_flag = IOlink_SyncWrite_Loop(
                                                        iolink_bufflength,
                                                        ref watchbit,
                                                        ref bytepos,
                                                        ref iolink_out_ba,
                                                        ref udata
                                                    );
                } while (!ready_flag && !SharedPool_obj.DoSkipWrapCycles);


                // Clears bit 0x01 in the first and last byte while keeping any bits the last round
                // left there, and sends that as the closing frame.
                iolink_out_ba[0] &= (0xff - 0x01);
                iolink_out_ba[iolink_bufflength - 1] &= (0xff - 0x01);


                #region T_TRACE...
                T_TraceClient.TraceMessDateTime.Invoke(
                                                        TraceEventType.Verbose,
                                                        "BIS_V_TCPIP_DLL.T_Controller", nameof(IOlink_SyncWrite_Wrapped),
                                                        "IO-Link Write - finish: |" +
                                                            T_SharedPoolDLL.ByteArrayToStringLineBreak(iolink_out_ba)
                                                    );
                #endregion T_TRACE...


                // The closing write is followed by a read of the whole buffer, which raises
                // IOLink_SYNC_DataIN_Event.
                IOlink_SyncWrite_log(true, 0, iolink_bufflength, iolink_out_ba);
                iolink_in_ba = IOlink_SyncRead_log(true, 0, iolink_bufflength);

                #region T_TRACE...
                DisplayCommandStatus(ENum_CommandStatus.DONE, "IO-Link Sync Write Wrapped");
                #endregion T_TRACE...
            }
            catch
            {
                #region T_TRACE...
                // Any failure is reported as FAILED, which clears IsCommandExecution, and the
                // exception is rethrown unchanged.
                DisplayCommandStatus(ENum_CommandStatus.FAILED, "IO-Link Sync Write Wrapped");
                #endregion T_TRACE...

                throw;
            }

            #region T_TRACE...
            T_TraceClient.TraceMessDateTime.Invoke(
                                                TraceEventType.Stop,
                                                "BIS_V_TCPIP_DLL.T_Controller", nameof(IOlink_SyncWrite_Wrapped)
                                            );
            #endregion T_TRACE...
        }
        #endregion IOlink_SyncWrite_Wrapped...

        #region IOlink_SyncRead_Wrapped...
        /// <summary>
        /// Mirror of the wrapped write. It sends a READ header, then each round waits for the
        /// device's status, copies up to bufflength minus 2 bytes from index 1 of the input buffer
        /// into the result and toggles the TI bits in the output buffer. It returns null if not
        /// connected.
        /// </summary>
        public byte[] IOlink_SyncRead_Wrapped(
                                                UInt32 iolink_bufflength,
                                                UInt32 uaddress,
                                                UInt32 ulength
                                            )
        {
            #region T_TRACE...
            T_TraceClient.TraceMessDateTime.Invoke(
                                                TraceEventType.Start,
                                                "BIS_V_TCPIP_DLL.T_Controller", nameof(IOlink_SyncRead_Wrapped)
                                            );
            T_TraceClient.TraceMessDateTime.Invoke(
                                                TraceEventType.Verbose,
                                                "BIS_V_TCPIP_DLL.T_Controller", nameof(IOlink_SyncRead_Wrapped),
                                                "iolink_bufflength: " + iolink_bufflength.ToString() +
                                                    ", uaddress: " + uaddress.ToString() +
                                                    ", ulength: " + ulength.ToString()
                                            );
            #endregion T_TRACE...

            byte[] barout = null;

            #region T_TRACE...
            if (!this.SharedPool_obj.IsConnected) return barout;
            #endregion T_TRACE...

            
            #region T_TRACE...
            DisplayCommandStatus(ENum_CommandStatus.ONWORK, "IO-Link Sync Read Wrapped");
            #endregion T_TRACE...

            try
            {
                Byte[] iolink_out_ba = new Byte[iolink_bufflength];
                Byte[] iolink_in_ba = new Byte[iolink_bufflength];

                // Recorded before validation, as in the wrapped write.
                Current_IOLink_bufflength = iolink_bufflength;
                if (iolink_bufflength < 6)
                {
                    throw new Exception("Too small IO-Link buffer size! Size: " + iolink_bufflength.ToString());
                }
                

                // The result array is sized from ulength. A zero length makes the first round
                // return true at once through its empty-target check.
                barout = new Byte[ulength];

                // Same header layout as the write, with the READ command bits and the low 16 bits
                // of address and length.
                iolink_out_ba[1] = (byte)ENum_IOLINK_OUT_CommandBits.READ;
                iolink_out_ba[2] = (byte)(uaddress & 0xff);
                iolink_out_ba[3] = (byte)(uaddress >> 8);
                iolink_out_ba[4] = (byte)(ulength & 0xff);
                iolink_out_ba[5] = (byte)(ulength >> 8);

                iolink_out_ba[0] = 0x01;
                iolink_out_ba[iolink_bufflength - 1] = 0x01;


                #region T_TRACE...
                T_TraceClient.TraceMessDateTime.Invoke(
                                                        TraceEventType.Verbose,
                                                        "BIS_V_TCPIP_DLL.T_Controller", nameof(IOlink_SyncRead_Wrapped),
                                                        "IO-Link Write - start: |" +
                                                            T_SharedPoolDLL.ByteArrayToStringLineBreak(iolink_out_ba)
                                                    );
                #endregion T_TRACE...


                // metas a buffer elejere
                IOlink_SyncWrite_log(true, 0, iolink_bufflength, iolink_out_ba);

                UInt32 bytepos = 0;
                bool watchbit = false;
                bool ready_flag = false;

                SharedPool_obj.DoSkipWrapCycles = false;
                do
                {
                    // Example: bufflength 10 and ulength 20 fill indexes 0 to 7, 8 to 15 and 16 to
                    // 19 of barout over three rounds.
                    ready_flag = IOlink_SyncRead_Loop(
                                                        iolink_bufflength,
                                                        ref watchbit,
                                                        ref bytepos,
                                                        ref iolink_out_ba,
                                                        ref barout
                                                    );
                } while (!ready_flag && !SharedPool_obj.DoSkipWrapCycles);


                // The closing frame clears bit 0x01 at both ends, keeping the other bits the last
                // round set.
                iolink_out_ba[0] &= (0xff - 0x01);
                iolink_out_ba[iolink_bufflength - 1] &= (0xff - 0x01);


                #region T_TRACE...
                T_TraceClient.TraceMessDateTime.Invoke(
                                                        TraceEventType.Verbose,
                                                        "BIS_V_TCPIP_DLL.T_Controller", nameof(IOlink_SyncRead_Wrapped),
                                                        "IO-Link Write - finish: |" +
                                                            T_SharedPoolDLL.ByteArrayToStringLineBreak(iolink_out_ba)
                                                    );
                #endregion T_TRACE...


                // Closing write and a final full-buffer read, as in the wrapped write.
                IOlink_SyncWrite_log(true, 0, iolink_bufflength, iolink_out_ba);
                iolink_in_ba = IOlink_SyncRead_log(true, 0, iolink_bufflength);

                #region T_TRACE...
                DisplayCommandStatus(ENum_CommandStatus.DONE, "IO-Link Sync Read Wrapped");
                #endregion T_TRACE...
            }
            catch
            {
                #region T_TRACE...
                // The FAILED message here is the method name rather than the descriptive text used
                // on success.
                DisplayCommandStatus(ENum_CommandStatus.FAILED, nameof(IOlink_SyncRead_Wrapped));
                #endregion T_TRACE...

                throw;
            }

            #region T_TRACE...
            T_TraceClient.TraceMessDateTime.Invoke(
                                                TraceEventType.Stop,
                                                "BIS_V_TCPIP_DLL.T_Controller", nameof(IOlink_SyncRead_Wrapped)
                                            );
            #endregion T_TRACE...

            return barout;
        }
        #endregion IOlink_SyncRead_Wrapped...

        #region IOlink_AsyncWrite...
        public void IOlink_AsyncWrite(
                                        UInt32 index,
                                        UInt32 subindex,
                                        UInt32 ulength,
                                        byte[] udata
                                    )
        {
            // index and subindex are copied into the request as given; full logging.
            IOlink_AsyncWrite_log(false, index, subindex, ulength, udata);
        }
        #endregion IOlink_AsyncWrite...

        #region IOlink_AsyncRead...
        public byte[] IOlink_AsyncRead(UInt32 index, UInt32 subindex)
        {
            // Returns the Data of the async read, or null when not connected.
            return IOlink_AsyncRead_log(false, index, subindex);
        }
        #endregion IOlink_AsyncRead...

        #region IOlink_SetOutput...
        /// <summary>
        /// Sets pin_number to pin_val in a request-driven loop. Only the connection is checked.
        /// </summary>
        public void IOlink_SetOutput(UInt32 pin_number, UInt32 pin_val)
        {
            #region T_TRACE...
            T_TraceClient.TraceMessDateTime.Invoke(
                                                TraceEventType.Start,
                                                "BIS_V_TCPIP_DLL.T_Controller", nameof(IOlink_SetOutput)
                                            );
            #endregion T_TRACE...

            #region T_TRACE...
            if (!this.SharedPool_obj.IsConnected) return;
            #endregion T_TRACE...

            #region T_TRACE...
            DisplayCommandStatus(ENum_CommandStatus.ONWORK, " IOlink SetOutput, pin: " + pin_number.ToString());
            #endregion T_TRACE...

            T_REQ_IOlinkSetOutput reqOut =
                        new T_REQ_IOlinkSetOutput(pin_number, pin_val, Config_obj);

            T_RESP_ACK respIn = null;

            reqOut.InitClass();

            #region T_TRACE...
            T_TraceClient.TraceMessDateTime.Invoke(
                                                TraceEventType.Verbose,
                                                "BIS_V_TCPIP_DLL.T_Controller", nameof(IOlink_SetOutput),
                                                reqOut.ToString()
                                            );
            #endregion T_TRACE...

            SharedPool_obj.DoSkipCommandCycles = false;
            do
            {
                // Null previous response each pass until the request reports ProtocolDone.
                respIn = (T_RESP_ACK)SendAndUnwrapResponse(reqOut, null);

            } while (!reqOut.ProtocolDone && !SharedPool_obj.DoSkipCommandCycles);

            SharedPool_obj.DoSkipCommandCycles = false;

            #region T_TRACE...
            DisplayCommandStatus(ENum_CommandStatus.DONE);
            #endregion T_TRACE...

            #region T_TRACE...
            T_TraceClient.TraceMessDateTime.Invoke(
                                                TraceEventType.Verbose,
                                                "BIS_V_TCPIP_DLL.T_Controller", nameof(IOlink_SetOutput),
                                                respIn.ToString()
                                            );
            #endregion T_TRACE...

            #region T_TRACE...
            T_TraceClient.TraceMessDateTime.Invoke(
                                                TraceEventType.Stop,
                                                "BIS_V_TCPIP_DLL.T_Controller", nameof(IOlink_SetOutput)
                                            );
            #endregion T_TRACE...
        }
        #endregion IOlink_SetOutput...

        #region IOlink_GetInput...
        /// <summary>
        /// Sends a request to read one input pin, then returns its value.
        /// </summary>
        public UInt32 IOlink_GetInput(UInt32 pin_number)
        {
            #region T_TRACE...
            T_TraceClient.TraceMessDateTime.Invoke(
                                                TraceEventType.Start,
                                                "BIS_V_TCPIP_DLL.T_Controller", nameof(IOlink_GetInput)
                                            );
            #endregion T_TRACE...

            // Stays 0 when not connected, so 0 is also what the not-connected case returns.
            UInt32 ulout = 0;

            #region T_TRACE...
            if (!this.SharedPool_obj.IsConnected) return ulout;
            #endregion T_TRACE...

            #region T_TRACE...
            DisplayCommandStatus(ENum_CommandStatus.ONWORK, "IOlink GetInput, pin: " + pin_number.ToString());
            #endregion T_TRACE...

            T_REQ_IOlinkGetInput reqOut =
                        new T_REQ_IOlinkGetInput(pin_number, Config_obj);

            T_RESP_IOlinkGetInput respIn = null;

            #region T_TRACE...
            T_TraceClient.TraceMessDateTime.Invoke(
                                                TraceEventType.Verbose,
                                                "BIS_V_TCPIP_DLL.T_Controller", nameof(IOlink_GetInput),
                                                reqOut.ToString()
                                            );
            #endregion T_TRACE...

            SharedPool_obj.DoSkipCommandCycles = false;
            do
            {
                // Continues from the previous reply until ProtocolDone.
                respIn = (T_RESP_IOlinkGetInput)SendAndUnwrapResponse(reqOut, respIn);

            } while (respIn != null && (!respIn.ProtocolDone && !SharedPool_obj.DoSkipCommandCycles));

            SharedPool_obj.DoSkipCommandCycles = false;

            #region T_TRACE...
            DisplayCommandStatus(ENum_CommandStatus.DONE);
            #endregion T_TRACE...

            #region T_TRACE...
            T_TraceClient.TraceMessDateTime.Invoke(
                                                TraceEventType.Verbose,
                                                "BIS_V_TCPIP_DLL.T_Controller", nameof(IOlink_GetInput),
                                                respIn.ToString()
                                            );
            #endregion T_TRACE...

            #region T_TRACE...
            T_TraceClient.TraceMessDateTime.Invoke(
                                                TraceEventType.Stop,
                                                "BIS_V_TCPIP_DLL.T_Controller", nameof(IOlink_GetInput)
                                            );
            #endregion T_TRACE...

            // The pin value is taken after both traces, from the last response.
            ulout = respIn.IOLink_PinValue;

            return ulout;
        }
        #endregion IOlink_GetInput...

        #endregion IO_LINK_ASYNC. BUFFER...

        #region BIS_V_SPES_UND_UTILITIES...
        /// <summary>
        /// Writes a one-byte flag, 0x01 for on and 0x00 for off, to parameter 4099 of headnum
        /// through WriteParameter. It does nothing when not connected.
        /// </summary>
        public void Write_AutoSetup(int headnum, bool onoff)
        {
            #region T_TRACE...
            T_TraceClient.TraceMessDateTime.Invoke(
                                                TraceEventType.Start,
                                                "Controller", nameof(Write_AutoSetup)
                                            );
            #endregion T_TRACE...
            
            #region T_TRACE...
            if (!this.SharedPool_obj.IsConnected) return;
            #endregion T_TRACE...

            // Rejects head numbers below 1; no upper bound is checked here.
            if (headnum < 1)
            {
                throw new Exception(
                        "Head Number is out of range (1, 2, 3, 4)!, head number: " +
                            headnum.ToString()
                    );
            }

            Byte[] barout = new Byte[1];

            if (onoff) barout[0] = 0x01;
            else barout[0] = 0x00;

            // The one-byte array is passed by ref, but WriteParameter leaves it unchanged.
            WriteParameter(headnum, 4099u, ref barout);

            #region T_TRACE...
            T_TraceClient.TraceMessDateTime.Invoke(
                                                TraceEventType.Stop,
                                                "Controller", nameof(Write_AutoSetup)
                                            );
            #endregion T_TRACE...
        }

        /// <summary>
        /// Returns the first byte of parameter 4099 of headnum, or 0x00 when not connected. Head
        /// numbers below 1 throw.
        /// </summary>
        public byte Read_AutoSetup(int headnum)
        {
            #region T_TRACE...
            T_TraceClient.TraceMessDateTime.Invoke(
                                                TraceEventType.Start,
                                                "BIS_V_TCPIP_DLL.T_Controller",
                                                nameof(Read_AutoSetup)
                                            );
            #endregion T_TRACE...

            byte ucout = 0x00;

            #region T_TRACE...
            if (!this.SharedPool_obj.IsConnected) return ucout;
            #endregion T_TRACE...

            if (headnum < 1)
            {
                throw new Exception(
                        "Head Number is out of range (1, 2, 3, 4)!, head number: " +
                            headnum.ToString()
                    );
            }

            // Only the first byte of the parameter's data is used.
            ucout = ReadParameter(headnum, 4099u)[0];

            

            #region T_TRACE...
            T_TraceClient.TraceMessDateTime.Invoke(
                                                TraceEventType.Stop,
                                                "BIS_V_TCPIP_DLL.T_Controller", nameof(Read_AutoSetup)
                                            );
            #endregion T_TRACE...

            return ucout;
        }
        #endregion BIS_V_SPES_UND_UTILITIES...

        #region UHF...

        #region UHF_CheckSynchron...
        /// <summary>
        /// Single exchange that lists up to maxnumoftags tags on the stored head and builds a
        /// T_TagList the same way GetMultipleTags does. It returns null when not connected or when
        /// no head is stored.
        /// </summary>
        public T_TagList UHF_CheckSynchron(bool isepc, int maxnumoftags)
        {
            #region T_TRACE...
            T_TraceClient.TraceMessDateTime.Invoke(
                                                TraceEventType.Start,
                                                "BIS_V_TCPIP_DLL.T_Controller", nameof(UHF_CheckSynchron)
                                            );
            #endregion T_TRACE...

            T_TagList tagout = null;

            #region T_TRACE...
            if (!this.SharedPool_obj.IsConnected) return tagout;
            #endregion T_TRACE...

            if (this.SharedPool_obj.Current_BIS_V_Head < 0) return tagout;

            #region T_TRACE...
            DisplayCommandStatus(ENum_CommandStatus.ONWORK, "UHF Check Synchron");
            #endregion T_TRACE...

            T_REQ_UHF_CheckSynchron reqOut =
                new T_REQ_UHF_CheckSynchron(
                                            this.SharedPool_obj.Current_BIS_V_Head,
                                            isepc,
                                            maxnumoftags,
                                            Config_obj
                                        );

            T_RESP_UHF_CheckSynchron respIn = new T_RESP_UHF_CheckSynchron();

            #region T_TRACE...
            T_TraceClient.TraceMessDateTime.Invoke(
                                                TraceEventType.Verbose,
                                                "BIS_V_TCPIP_DLL.T_Controller", nameof(UHF_CheckSynchron),
                                                reqOut.ToString()
                                            );
            #endregion T_TRACE...

            // Single exchange with null previous response and no ProtocolDone loop.
            respIn = (T_RESP_UHF_CheckSynchron)SendAndUnwrapResponse(reqOut, null);

            #region T_TRACE...
            DisplayCommandStatus(ENum_CommandStatus.DONE);
            #endregion T_TRACE...

            #region T_TRACE...
            T_TraceClient.TraceMessDateTime.Invoke(
                                                TraceEventType.Verbose,
                                                "BIS_V_TCPIP_DLL.T_Controller", nameof(UHF_CheckSynchron),
                                                respIn.ToString()
                                            );
            #endregion T_TRACE...

            tagout = new T_TagList(
                                    respIn.Tags,
                                    respIn.NumberOfTags,
                                    respIn.IDLength,
                                    respIn.IDType
                                );

            #region T_TRACE...
            T_TraceClient.TraceMessDateTime.Invoke(
                                                TraceEventType.Stop,
                                                "BIS_V_TCPIP_DLL.T_Controller", nameof(UHF_CheckSynchron)
                                            );
            #endregion T_TRACE...

            return tagout;
        }
        #endregion UHF_CheckSynchron...

        #region UHF_ReadSelection...
        /// <summary>
        /// Single-exchange read of length bytes at address of data_type from the tag matched by
        /// id_type and id_bytes. It returns the response's Data, or null when not connected or when
        /// headnum is negative.
        /// </summary>
        public byte[] UHF_ReadSelection(
                                        int headnum,
                                        ENum_DataTypes id_type,
                                        byte[] id_bytes,
                                        ENum_DataTypes data_type,
                                        uint address,
                                        uint length
                                    )
        {
            #region T_TRACE...
            T_TraceClient.TraceMessDateTime.Invoke(
                                                TraceEventType.Start,
                                                "BIS_V_TCPIP_DLL.T_Controller", nameof(UHF_ReadSelection)
                                            );
            #endregion T_TRACE...

            byte[] barout = null;

            #region T_TRACE...
            if (!this.SharedPool_obj.IsConnected) return barout;
            #endregion T_TRACE...

            if (headnum < 0) return barout;

            #region T_TRACE...
            DisplayCommandStatus(ENum_CommandStatus.ONWORK, "Read UHF Data");
            #endregion T_TRACE...

            T_REQ_UHF_ReadSelection reqOut =
                        new T_REQ_UHF_ReadSelection(headnum, Config_obj)
                        {
                            ID_Type = id_type,
                            ID_Bytes = id_bytes,
                            Data_Type = data_type,
                            Data_Address = address,
                            Data_Length = length
                        };

            T_RESP_UHF_ReadSelection respIn = null;

            reqOut.InitClass();

            #region T_TRACE...
            T_TraceClient.TraceMessDateTime.Invoke(
                                                TraceEventType.Verbose,
                                                "BIS_V_TCPIP_DLL.T_Controller", nameof(UHF_ReadSelection),
                                                reqOut.ToString()
                                            );
            #endregion T_TRACE...

            SharedPool_obj.DoSkipCommandCycles = false;

            // One send only; the reply must be a T_RESP_UHF_ReadSelection.
            respIn = (T_RESP_UHF_ReadSelection)SendAndUnwrapResponse(reqOut, null);

            SharedPool_obj.DoSkipCommandCycles = false;

            #region T_TRACE...
            DisplayCommandStatus(ENum_CommandStatus.DONE);
            #endregion T_TRACE...

            #region T_TRACE...
            T_TraceClient.TraceMessDateTime.Invoke(
                                                TraceEventType.Verbose,
                                                "BIS_V_TCPIP_DLL.T_Controller", nameof(UHF_ReadSelection),
                                                respIn.ToString()
                                            );
            #endregion T_TRACE...

            barout = respIn.Data;

            #region T_TRACE...
            T_TraceClient.TraceMessDateTime.Invoke(
                                                TraceEventType.Stop,
                                                "BIS_V_TCPIP_DLL.T_Controller", nameof(UHF_ReadSelection)
                                            );
            #endregion T_TRACE...

            return barout;
        }
        #endregion UHF_ReadSelection...

        #region UHF_WriteSelection...
        /// <summary>
        /// Writes data_bytes to the tag matched by id_type and id_bytes in a single exchange that
        /// expects an ACK. Both arrays are ref parameters, but this method only reads them.
        /// </summary>
        public void UHF_WriteSelection(
                                        int headnum,
                                        ENum_DataTypes id_type,
                                        ref byte[] id_bytes,
                                        ENum_DataTypes data_type,
                                        uint address,
                                        uint length,
                                        ref byte[] data_bytes
                                    )
        {
            #region T_TRACE...
            T_TraceClient.TraceMessDateTime.Invoke(
                                                TraceEventType.Start,
                                                "BIS_V_TCPIP_DLL.T_Controller", nameof(UHF_WriteSelection)
                                            );
            #endregion T_TRACE...

            #region T_TRACE...
            if (!this.SharedPool_obj.IsConnected) return;
            #endregion T_TRACE...

            if (headnum < 0) return;

            #region T_TRACE...
            DisplayCommandStatus(ENum_CommandStatus.ONWORK, "Write User Data with Selection");
            #endregion T_TRACE...

            T_REQ_UHF_WriteSelection reqOut =
                        new T_REQ_UHF_WriteSelection(headnum, Config_obj)
                        {
                            ID_Type = id_type,
                            ID_Bytes = id_bytes,
                            Data_Type = data_type,
                            Data_Address = address,
                            Data_Length = length,
                            DATA_Bytes = data_bytes
                        };

            T_RESP_ACK respIn = null;

            reqOut.InitClass();

            #region T_TRACE...
            T_TraceClient.TraceMessDateTime.Invoke(
                                                TraceEventType.Verbose,
                                                "BIS_V_TCPIP_DLL.T_Controller", nameof(UHF_WriteSelection),
                                                reqOut.ToString()
                                            );
            #endregion T_TRACE...

            SharedPool_obj.DoSkipCommandCycles = false;

            // Single send with no loop, as in UHF_ReadSelection.
            respIn = (T_RESP_ACK)SendAndUnwrapResponse(reqOut, null);

            SharedPool_obj.DoSkipCommandCycles = false;

            #region T_TRACE...
            DisplayCommandStatus(ENum_CommandStatus.DONE);
            #endregion T_TRACE...

            #region T_TRACE...
            T_TraceClient.TraceMessDateTime.Invoke(
                                                TraceEventType.Verbose,
                                                "BIS_V_TCPIP_DLL.T_Controller", nameof(UHF_WriteSelection),
                                                respIn.ToString()
                                            );
            #endregion T_TRACE...

            #region T_TRACE...
            T_TraceClient.TraceMessDateTime.Invoke(
                                                TraceEventType.Stop,
                                                "BIS_V_TCPIP_DLL.T_Controller", nameof(UHF_WriteSelection)
                                            );
            #endregion T_TRACE...
        }
        #endregion UHF_WriteSelection...

        #region UHF_Get_UserName...
        /// <summary>
        /// Reads parameter 4103 of headnum and decodes its bytes as ASCII. It returns an empty
        /// string when nothing comes back, including when ReadParameter skipped sending because of
        /// the connection or head checks.
        /// </summary>
        public String UHF_Get_UserName(int headnum)
        {
            String strout = "";

            #region T_TRACE...
            T_TraceClient.TraceMessDateTime.Invoke(
                                                TraceEventType.Start,
                                                "BIS_V_TCPIP_DLL.T_Controller", nameof(UHF_Get_UserName)
                                            );
            #endregion T_TRACE...

            // ReadParameter returns null when it sends nothing; the check below turns that into an
            // empty name.
            byte[] tmp_ba = ReadParameter(headnum, 4103u);

            if (tmp_ba != null && tmp_ba.Length != 0)
            {
                // ASCII decoding maps every byte above 0x7F to '?', so non-ASCII names do not come
                // back intact.
                strout = Encoding.ASCII.GetString(tmp_ba, 0, tmp_ba.Length);
            }

            #region T_TRACE...
            if (String.IsNullOrEmpty(strout))
            {
                T_TraceClient.TraceMessDateTime.Invoke(
                                                    TraceEventType.Information,
                                                    "BIS_V_TCPIP_DLL.T_Controller", nameof(UHF_Get_UserName),
                                                    "EMPTY!"
                                                );
            }
            else
            {
                T_TraceClient.TraceMessDateTime.Invoke(
                                                    TraceEventType.Information,
                                                    "BIS_V_TCPIP_DLL.T_Controller", nameof(UHF_Get_UserName),
                                                    strout
                                                );
            }
            #endregion T_TRACE...

            #region T_TRACE...
            T_TraceClient.TraceMessDateTime.Invoke(
                                                TraceEventType.Stop,
                                                "BIS_V_TCPIP_DLL.T_Controller", nameof(UHF_Get_UserName)
                                            );
            #endregion T_TRACE...

            return strout;
        }
        #endregion UHF_Get_UserName...

        #region UHF_Login...
        /// <summary>
        /// Writes a name and password payload to parameter 4103 and reports success when the name
        /// read back equals uname_str exactly as given.
        /// </summary>
        public bool UHF_Login(int headnum, String uname_str, String pw_str)
        {
            bool retval = false;

            #region T_TRACE...
            T_TraceClient.TraceMessDateTime.Invoke(
                                                TraceEventType.Start,
                                                "BIS_V_TCPIP_DLL.T_Controller", nameof(UHF_Login)
                                            );
            #endregion T_TRACE...

            int uname_length = 0;
            int pw_length = 0;

            // The untouched name is kept for the final comparison, because a space is appended
            // below.
            String orig_uname_str = uname_str;

            // A space is appended only to a non-empty name; its byte is overwritten with 0x01
            // below.
            if (!String.IsNullOrEmpty(uname_str)) uname_str += " ";

            if (!String.IsNullOrEmpty(uname_str)) uname_length = uname_str.Length;
            if (!String.IsNullOrEmpty(pw_str)) pw_length = pw_str.Length;

            // Example: name "abc" and password "xyz" give lengths 4 and 3, so 7 bytes in total.
            int login_length = uname_length + pw_length;
            // The payload is capped at 63 bytes, and the copies below are cut to fit.
            if (login_length > 63) { login_length = 63; uname_length = Math.Min(uname_length, 63); pw_length = login_length - uname_length; }

            // The payload holds the name, a 0x01 byte and the password, for example
            // 'a','b','c',0x01,'x','y','z'. When the total exceeds 63, the name keeps its length
            // and the password is cut: a 61-byte name plus a 10-byte password leaves 2 password
            // bytes.
            byte[] login_ba = new byte[login_length];

            if (uname_length > 0)
            {
                // Only uname_length bytes are copied, so a name cut to 63 loses its tail and the
                // space.
                System.Buffer.BlockCopy(Encoding.ASCII.GetBytes(uname_str), 0, login_ba, 0, uname_length);
                // The last name byte becomes 0x01; for "abc " that is index 3, the space.
                login_ba[uname_length - 1] = 0x01;
            }

            if (pw_length > 0)
            {
                // The password starts right after the name. With an empty name it starts at 0 and
                // no 0x01 byte is written.
                System.Buffer.BlockCopy(Encoding.ASCII.GetBytes(pw_str), 0, login_ba, uname_length, pw_length);
            }

            // The write and the read-back below both go to headnum, so the comparison means something.
            WriteParameter(headnum, 4103u, ref login_ba);

            // The read-back goes through ReadParameter, so it returns an empty string when not
            // connected or when headnum is negative.
            String curr_uname_str = UHF_Get_UserName(headnum);

            // A null uname_str never matches, because UHF_Get_UserName never returns null. Any
            // extra bytes in the read-back also make the comparison false.
            if (orig_uname_str == curr_uname_str) retval = true;
            else retval = false;

            #region T_TRACE...
            T_TraceClient.TraceMessDateTime.Invoke(
                                                TraceEventType.Stop,
                                                "BIS_V_TCPIP_DLL.T_Controller", nameof(UHF_Login)
                                            );
            #endregion T_TRACE...

            return retval;
        }
        #endregion UHF_Login...

        #region UHF_Logout...
        /// <summary>
        /// Logs in again with the default user name and password. It returns true when the name
        /// read back equals DEFAULT_USER_NAME_STR.
        /// </summary>
        public bool UHF_Logout(int headnum)
        {
            bool retval = false;

            #region T_TRACE...
            T_TraceClient.TraceMessDateTime.Invoke(
                                                TraceEventType.Start,
                                                "BIS_V_TCPIP_DLL.T_Controller", nameof(UHF_Logout)
                                            );
            #endregion T_TRACE...

            retval = UHF_Login(headnum, DEFAULT_USER_NAME_STR, DEFAULT_USER_PASSWORD_STR);

            #region T_TRACE...
            T_TraceClient.TraceMessDateTime.Invoke(
                                                TraceEventType.Stop,
                                                "BIS_V_TCPIP_DLL.T_Controller", nameof(UHF_Logout)
                                            );
            #endregion T_TRACE...

            return retval;
        }
        #endregion UHF_Logout...
        #endregion UHF...
        #endregion Methods...
        #endregion Public...

        #region Methods...

        #region PRIVATE...

        #region Events...

        #region OnRespReceived_Command...
        /// <summary>
        /// Command-channel completion handler, subscribed by both public constructors. It is the
        /// only code here that fills Resp_Command_obj for SendAndUnwrapResponse.
        /// </summary>
        private void OnRespReceived_Command(object sender, EArg_SendCompleted e_obj)
        {
            #region T_TRACE...
            T_TraceClient.TraceMessDateTime.Invoke(
                                                TraceEventType.Start,
                                                "BIS_V_TCPIP_DLL.T_Controller", nameof(OnRespReceived_Command)
                                            );
            #endregion T_TRACE...

            // The argument is cloned and stored before the event is set, so the woken waiter reads
            // the finished reply. The slot holds only the latest completion.
            SharedPool_obj.Resp_Command_obj = (EArg_SendCompleted)e_obj.Clone();

            #region T_TRACE...
            T_TraceClient.TraceMessDateTime.Invoke(
                                                TraceEventType.Verbose,
                                                "BIS_V_TCPIP_DLL.T_Controller", nameof(OnRespReceived_Command),
                                                "RespReceived_Command_mre.Set()"
                                            );
            #endregion T_TRACE...

            // Setting the event releases SendAndUnwrapResponse or a universal wait on the command
            // channel.
            RespReceived_Command_mre.Set();

            #region T_TRACE...
            T_TraceClient.TraceMessDateTime.Invoke(
                                                TraceEventType.Stop,
                                                "BIS_V_TCPIP_DLL.T_Controller", nameof(OnRespReceived_Command)
                                            );
            #endregion T_TRACE...
        }
        #endregion OnRespReceived_Command...


        #region OnRespReceived_Data...
        /// <summary>
        /// Data-channel completion handler, attached only when the TCP constructor was asked for a
        /// separate data channel.
        /// </summary>
        private void OnRespReceived_Data(object sender, EArg_SendCompleted e_obj)
        {
            #region T_TRACE...
            T_TraceClient.TraceMessDateTime.Invoke(
                                                TraceEventType.Start,
                                                "BIS_V_TCPIP_DLL.T_Controller", nameof(OnRespReceived_Data)
                                            );
            #endregion T_TRACE...

            // Same store-then-signal order as the command handler, so Univ_Process_FirstResponse
            // finds Resp_Data_obj filled after the wait.
            SharedPool_obj.Resp_Data_obj = (EArg_SendCompleted)e_obj.Clone();

            #region T_TRACE...
            T_TraceClient.TraceMessDateTime.Invoke(
                                                TraceEventType.Verbose,
                                                "BIS_V_TCPIP_DLL.T_Controller", nameof(OnRespReceived_Data),
                                                "RespReceived_Data_mre.Set()"
                                            );
            #endregion T_TRACE...

            // Releases the data wait in Univ_Waiting_ForFirstResponse.
            RespReceived_Data_mre.Set();

            #region T_TRACE...
            T_TraceClient.TraceMessDateTime.Invoke(
                                                TraceEventType.Stop,
                                                "BIS_V_TCPIP_DLL.T_Controller", nameof(OnRespReceived_Data)
                                            );
            #endregion T_TRACE...
        }
        #endregion OnRespReceived_Data...


        #region OnConnectionChanged...
        /// <summary>
        /// Re-raises the transport's connection state as a new EArg_ConnectionState with a null
        /// sender. A null argument or an unassigned Connection_Event is ignored.
        /// </summary>
        private void OnConnectionChanged(object sender, EArg_ConnectionState earg)
        {
            #region T_TRACE...
            T_TraceClient.TraceMessDateTime.Invoke(
                                                TraceEventType.Start,
                                                "BIS_V_TCPIP_DLL.T_Controller", nameof(OnConnectionChanged)
                                            );
            #endregion T_TRACE...

            if (earg != null && Connection_Event != null)
            {
                // Only Current_Connection is copied from the transport's argument into the new
                // one.
                Connection_Event(null, new EArg_ConnectionState(earg.Current_Connection));
            }

            #region T_TRACE...
            T_TraceClient.TraceMessDateTime.Invoke(
                                                TraceEventType.Stop,
                                                "BIS_V_TCPIP_DLL.T_Controller", nameof(OnConnectionChanged)
                                            );
            #endregion T_TRACE...
        }
        #endregion OnConnectionChanged...
        #endregion Events...

        #region Call-backs...

            #region DisplayByteArray...
            /// <summary>
            /// Raises CommandBytes_event with a null sender when anyone listens.
            /// </summary>
            internal void DisplayCommandByteArray(byte[] data)
            {
                if (CommandBytes_event != null)
                {
                    CommandBytes_event(null, new EArg_CommandBytes(data));
                }
            }
            #endregion DisplayByteArray...

            #region DisplayReceivedByteArray...
            /// <summary>
            /// Reports received bytes. Every chunk goes to ReceivedBytes_event. Only when no
            /// command is running are the bytes also passed through the terminator check and raised
            /// on ReceivedASYNCBytes_event, tagged with sock_index and that socket's head type.
            /// </summary>
            internal void DisplayReceivedByteArray(
                                                Exception error,
                                                bool cancelled,
                                                object userState,
                                                byte[] data,
                                                int sock_index = 1
                                            )
            {
                // The command flag is read once on entry, so a command that starts during this
                // call does not change how this chunk is classified.
                bool isCommandExecution = SharedPool_obj.IsCommandExecution;
                try
                {
                    if (ReceivedBytes_event != null)
                    {
                        ReceivedBytes_event(
                                            null,
                                            new EArg_BytesReceived(error, false, null, data)
                                        );
                    }

                    if (ReceivedASYNCBytes_event != null)
                    {
                        if (isCommandExecution == false)
                        {
                            // A new terminator handler is built per chunk from the current
                            // configuration, so the terminator type set by Open applies to later
                            // chunks.
                            T_MessageTerminatorHandler msg_term_obj = new T_MessageTerminatorHandler(this.Config_obj);
                            byte[] async_data = msg_term_obj.TerminationCheck(data);

                            // its supposed communication via TCP IP protocol..
                            if (async_data.Length == 1 && async_data[0] == T_SharedPoolDLL.NAK) return;

                            // sock_index is 1-based: the default 1 reads Head_Type[0]. A value of
                            // 0 would index -1, throw and be logged by the catch below.
                            ENum_Head_CLMU_Type current_Head_Type = SharedPool_obj.Head_Type[sock_index - 1];
                            T_AsyncMess_Info progress_info = new T_AsyncMess_Info(sock_index, current_Head_Type);

                            ReceivedASYNCBytes_event(
                                                    null,
                                                    new EArg_BytesReceived(
                                                                    error,
                                                                    false,
                                                                    progress_info,
                                                                    async_data
                                                                )
                                                );
                        }
                        
                    }
                }
                catch (Exception ex)
                {
                    #region T_TRACE...
                    // Any exception, including one thrown by a listener, is logged as a warning
                    // and not passed back to the caller.
                    T_TraceClient.TraceMessDateTime.Invoke(
                                                            TraceEventType.Warning,
                                                            "BIS_V_TCPIP_DLL.T_Controller", nameof(DisplayReceivedByteArray),
                                                            ex.Message
                                                        );
                    #endregion T_TRACE...
                }
                
            }
            #endregion DisplayReceivedByteArray...

            #region DisplaySent_SYNC_IOLink_ByteArray...
            internal void DisplaySent_SYNC_IOLink_ByteArray(byte[] data)
            {
                // Raises IOLink_SYNC_DataOUT_Event with a null sender when anyone listens.
                if (IOLink_SYNC_DataOUT_Event != null)
                {
                    IOLink_SYNC_DataOUT_Event(null, new EArg_IOLinkData(data));
                }
            }
            #endregion DisplaySent_SYNC_IOLink_ByteArray...

            #region DisplayRec_SYNC_IOLink_ByteArray...
            internal void DisplayRec_SYNC_IOLink_ByteArray(byte[] data)
            {
                // Raises IOLink_SYNC_DataIN_Event with a null sender when anyone listens.
                if (IOLink_SYNC_DataIN_Event != null)
                {
                    IOLink_SYNC_DataIN_Event(null, new EArg_IOLinkData(data));
                }
            }
            #endregion DisplayRec_SYNC_IOLink_ByteArray...

            #region DisplayCommandStatus...
            /// <summary>
            /// Central status setter. It stores the status in the pool, raises CommandStatus_event
            /// with this controller as sender and keeps IsCommandExecution in step, which
            /// DisplayReceivedByteArray uses to tell command replies from unsolicited data. ONWORK
            /// sets the flag, DONE and FAILED clear it, and READY clears it only when a message is
            /// given.
            /// </summary>
            private void DisplayCommandStatus(
                        ENum_CommandStatus curr_status,
                        String mess = null
                        )
            {
                SharedPool_obj.CommandStatus = curr_status;

                if (CommandStatus_event != null)
                {
                    CommandStatus_event(
                                    this,
                                    new EArg_CommandStatus(curr_status)
                                );
                }

                // With a message, start and finish lines bracket the transaction in the trace.
                // Without one, as in the per-phase call from SendAndUnwrapResponse, ONWORK only
                // sets the flag.
                if (mess != null)
                {
                    if (curr_status == ENum_CommandStatus.ONWORK)
                    {
                        #region T_TRACE...
                        T_TraceClient.TraceMessDateTime.Invoke(
                                                            TraceEventType.Information,
                                                            "BIS_V_TCPIP_DLL.T_Controller",
                                                            nameof(DisplayCommandStatus),
                                                            "|----------------------------->|" +
                                                            "Start " + mess + " transaction......"
                                                        );
                        #endregion T_TRACE...

                        // Set even for nested ONWORK calls, which only re-assert the flag; the
                        // next DONE or FAILED clears it.
                        SharedPool_obj.IsCommandExecution = true;
                    }
                    else if (curr_status == ENum_CommandStatus.DONE)
                    {
                        #region T_TRACE...
                        T_TraceClient.TraceMessDateTime.Invoke(
                                                            TraceEventType.Information,
                                                            "BIS_V_TCPIP_DLL.T_Controller",
                                                            nameof(DisplayCommandStatus),
                                                            "Transaction - Done! - " + mess + "|<-----------------------------"
                                                        );
                        #endregion T_TRACE...

                        SharedPool_obj.IsCommandExecution = false;
                    }
                    else if (curr_status == ENum_CommandStatus.FAILED)
                    {
                        #region T_TRACE...
                        T_TraceClient.TraceMessDateTime.Invoke(
                                                            TraceEventType.Warning,
                                                            "BIS_V_TCPIP_DLL.T_Controller",
                                                            nameof(DisplayCommandStatus),
                                                            " Failed: " + mess + " !|<----------------------------"
                                                        );
                        #endregion T_TRACE...

                        SharedPool_obj.IsCommandExecution = false;
                    }
                    else if (curr_status == ENum_CommandStatus.READY)
                    {
                        #region T_TRACE...
                        T_TraceClient.TraceMessDateTime.Invoke(
                                                            TraceEventType.Information,
                                                            "BIS_V_TCPIP_DLL.T_Controller",
                                                            nameof(DisplayCommandStatus),
                                                            "| Ready to work!"
                                                        );
                        #endregion T_TRACE...

                        // READY with a message clears the flag; Open's READY call passes no
                        // message, so its call leaves the flag as it was.
                        SharedPool_obj.IsCommandExecution = false;
                    }
                }
                else
                {
                    if (curr_status == ENum_CommandStatus.ONWORK)
                    {
                        // No READY branch exists here, so a message-less READY only updates the
                        // stored status and raises the event.
                        SharedPool_obj.IsCommandExecution = true;
                    }
                    else if (curr_status == ENum_CommandStatus.DONE)
                    {
                        #region T_TRACE...
                        T_TraceClient.TraceMessDateTime.Invoke(
                                                            TraceEventType.Information,
                                                            "BIS_V_TCPIP_DLL.T_Controller",
                                                            nameof(DisplayCommandStatus),
                                                            "Transaction - Done!|<-----------------------------"
                                                        );
                        #endregion T_TRACE...

                        SharedPool_obj.IsCommandExecution = false;
                    }
                    else if (curr_status == ENum_CommandStatus.FAILED)
                    {
                        SharedPool_obj.IsCommandExecution = false;
                    }
                }
            }
            #endregion DisplayCommandStatus...
        #endregion Call-backs...

        #region Download/Write helpers...
        #region SendAndUnwrapResponse...
        /// <summary>
        /// Single exchange used by almost every command. Under a lock it resets the command event,
        /// records the request name and phase in the pool, sends on the threaded path and waits for
        /// OnRespReceived_Command. It returns the stored response, or throws the stored error, a
        /// TimeoutException, or whatever the cast or send throws. Any failure also raises both skip
        /// flags.
        /// </summary>
        private object SendAndUnwrapResponse(
                                            IF_Request request_obj,
                                            IF_Response response_obj
                                        )
        {
            #region T_TRACE...
            T_TraceClient.TraceMessDateTime.Invoke(
                                                TraceEventType.Start,
                                                "BIS_V_TCPIP_DLL.T_Controller", nameof(SendAndUnwrapResponse)
                                            );
            #endregion T_TRACE...

            // Marks this as a single-command exchange; SendAndUnwrapResponse_Universal sets the
            // flag true for its own exchanges.
            SharedPool_obj.IsMultiTagCommand = false;

            try
            {
                lock (SendAndUnwrapResponse_Lock)
                {
                    // Reset inside the lock and before sending, so a signal left by a previous
                    // command or by Close cannot satisfy this wait.
                    RespReceived_Command_mre.Reset();
                    // The request must derive from TA_ElnovexRequest, or this cast throws. The
                    // catch block then raises both skip flags.
                    TA_ElnovexRequest exec_obj = (TA_ElnovexRequest)request_obj;
                    SharedPool_obj.CurrentRequestTypeName = exec_obj.Name;

                    // The request's current phase index is copied into the pool before sending.
                    SharedPool_obj.CommandingPhase = exec_obj.PhaseIndex;

                    // A PhaseCount above 1 adds the phase number to the trace line.
                    if (exec_obj.PhaseCount > 1)
                    {
                        #region T_TRACE...
                        T_TraceClient.TraceMessDateTime.Invoke(
                                                            TraceEventType.Information,
                                                            "BIS_V_TCPIP_DLL.T_Controller", nameof(SendAndUnwrapResponse),
                                                            "     - " + SharedPool_obj.CurrentRequestTypeName.ToString() + " phase: " + 
                                                                exec_obj.PhaseIndex.ToString()
                                                        );
                        #endregion T_TRACE...
                    }
                    else
                    {
                        #region T_TRACE...
                        T_TraceClient.TraceMessDateTime.Invoke(
                                                            TraceEventType.Information,
                                                            "BIS_V_TCPIP_DLL.T_Controller", nameof(SendAndUnwrapResponse),
                                                            SharedPool_obj.CurrentRequestTypeName.ToString()
                                                        );
                        #endregion T_TRACE...
                    }

                    #region T_TRACE...
                    // ONWORK without a message sets IsCommandExecution, so replies during the
                    // exchange are not raised as unsolicited data.
                    DisplayCommandStatus(ENum_CommandStatus.ONWORK);
                    #endregion T_TRACE...

                    // The request and the previous response go to the controller together, so a
                    // multi-phase read continues from the earlier reply.
                    CommController_obj.Send_Threaded(
                                                    request_obj,
                                                    response_obj
                                                );


                    // Bulk reads and writes get 100000 ms per phase, everything else 16000 ms.
                    // T_Constants.CommandTimeout is shared static state that the universal path
                    // also sets.
                    if (exec_obj.Name == ENum_IMPL_FUNCTIONS.ReadUserDataBulk ||
                        exec_obj.Name == ENum_IMPL_FUNCTIONS.ReadUserDataBulkExt ||
                        exec_obj.Name == ENum_IMPL_FUNCTIONS.WriteUserDataBulk ||
                        exec_obj.Name == ENum_IMPL_FUNCTIONS.WriteUserDataBulkExt
                        )
                    {
                        T_Constants.CommandTimeout = 100000;
                    }
                    else
                    {
                        T_Constants.CommandTimeout = 16000;
                    }

                    // WaitOne takes the timeout in milliseconds and returns false on expiry, which
                    // becomes a TimeoutException below.
                    if (RespReceived_Command_mre.WaitOne(T_Constants.CommandTimeout))
                    {
                        // An error stored with the completion is thrown here instead of returning
                        // a response.
                        if (SharedPool_obj.Resp_Command_obj.Error == null) return SharedPool_obj.Resp_Command_obj.Response;
                        else throw SharedPool_obj.Resp_Command_obj.Error;
                    }
                    else
                    {
                        throw new TimeoutException();
                    }
                }
            }
            catch (Exception ex)
            {
                // On any failure the event is left set and both skip flags are raised, so the
                // caller's loop and any wrapped IO-Link loop stop instead of sending the next
                // phase.
                RespReceived_Command_mre.Set();

                this.SharedPool_obj.DoSkipCommandCycles = true;
                this.SharedPool_obj.DoSkipWrapCycles = true;

                throw ex;
            }
            finally
            {
                // Cleared on every exit, success or failure, so the pool names no request between
                // exchanges.
                SharedPool_obj.CurrentRequestTypeName = ENum_IMPL_FUNCTIONS._Nothing;

                #region T_TRACE...
                T_TraceClient.TraceMessDateTime.Invoke(
                                                    TraceEventType.Stop,
                                                    "BIS_V_TCPIP_DLL.T_Controller", nameof(SendAndUnwrapResponse)
                                                );
                #endregion T_TRACE...
            }
        }
        #endregion SendAndUnwrapResponse...

        #region SendAndUnwrapResponse_Universal...
            #region Univ_Send_FirstPacket...
        /// <summary>
        /// First step of a universal exchange: copies the request's phase into the pool, resets the
        /// command event and sends with no previous response.
        /// </summary>
        private void Univ_Send_FirstPacket(TA_ElnovexRequest request_obj)
        {
            #region T_TRACE...
            T_TraceClient.TraceMessDateTime.Invoke(
                                                TraceEventType.Start,
                                                "BIS_V_TCPIP_DLL.T_Controller", nameof(Univ_Send_FirstPacket)
                                            );
            #endregion T_TRACE...

            SharedPool_obj.CommandingPhase = request_obj.PhaseIndex;

            // The reset comes after the caller cleared the response slots, so only a reply to this
            // packet can release Univ_Waiting_ForFirstResponse.
            RespReceived_Command_mre.Reset();

            CommController_obj.Send_Threaded(
                                            request_obj,
                                            null
                                        );

            #region T_TRACE...
            T_TraceClient.TraceMessDateTime.Invoke(
                                                TraceEventType.Stop,
                                                "BIS_V_TCPIP_DLL.T_Controller", nameof(Univ_Send_FirstPacket)
                                            );
            #endregion T_TRACE...
        }
            #endregion Univ_Send_FirstPacket...

            #region Univ_Waiting_ForFirstResponse...
        /// <summary>
        /// Waits in a way chosen by request kind, acknowledgement type and channel layout. Each
        /// wait throws TimeoutException after 100000 ms.
        /// </summary>
        private void Univ_Waiting_ForFirstResponse(TA_ElnovexRequest request_obj)
        {
            #region T_TRACE...
            T_TraceClient.TraceMessDateTime.Invoke(
                                                TraceEventType.Start,
                                                "BIS_V_TCPIP_DLL.T_Controller", nameof(Univ_Waiting_ForFirstResponse)
                                            );
            #endregion T_TRACE...

            bool isSepDataChannel = SharedPool_obj.IsSepDataChannel;

            int cyc_step = 0;
            ENum_IMPL_FUNCTIONS tmp_processname_en = request_obj.Name;
            ENum_UnivAcks type_en = request_obj.AckType;

            // Overwrites the shared static timeout. The second-response wait also uses this value.
            T_Constants.CommandTimeout = 100000;

            // For reads and lists with a separate data channel, the command ACK is awaited unless
            // the type is NO, then the data-channel reply. On a single channel one command reply
            // carries everything.
            if (tmp_processname_en != ENum_IMPL_FUNCTIONS.UnivTagWrite)
            {
                if (isSepDataChannel)
                {
                    if (type_en != ENum_UnivAcks.NO)
                    {
                        if (!RespReceived_Command_mre.WaitOne(T_Constants.CommandTimeout)) throw new TimeoutException();
                    }

                    if (!RespReceived_Data_mre.WaitOne(T_Constants.CommandTimeout)) throw new TimeoutException();
                }
                else
                {
                    if (!RespReceived_Command_mre.WaitOne(T_Constants.CommandTimeout)) throw new TimeoutException();
                }
            }
            else
            {
                // UnivTagWrite without acknowledgement gets no reply to wait on, so it polls every
                // CYC_STEP_DELAY ms until the request's PhaseIndex reaches 2 or an abort is
                // flagged.
                if (type_en == ENum_UnivAcks.NO)
                {
                    while(!SharedPool_obj.DoSkipCommandCycles && request_obj.PhaseIndex < 2)
                    {
                        System.Threading.Thread.Sleep(CYC_STEP_DELAY);

                        // The check runs after each sleep: cyc_step times 10 ms must exceed
                        // 100000, so the throw comes after about 10000 steps.
                        if ((cyc_step * CYC_STEP_DELAY) > T_Constants.CommandTimeout) throw new TimeoutException();

                        ++cyc_step;
                    }
                }
                else
                {
                    // A write with acknowledgement waits on the command event, even with a
                    // separate data channel.
                    if (!RespReceived_Command_mre.WaitOne(T_Constants.CommandTimeout)) throw new TimeoutException();
                }
            }

            #region T_TRACE...
            T_TraceClient.TraceMessDateTime.Invoke(
                                                TraceEventType.Stop,
                                                "BIS_V_TCPIP_DLL.T_Controller", nameof(Univ_Waiting_ForFirstResponse)
                                            );
            #endregion T_TRACE...
        }
            #endregion Univ_Waiting_ForFirstResponse...

            #region Univ_Process_FirstResponse...
        /// <summary>
        /// Turns the first reply into text. On a single channel the reply bytes are split by
        /// Get_Resp, Get_Data and Get_EOT; with a separate channel the stored objects are used
        /// directly. It returns the data bytes as ASCII, or an empty string when no data part
        /// exists, as for UnivTagWrite.
        /// </summary>
        private String Univ_Process_FirstResponse(
                                        TA_ElnovexRequest request_obj,
                                        T_RESP_ACK resp_command_obj,
                                        EArg_BytesReceived resp_data_obj
                                    )
        {
            #region T_TRACE...
            T_TraceClient.TraceMessDateTime.Invoke(
                                                TraceEventType.Start,
                                                "BIS_V_TCPIP_DLL.T_Controller", nameof(Univ_Process_FirstResponse)
                                            );
            #endregion T_TRACE...

            String strout = "";

            bool isSepDataChannel = SharedPool_obj.IsSepDataChannel;

            ENum_IMPL_FUNCTIONS tmp_processname_en = request_obj.Name;
            ENum_UnivAcks type_en = request_obj.AckType;

            byte[] tmp_ba = null;

            // A write's first reply carries at most an acknowledgement, so no data string results.
            if (tmp_processname_en == ENum_IMPL_FUNCTIONS.UnivTagWrite)
            {
                if (type_en != ENum_UnivAcks.NO)
                {
                    if (isSepDataChannel)
                    {
                        // With a separate channel the stored response is already a T_RESP_ACK; on
                        // one channel it is raw bytes to parse.
                        resp_command_obj = (T_RESP_ACK)SharedPool_obj.Resp_Command_obj.Response;
                    }
                    else
                    {
                        // The raw frame is parsed for its leading two-byte acknowledgement only.
                        tmp_ba = ((EArg_BytesReceived)SharedPool_obj.Resp_Command_obj.Response).Data;
                        Get_Resp(request_obj.AckType, tmp_ba, ref resp_command_obj);
                    }
                }
                else
                {
                    #region T_TRACE...
                    T_TraceClient.TraceMessDateTime.Invoke(
                                                        TraceEventType.Information,
                                                        "BIS_V_TCPIP_DLL.T_Controller", nameof(SendAndUnwrapResponse_Universal),
                                                        "Not any Response!"
                                                    );
                    #endregion T_TRACE...
                }
            }
            else
            {
                if (isSepDataChannel)
                {
                    if (type_en != ENum_UnivAcks.NO)
                    {
                        resp_command_obj = (T_RESP_ACK)SharedPool_obj.Resp_Command_obj.Response;
                    }

                    // The data slot is read even when the type is NO, which is why the first wait
                    // always includes the data event on this path.
                    resp_data_obj = (EArg_BytesReceived)SharedPool_obj.Resp_Data_obj.Response;

                    #region T_TRACE...
                    T_TraceClient.TraceMessDateTime.Invoke(
                                                        TraceEventType.Information,
                                                        "BIS_V_TCPIP_DLL.T_Controller", nameof(Univ_Process_FirstResponse),
                                                        "Response arrived on the separated data channel!"
                                                    );
                    #endregion T_TRACE...
                }
                else
                {
                    // On a single channel one byte frame holds the acknowledgement, the data and
                    // the tail, split by the three helpers below.
                    tmp_ba = ((EArg_BytesReceived)SharedPool_obj.Resp_Command_obj.Response).Data;

                    Get_Resp(
                            request_obj.AckType,
                            tmp_ba,
                            ref resp_command_obj
                        );
                    Get_Data(
                            request_obj.Name,
                            request_obj.AckType,
                            tmp_ba,
                            ref resp_data_obj
                        );

                    // Get_EOT only acts for FULL acknowledgement on UnivTagListGet, and it throws
                    // if the end marker is missing.
                    Get_EOT(
                            request_obj.AckType,
                            request_obj.GetConfig(),
                            tmp_ba
                        );
                }
            }

            

            // Parameters are local copies, so resp_data_obj here is whatever this method assigned,
            // and the caller's variables are not changed.
            if (resp_data_obj != null)
            {
                // ASCII decoding turns bytes above 0x7F into '?'.
                strout = Encoding.ASCII.GetString(resp_data_obj.Data);

                #region T_TRACE...
                T_TraceClient.TraceMessDateTime.Invoke(
                                                    TraceEventType.Verbose,
                                                    "BIS_V_TCPIP_DLL.T_Controller", nameof(Univ_Process_FirstResponse),
                                                    strout
                                                );
                #endregion T_TRACE...
            }

            #region T_TRACE...
            T_TraceClient.TraceMessDateTime.Invoke(
                                                TraceEventType.Stop,
                                                "BIS_V_TCPIP_DLL.T_Controller", nameof(Univ_Process_FirstResponse)
                                            );
            #endregion T_TRACE...

            return strout;
        }
            #endregion Univ_Process_FirstResponse...

            #region Univ_Send_SecondPacket...
        /// <summary>
        /// Only UnivTagWrite has a second packet; other requests return at once.
        /// </summary>
        private void Univ_Send_SecondPacket(TA_ElnovexRequest request_obj)
        {
            bool isSepDataChannel = SharedPool_obj.IsSepDataChannel;
            ENum_IMPL_FUNCTIONS tmp_processname_en = request_obj.Name;
            ENum_UnivAcks type_en = request_obj.AckType;

            if (tmp_processname_en != ENum_IMPL_FUNCTIONS.UnivTagWrite)
            {
                return;
            }

            #region T_TRACE...
            T_TraceClient.TraceMessDateTime.Invoke(
                                                TraceEventType.Start,
                                                "BIS_V_TCPIP_DLL.T_Controller", nameof(Univ_Send_SecondPacket)
                                            );
            #endregion T_TRACE...

            // For FULL acknowledgement the command event is reset before sending, so
            // Univ_Waiting_ForSecondResponse waits for the reply to this packet rather than the
            // first.
            if (type_en == ENum_UnivAcks.FULL)
            {
                this.RespReceived_Command_mre.Reset();
            }

            // With a separate data channel the payload goes out through Send_SepChannel; otherwise
            // on the command path.
            if (isSepDataChannel)
            {
                CommController_obj.Send_SepChannel(request_obj);
            }
            else
            {
                CommController_obj.Send_Threaded(
                                                request_obj,
                                                null
                                            );
            }

            #region T_TRACE...
            T_TraceClient.TraceMessDateTime.Invoke(
                                                TraceEventType.Stop,
                                                "BIS_V_TCPIP_DLL.T_Controller", nameof(Univ_Send_SecondPacket)
                                            );
            #endregion T_TRACE...
        }
            #endregion Univ_Send_SecondPacket...

            #region Univ_Waiting_ForSecondResponse...
        /// <summary>
        /// Waits only for UnivTagWrite with FULL acknowledgement, using the 100000 ms timeout left
        /// by the first wait.
        /// </summary>
        private void Univ_Waiting_ForSecondResponse(TA_ElnovexRequest request_obj)
        {
            ENum_IMPL_FUNCTIONS tmp_processname_en = request_obj.Name;
            ENum_UnivAcks type_en = request_obj.AckType;

            if (tmp_processname_en != ENum_IMPL_FUNCTIONS.UnivTagWrite)
            {
                return;
            }

            if (type_en != ENum_UnivAcks.FULL)
            {
                return;
            }

            #region T_TRACE...
            T_TraceClient.TraceMessDateTime.Invoke(
                                                TraceEventType.Start,
                                                "BIS_V_TCPIP_DLL.T_Controller", nameof(Univ_Waiting_ForSecondResponse)
                                            );
            #endregion T_TRACE...

            if (!RespReceived_Command_mre.WaitOne(T_Constants.CommandTimeout))
                throw new TimeoutException();

            #region T_TRACE...
            T_TraceClient.TraceMessDateTime.Invoke(
                                                TraceEventType.Stop,
                                                "BIS_V_TCPIP_DLL.T_Controller", nameof(Univ_Waiting_ForSecondResponse)
                                            );
            #endregion T_TRACE...
        }
            #endregion Univ_Waiting_ForSecondResponse...

            #region SendAndUnwrapResponse_Universal...
        /// <summary>
        /// Runs the two-packet universal exchange in order: first packet, first wait, first reply
        /// to text, phase increment, second packet, second wait. It returns the text from the first
        /// reply. Any exception is traced and rethrown, and the finally block first clears the
        /// response slots and the multi-tag flag.
        /// </summary>
        private String SendAndUnwrapResponse_Universal(
            TA_ElnovexRequest request_obj,
            T_RESP_ACK resp_command_obj, 
            EArg_BytesReceived resp_data_obj
        )
        {
            #region T_TRACE...
            T_TraceClient.TraceMessDateTime.Invoke(
                                                TraceEventType.Start,
                                                "BIS_V_TCPIP_DLL.T_Controller", nameof(SendAndUnwrapResponse_Universal)
                                            );
            #endregion T_TRACE...

            String strout = null;

            // The shared response slots and events are reset, used and cleared under the lock,
            // so a second universal command waits until the first is done with them.
            lock (SendAndUnwrapResponseUniversal_Lock)
            {
                if (this.SharedPool_obj.IsSepDataChannel)
                {
                    // The data event is reset only when a separate channel exists, since only then
                    // is it awaited.
                    RespReceived_Data_mre.Reset();
                }

                ENum_IMPL_FUNCTIONS tmp_processname_en = request_obj.Name;
                ENum_UnivAcks tmp_acktype_en = request_obj.AckType;

                SharedPool_obj.CurrentRequestTypeName = tmp_processname_en;
                SharedPool_obj.Current_AckType = tmp_acktype_en;

                SharedPool_obj.DoSkipCommandCycles = false;

                // Marks a multi-tag exchange for the duration; the finally block clears it.
                SharedPool_obj.IsMultiTagCommand = true;

                // Clearing both slots before sending keeps a stale reply from being parsed.
                SharedPool_obj.Resp_Command_obj = null;
                SharedPool_obj.Resp_Data_obj = null;

                try
                {
                    // The phase starts at 1 through the configuration's controller reference;
                    // Univ_Send_FirstPacket then overwrites it with the request's PhaseIndex.
                    Config_obj.CurrController_obj.SharedPool_obj.CommandingPhase = 1;

                    #region T_TRACE...
                    DisplayCommandStatus(ENum_CommandStatus.ONWORK);
                    #endregion T_TRACE...

                    Univ_Send_FirstPacket(request_obj);
                    Univ_Waiting_ForFirstResponse(request_obj);
                    strout = Univ_Process_FirstResponse(request_obj,resp_command_obj, resp_data_obj);

                    // Incremented between the packets, so the second packet is recorded as the
                    // next phase.
                    ++Config_obj.CurrController_obj.SharedPool_obj.CommandingPhase;

                    Univ_Send_SecondPacket(request_obj);
                    Univ_Waiting_ForSecondResponse(request_obj);
                }
                catch (Exception ex)
                {
                    T_TraceClient.TraceMessDateTime.Invoke(
                                                        TraceEventType.Warning,
                                                        "BIS_V_TCPIP_DLL.T_Controller", nameof(SendAndUnwrapResponse_Universal),
                                                        ex.Message
                                                    );
                    throw ex;
                }
                finally
                {
                    SharedPool_obj.IsMultiTagCommand = false;

                    SharedPool_obj.Resp_Command_obj = null;
                    SharedPool_obj.Resp_Data_obj = null;
                }
            }

            // Cleared after the lock so an abort during this exchange does not affect the next
            // command; an exception skips this line.
            SharedPool_obj.DoSkipCommandCycles = false;

            #region T_TRACE...
            DisplayCommandStatus(ENum_CommandStatus.DONE);
            #endregion T_TRACE...

            #region T_TRACE...
            T_TraceClient.TraceMessDateTime.Invoke(
                                                TraceEventType.Stop,
                                                "BIS_V_TCPIP_DLL.T_Controller", nameof(SendAndUnwrapResponse_Universal)
                                            );
            #endregion T_TRACE...

            return strout;
        }
            #endregion SendAndUnwrapResponse_Universal...
        #endregion SendAndUnwrapResponse_Universal...

        #region IOlink_SyncRead_log...
        /// <summary>
        /// Reads ulength bytes at uaddress from the sync buffer through a response-driven loop,
        /// raises IOLink_SYNC_DataIN_Event with the data and returns it. reducelog drops only the
        /// start, stop and response traces; the request trace and the status lines are always
        /// written. It returns null if not connected.
        /// </summary>
        private byte[] IOlink_SyncRead_log(
                                            bool reducelog,
                                            UInt32 uaddress,
                                            UInt32 ulength
                                        )
        {
            if (!reducelog)
            {
                #region T_TRACE...
                T_TraceClient.TraceMessDateTime.Invoke(
                                                    TraceEventType.Start,
                                                    "BIS_V_TCPIP_DLL.T_Controller", nameof(IOlink_SyncRead_log)
                                                );
                #endregion T_TRACE...
            }

            byte[] barout = null;

            #region T_TRACE...
            if (!this.SharedPool_obj.IsConnected) return barout;
            #endregion T_TRACE...

            T_REQ_IOlinkSyncRead reqOut =
                            new T_REQ_IOlinkSyncRead(Config_obj)
                            {
                                UserData_Address = uaddress,
                                UserData_Length = ulength
                            };

            T_RESP_IOlinkSyncRead respIn = null;

            #region T_TRACE...
            T_TraceClient.TraceMessDateTime.Invoke(
                                                TraceEventType.Verbose,
                                                "BIS_V_TCPIP_DLL.T_Controller", nameof(IOlink_SyncRead_log),
                                                reqOut.ToString()
                                            );
            #endregion T_TRACE...

            // Cleared before the loop, and cleared again afterwards on the normal path.
            SharedPool_obj.DoSkipCommandCycles = false;

            #region T_TRACE...
            DisplayCommandStatus(ENum_CommandStatus.ONWORK, "IO-Link Sync. Buffer Read");
            #endregion T_TRACE...

            do
            {
                // Continues from the previous reply until ProtocolDone or an abort.
                respIn = (T_RESP_IOlinkSyncRead)SendAndUnwrapResponse(reqOut, respIn);

            } while (respIn != null && (!respIn.ProtocolDone && !SharedPool_obj.DoSkipCommandCycles));

            SharedPool_obj.DoSkipCommandCycles = false;

            #region T_TRACE...
            DisplayCommandStatus(ENum_CommandStatus.DONE);
            #endregion T_TRACE...

            barout = respIn.Data;

            // The event reports the same array that is returned.
            DisplayRec_SYNC_IOLink_ByteArray(respIn.Data);

            if (!reducelog)
            {
                #region T_TRACE...
                T_TraceClient.TraceMessDateTime.Invoke(
                                                    TraceEventType.Verbose,
                                                    "BIS_V_TCPIP_DLL.T_Controller", nameof(IOlink_SyncRead_log),
                                                    respIn.ToString()
                                                );
                #endregion T_TRACE...
            }

            if (!reducelog)
            {
                #region T_TRACE...
                T_TraceClient.TraceMessDateTime.Invoke(
                                                    TraceEventType.Stop,
                                                    "BIS_V_TCPIP_DLL.T_Controller", nameof(IOlink_SyncRead_log)
                                                );
                #endregion T_TRACE...
            }

            return barout;
        }
        #endregion IOlink_SyncRead_log...

        #region IOlink_SyncRead_Loop...
        /// <summary>
        /// Handles one chunk of a wrapped read. It polls the buffer until the device's status
        /// allows, copies the next chunk into data_ba at bytepos, toggles the TI bits in the output
        /// frame and sends it, then flips watchbit. It returns true when the chunk just copied was
        /// the last.
        /// </summary>
        private bool IOlink_SyncRead_Loop(
                                            UInt32 iolink_bufflength,
                                            ref bool watchbit,
                                            ref UInt32 bytepos,
                                            ref byte[] tmp_out_ba,
                                            ref byte[] data_ba
                                        )
        {
            #region T_TRACE...
            T_TraceClient.TraceMessDateTime.Invoke(
                                                TraceEventType.Start,
                                                "BIS_V_TCPIP_DLL.T_Controller", nameof(IOlink_SyncRead_Loop)
                                            );
            #endregion T_TRACE...

            bool retval = false;

            // An empty target means nothing to read, so the round reports done and the caller
            // closes the transfer.
            if (data_ba == null || data_ba.Length == 0) return true;

            Byte[] iolink_in_ba = new Byte[iolink_bufflength];

            // Data bytes per round exclude the first and last status bytes, so a bufflength of 10
            // gives 8.
            UInt32 databyte_per_buffer = iolink_bufflength - 2;
            UInt32 tmp_data_length = (UInt32)data_ba.Length;

            byte ucActStatus = 0;
            bool HIinSync = false;
            bool SelectedPort = false;
            bool watchbit_value = false;
            ENum_IOLINK_OUT_ControlBits SwitchBit = ENum_IOLINK_OUT_ControlBits.TI;


            do
            {
                // Each poll is a full-buffer read with reduced logging, which also raises the
                // data-in event.
                iolink_in_ba = IOlink_SyncRead_log(true, 0, iolink_bufflength);


                #region T_TRACE...
                T_TraceClient.TraceMessDateTime.Invoke(
                                                        TraceEventType.Verbose,
                                                        "BIS_V_TCPIP_DLL.T_Controller", nameof(IOlink_SyncRead_Loop),
                                                        "IO-Link Read - loop: |" +
                                                            T_SharedPoolDLL.ByteArrayToStringLineBreak(iolink_in_ba)
                                                    );
                #endregion T_TRACE...

                #region T_TRACE...
                if (iolink_in_ba == null)
                {
                    throw new Exception("null response!");
                }
                #endregion T_TRACE...

                #region T_TRACE...
                if (iolink_in_ba.Length < 1)
                {
                    throw new Exception(
                                "response is too small! Length: " +
                                    iolink_in_ba.Length.ToString()
                            );
                }
                #endregion T_TRACE...

                // Status byte: 0x04 sets HIinSync, 0x02 sets SelectedPort, and 0x20 is the watch
                // bit compared with watchbit.
                ucActStatus = iolink_in_ba[0];
                HIinSync = ((ucActStatus & 0x04) > 0 ? true : false);
                SelectedPort = ((ucActStatus & 0x02) > 0 ? true : false);
                watchbit_value = ((ucActStatus & 0x20) > 0 ? true : false);

            } while (!SharedPool_obj.DoSkipCommandCycles && (!HIinSync && !SelectedPort && watchbit_value == watchbit));


            UInt32 curr_bytepos = 0;
            UInt32 curr_byte_count = 0;

            // The comparison is strict: a chunk ending exactly at the data end goes through the
            // else branch and finishes. For example, bytepos 8, 8 per buffer and 16 bytes gives 16
            // < 16 false, so the last 8 bytes are copied and true is returned.
            if (bytepos + databyte_per_buffer < tmp_data_length)
            {
                // Data starts at index 1 of the input buffer, after the status byte.
                System.Array.Copy(
                                    iolink_in_ba,
                                    1,
                                    data_ba,
                                    bytepos,
                                    databyte_per_buffer
                                );

                curr_bytepos = bytepos;
                curr_byte_count = databyte_per_buffer;
                bytepos += databyte_per_buffer;
            }
            else
            {
                // The last chunk is cut to what remains, for example 20 - 16 = 4 bytes.
                databyte_per_buffer = tmp_data_length - bytepos;

                System.Array.Copy(
                                    iolink_in_ba,
                                    1,
                                    data_ba,
                                    bytepos,
                                    databyte_per_buffer
                                );

                curr_bytepos = bytepos;
                curr_byte_count = databyte_per_buffer;
                bytepos += databyte_per_buffer;

                retval = true;
            }

            #region T_TRACE...
            T_TraceClient.TraceMessDateTime.Invoke(
                                                TraceEventType.Verbose,
                                                "BIS_V_TCPIP_DLL.T_Controller", nameof(IOlink_SyncRead_Loop),
                                                "IO-Link Write - loop: |curr_bytepos: " + curr_bytepos.ToString() +
                                                    ", curr_byte_count: " + curr_byte_count.ToString()
                                            );
            #endregion T_TRACE...


            // The toggle uses the output frame's own first byte: if its 0x40 bit is clear the TI
            // bits are set, otherwise they are cleared. The result goes to both ends of the frame.
            ucActStatus = tmp_out_ba[0];

            if ((ucActStatus & 0x40) == 0)
            {
                ucActStatus = (byte)(ucActStatus | (byte)SwitchBit);
            }
            else
            {
                ucActStatus = (byte)(ucActStatus & (byte)~((byte)SwitchBit));
            }

            tmp_out_ba[0] = ucActStatus;
            tmp_out_ba[iolink_bufflength - 1] = ucActStatus;


            #region T_TRACE...
            T_TraceClient.TraceMessDateTime.Invoke(
                                                TraceEventType.Verbose,
                                                "BIS_V_TCPIP_DLL.T_Controller", nameof(IOlink_SyncRead_Loop),
                                                "IO-Link Write - loop: |" +
                                                    T_SharedPoolDLL.ByteArrayToStringLineBreak(tmp_out_ba)
                                            );
            #endregion T_TRACE...


            // The toggled frame is written back with reduced logging.
            IOlink_SyncWrite_log(true, 0, iolink_bufflength, tmp_out_ba);



            // Flipped after each round, so the next poll waits for the device's watch bit to
            // change again.
            watchbit = !watchbit;

            #region T_TRACE...
            T_TraceClient.TraceMessDateTime.Invoke(
                                                TraceEventType.Stop,
                                                "BIS_V_TCPIP_DLL.T_Controller", nameof(IOlink_SyncRead_Loop)
                                            );
            #endregion T_TRACE...

            return retval;
        }
        #endregion IOlink_SyncRead_Loop...

        #region IOlink_SyncWrite_log...
        /// <summary>
        /// Writes udata to the sync buffer at uaddress in a request-driven loop and raises
        /// IOLink_SYNC_DataOUT_Event with the bytes sent. Nothing happens when not connected. The
        /// wrapped methods call it with address 0 and the whole buffer.
        /// </summary>
        private void IOlink_SyncWrite_log(
                                            bool reducelog,
                                            UInt32 uaddress,
                                            UInt32 ulength,
                                            byte[] udata
                                        )
        {
            if (!reducelog)
            {
                #region T_TRACE...
                T_TraceClient.TraceMessDateTime.Invoke(
                                                    TraceEventType.Start,
                                                    "BIS_V_TCPIP_DLL.T_Controller", nameof(IOlink_SyncWrite_log)
                                                );
                #endregion T_TRACE...
            }


            #region T_TRACE...
            if (!this.SharedPool_obj.IsConnected) return;
            #endregion T_TRACE...

            T_REQ_IOlinkSyncWrite reqOut =
                    new T_REQ_IOlinkSyncWrite(Config_obj)
                    {
                        UserData_Address = uaddress,
                        UserData_Length = ulength,
                        UserData_Bytes = udata
                    };

            T_RESP_ACK respIn = null;

            reqOut.InitClass();

            if (!reducelog)
            {
                #region T_TRACE...
                T_TraceClient.TraceMessDateTime.Invoke(
                                                    TraceEventType.Verbose,
                                                    "BIS_V_TCPIP_DLL.T_Controller", nameof(IOlink_SyncWrite_log),
                                                    reqOut.ToString()
                                                );
                #endregion T_TRACE...
            }

            SharedPool_obj.DoSkipCommandCycles = false;

            #region T_TRACE...
            DisplayCommandStatus(ENum_CommandStatus.ONWORK, "IO-Link Sync. Buffer Write");
            #endregion T_TRACE...

            do
            {
                // Null previous response on every pass; the request's ProtocolDone ends the loop.
                respIn = (T_RESP_ACK)SendAndUnwrapResponse(reqOut, null);

            } while (!reqOut.ProtocolDone && !SharedPool_obj.DoSkipCommandCycles);

            SharedPool_obj.DoSkipCommandCycles = false;

            #region T_TRACE...
            DisplayCommandStatus(ENum_CommandStatus.DONE);
            #endregion T_TRACE...

            // The event reports the bytes as given, after the exchange finished.
            DisplaySent_SYNC_IOLink_ByteArray(udata);

            if (!reducelog)
            {
                #region T_TRACE...
                T_TraceClient.TraceMessDateTime.Invoke(
                                                    TraceEventType.Verbose,
                                                    "BIS_V_TCPIP_DLL.T_Controller", nameof(IOlink_SyncWrite_log),
                                                    respIn.ToString()
                                                );
                #endregion T_TRACE...
            }

            if (!reducelog)
            {
                #region T_TRACE...
                T_TraceClient.TraceMessDateTime.Invoke(
                                                    TraceEventType.Stop,
                                                    "BIS_V_TCPIP_DLL.T_Controller", nameof(IOlink_SyncWrite_log)
                                                );
                #endregion T_TRACE...
            }
        }
        #endregion IOlink_SyncWrite_log...

        #region IOlink_SyncWrite_Loop...
        /// <summary>
        /// Handles one chunk of a wrapped write. It polls until the device's status allows, copies
        /// the next chunk of udata into the output frame from index 1, toggles the TI bits, sends,
        /// and flips watchbit. It returns true after the final chunk.
        /// </summary>
        private bool IOlink_SyncWrite_Loop(
                                            UInt32 iolink_bufflength,
                                            ref bool watchbit,
                                            ref UInt32 bytepos,
                                            ref byte[] tmp_out_ba,
                                            ref byte[] udata
                                        )
        {
            #region T_TRACE...
            T_TraceClient.TraceMessDateTime.Invoke(
                                                TraceEventType.Start,
                                                "BIS_V_TCPIP_DLL.T_Controller", nameof(IOlink_SyncWrite_Loop)
                                            );
            #endregion T_TRACE...

            bool retval = false;

            Byte[] iolink_in_ba = new Byte[iolink_bufflength];

            // Two status bytes per frame leave bufflength - 2 data bytes per round.
            UInt32 databyte_per_buffer = iolink_bufflength - 2;
            UInt32 tmp_data_length = (UInt32)udata.Length;

            byte ucActStatus = 0;
            bool SelectedPort = false;
            bool watchbit_value = false;
            ENum_IOLINK_OUT_ControlBits SwitchBit = ENum_IOLINK_OUT_ControlBits.TI;


            do
            {
                iolink_in_ba = IOlink_SyncRead_log(true, 0, iolink_bufflength);


                #region T_TRACE...
                T_TraceClient.TraceMessDateTime.Invoke(
                                                        TraceEventType.Verbose,
                                                        "BIS_V_TCPIP_DLL.T_Controller", nameof(IOlink_SyncWrite_Loop),
                                                        "IO-Link Write - loop: |" +
                                                            T_SharedPoolDLL.ByteArrayToStringLineBreak(iolink_in_ba)
                                                    );
                #endregion T_TRACE...

                #region T_TRACE...
                if (iolink_in_ba == null)
                {
                    throw new Exception("null response!");
                }
                #endregion T_TRACE...

                #region T_TRACE...
                if (iolink_in_ba.Length < 1)
                {
                    throw new Exception(
                                "response is too small! Length: " +
                                    iolink_in_ba.Length.ToString()
                            );
                }
                #endregion T_TRACE...

                ucActStatus = iolink_in_ba[0];
                // Unlike the read loop, bit 0x04 is not checked here; only SelectedPort and the
                // watch bit end the poll.
                SelectedPort = ((ucActStatus & 0x02) > 0 ? true : false);
                watchbit_value = ((ucActStatus & 0x20) > 0 ? true : false);

            } while (!SharedPool_obj.DoSkipCommandCycles && (!SelectedPort && watchbit_value == watchbit));


            UInt32 curr_bytepos = 0;
            UInt32 curr_byte_count = 0;

            // Example with bufflength 10 and 20 bytes: 0+8<20 and 8+8<20 copy full chunks, then
            // 16+8<20 fails, so the last 4 bytes go out and true is returned.
            if (bytepos + databyte_per_buffer < tmp_data_length)
            {
                System.Array.Copy(
                                    udata,
                                    bytepos,
                                    tmp_out_ba,
                                    1,
                                    databyte_per_buffer
                                );

                curr_bytepos = bytepos;
                curr_byte_count = databyte_per_buffer;
                bytepos += databyte_per_buffer;
            }
            else
            {
                // On the last short chunk, frame bytes past the chunk keep their earlier content;
                // only indexes 1 up to the chunk length change.
                databyte_per_buffer = tmp_data_length - bytepos;

                System.Array.Copy(
                                    udata,
                                    bytepos,
                                    tmp_out_ba,
                                    1,
                                    databyte_per_buffer
                                );

                curr_bytepos = bytepos;
                curr_byte_count = databyte_per_buffer;
                bytepos += databyte_per_buffer;

                retval = true;
            }

            #region T_TRACE...
            T_TraceClient.TraceMessDateTime.Invoke(
                                                TraceEventType.Verbose,
                                                "BIS_V_TCPIP_DLL.T_Controller", nameof(IOlink_SyncWrite_Loop),
                                                "IO-Link Write - loop: |curr_bytepos: " + curr_bytepos.ToString() +
                                                    ", curr_byte_count: " + curr_byte_count.ToString()
                                            );
            #endregion T_TRACE...


            // Same TI toggle as in the read loop, decided by bit 0x40 of the frame's first byte
            // and mirrored to the last byte.
            ucActStatus = tmp_out_ba[0];

            if ((ucActStatus & 0x40) == 0)
            {
                ucActStatus = (byte)(ucActStatus | (byte)SwitchBit);
            }
            else
            {
                ucActStatus = (byte)(ucActStatus & (byte)~((byte)SwitchBit));
            }

            tmp_out_ba[0] = ucActStatus;
            tmp_out_ba[iolink_bufflength - 1] = ucActStatus;


            #region T_TRACE...
            T_TraceClient.TraceMessDateTime.Invoke(
                                                TraceEventType.Verbose,
                                                "BIS_V_TCPIP_DLL.T_Controller", nameof(IOlink_SyncWrite_Loop),
                                                "IO-Link Write - loop: |" +
                                                    T_SharedPoolDLL.ByteArrayToStringLineBreak(tmp_out_ba)
                                            );
            #endregion T_TRACE...


            IOlink_SyncWrite_log(true, 0, iolink_bufflength, tmp_out_ba);



            // Flipped so the next round waits for the device's watch bit to change again.
            watchbit = !watchbit;

            #region T_TRACE...
            T_TraceClient.TraceMessDateTime.Invoke(
                                                TraceEventType.Stop,
                                                "BIS_V_TCPIP_DLL.T_Controller", nameof(IOlink_SyncWrite_Loop)
                                            );
            #endregion T_TRACE...

            return retval;
        }
        #endregion IOlink_SyncWrite_Loop...

        #region IOlink_AsyncRead_log...
        /// <summary>
        /// Reads by index and subindex through a response-driven loop and returns Data, or null if
        /// not connected. Unlike the sync read it raises no IO-Link data event.
        /// </summary>
        private byte[] IOlink_AsyncRead_log(bool reducelog, UInt32 index, UInt32 subindex)
        {
            if (!reducelog)
            {
                #region T_TRACE...
                T_TraceClient.TraceMessDateTime.Invoke(
                                                    TraceEventType.Start,
                                                    "BIS_V_TCPIP_DLL.T_Controller", nameof(IOlink_AsyncRead_log)
                                                );
                #endregion T_TRACE...
            }

            byte[] barout = null;

            #region T_TRACE...
            if (!this.SharedPool_obj.IsConnected) return barout;
            #endregion T_TRACE...

            T_REQ_IOlinkAsyncRead reqOut =
                            new T_REQ_IOlinkAsyncRead(Config_obj)
                            {
                                Index = index,
                                SubIndex = subindex
                            };

            T_RESP_IOlinkAsyncRead respIn = null;

            #region T_TRACE...
            T_TraceClient.TraceMessDateTime.Invoke(
                                                TraceEventType.Verbose,
                                                "BIS_V_TCPIP_DLL.T_Controller", nameof(IOlink_AsyncRead_log),
                                                reqOut.ToString()
                                            );
            #endregion T_TRACE...

            SharedPool_obj.DoSkipCommandCycles = false;

            #region T_TRACE...
            DisplayCommandStatus(ENum_CommandStatus.ONWORK, "IO-Link Async. Buffer Read");
            #endregion T_TRACE...

            do
            {
                // Continues from the previous reply until ProtocolDone or an abort.
                respIn = (T_RESP_IOlinkAsyncRead)SendAndUnwrapResponse(reqOut, respIn);

            } while (respIn != null && (!respIn.ProtocolDone && !SharedPool_obj.DoSkipCommandCycles));

            SharedPool_obj.DoSkipCommandCycles = false;

            #region T_TRACE...
            DisplayCommandStatus(ENum_CommandStatus.DONE);
            #endregion T_TRACE...

            barout = respIn.Data;

            if (!reducelog)
            {
                #region T_TRACE...
                T_TraceClient.TraceMessDateTime.Invoke(
                                                    TraceEventType.Verbose,
                                                    "BIS_V_TCPIP_DLL.T_Controller", nameof(IOlink_AsyncRead_log),
                                                    respIn.ToString()
                                                );
                #endregion T_TRACE...
            }

            if (!reducelog)
            {
                #region T_TRACE...
                T_TraceClient.TraceMessDateTime.Invoke(
                                                    TraceEventType.Stop,
                                                    "BIS_V_TCPIP_DLL.T_Controller", nameof(IOlink_AsyncRead_log)
                                                );
                #endregion T_TRACE...
            }

            return barout;
        }
        #endregion IOlink_AsyncRead_log...

        #region IOlink_AsyncWrite_log...
        /// <summary>
        /// Writes ulength bytes of udata to index and subindex in a request-driven loop. It does
        /// nothing if not connected and raises no IO-Link data event.
        /// </summary>
        private void IOlink_AsyncWrite_log(
                                            bool reducelog,
                                            UInt32 index,
                                            UInt32 subindex,
                                            UInt32 ulength,
                                            byte[] udata
                                        )
        {
            if (!reducelog)
            {
                #region T_TRACE...
                T_TraceClient.TraceMessDateTime.Invoke(
                                                    TraceEventType.Start,
                                                    "BIS_V_TCPIP_DLL.T_Controller", nameof(IOlink_AsyncWrite_log)
                                                );
                #endregion T_TRACE...
            }
            
            #region T_TRACE...
            if (!this.SharedPool_obj.IsConnected) return;
            #endregion T_TRACE...

            T_REQ_IOlinkAsyncWrite reqOut =
                    new T_REQ_IOlinkAsyncWrite(Config_obj)
                    {
                        Index = index,
                        SubIndex = subindex,
                        UserData_Length = ulength,
                        UserData_Bytes = udata
                    };

            T_RESP_ACK respIn = null;

            reqOut.InitClass();

            if (!reducelog)
            {
                #region T_TRACE...
                T_TraceClient.TraceMessDateTime.Invoke(
                                                    TraceEventType.Verbose,
                                                    "BIS_V_TCPIP_DLL.T_Controller", nameof(IOlink_AsyncWrite_log),
                                                    reqOut.ToString()
                                                );
                #endregion T_TRACE...
            }

            SharedPool_obj.DoSkipCommandCycles = false;

            #region T_TRACE...
            DisplayCommandStatus(ENum_CommandStatus.ONWORK, "IO-Link Async. Buffer Write");
            #endregion T_TRACE...

            do
            {
                // Null previous response each pass until the request reports ProtocolDone.
                respIn = (T_RESP_ACK)SendAndUnwrapResponse(reqOut, null);

            } while (!reqOut.ProtocolDone && !SharedPool_obj.DoSkipCommandCycles);

            SharedPool_obj.DoSkipCommandCycles = false;

            #region T_TRACE...
            DisplayCommandStatus(ENum_CommandStatus.DONE);
            #endregion T_TRACE...

            if (!reducelog)
            {
                #region T_TRACE...
                T_TraceClient.TraceMessDateTime.Invoke(
                                                    TraceEventType.Verbose,
                                                    "BIS_V_TCPIP_DLL.T_Controller", nameof(IOlink_AsyncWrite_log),
                                                    respIn.ToString()
                                                );
                #endregion T_TRACE...
            }

            if (!reducelog)
            {
                #region T_TRACE...
                T_TraceClient.TraceMessDateTime.Invoke(
                                                    TraceEventType.Stop,
                                                    "BIS_V_TCPIP_DLL.T_Controller", nameof(IOlink_AsyncWrite_log)
                                                );
                #endregion T_TRACE...
            }
        }
        #endregion IOlink_AsyncWrite_log...

        #region Get_Resp...
        /// <summary>
        /// For ACKNAK or FULL acknowledgement, parses the first two bytes of the frame as a
        /// T_RESP_ACK and returns true. Otherwise it leaves resp_command_obj as it is and returns
        /// false. A frame shorter than two bytes makes Array.Copy throw.
        /// </summary>
        private bool Get_Resp(
                                ENum_UnivAcks type_en,
                                byte[] tmp_ba,
                                ref T_RESP_ACK resp_command_obj
                            )
        {
            #region T_TRACE...
            T_TraceClient.TraceMessDateTime.Invoke(
                                                TraceEventType.Start,
                                                "BIS_V_TCPIP_DLL.T_Controller", nameof(Get_Resp)
                                            );
            #endregion T_TRACE...

            bool retval = false;

            int tmp_ba_length = tmp_ba.Length;
            int resp_ack_length = 0;

            if (type_en == ENum_UnivAcks.ACKNAK || type_en == ENum_UnivAcks.FULL)
            {
                resp_ack_length = 2;

                byte[] tmp_resp_ba = new byte[resp_ack_length];
                System.Array.Copy(
                                tmp_ba,
                                0,
                                tmp_resp_ba,
                                0,
                                resp_ack_length
                            );

                resp_command_obj = new T_RESP_ACK();
                // The two bytes are read through a memory stream over a copy, so the source frame
                // is untouched.
                resp_command_obj.ReadBytes(new System.IO.MemoryStream(tmp_resp_ba));

                #region T_TRACE...
                T_TraceClient.TraceMessDateTime.Invoke(
                                                    TraceEventType.Information,
                                                    "BIS_V_TCPIP_DLL.T_Controller", nameof(Get_Resp),
                                                    resp_command_obj.ToString()
                                                );
                #endregion T_TRACE...

                retval = true;
            }

            #region T_TRACE...
            T_TraceClient.TraceMessDateTime.Invoke(
                                                TraceEventType.Stop,
                                                "BIS_V_TCPIP_DLL.T_Controller", nameof(Get_Resp)
                                            );
            #endregion T_TRACE...

            return retval;
        }
        #endregion Get_Resp...

        #region Get_Data...
        /// <summary>
        /// Cuts the data part out of a single-channel universal frame and wraps it in a new
        /// EArg_BytesReceived that keeps the stored reply's error, cancel flag and user state. It
        /// returns false and leaves resp_data_obj unchanged when nothing remains.
        /// </summary>
        private bool Get_Data(
                                ENum_IMPL_FUNCTIONS req_type,
                                ENum_UnivAcks type_en,
                                byte[] tmp_ba,
                                ref EArg_BytesReceived resp_data_obj
                            )
        {
            #region T_TRACE...
            T_TraceClient.TraceMessDateTime.Invoke(
                                                TraceEventType.Start,
                                                "BIS_V_TCPIP_DLL.T_Controller", nameof(Get_Data)
                                            );
            #endregion T_TRACE...

            bool retval = false;

            int starter_pos = 0;
            int tmp_ba_length = tmp_ba.Length;
            int term_ack_length = 2;
            
            if (req_type == ENum_IMPL_FUNCTIONS.UnivTagListGet)
            {
                // Under FULL acknowledgement, UnivTagListGet frames end in a 5-byte tail and other
                // requests in a 2-byte tail.
                term_ack_length = 5;
            }

            // ACKNAK skips the 2-byte acknowledgement at the front; for example, 12 bytes give 10
            // data bytes from index 2.
            if (type_en == ENum_UnivAcks.ACKNAK)
            {
                starter_pos = 2;

                tmp_ba_length =
                            tmp_ba_length - 2;
            }
            
            else if (type_en == ENum_UnivAcks.FULL)
            {
                // FULL skips both the front acknowledgement and the tail; for example, a 20-byte
                // UnivTagListGet frame gives 20 - 2 - 5 = 13 bytes from index 2.
                starter_pos = 2;

                tmp_ba_length =
                            tmp_ba_length -
                            2 -
                            term_ack_length;
            }

            // With type NO the whole frame is data. A zero or negative length, such as a FULL list
            // frame of 7 bytes or fewer, yields no data.
            if (tmp_ba_length > 0)
            {
                // Data
                byte[] tmp_data_ba = new byte[tmp_ba_length];
                System.Array.Copy(
                                tmp_ba,
                                starter_pos,
                                tmp_data_ba,
                                0,
                                tmp_ba_length
                            );

                // Reads the command slot as an EArg_BytesReceived, as stored on the single-channel
                // path that calls this.
                EArg_BytesReceived resp_command_obj = 
                    (EArg_BytesReceived)SharedPool_obj.Resp_Command_obj.Response;

                resp_data_obj =
                        new EArg_BytesReceived(
                                            resp_command_obj.Error,
                                            resp_command_obj.Cancelled,
                                            resp_command_obj.UserState,
                                            tmp_data_ba
                                        );

                retval = true;
            }

            #region T_TRACE...
            T_TraceClient.TraceMessDateTime.Invoke(
                                                TraceEventType.Stop,
                                                "BIS_V_TCPIP_DLL.T_Controller", nameof(Get_Data)
                                            );
            #endregion T_TRACE...

            return retval;
        }
        #endregion Get_Data...

        #region Get_EOT...
        /// <summary>
        /// Checks that a FULL-acknowledged UnivTagListGet frame has the EOT marker before its
        /// terminator; other cases return without checking. It throws "EOT missed!" when the marker
        /// is absent.
        /// </summary>
        private bool Get_EOT(
                            ENum_UnivAcks type_en,
                            T_Configuration tmp_conf,
                            byte[] tmp_ba
                        )
        {
            #region T_TRACE...
            T_TraceClient.TraceMessDateTime.Invoke(
                                                TraceEventType.Start,
                                                "BIS_V_TCPIP_DLL.T_Controller", nameof(Get_EOT)
                                            );
            #endregion T_TRACE...

            bool retval = false;

            bool ret_val = false;

            if (type_en != ENum_UnivAcks.FULL) return retval;
            if (this.SharedPool_obj.CurrentRequestTypeName != ENum_IMPL_FUNCTIONS.UnivTagListGet) return retval;

            int termlength = 4;

            int startpos = tmp_ba.Length - termlength;
            int term_length = 0;
            // The terminator after the 4-byte tail is one byte for BCC and two otherwise.
            if (tmp_conf.MessageTerminatorType == ENum_MessageTerminatorType.BCC) term_length = 1;
            else term_length = 2;

            // Example: a 20-byte BCC frame gives startpos 20 - 4 - 1 = 15, so bytes 15 to 18 are
            // copied and byte 15 must be EOT.
            startpos = tmp_ba.Length - termlength - term_length;


            byte[] tmp_resp_ba = new byte[termlength];

            System.Array.Copy(
                            tmp_ba,
                            startpos,
                            tmp_resp_ba,
                            0,
                            termlength
                        );

            if (tmp_resp_ba[0] == T_SharedPoolDLL.EOT) ret_val = true;

            if (!ret_val)
            {
                throw new Exception("EOT missed!");
            }

            #region T_TRACE...
            T_TraceClient.TraceMessDateTime.Invoke(
                                                TraceEventType.Information,
                                                "BIS_V_TCPIP_DLL.T_Controller", nameof(Get_Resp),
                                                "Got EOT"
                                            );
            #endregion T_TRACE...

            #region T_TRACE...
            T_TraceClient.TraceMessDateTime.Invoke(
                                                TraceEventType.Stop,
                                                "BIS_V_TCPIP_DLL.T_Controller", nameof(Get_EOT)
                                            );
            #endregion T_TRACE...

            return retval;
        }
        #endregion Get_EOT...

        #endregion Download/Write helpers...
        #endregion PRIVATE...

        #region PUBLIC...
        #region Events/Delegates
        /// <summary>
        /// Raised by DisplayCommandStatus on every status change, with this controller as sender.
        /// </summary>
        public event EventHandler<EArg_CommandStatus> CommandStatus_event;

        /// <summary>
        /// Raised by DisplayCommandByteArray with a null sender.
        /// </summary>
        public event EventHandler<EArg_CommandBytes> CommandBytes_event;

        /// <summary>
        /// Raised for every received chunk, command reply or not, with a null sender and the raw
        /// bytes.
        /// </summary>
        public event EventHandler<EArg_BytesReceived> ReceivedBytes_event;

        /// <summary>
        /// Raised only for chunks that arrive while no command is running, after terminator
        /// removal, with a T_AsyncMess_Info as user state.
        /// </summary>
        public event EventHandler<EArg_BytesReceived> ReceivedASYNCBytes_event;

        /// <summary>
        /// Raised after each sync-buffer write with the bytes sent, including every frame of a
        /// wrapped transfer.
        /// </summary>
        public event EventHandler< EArg_IOLinkData> IOLink_SYNC_DataOUT_Event;

        /// <summary>
        /// Raised after each sync-buffer read with the bytes received, including every poll of a
        /// wrapped transfer.
        /// </summary>
        public event EventHandler<EArg_IOLinkData> IOLink_SYNC_DataIN_Event;
        #endregion Events/Delegates
        #endregion PUBLIC...

        #endregion Methods...
    }
}
