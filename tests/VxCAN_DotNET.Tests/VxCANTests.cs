using System;
using System.IO;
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

    static void InTempFolder(Action test)
    {
        string current = Directory.GetCurrentDirectory(), folder = Directory.CreateTempSubdirectory().FullName;
        Directory.SetCurrentDirectory(folder);
        try { test(); }
        finally
        {
            Directory.SetCurrentDirectory(current);
            Directory.Delete(folder, true);
        }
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

    [Fact]
    public void SendAndReceiveWithALogFile() => InTempFolder(() =>
    {
        OpenPorts(1, 2);
        Assert.Equal(VxCAN_NoError, VxCAN_Send_And_Log(1, 0x5A, 0, 0, 2, new byte[] { 0xAB, 0xCD }, "can.txt"));
        Assert.Equal(ERR_VxCANPortError, VxCAN_Send_And_Log(3, 0x5B, 0, 0, 0, data, "can.txt"));
        Assert.Equal(VxCAN_NoError, VxCAN_Receive_And_Log(2, ref id, ref mode, ref rtr, ref len, data, ref time, "can.txt"));
        Assert.Equal(ERR_CANIN_EMPTY, VxCAN_Receive_And_Log(2, ref id, ref mode, ref rtr, ref len, data, ref time, "can.txt"));
        string[] lines = File.ReadAllLines("can.txt");
        Assert.Equal(2, lines.Length);
        Assert.EndsWith(" Tx 1 5A 0 0 2 AB CD", lines[0]);
        Assert.EndsWith(" Rx 2 5A 0 0 2 AB CD", lines[1]);
    });

    [Fact]
    public void StatusOverrunResetAndClearing()
    {
        OpenPorts(1, 2);
        uint module = 9, chip = 0;
        for (int i = 0; i < 1001; i++) VxCAN_Send(1, 1, 0, 0, 0, data);
        Assert.Equal(VxCAN_NoError, VxCAN_CANStatus(2, ref module, ref chip));
        Assert.Equal((1000, 0u, 15u), (Waiting(2), module, chip));
        Assert.Equal(VxCAN_NoError, VxCAN_ClearRxBuffer(2));
        VxCAN_CANStatus(2, ref module, ref chip);
        Assert.Equal((0, 12u), (Waiting(2), chip));
        VxCAN_Send(1, 1, 0, 0, 0, data);
        Assert.Equal(VxCAN_NoError, VxCAN_ClearTxBuffer(2));
        Assert.Equal(VxCAN_NoError, VxCAN_ResetCAN(2));
        Assert.Equal(0, Waiting(2));
        Assert.Equal(ERR_VxCANPortError, VxCAN_ResetCAN(3));
        Assert.Equal(ERR_VxCANPortError, VxCAN_CANStatus(3, ref module, ref chip));
    }

    [Fact]
    public void SystemLogWhileEnabled() => InTempFolder(() =>
    {
        OpenPorts(1, 2);
        Assert.Equal(VxCAN_NoError, VxCAN_EnableSystemLog(1, 1));
        VxCAN_Send(1, 0x21, 0, 0, 0, data);
        VxCAN_EnableSystemLog(1, 0);
        VxCAN_Send(1, 0x22, 0, 0, 0, data);
        Assert.EndsWith(" Tx 1 21 0 0 0", Assert.Single(File.ReadAllLines("VxCAN_SystemLog.txt")));
        Assert.Equal(ERR_VxCANPortError, VxCAN_EnableSystemLog(3, 1));
    });

    [Fact]
    public void ConvertsIPAddresses()
    {
        byte[] ip = new byte[4];
        uint dwIP = 0;
        Assert.Equal(VxCAN_NoError, VxCAN_dwIPToBYTEArray(0x0A0B0C0D, ip));
        Assert.Equal(new byte[] { 10, 11, 12, 13 }, ip);
        Assert.Equal(VxCAN_NoError, VxCAN_BYTEArrayTodwIP(new byte[] { 192, 168, 1, 2 }, ref dwIP));
        Assert.Equal(0xC0A80102u, dwIP);
    }

    [Fact]
    public void DescribesErrorCodes()
    {
        char[] text = new char[32];
        foreach (uint code in new[] { VxCAN_NoError, ERR_CANIN_EMPTY, ERR_InvalidSetting, ERR_VxCANPortError, SetGroupError })
        {
            Assert.Equal(VxCAN_NoError, VxCAN_GetErrorString(code, text));
            Assert.NotEqual("Unknown error code", Text(text));
        }
        VxCAN_GetErrorString(ERR_CANIN_FULL, text);
        Assert.Equal("Unknown error code", Text(text));
    }
}
