/*
 * Wraps a `T_Controller` from the BIS TCP/IP library as an `IRFTagReader` that reads and writes
 * ASCII text in a tag's data area. The constructor parses the address, builds the endpoint and
 * controller, and sends one ping. `Connect` opens the controller and `Disconnect` closes it, and
 * the `Connected` flag follows those calls. `ReadCode` and `WriteCode` check the requested range
 * against a 1024-byte limit, then call the controller with the "U" argument. They convert bytes
 * through the virtual ASCII converters and raise `DataReceived` or `DataSent` on a thread-pool
 * task. Caught exceptions go to the injected handler and come back as false or as a failed result,
 * and each synchronous method has an Async twin built on `Task.Run`.
 */
using BIS_V_TCPIP_DLL;
using BIS_V_TCPIP_DLL.Helpers;
using System;
using System.Net;
using System.Net.NetworkInformation;
using System.Text;
using System.Threading.Tasks;

namespace LORVARA.LordaRia.IO.Elnovex
{
    /// <summary>
    /// Non-generic result holding only a success flag and a message, both fixed at construction.
    /// </summary>
    public class ElnovexBIS018JRFTagReaderRemoteCallResult : ICommunicationCallResult
    {
        public ElnovexBIS018JRFTagReaderRemoteCallResult(bool result, string message)
        {
            Result = result;
            Message = message;
        }

        public bool Result { get; }

        public string Message { get; }
    }

    /// <summary>
    /// `ReadCode` returns this with the decoded text in `Obj` on success and an empty string in
    /// `Obj` on every failure.
    /// </summary>
    public class ElnovexBIS018JRFTagReaderRemoteCallResult<T> : ICommunicationCallResult<T>
    {
        public ElnovexBIS018JRFTagReaderRemoteCallResult(bool result, string message, T obj)
        {
            Result = result;
            Message = message;
            Obj = obj;
        }

        public bool Result { get; }

        public string Message { get; }

        public T Obj { get; }
    }

    public class ElnovexBIS018JRFTagReader : IRFTagReader
    {
        /// <summary>
        /// Receives every exception this class catches, including the validation errors it creates
        /// itself.
        /// </summary>
        protected readonly Shared.IExceptionHandler ExceptionHandler;

        private string _IPAddressString;
        private readonly IPAddress ipAddress;
        private readonly IPEndPoint ipAddressEndPoint;
        private readonly T_Controller controller;
        private readonly Ping ping;

        private bool disposedValue = false; // To detect redundant calls

        /// <summary>
        /// Limit on address plus length, in bytes, for reads and writes; also the default read
        /// length, so `ReadCode()` reads the full range starting at address 0.
        /// </summary>
        private readonly uint maxReadLength = 1024;
        
        /// <summary>
        /// Set from the outcome of `Open` and `Close` calls, not queried from the controller.
        /// </summary>
        private bool _Connected = false;

        /// <summary>
        /// Throws for a blank address or a null handler; `IPAddress.Parse` throws `FormatException`
        /// for a malformed one.
        /// </summary>
        public ElnovexBIS018JRFTagReader(Shared.IExceptionHandler exceptionHandler, string _IPAddress, ushort port = 10001)
        {
            if (string.IsNullOrWhiteSpace(_IPAddress)) throw new ArgumentException($"Invalid IP address", nameof(_IPAddress));

            ExceptionHandler = exceptionHandler ?? throw new ArgumentNullException(nameof(exceptionHandler));

            // Goes through the property so `PropertyChanged` is raised, though no handler can be
            // attached yet inside the constructor.
            IPAddressString = _IPAddress;
            ipAddress = IPAddress.Parse(IPAddressString);
            ipAddressEndPoint = new IPEndPoint(ipAddress, port);

            controller = new T_Controller(ipAddressEndPoint, 1);

            ping = new Ping();
            // The reply is discarded and a ping error goes to the handler, so an unreachable reader
            // does not stop construction. The timeout used is the shared command timeout.
            try { ping.Send(ipAddress, Timeout); }
            catch (Exception e) { ExceptionHandler.Handle(e); }
        }

