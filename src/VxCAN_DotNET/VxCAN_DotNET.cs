/*
 * Declares managed entry points into the native VxCAN.dll, plus the numeric codes and enums needed
 * to use them. Every imported function returns a uint that callers compare against VxCAN_NoError
 * and the code fields. Outputs come back only through ref arguments and caller-allocated arrays,
 * which reach native code as pointers with no length attached. A CAN_BaudRate value cast to uint
 * feeds VxCAN_OpenCAN, and the same byte VxCANPort argument identifies a port in the send,
 * receive, status and close calls.
 */
namespace VxCAN_DotNET
{
    using System.Runtime.InteropServices;

    /// <summary>
    /// Holds only static members, so callers never create an instance. Because the class and the
    /// namespace share a name, the type is written VxCAN_DotNET.VxCAN_DotNET. The DLL is loaded on
    /// the first call, so a missing DLL throws DllNotFoundException and a missing export throws
    /// EntryPointNotFoundException at that call.
    /// </summary>
    public class VxCAN_DotNET
    {
        //=============================================DLL Information==============================================
        [DllImport("VxCAN.dll")]
        public static extern uint VxCAN_DLL_Ver([In, Out] char[] VerInfo);

        //=============================================CAN Function==================================================
        [DllImport("VxCAN.dll")]
        public static extern uint VxCAN_SearchCANModule();
        
        /// <summary>
        /// Only pointers to COMPortList and BaudRateList reach native code, so each count byte must
        /// not exceed its array's length. A byte count caps each list at 255 entries.
        /// </summary>
        [DllImport("VxCAN.dll")]
        public static extern uint VxCAN_SearchCANModuleEx(byte COMPortListCount, [In, Out] byte[] COMPortList, byte BaudRateListCount, [In, Out] uint[] BaudRateList);

        [DllImport("VxCAN.dll")]
        public static extern uint VxCAN_StopSearch();

        /// <summary>
        /// Percentage is a ref byte, so the caller passes an initialized variable, and any value
        /// the DLL writes lands in it.
        /// </summary>
        [DllImport("VxCAN.dll")]
        public static extern uint VxCAN_IsSearchCANModuleOK(ref byte Percentage);

        /// <summary>
        /// TotalVxCANPort comes back by ref, and every array must be allocated beforehand, large
        /// enough for all reported ports, since no lengths are passed. Entries in VxCAN_NameIDList
        /// can be compared with CAN_MODULENAME after a cast.
        /// </summary>
        [DllImport("VxCAN.dll")]
        public static extern uint VxCAN_TotalCANPort(ref byte TotalVxCANPort, [In, Out] uint[] VxCAN_NameIDList, [In, Out] uint[] VxCAN_IDList, [In, Out] uint[] VxCAN_COMPortBaudRate, [In, Out] string[] VxCAN_NameStr, [In, Out] string[] VxCAN_VerStr, [In, Out] byte[] VxCAN_LocalPortIDList);

        /// <summary>
        /// _dwBaudRate is a plain uint. For example, (uint)CAN_BaudRate.BR_125K passes 0x1e848,
        /// which is 125000.
        /// </summary>
        [DllImport("VxCAN.dll")]
        public static extern uint VxCAN_OpenCAN(byte VxCANPort, uint _dwBaudRate);

        [DllImport("VxCAN.dll")]
        public static extern uint VxCAN_CloseCAN(byte VxCANPort);

        /// <summary>
        /// Data carries no length of its own, so Len is the only size the native side sees, and
        /// Data must hold at least Len bytes. Mode and RTR are raw bytes with no enum defined here.
        /// </summary>
        [DllImport("VxCAN.dll")]
        public static extern uint VxCAN_Send(byte VxCANPort, uint ID, byte Mode, byte RTR, byte Len, byte[] Data);

