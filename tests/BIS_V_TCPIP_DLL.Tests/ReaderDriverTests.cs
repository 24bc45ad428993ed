/*
 * Tests for ElnovexBIS018JRFTagReader, which is driven over TCP against a T_StandInDevice started
 * on its own port. xUnit creates a new instance, and so a new device and reader, for each test,
 * and calls Dispose afterwards. The driver reports failures to its IExceptionHandler, not as
 * exceptions. T_RecordingHandler collects them, so tests check Result flags and the handled list
 * together. The device's counters (Accepted, FramesReceived, OpenConnections) show what actually
 * went over the wire.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using DeviceStandIn;
using LORVARA.LordaRia.IO;
using LORVARA.LordaRia.IO.Elnovex;
using LORVARA.LordaRia.Shared;
using Xunit;

namespace BIS_V_TCPIP_DLL.Tests
{
    /// <summary>The reader driver, through the real T_Controller, against the stand-in device.</summary>
    public sealed class ReaderDriverTests : IDisposable
    {
        /// <summary>
        /// Collects every exception the reader hands over, so a test can count them and check their
        /// types.
        /// </summary>
        private sealed class T_RecordingHandler : IExceptionHandler
        {
            public readonly List<Exception> Handled = new List<Exception>();
            /// <summary>
            /// The lock keeps Add correct if the reader calls Handle from more than one thread.
            /// </summary>
            public void Handle(Exception exception) { lock (Handled) Handled.Add(exception); }
        }

        private readonly T_StandInDevice device = new T_StandInDevice();
        private readonly T_RecordingHandler handler = new T_RecordingHandler();
        private readonly ElnovexBIS018JRFTagReader reader;

        public ReaderDriverTests()
        {
            device.Start();
            // The device reports its port as an int, while the reader takes a ushort.
            reader = new ElnovexBIS018JRFTagReader(handler, "127.0.0.1", (ushort)device.Port);
        }

        public void Dispose()
        {
            reader.Dispose();
            device.Dispose();
        }

        private static void WaitFor(Func<bool> condition)
        {
            // Polls every 10 ms for up to 200 tries, about 2 s, then asserts the condition once
            // more so that a timeout fails the test.
            for (int i = 0; i < 200 && !condition(); i++) Thread.Sleep(10);
            Assert.True(condition());
        }

        [Fact]
        public void Connect_SetsConnectedAndRaisesPropertyChanged_SecondConnectDoesNotReopen()
        {
            var changed = new List<string>();
            reader.PropertyChanged += (s, e) => changed.Add(e.PropertyName);

            Assert.True(reader.Connect());
            Assert.True(reader.Connected);
            Assert.Contains(nameof(reader.Connected), changed);

            // A second Connect on an open reader must still report true.
            Assert.True(reader.Connect());
            WaitFor(() => device.Accepted == 1);
            // The extra 100 ms gives a second accept time to show up before the count is checked.
            Thread.Sleep(100);
            Assert.Equal(1, device.Accepted);
        }

        [Fact]
        public void DisconnectThenConnect_ReadsAgain()
        {
            Assert.True(reader.Connect());
            // The code written before the disconnect stays in the device, so the read after
            // reconnecting proves the new connection works.
            Assert.True(reader.WriteCode("FIRST"));
            Assert.True(reader.Disconnect());
            Assert.False(reader.Connected);

            Assert.True(reader.Connect());
            var read = reader.ReadCode(1, 0, 5);

            Assert.True(read.Result, read.Message);
            Assert.Equal("FIRST", read.Obj);
            // A clean reconnect must not pass anything to the handler.
            Assert.Empty(handler.Handled);
        }

        [Fact]
        public void IsReachable_Loopback_True()
        {
            Assert.True(reader.IsReachable());
        }

        [Fact]
        public async Task WriteCodeThenReadCode_ReturnsTheCodeAndRaisesDataEvents()
        {
            var sent = new TaskCompletionSource<CommunicationDataEventArgs>();
            var received = new TaskCompletionSource<CommunicationDataEventArgs>();
            // TrySetResult keeps only the first event of each kind and ignores later ones.
            reader.DataSent += (s, e) => sent.TrySetResult(e);
            reader.DataReceived += (s, e) => received.TrySetResult(e);
            Assert.True(reader.Connect());

            Assert.True(reader.WriteCode("CODE-0001"));
            var read = reader.ReadCode(1, 0, 9);

            Assert.True(read.Result, read.Message);
            Assert.Equal("CODE-0001", read.Obj);
            byte[] bytes = System.Text.Encoding.ASCII.GetBytes("CODE-0001");
            // WaitAsync bounds each wait at 2 s, so a missing event fails instead of hanging.
            foreach (var (e, action) in new[] { (await sent.Task.WaitAsync(TimeSpan.FromSeconds(2)), CommunicationAction.Sent),
                                                (await received.Task.WaitAsync(TimeSpan.FromSeconds(2)), CommunicationAction.Received) })
            {
                Assert.Equal(action, e.Action);
                Assert.Equal("CODE-0001", e.Message);
                Assert.Equal(bytes, e.RawData);
            }
        }

        [Fact]
        public void TwoCodesAtTwoAddresses_EachReadsBackItsOwn()
        {
            Assert.True(reader.Connect());

            Assert.True(reader.WriteCode(1, 0, "ALPHA"));
            Assert.True(reader.WriteCode(1, 100, "BRAVO"));

            Assert.Equal("ALPHA", reader.ReadCode(1, 0, 5).Obj);
            Assert.Equal("BRAVO", reader.ReadCode(1, 100, 5).Obj);
        }

        [Fact]
        public void LimitChecks_FailCallTheHandlerAndSendNothing()
        {
            Assert.True(reader.Connect());
            int frames = device.FramesReceived;

            // Every request ends beyond byte 1024: 1025 bytes from 0, 1000+25=1025, and 1020 plus
            // the 8 characters of "TOO LONG" = 1028.
            Assert.False(reader.ReadCode(1, 0, 1025).Result);
            Assert.False(reader.ReadCode(1, 1000, 25).Result);
            Assert.False(reader.WriteCode(1, 1020, "TOO LONG"));

            // Each of the three rejections goes to the handler once.
            Assert.Equal(3, handler.Handled.Count);
            // An unchanged frame count shows the limits are checked before anything is sent.
            Assert.Equal(frames, device.FramesReceived);
        }

        [Fact]
        public void ReadCode_DeviceNak_FailsAndCallsTheHandler()
        {
            Assert.True(reader.Connect());

            // The device NAKs head 7, so this exercises the protocol-error path, not a local
            // check.
            var read = reader.ReadCode(7, 0, 10);

            Assert.False(read.Result);
            Assert.IsType<BIS_V_TCPIP_DLL.Helpers.Ex_ElnovexProtocol>(Assert.Single(handler.Handled));
        }

        [Fact]
        public async Task AsyncForms_GiveTheSameResults()
        {
            Assert.True(await reader.ConnectAsync());
            Assert.True(await reader.IsReachableAsync());
            Assert.True(await reader.WriteCodeAsync("ASYNC"));

            var read = await reader.ReadCodeAsync(1, 0, 5);
            Assert.True(read.Result, read.Message);
            Assert.Equal("ASYNC", read.Obj);

            Assert.True(await reader.DisconnectAsync());
            Assert.False(reader.Connected);
        }

        [Fact]
        public void Dispose_Disconnects()
        {
            Assert.True(reader.Connect());
            // The wait makes sure the device has seen the connection before Dispose, so the later
            // drop to 0 means something.
            WaitFor(() => device.OpenConnections == 1);

            reader.Dispose();

            Assert.False(reader.Connected);
            WaitFor(() => device.OpenConnections == 0);
        }
    }
}
