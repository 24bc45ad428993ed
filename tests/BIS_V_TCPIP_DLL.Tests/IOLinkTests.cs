/*
 * Round-trip tests for the IO-Link commands, each run against a fresh device and an already opened
 * controller from T_StandInTestBase. Most tests write through the controller and read back through
 * it. Some instead check the device's own state (IoLinkMemory, IoLinkPins) so that a symmetric bug
 * in write and read cannot pass unseen. The wrapped tests follow the per-buffer DataOUT/DataIN
 * events the controller raises while it runs the buffered handshake.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using BIS_V_TCPIP_DLL.Helpers;
using Xunit;

namespace BIS_V_TCPIP_DLL.Tests
{
    /// <summary>IO-Link configuration, sync and async data, pins.</summary>
    public sealed class IOLinkTests : T_StandInTestBase
    {
        [Fact]
        public void ConfigWriteThenConfigRead_ReturnsTheFortyBytes()
        {
            var config = new T_IOLinkConfig();
            // Distinct bytes 0x40, 0x41, ... make a shifted or truncated read-back fail the
            // comparison.
            for (int i = 0; i < config.ConfigBytes_ba.Length; i++) config.ConfigBytes_ba[i] = (byte)(0x40 + i);

            controller.IOlink_ConfigWrite(config);

            Assert.Equal(config.ConfigBytes_ba, controller.IOlink_ConfigRead().ConfigBytes_ba);
        }

        [Fact]
        public void SyncWriteThenSyncRead_ReturnsTheData()
        {
            controller.IOlink_SyncWrite(100, 5, Bytes("SYNC!"));

            Assert.Equal(Bytes("SYNC!"), controller.IOlink_SyncRead(100, 5));
        }

        [Fact]
        public void WrappedWriteThenWrappedRead_RunTheHandshake_AndRaiseTheBufferEvents()
        {
            // Fifty bytes 1..50 with no zero, so any unfilled position in the device memory would
            // show up.
            byte[] data = Enumerable.Range(0, 50).Select(i => (byte)(i + 1)).ToArray();
            var sent = new List<byte[]>();
            var received = new List<byte[]>();
            // Cloning keeps each recorded buffer as it was when the event was raised.
            controller.IOLink_SYNC_DataOUT_Event += (s, e) => sent.Add((byte[])e.Data.Clone());
            controller.IOLink_SYNC_DataIN_Event += (s, e) => received.Add(e.Data);

            controller.IOlink_SyncWrite_Wrapped(10, 0x0120, 50, data);
            byte[] read = controller.IOlink_SyncRead_Wrapped(10, 0x0120, 50);

            Assert.Equal(data, read);
            Assert.Equal(data, device.IoLinkMemory.Skip(0x0120).Take(50));
            // With 10-byte buffers carrying 8 data bytes each, 50 bytes take 7 data buffers plus
            // one before and one after, so 9 per transfer; the write and the read each raise nine
            // DataOUT events, giving 18.
            Assert.Equal(2 * (1 + 7 + 1), sent.Count);
            Assert.All(sent.Concat(received), b => Assert.Equal(10, b.Length));
            // The first data buffer holds data[0..7] right after its leading byte, which pins the
            // payload's place in the frame.
            Assert.Equal(data.Take(8), sent[1].Skip(1).Take(8));
        }

        [Fact]
        public void DoSkipWrapCycles_FromAnotherThread_EndsARunningWrappedTransfer()
        {
            byte[] data = new byte[40000];
            int buffers = 0;
            controller.IOLink_SYNC_DataOUT_Event += (s, e) => Interlocked.Increment(ref buffers);

            // The transfer runs on a pool thread so this thread can cancel it while it is still
            // looping.
            Task transfer = Task.Run(() => controller.IOlink_SyncWrite_Wrapped(6, 0, (uint)data.Length, data));
            // Waiting for five buffers makes sure the wrapped loop has started before the skip is
            // requested.
            WaitFor(() => buffers >= 5);
            controller.DoSkipWrapCycles();

            Assert.True(transfer.Wait(5000));
            // A count well below 10000 shows the loop stopped early instead of running out all
            // 40000 bytes.
            Assert.True(buffers < data.Length / 4);
        }

        [Fact]
        public void AsyncWriteThenAsyncRead_ReturnsTheData()
        {
            controller.IOlink_AsyncWrite(0x40, 2, 6, Bytes("PARAM1"));

            Assert.Equal(Bytes("PARAM1"), controller.IOlink_AsyncRead(0x40, 2));
            // Index 0x10, subindex 0 is preset on the device and was never written by this test.
            Assert.Equal(Bytes("STAND-IN"), controller.IOlink_AsyncRead(0x10, 0));
        }

        [Fact]
        public void SetOutputThenGetInput_ReturnsThePinValue()
        {
            controller.IOlink_SetOutput(3, 1);
            // The device's pin table is checked directly, so SetOutput is proven apart from
            // GetInput.
            Assert.Equal(1, device.IoLinkPins[3]);
            Assert.Equal(1u, controller.IOlink_GetInput(3));

            controller.IOlink_SetOutput(3, 0);
            Assert.Equal(0u, controller.IOlink_GetInput(3));
        }
    }
}
