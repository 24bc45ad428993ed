/*
 * Tests of tag identity and tag-state commands against the device. Most of them compare what the
 * controller returns with the ids and memory held in the device's per-head tag objects. Select,
 * kill and lock are checked by their effect on later user-data reads and writes. Device refusals
 * surface as Ex_ElnovexProtocol with the device's error code.
 */
using System.Text;
using BIS_V_TCPIP_DLL.Helpers;
using DeviceStandIn;
using Xunit;

namespace BIS_V_TCPIP_DLL.Tests
{
    /// <summary>Tag identity, selection, kill and lock, display, RSSI.</summary>
    public sealed class TagIdentityTests : T_StandInTestBase
    {
        [Fact]
        public void ReadEpcAndTid_ReturnTheTagsIds_WriteEpcChangesTheEpc()
        {
            // The expected ids come from the device's own tag on head 2, not from constants.
            Assert.Equal(device.Heads[2].Tag.Epc, controller.ReadEPC(2));
            Assert.Equal(device.Heads[2].Tag.Tid, controller.ReadTID(2));

            byte[] epc = { 0x30, 0x00, 0x11, 0x22, 0x33, 0x44, 0x55, 0x66 };
            // Eight bytes that differ from the tag's original EPC, so the read-back proves the
            // write.
            controller.WriteEPC(2, epc);

            Assert.Equal(epc, controller.ReadEPC(2));
        }

        [Fact]
        public void ReadTypeAndSerial_ReturnsTheTagsTypeAndSerial()
        {
            // Head 3's tag answers with these ASCII bytes.
            Assert.Equal(Encoding.ASCII.GetBytes("TYPE3SN0000"), controller.ReadTypeAndSerial(3));
        }

        [Fact]
        public void Select_ByEpcOrTid_DirectsTheHeadToThatTag_UntilUnselect()
        {
            var second = new T_StandInTag(1, 1);
            // 0x5A at user byte 0 tells the second tag apart from the default tag, whose byte 0
            // reads as 0x00.
            second.User[0] = 0x5A;
            device.Heads[1].Tags.Add(second);

            controller.Select(1, ENum_DataTypes.EPC, second.Epc.Length, second.Epc, 0, 0, null);
            Assert.Equal(new byte[] { 0x5A }, controller.ReadUserData(1, 0, 1));

            controller.Unselect(1);
            // After Unselect the read falls back to the default tag on the head.
            Assert.Equal(new byte[] { 0x00 }, controller.ReadUserData(1, 0, 1));

            controller.Select(1, ENum_DataTypes.TID, second.Tid.Length, second.Tid, 0, 0, null);
            Assert.Equal(new byte[] { 0x5A }, controller.ReadUserData(1, 0, 1));

            byte[] unknown = { 1, 2, 3, 4 };
            // Four bytes that match no tag's EPC, so the device refuses the selection.
            Assert.Throws<Ex_ElnovexProtocol>(() => controller.Select(1, ENum_DataTypes.EPC, unknown.Length, unknown, 0, 0, null));
        }

        [Fact]
        public void SetKill_TheTagAnswersNoMore()
        {
            byte[] pw = { 0, 0 };
            // Two-byte zero passwords are passed for all four password arguments.
            controller.SetKill(4, pw, pw, pw, pw);

            var ex = Assert.Throws<Ex_ElnovexProtocol>(() => controller.ReadUserData(4, 0, 1));
            // After the kill, the device answers reads with '1', the same code as a missing tag.
            Assert.Equal('1', ex.ErrorCode);
        }

        [Fact]
        public void SetLock_WritesGetMemoryLocked_ReadsStillWork()
        {
            controller.WriteUserData(2, 0, 4, Bytes("KEEP"));

            // After the lock, only writes to the user memory are refused.
            controller.SetLock(2, new byte[] { 0x00 }, new byte[] { 0x03 }, new byte[] { 0x00 }, new byte[] { 0x02 });

            var ex = Assert.Throws<Ex_ElnovexProtocol>(() => controller.WriteUserData(2, 0, 4, Bytes("LOST")));
            Assert.Equal((char)BIS_V_TCPIP_DLL.Communication.ENum_ErrCodes.ERROR_MEMORY_LOCKED, ex.ErrorCode);
            // The data written before the lock is unchanged and still readable.
            Assert.Equal(Bytes("KEEP"), controller.ReadUserData(2, 0, 4));
        }

        [Fact]
        public void SetDisplayOutput_TheDeviceShowsTheText()
        {
            controller.SetDisplayOutput(Bytes("READY 42"));

            Assert.Equal(Bytes("READY 42"), device.Display);
        }

        [Fact]
        public void GetRSSI_ReturnsTheHeadsValues()
        {
            T_RSSI_Parameters rssi = controller.GetRSSI(3, "001");

            Assert.Equal(3u, rssi.HeadNumber);
            // The expected L and Q values are the ones the device returns for head 3.
            Assert.Equal(43u, rssi.LValue);
            Assert.Equal(63u, rssi.QValue);
        }
    }
}
