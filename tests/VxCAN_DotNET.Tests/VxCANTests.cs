using System.Linq;
using Xunit;
using static VxCAN_DotNET.VxCAN_DotNET;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class VxCANTests
{
    static readonly uint BR125K = (uint)CAN_BaudRate.BR_125K;
    uint id;
    byte mode, rtr, len;
    readonly byte[] data = new byte[8];
    double time;
    readonly uint[] nameIds = new uint[8], ids = new uint[8], comBaudRates = new uint[8];
    readonly string[] names = Enumerable.Repeat(new string(' ', 32), 8).ToArray(), versions = new string[8];
    readonly byte[] localPorts = new byte[8];

    byte ListPorts()
    {
        byte total = 0;
        names.CopyTo(versions, 0);
        Assert.Equal(VxCAN_NoError, VxCAN_TotalCANPort(ref total, nameIds, ids, comBaudRates, names, versions, localPorts));
        return total;
    }

    static string Text(char[] buffer) => new string(buffer).Split('\0')[0];

    uint Receive(byte port) => VxCAN_Receive(port, ref id, ref mode, ref rtr, ref len, data, ref time);

    static ushort Waiting(byte port)
    {
        ushort count = 0;
        Assert.Equal(VxCAN_NoError, VxCAN_RxMsgCount(port, ref count));
        return count;
    }

    static void OpenPorts(params byte[] ports)
    {
        VxCAN_SearchCANModule();
        foreach (byte port in ports) Assert.Equal(VxCAN_NoError, VxCAN_OpenCAN(port, BR125K));
    }

    [Fact]
    public void DllVersion()
    {
        char[] version = new char[32];
        Assert.Equal(VxCAN_NoError, VxCAN_DLL_Ver(version));
        Assert.StartsWith("VxCAN", Text(version));
    }

    [Fact]
    public void SearchFindsAllOrTheListedComModules()
    {
        byte percent = 0;
        VxCAN_SearchCANModule();
        Assert.Equal(5, ListPorts());
        Assert.Equal(VxCAN_NoError, VxCAN_IsSearchCANModuleOK(ref percent));
        Assert.Equal(100, percent);
        Assert.Equal(VxCAN_NoError, VxCAN_StopSearch());
        Assert.Equal(VxCAN_NoError, VxCAN_SearchCANModuleEx(2, new byte[] { 5, 3 }, 1, new uint[] { 57600 }));
        Assert.Equal(1, ListPorts());
        Assert.Equal(5u, ids[0]);
    }

    [Fact]
    public void ListsPortsAndOnePortsInfo()
    {
        VxCAN_SearchCANModule();
        ListPorts();
        Assert.Equal((uint)CAN_MODULENAME.NAME_I7530, nameIds[2]);
        Assert.Equal(new uint[] { 3, 3, 5, 0, 0 }, ids[..5]);
        Assert.Equal(new uint[] { 115200, 115200, 57600, 0, 0 }, comBaudRates[..5]);
        Assert.Equal(new byte[] { 1, 2, 1, 1, 2 }, localPorts[..5]);
        Assert.Equal("PISO-CAN200U", names[4]);
        uint moduleId = 9;
        byte[] name = new byte[32];
        Assert.Equal(VxCAN_NoError, VxCAN_GetCANPortInfo(3, ref moduleId, name, new byte[32]));
        Assert.Equal((5u, "I-7530"), (moduleId, System.Text.Encoding.ASCII.GetString(name).Split('\0')[0]));
        Assert.Equal(ERR_VxCANPortError, VxCAN_GetCANPortInfo(6, ref moduleId, name, name));
    }

    [Fact]
    public void OpensAndClosesAPort()
    {
        OpenPorts(1);
        Assert.Equal(ERR_InvalidSetting, VxCAN_OpenCAN(2, 12345));
        Assert.Equal(VxCAN_NoError, VxCAN_CloseCAN(1));
        Assert.Equal(ERR_VxCANPortError, VxCAN_Send(1, 1, 0, 0, 0, data));
    }

    [Fact]
    public void SendReachesOtherOpenPortsAtTheSameBaudRate()
    {
        OpenPorts(1, 2);
        VxCAN_OpenCAN(3, (uint)CAN_BaudRate.BR_250K);
        Assert.Equal(VxCAN_NoError, VxCAN_Send(1, 0x7FF, 0, 0, 1, data));
        Assert.Equal(ERR_InvalidSetting, VxCAN_Send(1, 1, 0, 0, 9, data));
        Assert.Equal(ERR_InvalidSetting, VxCAN_Send(1, 0x800, 0, 0, 0, data));
        Assert.Equal((0, 1, 0), (Waiting(1), Waiting(2), Waiting(3)));
    }

    [Fact]
    public void ReceivesTheOldestFrameFirst()
    {
        OpenPorts(1, 2);
        VxCAN_Send(1, 0x1ABCDEF0, 1, 0, 3, new byte[] { 1, 2, 3 });
        VxCAN_Send(1, 0x12, 0, 1, 0, data);
        Assert.Equal(2, Waiting(2));
        Assert.Equal(VxCAN_NoError, Receive(2));
        Assert.Equal((0x1ABCDEF0u, 1, 0, 3), (id, mode, rtr, len));
        Assert.Equal(new byte[] { 1, 2, 3 }, data[..3]);
        Assert.Equal(VxCAN_NoError, Receive(2));
        Assert.Equal((0x12u, 1), (id, rtr));
        Assert.Equal(ERR_CANIN_EMPTY, Receive(2));
    }
}
