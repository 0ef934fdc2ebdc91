using System;
using static VxCAN_DotNET.VxCAN_DotNET;

VxCAN_SearchCANModule();
byte total = 0;
uint[] nameIds = new uint[32], ids = new uint[32], comBaudRates = new uint[32];
string[] names = new string[32], versions = new string[32];
for (int i = 0; i < 32; i++) names[i] = versions[i] = new string(' ', 32);
byte[] localPorts = new byte[32];
VxCAN_TotalCANPort(ref total, nameIds, ids, comBaudRates, names, versions, localPorts);
for (int i = 0; i < total; i++)
    Console.WriteLine($"VxCAN port {i + 1}: {(CAN_MODULENAME)nameIds[i]}, ID {ids[i]}, local port {localPorts[i]}");

VxCAN_OpenCAN(1, (uint)CAN_BaudRate.BR_125K);
VxCAN_OpenCAN(2, (uint)CAN_BaudRate.BR_125K);
VxCAN_Send(1, 0x123, 0, 0, 2, new byte[] { 0x11, 0x22 });
VxCAN_Send(1, 0x1ABCDEF0, 1, 0, 3, new byte[] { 0xA1, 0xB2, 0xC3 });

uint id = 0;
byte mode = 0, rtr = 0, len = 0;
byte[] data = new byte[8];
double time = 0;
while (VxCAN_Receive(2, ref id, ref mode, ref rtr, ref len, data, ref time) == VxCAN_NoError)
    Console.WriteLine($"Port 2 received ID 0x{id:X} mode {mode} RTR {rtr} data {BitConverter.ToString(data, 0, len)} at {time:F1} ms");

VxCAN_CloseCAN(1);
VxCAN_CloseCAN(2);
