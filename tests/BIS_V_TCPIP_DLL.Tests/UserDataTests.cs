/*
 * Tests of version reads, user-memory reads and writes, copy and NAK handling against the device,
 * each on a freshly opened controller. Expected data is written straight into the device's tag
 * memory or read back from it, so each command is checked against the device's real state. A
 * second class covers calls made before Open.
 */
using System;
using System.Linq;
using BIS_V_TCPIP_DLL.Helpers;
using Xunit;

namespace BIS_V_TCPIP_DLL.Tests
{
    /// <summary>Version, user data reads and writes, copy, and device errors.</summary>
    public sealed class UserDataTests : T_StandInTestBase
    {
        [Fact]
        public void ReadVersion_ReturnsTheTextAndDetectsTheHeadTypes()
        {
            T_AsyncMess_Info info = null;
            // The parsed unsolicited message arrives as e.UserState, cast to T_AsyncMess_Info.
            controller.ReceivedASYNCBytes_event += (s, e) => info = (T_AsyncMess_Info)e.UserState;

            Assert.Equal(device.Version, controller.ReadVersion());

            // Sends an unsolicited "T1" frame with its BCC, which the controller must parse into
            // head type BIS_VL.
            device.SendUnsolicited(DeviceStandIn.T_StandInDevice.WithBcc(Bytes("T1")));
            WaitFor(() => info != null);
            Assert.Equal(ENum_Head_CLMU_Type.BIS_VL, info.HeadType);
        }

        [Fact]
        public void ReadUserData_AndExt_ReturnTheMemory_AlsoOverSeveralPackets()
        {
            // i * 7 cast to byte wraps around, giving 300 varied bytes, written at offset 40 of
            // head 2's tag.
            byte[] data = Enumerable.Range(0, 300).Select(i => (byte)(i * 7)).ToArray();
            Array.Copy(data, 0, device.Heads[2].Tag.User, 40, 300);

            Assert.Equal(data, controller.ReadUserData(2, 40, 300));
            Assert.Equal(data, controller.ReadUserDataExt(2, 40, 300));
            // Address 50 is 10 bytes into the block that starts at 40, so the expected bytes are
            // data[10..29].
            Assert.Equal(data.Skip(10).Take(20), controller.ReadUserDataExt(2, 50, 20));
        }

        [Fact]
        public void WriteUserData_AndExt_ChangeTheMemory()
        {
            byte[] first = Bytes("first range");
            // 1500 bytes cast from 0..1499 repeat every 256 values.
            byte[] large = Enumerable.Range(0, 1500).Select(i => (byte)i).ToArray();

            controller.WriteUserData(1, 10, (uint)first.Length, first);
            controller.WriteUserDataExt(3, 100, (uint)large.Length, large);

            Assert.Equal(first, controller.ReadUserData(1, 10, (uint)first.Length));
            Assert.Equal(large, controller.ReadUserDataExt(3, 100, (uint)large.Length));
        }

        [Fact]
        public void WriteConstant_FillsTheRange()
        {
            controller.WriteConstant(1, 5, 8, 0xAB);

            // Reading 10 bytes from address 4 puts one untouched zero byte on each side of the
            // eight 0xAB bytes at 5..12.
            Assert.Equal(new byte[] { 0, 0xAB, 0xAB, 0xAB, 0xAB, 0xAB, 0xAB, 0xAB, 0xAB, 0 }, controller.ReadUserData(1, 4, 10));
        }

        [Fact]
        public void InitCRC_AndExt_StoreTheirData()
        {
            byte[] crc = Bytes("CRC-DATA");
            // i % 251 gives 1100 bytes whose pattern does not line up with 256-byte boundaries.
            byte[] crcExt = Enumerable.Range(0, 1100).Select(i => (byte)(i % 251)).ToArray();

            controller.InitCRC(2, 0, (uint)crc.Length, crc);
            controller.InitCRCExt(4, 200, (uint)crcExt.Length, crcExt);

            Assert.Equal(crc, controller.ReadUserData(2, 0, (uint)crc.Length));
            Assert.Equal(crcExt, controller.ReadUserDataExt(4, 200, (uint)crcExt.Length));
        }

        [Fact]
        public void Copy_CopiesMemoryFromOneHeadsTagToAnothers()
        {
            controller.WriteUserData(1, 0, 6, Bytes("SOURCE"));

            // "SOURCE" is written at address 0 on head 1 and has to appear at address 30 on head
            // 2.
            controller.Copy(0, 30, 6, 1, 2);

            Assert.Equal(Bytes("SOURCE"), controller.ReadUserData(2, 30, 6));
        }

        [Fact]
        public void DeviceNak_ThrowsWithTheErrorCode_AndTheNextCallWorks()
        {
            device.Heads[3].Tags.Clear();

            // 2040 + 16 = 2056 runs past the tag memory, so the device NAKs with '7'.
            var pastMemory = Assert.Throws<Ex_ElnovexProtocol>(() => controller.ReadUserData(1, 2040, 16));
            // Head 3 has no tags left, so this write is NAKed with '1'.
            var noTag = Assert.Throws<Ex_ElnovexProtocol>(() => controller.WriteUserData(3, 0, 2, Bytes("AB")));

            Assert.Equal('7', pastMemory.ErrorCode);
            // The message is "NAK: " followed by the error enum member's name.
            Assert.Equal("NAK: " + nameof(BIS_V_TCPIP_DLL.Communication.ENum_ErrCodes.PROTOCOL_ERROR), pastMemory.Message);
            Assert.Equal('1', noTag.ErrorCode);
            Assert.Equal("NAK: " + nameof(BIS_V_TCPIP_DLL.Communication.ENum_ErrCodes.NO_TAG), noTag.Message);
            // After two NAKs in a row, a normal read on the same connection must still work.
            Assert.Equal(new byte[4], controller.ReadUserData(1, 0, 4));
        }
    }

    /// <summary>Calls made before Open.</summary>
    public sealed class BeforeOpenTests : T_StandInTestBase
    {
        /// <summary>
        /// open: false keeps the controller closed when the test starts.
        /// </summary>
        public BeforeOpenTests() : base(open: false) { }

        [Fact]
        public void BeforeOpen_ReadReturnsNullAndWriteSendsNothing_AfterOpenBothWork()
        {
            Assert.Null(controller.ReadUserData(1, 0, 4));
            controller.WriteUserData(1, 0, 4, Bytes("DATA"));
            // Zero frames at the device confirm the write before Open sent nothing.
            Assert.Equal(0, device.FramesReceived);

            controller.Open();
            controller.WriteUserData(1, 0, 4, Bytes("DATA"));

            Assert.Equal(Bytes("DATA"), controller.ReadUserData(1, 0, 4));
        }
    }
}
