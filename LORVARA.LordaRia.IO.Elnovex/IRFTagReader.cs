/*
 * Describes a tag reader reached at one IP address: it connects and disconnects, checks whether
 * the address is reachable, and reads or writes a code string on a tag, each in a blocking and an
 * async form. The two events report the traffic it receives and sends. Property changes are
 * reported through INotifyPropertyChanged.
 */
using System;
using System.ComponentModel;
using System.Threading.Tasks;

namespace LORVARA.LordaRia.IO
{
    /// <summary>
    /// An RF tag reader at one address: connects, reads and writes the code held in a tag.
    /// </summary>
    public interface IRFTagReader : IDisposable, INotifyPropertyChanged
    {
        string IPAddressString { get; }

        int Timeout { get; set; }

        bool Connected { get; }

        event EventHandler<CommunicationDataEventArgs> DataReceived;
        event EventHandler<CommunicationDataEventArgs> DataSent;

        bool Connect();
        Task<bool> ConnectAsync();

        bool Disconnect();
        Task<bool> DisconnectAsync();

        bool IsReachable();
        Task<bool> IsReachableAsync();

        /// <summary>
        /// The code comes back in Obj when Result is true; otherwise Message says why it failed.
        /// </summary>
        ICommunicationCallResult<string> ReadCode();
        ICommunicationCallResult<string> ReadCode(int head, uint address, uint length);
        Task<ICommunicationCallResult<string>> ReadCodeAsync();
        Task<ICommunicationCallResult<string>> ReadCodeAsync(int head, uint address, uint length);

        bool WriteCode(string code);
        bool WriteCode(int head, uint address, string code);
        Task<bool> WriteCodeAsync(string code);
        Task<bool> WriteCodeAsync(int head, uint address, string code);
    }
}