        /// <summary>
        /// Takes the same arguments as VxCAN_Send plus a log path, which the default DllImport
        /// character set marshals as an ANSI string.
        /// </summary>
        [DllImport("VxCAN.dll")]
        public static extern uint VxCAN_Send_And_Log(byte VxCANPort, uint ID, byte Mode, byte RTR, byte Len, byte[] Data, string TxTLogFilePath);

        /// <summary>
        /// ID, Mode, RTR, Len and MsgTimeStamps must be initialized variables. Data must be
        /// preallocated, because native code writes into it in place with no buffer size given.
        /// </summary>
        [DllImport("VxCAN.dll")]
        public static extern uint VxCAN_Receive(byte VxCANPort, ref uint ID, ref byte Mode, ref byte RTR, ref byte Len, [In, Out] byte[] Data, ref double MsgTimeStamps);

        [DllImport("VxCAN.dll")]
        public static extern uint VxCAN_Receive_And_Log(byte VxCANPort, ref uint ID, ref byte Mode, ref byte RTR, ref byte Len, [In, Out] byte[] Data, ref double MsgTimeStamps, string RxTLogFilePath);
        
        [DllImport("VxCAN.dll")]
        public static extern uint VxCAN_RxMsgCount(byte VxCANPort, ref ushort MsgCount);

        [DllImport("VxCAN.dll")]
        public static extern uint VxCAN_ResetCAN(byte VxCANPort);

        [DllImport("VxCAN.dll")]
        public static extern uint VxCAN_CANStatus(byte VxCANPort, ref uint ModuleStatus, ref uint CANChipStatus);

        [DllImport("VxCAN.dll")]
        public static extern uint VxCAN_ClearRxBuffer(byte VxCANPort);

        [DllImport("VxCAN.dll")]
        public static extern uint VxCAN_ClearTxBuffer(byte VxCANPort);

        [DllImport("VxCAN.dll")]
        public static extern uint VxCAN_EnableSystemLog(byte VxCANPort, byte IsEnable);

        /// <summary>
        /// IPArray must be allocated before either converter is called. The uint result of
        /// VxCAN_BYTEArrayTodwIP arrives through ref dwIP.
        /// </summary>
        [DllImport("VxCAN.dll")]
        public static extern uint VxCAN_dwIPToBYTEArray(uint dwIP, [In, Out] byte[] IPArray);
        
        [DllImport("VxCAN.dll")]
        public static extern uint VxCAN_BYTEArrayTodwIP([In, Out] byte[] IPArray, ref uint dwIP);

        /// <summary>
        /// No length travels with ErrorDescriptionStr, so the char array must be big enough for any
        /// description. Under the default ANSI character set each char crosses as one byte and is
        /// copied back because of [In, Out].
        /// </summary>
        [DllImport("VxCAN.dll")]
        public static extern uint VxCAN_GetErrorString(uint ErrorCode, [In, Out] char[] ErrorDescriptionStr);
        
        [DllImport("VxCAN.dll")]
        public static extern uint VxCAN_GroupSendStart(byte VxCANPort, byte GroupID);
        
        [DllImport("VxCAN.dll")]
        public static extern uint VxCAN_GroupSendStop(byte VxCANPort, byte GroupID);
        
        [DllImport("VxCAN.dll")]
        public static extern uint VxCAN_GroupSendIsTerminal(byte VxCANPort, byte GroupID,ref byte SCANIndex, ref byte TotCANCount, ref uint SCyclicIndex, ref uint TotCyclicCount);
        
        /// <summary>
        /// The rectangular CAN_Msg is marshaled as one contiguous row-major block, so CAN_Msg[i, 1]
        /// directly follows CAN_Msg[i, 0] in native memory. TotMsg is a byte, at most 255, and none
        /// of the arrays carries a length.
        /// </summary>
        [DllImport("VxCAN.dll")]
        public static extern uint VxCAN_SetGroupMsg(byte VxCANPort, byte GroupID, byte TotMsg, [In, Out] byte[,] CAN_Msg, [In, Out] uint[] Interval, [In, Out] uint[] Times, [In, Out] uint[] Terminal_Interval);

