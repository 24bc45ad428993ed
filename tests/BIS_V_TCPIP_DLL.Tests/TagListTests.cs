/*
 * Tag-list and bulk-memory tests with three tags on head 2. The constructor adds two tags to the
 * one the head already has, writes a distinct ASCII marker into each tag's user memory at offset
 * 10, and sets head 2 on the controller. List calls that take no head argument therefore go to
 * head 2. Expected values are built from the device's tag objects, in the device's list order.
 */
using System.Linq;
using BIS_V_TCPIP_DLL.Helpers;
using DeviceStandIn;
using Xunit;

namespace BIS_V_TCPIP_DLL.Tests
{
    /// <summary>Counting and listing tags, tag type and ID, bulk reads and writes; three tags on head 2.</summary>
    public sealed class TagListTests : T_StandInTestBase
    {
        private readonly T_StandInTag[] tags;

        public TagListTests()
        {
            device.Heads[2].Tags.Add(new T_StandInTag(2, 1));
            device.Heads[2].Tags.Add(new T_StandInTag(2, 2));
            // The snapshot fixes the order the tag lists are expected in.
            tags = device.Heads[2].Tags.ToArray();
            // Each tag gets "tag0-data", "tag1-data" or "tag2-data" at user offset 10, so bulk
            // results can be matched to the right tag.
            for (int i = 0; i < tags.Length; i++) Bytes($"tag{i}-data").CopyTo(tags[i].User, 10);
            // Makes head 2 the controller's current head; the list calls below read it from there.
            controller.Set_BIS_V_Head(2);
        }

        [Fact]
        public void GetNumberOfTags_CountsTheTagsOnTheHead()
        {
            Assert.Equal(3, controller.GetNumberOfTags(2, "0"));
            // Head 1 was left alone and keeps its single default tag.
            Assert.Equal(1, controller.GetNumberOfTags(1, "0"));
        }

        [Fact]
        public void GetMultipleTags_ListsEpcsOrTids_AtMostMax_OverSeveralPackets()
        {
            T_TagList epcs = controller.GetMultipleTags(true, 10, "0");
            // A maximum of 2 must cut the list to the first two of the three tags.
            T_TagList tids = controller.GetMultipleTags(false, 2, "0");

            Assert.Equal(tags.Select(t => t.Epc), epcs.Tags.Select(t => t.ID_ba));
            Assert.Equal("EPC", epcs.IDType);
            Assert.Equal(tags.Take(2).Select(t => t.Tid), tids.Tags.Select(t => t.ID_ba));
            Assert.Equal("TID", tids.IDType);
        }

        [Fact]
        public void GetMultipleTagsExt_CarriesPcRssiAndTimeStamp()
        {
            T_TagList list = controller.GetMultipleTagsExt(true, 10, "0");

            Assert.Equal(tags.Select(t => t.Epc), list.Tags.Select(t => t.ID_ba));
            // 6 << 3 is 0x30, the value the device puts in the first PC byte; the second byte is
            // zero.
            Assert.All(list.Tags, t => Assert.Equal(new byte[] { 6 << 3, 0 }, t.PC_ba));
            Assert.All(list.Tags, t => Assert.Equal(Bytes("042"), t.RSSI_ba));
            // Only the length of the time stamp is checked, because its value is not fixed.
            Assert.All(list.Tags, t => Assert.Equal(9, t.TimeStamp_ba.Length));
            Assert.All(list.Tags, t => Assert.Equal(2, t.Head));
        }

        [Fact]
        public void GetMultipleTags_HeadWithoutTags_GivesAnEmptyList()
        {
            device.Heads[3].Tags.Clear();
            controller.Set_BIS_V_Head(3);

            // A head without tags yields an empty Tags list, not null, for both the plain and the
            // extended call.
            Assert.Empty(controller.GetMultipleTags(true, 10, "0").Tags);
            Assert.Empty(controller.GetMultipleTagsExt(true, 10, "0").Tags);
        }

        [Fact]
        public void UHF_CheckSynchron_ReturnsTheSameTags()
        {
            T_TagList list = controller.UHF_CheckSynchron(true, 10);

            Assert.Equal(tags.Select(t => t.Epc), list.Tags.Select(t => t.ID_ba));
            Assert.Equal(3, list.NumberOfTags);
        }

        [Fact]
        public void GetTagTypeAndID_GivesOneEntryPerHead()
        {
            device.Heads[4].Tags.Clear();

            // Only head 4's tags were cleared, so it must come back as not present while heads 1
            // to 3 report a tag.
            T_TagList_CLMU list = controller.GetTagTypeAndID(12);

            Assert.Equal(new[] { ENum_Head_CLMU_Type.BIS_VL, ENum_Head_CLMU_Type.BIS_VM, ENum_Head_CLMU_Type.BIS_VU, ENum_Head_CLMU_Type.BIS_C },
                         list.Tags.Select(t => t.HeadType));
            Assert.Equal(ENum_DataCarrier_L_Type.BIS_L_1xx_01, list.Tags[0].DataCarrier_L_Type);
            Assert.Equal(ENum_DataCarrier_M_Type.BIS_M_1xx_05, list.Tags[1].DataCarrier_M_Type);
            // Head 1 identifies its tag by TID and head 3 by EPC, so each entry is compared with
            // the matching id.
            Assert.Equal(device.Heads[1].Tag.Tid, list.Tags[0].ID_ba);
            Assert.Equal(device.Heads[3].Tag.Epc, list.Tags[2].ID_ba);
            Assert.Equal(T_StatusByte_CLMU.CT_Present, list.Tags[2].Status);
            Assert.Equal(T_StatusByte_CLMU.CT_NotPresent, list.Tags[3].Status);
        }

        [Fact]
        public void ReadUserDataBulk_AndExt_ReturnEveryTagsData()
        {
            byte[] plain = controller.ReadUserDataBulk(2, 10, 40, "0", 10);
            byte[] ext = controller.ReadUserDataBulkExt(2, 10, 40, "0", 10, "U");

            // The plain bulk read concatenates 40 bytes from each tag in list order, 120 bytes in
            // total.
            Assert.Equal(tags.SelectMany(t => t.User.Skip(10).Take(40)), plain);
            // The extended form puts each tag's EPC in front of that tag's 40 bytes.
            Assert.Equal(tags.SelectMany(t => t.Epc.Concat(t.User.Skip(10).Take(40))), ext);
        }

        [Fact]
        public void WriteUserDataBulk_AndExt_WriteIntoEveryTag()
        {
            controller.WriteUserDataBulk(2, 100, 5, "0", 10, Bytes("BULK1"));
            controller.WriteUserDataBulkExt(2, 200, 5, "0", 10, Bytes("BULK2"), "U");

            Assert.All(tags, t => Assert.Equal(Bytes("BULK1"), t.User.Skip(100).Take(5)));
            // "BULK1" three times, once per tag, confirms every tag took the write.
            Assert.Equal(Bytes("BULK1BULK1BULK1"), controller.ReadUserDataBulk(2, 100, 5, "0", 10));
            // A single-tag read on head 2 returns the same bytes, since every tag now holds them.
            Assert.Equal(Bytes("BULK2"), controller.ReadUserData(2, 200, 5));
            Assert.All(tags, t => Assert.Equal(Bytes("BULK2"), t.User.Skip(200).Take(5)));
        }
    }
}