        #region IDisposable
        /// <summary>
        /// `disposedValue` makes repeated calls do nothing; `Disconnect` runs only while
        /// `Connected` is true, before the controller and ping are disposed.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    if (controller != null)
                    {
                        if (Connected)
                        {
                            Disconnect();
                        }

                        controller.Dispose();
                    }

                    ping.Dispose();
                }

                disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }
        #endregion

        #region Getters e setters

        public string IPAddressString
        {
            get { return _IPAddressString; }
            protected set
            {
                _IPAddressString = value;
                OnPropertyChanged(nameof(IPAddressString));
            }
        }

        /// <summary>
        /// Reads and writes `T_Constants.CommandTimeout` instead of a per-instance value, so
        /// setting it here changes the value every user of that member sees, including the ping in
        /// `IsReachable`.
        /// </summary>
        public int Timeout { get => T_Constants.CommandTimeout; set => T_Constants.CommandTimeout = value;}

        public bool Connected
        {
            get => _Connected;
            protected set
            {
                _Connected = value;
                OnPropertyChanged(nameof(Connected));
            }
        }

        #endregion

        #region Eventos

        public event EventHandler<CommunicationDataEventArgs> DataReceived;
        public event EventHandler<CommunicationDataEventArgs> DataSent;

        /// <summary>
        /// Handlers run on a thread-pool task, so they may fire after the call returns and out of
        /// call order, and their exceptions never reach the caller.
        /// </summary>
        protected virtual void OnDataReceived(string message, byte[] rawData) => Task.Run(() => DataReceived?.Invoke(this, new CommunicationDataEventArgs(CommunicationAction.Received, message, rawData)));
        protected virtual void OnDataSent(string message, byte[] rawData) => Task.Run(() => DataSent?.Invoke(this, new CommunicationDataEventArgs(CommunicationAction.Sent, message, rawData)));

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged(string property)
        {
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(property));
        }

        #endregion

        #region Methods
        public bool Connect() 
        {
            // An open connection is reported as success without calling `Open` again.
            if (Connected) return true;
            
            try
            {
                controller.Open();
                Connected = true;

                return true;
            }
            catch (Exception e)
            {
                ExceptionHandler.Handle(e);
                Connected = false;
                return false;
            }
        }

        public Task<bool> ConnectAsync() => Task.Run(() => Connect());

        /// <summary>
        /// The `finally` clears `Connected` even when `Close` throws, so the flag is false after
        /// every disconnect attempt.
        /// </summary>
        public bool Disconnect()
        {
            try
            {
                controller.Close();

                return true;
            }
            catch (Exception e)
            {
                ExceptionHandler.Handle(e);

                return false;
            }
            finally
            {
                Connected = false;
            }
        }

        public Task<bool> DisconnectAsync() => Task.Run(() => Disconnect());

        /// <summary>
        /// Any non-success status, such as a timeout, gives false, as does an exception after it
        /// reaches the handler.
        /// </summary>
        public bool IsReachable()
        {
            try
            {
                PingReply reply = ping.Send(ipAddress, Timeout);

                return (reply.Status == IPStatus.Success);
            }
            catch (Exception e)
            {
                ExceptionHandler.Handle(e);
                return false;
            }
        }

        public Task<bool> IsReachableAsync() => Task.Run(() => IsReachable());

        /// <summary>
        /// Reads head 1 from address 0 for the full 1024 bytes.
        /// </summary>
        public ICommunicationCallResult<string> ReadCode() => ReadCode(1, 0, maxReadLength);

        public ICommunicationCallResult<string> ReadCode(int head, uint address, uint length)
        {
            // Length is checked alone first, so an oversized length gets its own message before
            // the combined check.
            if (length > maxReadLength)
            {
                ExceptionHandler.Handle(new Exception($"Invalid length, the length provided '{length}' above the maximum length '{maxReadLength}'"));
                return new ElnovexBIS018JRFTagReaderRemoteCallResult<string>(false, $"Invalid length, the length provided '{length}' above the maximum length '{maxReadLength}'", string.Empty);
            }

            // Address 1000 with length 24 sums to 1024 and passes; length 25 sums to 1025 and is
            // rejected.
            if (address + length > maxReadLength)
            {
                ExceptionHandler.Handle(new Exception($"Invalid address and length combination, the address plus the length '{address} + {length} = {address + length}' must be less than the maximum length '{maxReadLength}'"));
                return new ElnovexBIS018JRFTagReaderRemoteCallResult<string>(false, $"Invalid address and length combination, the address plus the length '{address} + {length} = {address + length}' must be less than the maximum length '{maxReadLength}'", "");
            }

            try
            {
                // Passes the same "U" argument that `WriteCode` uses.
                var result = controller.ReadUserData(head, address, length, "U");

                // A null result is returned as "No data" without calling the exception handler.
                if (result != null)
                {
                    var code = ConvertHexCodeToString(result);
                    // The event carries both the decoded text and the raw bytes.
                    OnDataReceived(code, result);

                    return new ElnovexBIS018JRFTagReaderRemoteCallResult<string>(true, string.Empty, code);
                }

                return new ElnovexBIS018JRFTagReaderRemoteCallResult<string>(false, "No data", string.Empty);
            }
            catch (Exception e)
            {
                ExceptionHandler.Handle(e);
                return new ElnovexBIS018JRFTagReaderRemoteCallResult<string>(false, "Internal error", string.Empty);
            }
        }

        public Task<ICommunicationCallResult<string>> ReadCodeAsync() => Task.Run(() => ReadCode());

        public Task<ICommunicationCallResult<string>> ReadCodeAsync(int head, uint address, uint length) => Task.Run(() => ReadCode(head, address, length));

        /// <summary>
        /// Writes through head 1 starting at address 0.
        /// </summary>
        public bool WriteCode(string code) => WriteCode(1, 0, code);

        public bool WriteCode(int head, uint address, string code)
        {
            // A null code gives a null buffer and returns false without involving the handler; an
            // empty string gives zero bytes that pass the range check and are still written.
            var buffer = ConvertStringToHexCode(code);

            if (buffer == null) return false;

            // Address 1020 with the 5-byte code "ABCDE" sums to 1025 and is rejected; address 1019
            // sums to 1024 and is written.
            if ((address + buffer.Length) > maxReadLength)
            {
                ExceptionHandler.Handle(new Exception($"Invalid address and code combination, the address plus the code length '{address} + {buffer.Length} = {address + buffer.Length}' must be less than the maximum length '{maxReadLength}'"));
                return false;
            }

            try
            {
                // The length sent is the encoded byte count, which for ASCII equals the character
                // count.
                controller.WriteUserData(head, address, (uint)buffer.Length, buffer, "U");

                // The event carries the caller's original string, not text decoded back from the
                // buffer.
                OnDataSent(code, buffer);

                return true;
            }
            catch (Exception e)
            {
                ExceptionHandler.Handle(e);
                return false;
            }
        }

        public Task<bool> WriteCodeAsync(string code) => Task.Run(() => WriteCode(code));

        public Task<bool> WriteCodeAsync(int head, uint address, string code) => Task.Run(() => WriteCode(head, address, code));

        #endregion

        #region Virtual

        /// <summary>
        /// Virtual so a derived reader can change the encoding; with ASCII each character is one
        /// byte and characters outside 0–127 become '?'.
        /// </summary>
        protected virtual byte[] ConvertStringToHexCode(string code)
        {
            if (code == null) return null; 

            return Encoding.ASCII.GetBytes(code);
        }

        /// <summary>
        /// Bytes above 127 decode to '?', and zero bytes stay in the result as '\0' characters, so
        /// a full 1024-byte read keeps any unused trailing area.
        /// </summary>
        protected virtual string ConvertHexCodeToString(byte[] code)
        {
            if (code == null) return null;

            return Encoding.ASCII.GetString(code);
        }

        #endregion
    }
}