        /// <summary>
        /// Unlike VxCAN_TotalCANPort, this call returns name and version as raw bytes in
        /// caller-allocated arrays, which the caller turns into text.
        /// </summary>
        [DllImport("VxCAN.dll")]
        public static extern uint VxCAN_GetCANPortInfo(byte VxCANPort, ref uint ID, [In, Out] byte[] NameStr, [In, Out] byte[] VerStr);

        /// <summary>
        /// These codes are static fields, not const, so they can be reassigned at runtime and can't
        /// be switch case labels. Compare them with == instead.
        /// </summary>
        public static uint VxCAN_NoError = 0;
        
        /// <summary>
        /// In decimal this run is 1001 (0x03E9) through 1006 (0x03EE).
        /// </summary>
        public static uint ERR_CANIN_EMPTY = 0x03E9;
        public static uint ERR_CANIN_FULL = 0x03EA;
        public static uint ERR_CANOUT_EMPTY = 0x03EB;
        public static uint ERR_CANOUT_FULL = 0x03EC;
        public static uint ERR_InvalidSetting = 0x03ED;
        public static uint ERR_VxCANPortError = 0x03EE;
        /// <summary>
        /// 0xF4240 is 1000000 and 0xF4241 is 1000001, which puts them between the 1001 to 1006 run
        /// and the 7530000 block.
        /// </summary>
        public static uint HW_NOTSupported = 0xF4240;
        public static uint SetGroupError = 0xF4241;

        /// <summary>
        /// Each hardware block is a base number plus small offsets, here 7530000 plus 0 to 102.
        /// Numbering skips, for example from 7530013 to 7530015 and from 7530015 to 7530025.
        /// </summary>
        public static uint HW_UARTCAN_WaitConfig = 7530000;
        public static uint HW_UARTCAN_COMPort_FunctionError = 7530001;
        public static uint HW_UARTCAN_COMPort_PortError = 7530002;
        public static uint HW_UARTCAN_COMPort_BaudRateError = 7530003;
        public static uint HW_UARTCAN_COMPort_DataError = 7530004;
        public static uint HW_UARTCAN_COMPort_StopError = 7530005;
        public static uint HW_UARTCAN_COMPort_ParityError = 7530006;
        public static uint HW_UARTCAN_COMPort_CheckSumError = 7530007;
        public static uint HW_UARTCAN_COMPort_ComPortNotOpen = 7530008;
        public static uint HW_UARTCAN_COMPort_SendThreadCreateError = 7530009;
        public static uint HW_UARTCAN_COMPort_SendCmdError = 7530010;
        public static uint HW_UARTCAN_COMPort_ReadComStatusError = 7530011;
        public static uint HW_UARTCAN_COMPort_ResultStrCheckError = 7530012;
        public static uint HW_UARTCAN_COMPort_CmdError = 7530013;
        public static uint HW_UARTCAN_COMPort_TimeOut = 7530015;
        public static uint HW_UARTCAN_COMPort_ComPortInUse = 7530025;
        public static uint HW_UARTCAN_COMPort_OpenComError = 7530026;
        public static uint HW_UARTCAN_COMPort_SendSizeError = 7530027;
        public static uint HW_UARTCAN_ModuleNameError = 7530030;
        public static uint HW_UARTCAN_SendCMDFail = 7530031;
        public static uint HW_UARTCAN_ModuleNoResponse = 7530032;
        public static uint HW_UARTCAN_ModuleReplyError = 7530033;
        public static uint HW_UARTCAN_SetBaudRateError = 7530034;
        public static uint HW_UARTCAN_ACKError = 7530035;
        public static uint HW_UARTCAN_FormError = 7530036;
        public static uint HW_UARTCAN_CRCError = 7530037;
        public static uint HW_UARTCAN_StuffError = 7530038;
        public static uint HW_UARTCAN_DataOverrunError = 7530039;
        public static uint HW_UARTCAN_ErrorPassiveMode = 7530040;
        public static uint HW_UARTCAN_CANBusOff = 7530041;
        public static uint HW_UARTCAN_CANBusHasData = 7530050;
        public static uint HW_UARTCAN_GroupSendIsStart = 7530100;
        public static uint HW_UARTCAN_CoreThreaDontExit = 7530101;
        public static uint HW_UARTCAN_GroupThreaDontExit = 7530102;

