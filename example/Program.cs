/*
 * Finds CAN ports and prints them, opens ports 1 and 2 at 125K, sends two frames from port 1,
 * prints what port 2 queued, and closes both ports.
 */
using System;
using static VxCAN_DotNET.VxCAN_DotNET;

VxCAN_SearchCANModule();
byte total = 0;
uint[] nameIds = new uint[8], ids = new uint[8];
string[] names = new string[8], versions = new string[8];
for (int i = 0; i < 8; i++) names[i] = versions[i] = new string(' ', 32);
byte[] localPorts = new byte[8];
VxCAN_TotalCANPort(ref total, nameIds, ids, new uint[8], names, versions, localPorts);
for (int i = 0; i < total; i++)
    Console.WriteLine($"VxCAN port {i + 1}: {(CAN_MODULENAME)nameIds[i]}, ID {ids[i]}, local port {localPorts[i]}");

VxCAN_OpenCAN(1, (uint)CAN_BaudRate.BR_125K);
VxCAN_OpenCAN(2, (uint)CAN_BaudRate.BR_125K);
// Mode 0 sends an 11-bit ID, while mode 1 below sends a 29-bit one.
VxCAN_Send(1, 0x123, 0, 0, 2, new byte[] { 0x11, 0x22 });
VxCAN_Send(1, 0x1ABCDEF0, 1, 0, 3, new byte[] { 0xA1, 0xB2, 0xC3 });

uint id = 0;
byte mode = 0, rtr = 0, len = 0;
byte[] data = new byte[8];
double time = 0;
// Stops at the first non-success code, such as an empty queue.
while (VxCAN_Receive(2, ref id, ref mode, ref rtr, ref len, data, ref time) == VxCAN_NoError)
    Console.WriteLine($"Port 2 received ID 0x{id:X}, data {BitConverter.ToString(data, 0, len)}");
VxCAN_CloseCAN(1);
VxCAN_CloseCAN(2);
