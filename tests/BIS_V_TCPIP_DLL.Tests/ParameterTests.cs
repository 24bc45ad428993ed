/*
 * Parameter, antenna-power, login and selection tests against the device, each on a freshly opened
 * controller. Settings go out through the controller's Set/Write calls and come back through the
 * matching Get/Read calls. Where no read exists, the test looks at the device's Heads table. Error
 * paths are checked through the Ex_ElnovexProtocol the controller throws when the device answers
 * with a NAK.
 */
using System.Text;
using BIS_V_TCPIP_DLL.Helpers;
using Xunit;

namespace BIS_V_TCPIP_DLL.Tests
{
    /// <summary>Parameters, antenna power, auto setup, UHF login and selections.</summary>
    public sealed class ParameterTests : T_StandInTestBase
    {
        [Fact]
        public void WriteParameterThenReadParameter_ReturnsTheBytes_UnknownIdThrows()
        {
            byte[] value = { 7 };
            // The value is passed by ref, so the array itself is handed to the call.
            controller.WriteParameter(2, 0x0002, ref value);

            Assert.Equal(new byte[] { 7 }, controller.ReadParameter(2, 0x0002));
            // 0x0BAD is not an id the device knows, so its NAK comes back as an exception rather
            // than as empty data.
            var ex = Assert.Throws<Ex_ElnovexProtocol>(() => controller.ReadParameter(2, 0x0BAD));
            // ErrorCode is a char, so the enum member is cast to char before comparing.
            Assert.Equal((char)BIS_V_TCPIP_DLL.Communication.ENum_ErrCodes.ERROR_PARAMETER, ex.ErrorCode);
        }

        [Fact]
        public void AutoSetup_IsWrittenAndReadBack_CustomParameterIsKept()
        {
            controller.Write_AutoSetup(3, true);
            // Read_AutoSetup reports the flag as 1 or 0, not as a bool.
            Assert.Equal(1, controller.Read_AutoSetup(3));
            controller.Write_AutoSetup(3, false);
            Assert.Equal(0, controller.Read_AutoSetup(3));

            controller.SetCustomParameter(3, 5);
            // No read command is used here, so the device's head record is inspected instead.
            Assert.Equal(5, device.Heads[3].CustomParameter);
        }

        [Fact]
        public void DeviceHeadAndNetParameters_AreSetAndReadBack()
        {
            // Heads 1 and 3 on and 2 and 4 off, so a swapped or shifted bit would fail one of the
            // two assertions below.
            var dev = new T_DeviceParameters { IsDisplay_bool = true, IsMultimode_bool = true, IsHead1_ON_bool = true, IsHead2_ON_bool = false, IsHead3_ON_bool = true, IsHead4_ON_bool = false };
            var head = new T_HeadParameters { HeadNumber = 2, CompCount_I = 12, ParamStartAddress_I = 300, ParamBytelength_I = 64, CPStatus_On_bool = true, DCType = ENum_DataCarrier_Type.Mifare };
            var net = new T_NetParameters { Address1 = 127, Address2 = 0, Address3 = 0, Address4 = 9, Netmask1 = 255, Gateway4 = 1, IsStatic_bool = true };

            controller.SetDeviceParameter(dev);
            controller.SetHeadParameter(head);
            controller.SetNetParameter(net);

            T_DeviceParameters devRead = controller.GetDeviceParameter();
            Assert.True(devRead.IsDisplay_bool && devRead.IsMultimode_bool && devRead.IsHead1_ON_bool && devRead.IsHead3_ON_bool);
            Assert.False(devRead.IsHead2_ON_bool || devRead.IsHead4_ON_bool);
            // Comparing ParamBytes_ba checks the whole encoded head block at once; the single
            // fields after it check that decoding also works.
            Assert.Equal(head.ParamBytes_ba, controller.GetHeadParameter(2).ParamBytes_ba);
            Assert.Equal(300u, controller.GetHeadParameter(2).ParamStartAddress_I);
            Assert.Equal(ENum_DataCarrier_Type.Mifare, controller.GetHeadParameter(2).DCType);
            Assert.Equal(net.ParamBytes_ba, controller.GetNetParameter().ParamBytes_ba);
            Assert.Equal(9u, controller.GetNetParameter().Address4);
        }

        [Fact]
        public void SetAntennaPowerThenGetAntennaPower_ReturnsIt()
        {
            controller.SetAntennaPower(4, "27");

            Assert.Equal("27", controller.GetAntennaPower(4));
            // Head 1 was never set, so it still reports the device's default of "20".
            Assert.Equal("20", controller.GetAntennaPower(1));

            controller.SetAntennaPower(4, "5");
            // The device answers with two digits, so "5" comes back zero-padded as "05".
            Assert.Equal("05", controller.GetAntennaPower(4));
        }

        [Fact]
        public void UHF_Login_AcceptsTheAccount_RefusesAWrongPassword_LogoutGoesBackToUser()
        {
            // Head 1 stays the current head: the login goes to the head it is given.
            Assert.True(controller.UHF_Login(3, "admin", "admin"));
            Assert.Equal("admin", controller.UHF_Get_UserName(3));
            // Head 1 still shows "user", so the login changed only head 3.
            Assert.Equal("user", controller.UHF_Get_UserName(1));

            Assert.False(controller.UHF_Login(3, "expert", "wrong"));
            // A refused login leaves no user name on that head, not the previous one.
            Assert.Equal("", controller.UHF_Get_UserName(3));

            Assert.True(controller.UHF_Logout(3));
            Assert.Equal("user", controller.UHF_Get_UserName(3));
        }

        [Fact]
        public void UHF_WriteSelection_WritesTheSelectedTag_ReadSelectionReturnsIt_UnknownIdNaks()
        {
            // A second tag on head 1 gives the selection something to choose besides the default
            // tag.
            var second = new DeviceStandIn.T_StandInTag(1, 1);
            device.Heads[1].Tags.Add(second);
            byte[] epc = second.Epc, data = Encoding.ASCII.GetBytes("SELECTED");

            controller.UHF_WriteSelection(1, ENum_DataTypes.EPC, ref epc, ENum_DataTypes.USER, 16, 8, ref data);

            Assert.Equal(data, controller.UHF_ReadSelection(1, ENum_DataTypes.EPC, epc, ENum_DataTypes.USER, 16, 8));
            // Without a selection the read goes to the default tag, whose bytes 16..23 are still
            // zero, which shows the selected write reached only the second tag.
            Assert.Equal(new byte[8], controller.ReadUserData(1, 16, 8));
            byte[] unknown = { 9, 9, 9, 9 };
            // An EPC that matches no tag makes the device NAK the selection.
            Assert.Throws<Ex_ElnovexProtocol>(() => controller.UHF_ReadSelection(1, ENum_DataTypes.EPC, unknown, ENum_DataTypes.USER, 16, 8));
        }
    }
}