        /// <summary>
        /// Uses the same layout with base 7540000: offsets 0 to 9, then 100 to 102, matching the
        /// group-send entries of every other block.
        /// </summary>
        public static uint HW_7540_WaitConfig = 7540000;
        public static uint HW_7540_OpenSocketFail = 7540001;
        public static uint HW_7540_ConnectFail = 7540002;
        public static uint HW_7540_SendCMDFail = 7540003;
        public static uint HW_7540_ModuleNoResponse = 7540004;
        public static uint HW_7540_ModuleReplyError = 7540005;
        public static uint HW_7540_SetBaudRateError = 7540006;
        public static uint HW_7540_TransmitBufferLocked = 7540007;
        public static uint HW_7540_TransmissionIncomplete = 7540008;
        public static uint HW_7540_CANBusOff = 7540009;
        public static uint HW_7540_GroupSendIsStart = 7540100;
        public static uint HW_7540_CoreThreaDontExit = 7540101;
        public static uint HW_7540_GroupThreaDontExit = 7540102;

        public static uint HW_I7565Hx_WaitConfig = 7565000;
        public static uint HW_I7565Hx_ModuleNameError = 7565001;
        public static uint HW_I7565Hx_ModuleNotExist = 7565002;
        public static uint HW_I7565Hx_COMPortNotExist = 7565003;
        public static uint HW_I7565Hx_COMPortInUse = 7565004;
        public static uint HW_I7565Hx_COMPortNotOpen = 7565005;
        public static uint HW_I7565Hx_CANConfigFail = 7565006;
        public static uint HW_I7565Hx_CANHARDWAREError = 7565007;
        public static uint HW_I7565Hx_CANPortNoError = 7565008;
        public static uint HW_I7565Hx_CANFIDLengthError = 7565009;
        public static uint HW_I7565Hx_CANDevDisconnect = 7565010;
        public static uint HW_I7565Hx_CANTimeOut = 7565011;
        public static uint HW_I7565Hx_CANConfigCmdError = 7565012;
        public static uint HW_I7565Hx_CANConfigBusy = 7565013;
        public static uint HW_I7565Hx_CANRxBufEmpty = 7565014;
        public static uint HW_I7565Hx_CANTxBufFull = 7565015;
        public static uint HW_I7565Hx_CANUserDefISRNoError = 7565016;
        public static uint HW_I7565Hx_CANHWSendTimerNoError = 7565017;
        public static uint HW_I7565Hx_ACKError = 7565030;
        public static uint HW_I7565Hx_FormError = 7565031;
        public static uint HW_I7565Hx_CRCError = 7565032;
        public static uint HW_I7565Hx_StuffError = 7565033;
        public static uint HW_I7565Hx_DataOverrunError = 7565034;
        public static uint HW_I7565Hx_ErrorPassiveMode = 7565035;
        public static uint HW_I7565Hx_CANBusOff = 7565036;
        public static uint HW_I7565Hx_LoadDLLError = 7565040;
        public static uint HW_7565Hx_GroupSendIsStart = 7565100;
        public static uint HW_7565Hx_CoreThreaDontExit = 7565101;
        public static uint HW_7565Hx_GroupThreaDontExit = 7565102;

