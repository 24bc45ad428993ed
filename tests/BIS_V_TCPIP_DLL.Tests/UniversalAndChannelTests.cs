/*
 * Integration tests for the universal tag commands and the controller's transport paths. The tests
 * cover the single socket and the separate data channel, plus events, raw injection, AutoExecute,
 * connection loss and a second Open after a refused data channel. The serial-port test links the
 * device and the controller through two socat pseudo-terminals. Most classes start a fresh device
 * per test via T_StandInTestBase; the data-channel-open and serial classes set up their own
 * endpoints and tear them down in finally or Dispose.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using BIS_V_TCPIP_DLL.Communication;
using DeviceStandIn;
using Xunit;

namespace BIS_V_TCPIP_DLL.Tests
{
    /// <summary>Universal tag commands on one socket, events, raw bytes and connection loss.</summary>
    public sealed class UniversalOneSocketTests : T_StandInTestBase
    {
        [Theory]
        [InlineData('F')]
        [InlineData('A')]
        [InlineData('N')]
        public void UniversalCommands_WriteReadAndList_ForEachAcknowledge(char ack)
        {
            // A second tag on head 2 makes the list call return two lines.
            device.Heads[2].Tags.Add(new T_StandInTag(2, 1));
            string text = "UNIV-" + ack;

            controller.UniversalTag_Write(1, 0, ack, text);
            // 'U' is the first character of "UNIV-"; the wait covers a write that returns before
            // the device has stored the text.
            WaitFor(() => device.Heads[1].Tag.User[0] == 'U');

            Assert.Equal(text, controller.UniversalTag_Read(1, 0, ack));
            // The list is each tag's EPC as upper-case hex, joined with CRLF in the device's tag
            // order.
            Assert.Equal(string.Join("\r\n", device.Heads[2].Tags.Select(t => Convert.ToHexString(t.Epc))),
                         controller.UniversalTagList_Get(2, 5, 0, ack));
        }

        [Fact]
        public void UniversalTag_Read_FromTwoThreadsAtOnce_EachGetsTheData()
        {
            controller.UniversalTag_Write(1, 0, 'F', "UNIV-T");
            var results = new ConcurrentQueue<string>();
            // Two threads make 10 reads each, all 20 on the same connection; every reply must be
            // the full text, so replies must not get mixed up between callers.
            System.Threading.Tasks.Parallel.For(0, 2, _ =>
            {
                for (int i = 0; i < 10; i++) results.Enqueue(controller.UniversalTag_Read(1, 0, 'F'));
            });

            Assert.All(results, r => Assert.Equal("UNIV-T", r));
        }

        [Fact]
        public void Events_ReportStatusTheFrameSentAndTheBytesReceived()
        {
            var status = new List<ENum_CommandStatus>();
            var sent = new List<byte[]>();
            var received = new List<byte[]>();
            controller.CommandStatus_event += (s, e) => status.Add(e.Current_Status);
            controller.CommandBytes_event += (s, e) => sent.Add(e.Data);
            controller.ReceivedBytes_event += (s, e) => received.Add(e.Data);

            controller.ReadVersion();

            // Only the first and last statuses are pinned: ONWORK at the start and DONE at the
            // end.
            Assert.Equal(ENum_CommandStatus.ONWORK, status.First());
            Assert.Equal(ENum_CommandStatus.DONE, status.Last());
            // The one frame sent for ReadVersion is "V" followed by its BCC.
            Assert.Equal(T_StandInDevice.WithBcc(Bytes("V")), Assert.Single(sent));
            Assert.Equal(T_StandInDevice.WithBcc(Bytes(device.Version)), Assert.Single(received));
        }

        [Fact]
        public void InjectBytes_SendsRawBytes_AutoExecuteOffSendsNoFrames()
        {
            var received = new ConcurrentQueue<byte[]>();
            var sent = new ConcurrentQueue<byte[]>();
            controller.ReceivedBytes_event += (s, e) => received.Enqueue(e.Data);
            controller.CommandBytes_event += (s, e) => sent.Enqueue(e.Data);

            controller.InjectBytes(T_StandInDevice.WithBcc(Bytes("V")));
            // The reply to injected bytes arrives only through the event, so the test waits for
            // it.
            WaitFor(() => received.Count == 1);
            Assert.Equal(T_StandInDevice.WithBcc(Bytes(device.Version)), received.Single());

            controller.Set_AutoExecute(false);
            int frames = device.FramesReceived;
            controller.UniversalTag_Write(1, 0, 'N', "HELD");
            // The test waits until two frames have been reported through CommandBytes_event, then
            // 100 ms more, and the device's frame count must not have moved.
            WaitFor(() => sent.Count == 2);
            System.Threading.Thread.Sleep(100);
            Assert.Equal(frames, device.FramesReceived);

            controller.Set_AutoExecute(true);
            // With AutoExecute back on, commands reach the device and get answered again.
            Assert.Equal(device.Version, controller.ReadVersion());
        }

        [Fact]
        public void DeviceClosesTheConnection_ConnectionEventReportsDisconnected()
        {
            var states = new ConcurrentQueue<ENum_ConnectionState>();
            controller.Connection_Event += (s, e) => states.Enqueue(e.Current_Connection);
            // A completed command first proves the connection is up before the device goes away.
            controller.ReadVersion();

            device.Dispose();

            WaitFor(() => states.Contains(ENum_ConnectionState.Disconnected));
            // The 200 ms pause catches any repeated report, so exactly one Disconnected state is
            // allowed.
            System.Threading.Thread.Sleep(200);
            Assert.Equal(ENum_ConnectionState.Disconnected, Assert.Single(states));
        }
    }

    /// <summary>Universal tag commands with the separate data channel at port+10.</summary>
    public sealed class UniversalDataChannelTests : T_StandInTestBase
    {
        public UniversalDataChannelTests() : base(sepDataChannel: true) { }

        [Theory]
        [InlineData('F')]
        [InlineData('A')]
        [InlineData('N')]
        public void UniversalCommands_DataTravelsOnTheDataChannel_AlsoAfterReopen(char ack)
        {
            string text = "DATA-CH-" + ack;

            controller.UniversalTag_Write(1, 1, ack, text);
            // 'D' is the first character of "DATA-CH-".
            WaitFor(() => device.Heads[1].Tag.User[0] == 'D');
            // Close followed by Open must set up the data channel again, so the read below runs on
            // the reopened channel.
            controller.Close();
            controller.Open();

            Assert.Equal(text, controller.UniversalTag_Read(1, 1, ack));
            // Head 3 has only its default tag, so the list is a single hex EPC with no line break.
            Assert.Equal(Convert.ToHexString(device.Heads[3].Tag.Epc), controller.UniversalTagList_Get(3, 5, 1, ack));
        }
    }

    /// <summary>Opening with a data channel that is not served at first.</summary>
    public sealed class DataChannelOpenTests
    {
        [Fact]
        public void Open_AfterTheDataChannelWasRefused_ConnectsTheDataChannel()
        {
            // Port 0 lets the OS pick a free port; the data listener goes on that port + 10.
            var command = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            command.Start();
            int port = ((System.Net.IPEndPoint)command.LocalEndpoint).Port;
            var data = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, port + 10);
            using var controller = new T_Controller(new System.Net.IPEndPoint(System.Net.IPAddress.Loopback, port), 1, true);
            try
            {
                // The data listener is not started yet, so this first Open must fail.
                Assert.ThrowsAny<Exception>(() => controller.Open());
                data.Start();
                controller.Open();

                // Poll waits up to 2,000,000 µs (2 s) for a pending connection on the listening
                // socket, which shows the second Open reached the data channel.
                Assert.True(data.Server.Poll(2000000, System.Net.Sockets.SelectMode.SelectRead));
            }
            finally
            {
                command.Stop();
                data.Stop();
            }
        }
    }

    /// <summary>The serial port, against the stand-in on the other end of a socat pseudo-terminal pair.</summary>
    public sealed class SerialPortTests : IDisposable
    {
        /// <summary>
        /// A unique temp folder per instance, so parallel runs do not share link names.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), "standin-" + Guid.NewGuid().ToString("N"));
        private readonly Process socat;
        private readonly T_StandInDevice device = new T_StandInDevice();

        public SerialPortTests()
        {
            Directory.CreateDirectory(folder);
            // socat creates two linked raw pseudo-terminals with echo off and puts symlinks to
            // them at "device" and "client" in the folder.
            socat = Process.Start(new ProcessStartInfo("socat",
                $"pty,raw,echo=0,link={folder}/device pty,raw,echo=0,link={folder}/client") { UseShellExecute = false });
            // Waits up to 100 × 50 ms = 5 s for both links to appear.
            for (int i = 0; i < 100 && !(File.Exists($"{folder}/device") && File.Exists($"{folder}/client")); i++) System.Threading.Thread.Sleep(50);
        }

        public void Dispose()
        {
            // socat is stopped and waited for before the folder with its links is deleted.
            socat.Kill();
            socat.WaitForExit();
            device.Dispose();
            Directory.Delete(folder, true);
        }

        [Fact]
        public void SerialPort_OpenWriteReadClose()
        {
            device.StartSerial($"{folder}/device");
            // 115200 baud, 8 data bits, no parity, one stop bit, opened on the client end of the
            // pair.
            using var controller = new T_Controller($"{folder}/client", 115200, System.IO.Ports.Parity.None, 8, System.IO.Ports.StopBits.One);

            controller.Open();
            controller.WriteUserData(2, 8, 6, System.Text.Encoding.ASCII.GetBytes("SERIAL"));
            byte[] read = controller.ReadUserData(2, 8, 6);
            controller.Close();

            Assert.Equal(System.Text.Encoding.ASCII.GetBytes("SERIAL"), read);
            // The device's own memory for head 2 is checked too, so the write is proven apart from
            // the read.
            Assert.Equal(System.Text.Encoding.ASCII.GetBytes("SERIAL"), device.Heads[2].Tag.User.Skip(8).Take(6));
        }
    }
}
