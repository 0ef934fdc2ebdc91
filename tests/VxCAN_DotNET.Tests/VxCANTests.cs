/*
 * Tests the VxCAN_DotNET calls with xUnit: helpers open ports at 125K, read frames into shared
 * fields and count queued frames, and each test checks return codes and values for one area.
 * Parallel runs are off because tests reuse port numbers and InTempFolder changes the process-wide
 * current directory.
 */
using System;
using System.IO;
using Xunit;
using static VxCAN_DotNET.VxCAN_DotNET;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class VxCANTests
{
    uint id;
    byte mode, rtr, len;
    readonly byte[] data = new byte[8];
    double time;

    /// <summary>
    /// A new buffer is all '\0', so cutting at the first one leaves only the text the call wrote.
    /// </summary>
    static string Text(char[] buffer) => new string(buffer).Split('\0')[0];

    /// <summary>
    /// Returns the port's module ID, or 99 when the call fails, which tests read as no such port.
    /// </summary>
    static uint PortId(byte port)
    {
        uint moduleId = 99;
        byte[] text = new byte[32];
        return VxCAN_GetCANPortInfo(port, ref moduleId, text, text) == VxCAN_NoError ? moduleId : 99;
    }

    uint Receive(byte port) => VxCAN_Receive(port, ref id, ref mode, ref rtr, ref len, data, ref time);

    static ushort Waiting(byte port)
    {
        ushort count = 0;
        VxCAN_RxMsgCount(port, ref count);
        return count;
    }

    static void OpenPorts(params byte[] ports)
    {
        VxCAN_SearchCANModule();
        foreach (byte port in ports) Assert.Equal(VxCAN_NoError, VxCAN_OpenCAN(port, (uint)CAN_BaudRate.BR_125K));
    }

    /// <summary>
    /// Runs the test in a new temp folder so relative log files land there, then deletes it and
    /// restores the old directory even on failure.
    /// </summary>
    static void InTempFolder(Action test)
    {
        string current = Directory.GetCurrentDirectory();
        Directory.SetCurrentDirectory(Directory.CreateTempSubdirectory().FullName);
        try { test(); }
        finally
        {
            Directory.Delete(Directory.GetCurrentDirectory(), true);
            Directory.SetCurrentDirectory(current);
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
        Assert.Equal(VxCAN_NoError, VxCAN_SearchCANModule());
        Assert.Equal(VxCAN_NoError, VxCAN_IsSearchCANModuleOK(ref percent));
        // A full search reports 100 percent and has port 5 with module ID 0, but no port 6.
        Assert.Equal((100, 0u, 99u), (percent, PortId(5), PortId(6)));
        Assert.Equal(VxCAN_NoError, VxCAN_StopSearch());
        // Searching only the listed values finds one port: port 1, with module ID 5.
        Assert.Equal(VxCAN_NoError, VxCAN_SearchCANModuleEx(2, new byte[] { 5, 3 }, 1, new uint[] { 57600 }));
        Assert.Equal((5u, 99u), (PortId(1), PortId(2)));
    }

    [Fact]
    public void ListsPortsAndOnePortsInfo()
    {
        VxCAN_SearchCANModule();
        byte total = 0;
        uint[] nameIds = new uint[8], ids = new uint[8];
        string[] names = new string[8], versions = new string[8];
        for (int i = 0; i < 8; i++) names[i] = versions[i] = new string(' ', 32);
        byte[] localPorts = new byte[8];
        Assert.Equal(VxCAN_NoError, VxCAN_TotalCANPort(ref total, nameIds, ids, new uint[8], names, versions, localPorts));
        Assert.Equal((5, (uint)CAN_MODULENAME.NAME_I7530, "PISO-CAN200U"), (total, nameIds[2], names[4]));
        // Ports 1 and 2 share module ID 3 as local ports 1 and 2, and port 3 has module ID 5.
        Assert.Equal(new uint[] { 3, 3, 5, 0, 0 }, ids[..5]);
        Assert.Equal(new byte[] { 1, 2, 1, 1, 2 }, localPorts[..5]);
        Assert.Equal(5u, PortId(3));
    }

    [Fact]
    public void OpensAndClosesAPort()
    {
        OpenPorts(1);
        // The arbitrary baud value 12345 is rejected.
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
        // Length 9 exceeds the 8 data bytes, and 0x800 is past the 11-bit limit 0x7FF for mode 0.
        Assert.Equal(ERR_InvalidSetting, VxCAN_Send(1, 1, 0, 0, 9, data));
        Assert.Equal(ERR_InvalidSetting, VxCAN_Send(1, 0x800, 0, 0, 0, data));
        // Only port 2 gets the frame, because the sender skips its own and port 3 runs at 250K.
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
        // Frames come out in send order, so the extended frame is first and data[2] is 3.
        Assert.Equal((0x1ABCDEF0u, 1, 0, 3, 3), (id, mode, rtr, len, data[2]));
        Assert.Equal(VxCAN_NoError, Receive(2));
        Assert.Equal(ERR_CANIN_EMPTY, Receive(2));
    }

    [Fact]
    public void SendAndReceiveWithALogFile() => InTempFolder(() =>
    {
        OpenPorts(1, 2);
        Assert.Equal(VxCAN_NoError, VxCAN_Send_And_Log(1, 0x5A, 0, 0, 2, new byte[] { 0xAB, 0xCD }, "can.txt"));
        Assert.Equal(ERR_VxCANPortError, VxCAN_Send_And_Log(3, 0x5B, 0, 0, 0, data, "can.txt"));
        // Only one frame waits, so the second receive logs nothing, leaving two lines including
        // the Tx.
        for (int i = 0; i < 2; i++) VxCAN_Receive_And_Log(2, ref id, ref mode, ref rtr, ref len, data, ref time, "can.txt");
        string[] lines = File.ReadAllLines("can.txt");
        Assert.Equal(2, lines.Length);
        // Lines end with direction, port, hex ID, mode, rtr, length and data bytes.
        Assert.EndsWith(" Tx 1 5A 0 0 2 AB CD", lines[0]);
        Assert.EndsWith(" Rx 2 5A 0 0 2 AB CD", lines[1]);
    });

    [Fact]
    public void StatusOverrunResetAndClearing()
    {
        OpenPorts(1, 2);
        uint module = 9, chip = 0;
        // Sends one more than the 1000 frames the queue holds; status then reads module 0 and chip
        // 15, and after clearing, chip 12.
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
    }

    [Fact]
    public void SystemLogWhileEnabled() => InTempFolder(() =>
    {
        OpenPorts(1, 2);
        Assert.Equal(VxCAN_NoError, VxCAN_EnableSystemLog(1, 1));
        VxCAN_Send(1, 0x21, 0, 0, 0, data);
        VxCAN_EnableSystemLog(1, 0);
        VxCAN_Send(1, 0x22, 0, 0, 0, data);
        // Only 0x21, sent while logging was on, reaches VxCAN_SystemLog.txt, with no data bytes
        // after length 0.
        Assert.EndsWith(" Tx 1 21 0 0 0", Assert.Single(File.ReadAllLines("VxCAN_SystemLog.txt")));
        Assert.Equal(ERR_VxCANPortError, VxCAN_EnableSystemLog(3, 1));
    });

    [Fact]
    public void ConvertsIPAddresses()
    {
        byte[] ip = new byte[4];
        uint dwIP = 0;
        VxCAN_dwIPToBYTEArray(0x0A0B0C0D, ip);
        VxCAN_BYTEArrayTodwIP(new byte[] { 192, 168, 1, 2 }, ref dwIP);
        Assert.Equal((10, 11, 12, 13, 0xC0A80102u), (ip[0], ip[1], ip[2], ip[3], dwIP));
    }

    [Fact]
    public void DescribesErrorCodes()
    {
        char[] text = new char[32], unknown = new char[32];
        Assert.Equal(VxCAN_NoError, VxCAN_GetErrorString(ERR_CANIN_EMPTY, text));
        VxCAN_GetErrorString(ERR_CANIN_FULL, unknown);
        Assert.Equal("Unknown error code", Text(unknown));
        Assert.NotEqual(Text(unknown), Text(text));
    }

    [Fact]
    public void GroupSendRunsThroughAndStops()
    {
        OpenPorts(1, 2);
        byte[,] messages = new byte[2, 15];
        // Each 15-byte row is one frame: byte 0 is the mode, bytes 2 to 5 the ID high byte first,
        // byte 6 the length and byte 7 the data, so row 1 is extended ID 0x1F000022 carrying 0xAA.
        messages[0, 5] = 0x11;
        (messages[1, 0], messages[1, 2], messages[1, 5], messages[1, 6], messages[1, 7]) = (1, 0x1F, 0x22, 1, 0xAA);
        uint[] ones = { 1, 1 };
        // The {2, 1} array sends row 0 twice and row 1 once, giving IDs 0x11, 0x11 and 0x1F000022.
        Assert.Equal(VxCAN_NoError, VxCAN_SetGroupMsg(1, 0, 2, messages, ones, new uint[] { 2, 1 }, ones));
        Assert.Equal(VxCAN_NoError, VxCAN_GroupSendStart(1, 0));
        byte index = 0, total = 0;
        uint cyclic = 0, times = 0;
        // Polls every 10 ms for up to about 5 seconds until index reaches 2.
        for (int i = 0; i < 500 && index < 2; i++, System.Threading.Thread.Sleep(10))
            VxCAN_GroupSendIsTerminal(1, 0, ref index, ref total, ref cyclic, ref times);
        Assert.Equal((2, 2), (index, total));
        foreach (uint expected in new uint[] { 0x11, 0x11, 0x1F000022 })
        {
            Assert.Equal(VxCAN_NoError, Receive(2));
            Assert.Equal(expected, id);
        }
        Assert.Equal((1, 1, 0xAA, 0), (mode, len, data[0], Waiting(2)));

        VxCAN_SetGroupMsg(1, 1, 1, messages, ones, new uint[] { 1000000 }, ones);
        Assert.Equal(VxCAN_NoError, VxCAN_GroupSendStart(1, 1));
        // Starting group 1 while its 1000000-repeat run is active returns SetGroupError until the
        // group is stopped.
        Assert.Equal(SetGroupError, VxCAN_GroupSendStart(1, 1));
        Assert.Equal(VxCAN_NoError, VxCAN_GroupSendStop(1, 1));
        Assert.Equal(VxCAN_NoError, VxCAN_GroupSendStart(1, 1));
        // Group index 8 is rejected.
        Assert.Equal(SetGroupError, VxCAN_SetGroupMsg(1, 8, 1, messages, ones, ones, ones));
    }
}