        /// <summary>
        /// Base 9030000 with offsets 0 to 24, 30, 31 and 100 to 102.
        /// </summary>
        public static uint HW_PISOCAN_WaitConfig = 9030000;
        public static uint HW_PISOCAN_DriverError = 9030001;
        public static uint HW_PISOCAN_ActiveBoardError = 9030002;
        public static uint HW_PISOCAN_BoardNumberError = 9030003;
        public static uint HW_PISOCAN_PortNumberError = 9030004;
        public static uint HW_PISOCAN_ResetError = 9030005;
        public static uint HW_PISOCAN_SoftResetError = 9030006;
        public static uint HW_PISOCAN_InitError = 9030007;
        public static uint HW_PISOCAN_ConfigError = 9030008;
        public static uint HW_PISOCAN_SetACRError = 9030009;
        public static uint HW_PISOCAN_SetAMRError = 9030010;
        public static uint HW_PISOCAN_SetBaudRateError = 9030011;
        public static uint HW_PISOCAN_EnableRxIrqFailure = 9030012;
        public static uint HW_PISOCAN_DisableRxIrqFailure = 9030013;
        public static uint HW_PISOCAN_InstallIrqFailure = 9030014;
        public static uint HW_PISOCAN_RemoveIrqFailure = 9030015;
        public static uint HW_PISOCAN_TransmitBufferLocked = 9030016;
        public static uint HW_PISOCAN_TransmitIncomplete = 9030017;
        public static uint HW_PISOCAN_ReceiveBufferEmpty = 9030018;
        public static uint HW_PISOCAN_DataOverrun = 9030019;
        public static uint HW_PISOCAN_ReceiveError = 9030020;
        public static uint HW_PISOCAN_SoftBufferIsEmpty = 9030021;
        public static uint HW_PISOCAN_SoftBufferIsFull = 9030022;
        public static uint HW_PISOCAN_TimeOut = 9030023;
        public static uint HW_PISOCAN_InstallIsrError = 9030024;
        public static uint HW_PISOCAN_CANBusOff = 9030030;
        public static uint HW_PISOCAN_CANError = 9030031;
        public static uint HW_PISOCAN_GroupSendIsStart = 9030100;
        public static uint HW_PISOCAN_CoreThreaDontExit = 9030101;
        public static uint HW_PISOCAN_GroupThreaDontExit = 9030102;

        /// <summary>
        /// Each value equals the number in its name times 1000, written in hex. For example, BR_10K
        /// = 0x2710 = 10000 and BR_1000K = 0xf4240 = 1000000. The underlying type is int, so a cast
        /// to uint is needed for VxCAN_OpenCAN.
        /// </summary>
        public enum CAN_BaudRate
        {
            BR_10K = 0x2710,
            BR_20K = 0x4e20,
            BR_50K = 0xc350,
            BR_100K = 0x186a0,
            BR_125K = 0x1e848,
            BR_250K = 0x3d090,
            BR_500K = 0x7a120,
            BR_800K = 0xc3500,
            BR_1000K = 0xf4240
        }

        /// <summary>
        /// Values fall into two runs: 0x3e8 to 0x3ed (1000 to 1005) and 0x7d0 to 0x7da (2000 to
        /// 2010). The underlying type is int, so uint IDs from the DLL need a cast before
        /// comparison.
        /// </summary>
        public enum CAN_MODULENAME
        {
            NAME_I7540D = 0x3e8,
            NAME_I7530 = 0x3e9,
            NAME_I7565 = 0x3ea,
            NAME_I7565H1 = 0x3eb,
            NAME_I7565H2 = 0x3ec,
            NAME_tM7530 = 0x3ed,
            NAME_PISOCAN200 = 0x7d0,
            NAME_PISOCAN400 = 0x7d1,
            NAME_PISOCAN100U = 0x7d2,
            NAME_PISOCAN200U = 0x7d3,
            NAME_PISOCAN400U = 0x7d4,
            NAME_PISOCAN800U = 0x7d5,
            NAME_PEXCAN200i = 0x7d6,
            NAME_PEXCAN400i = 0x7d7,
            NAME_PCMCAN200 = 0x7d8,
            NAME_PCMCAN400 = 0x7d9,
            NAME_PCMCAN100 = 0x7da
        }
    }
}
