/* A stand-in for the maker's VxCAN.dll and its CAN modules, for runs and tests: a virtual bench of three
   modules whose CAN ports all hang on one virtual CAN bus. It exports the calls that VxCAN_DotNET.cs declares. */
#include <pthread.h>
#include <stdio.h>
#include <string.h>
#include <time.h>

typedef unsigned int uint;
typedef unsigned char byte;
enum { VxCAN_NoError = 0, ERR_CANIN_EMPTY = 0x3E9, ERR_InvalidSetting = 0x3ED, ERR_VxCANPortError = 0x3EE, SetGroupError = 0xF4241 };

static const struct { uint name_id, id, com_baud, ports; const char *name, *ver; } bench[] = {
	{0x3EC, 3, 115200, 2, "I-7565-H2", "1.05"}, {0x3E9, 5, 57600, 1, "I-7530", "2.10"}, {0x7D3, 0, 0, 2, "PISO-CAN200U", "1.02"}};
enum { MODULES = 3, MAX_PORTS = 5, RX_SIZE = 1000, GROUPS = 8 };

typedef struct { uint id; byte mode, rtr, len, data[8]; double time; } Frame;
typedef struct {
	int set, sending, stop;
	byte port, tot, index;
	uint cyclic, interval[255], times[255], terminal[255];
	Frame msg[255];
} Group;
typedef struct {
	int module, local, open, overrun, syslog, head, count;
	uint baud;
	struct timespec start;
	Frame rx[RX_SIZE];
	Group groups[GROUPS];
} Port;

static Port ports[MAX_PORTS];
static int found;
static byte percent;
static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;
static pthread_cond_t wake = PTHREAD_COND_INITIALIZER;

static uint found_port(byte port) { return port >= 1 && port <= found ? VxCAN_NoError : ERR_VxCANPortError; }
static uint open_port(byte port) { return found_port(port) || !ports[port - 1].open ? ERR_VxCANPortError : VxCAN_NoError; }

static double clock_ms(const Port *p) {
	struct timespec now;
	clock_gettime(CLOCK_MONOTONIC, &now);
	return (now.tv_sec - p->start.tv_sec) * 1e3 + (now.tv_nsec - p->start.tv_nsec) / 1e6;
}

static int invalid(const Frame *f) {
	return f->mode > 1 || f->id > (f->mode ? 0x1FFFFFFFu : 0x7FFu) || f->rtr > 1 || f->len > 8;
}

static void log_line(const char *path, const char *dir, byte port, const Frame *f, double time) {
	FILE *file = fopen(path, "a");
	if (!file) return;
	fprintf(file, "%.3f %s %u %X %u %u %u", time, dir, port, f->id, f->mode, f->rtr, f->len);
	for (int i = 0; i < f->len; i++) fprintf(file, " %02X", f->data[i]);
	fputc('\n', file);
	fclose(file);
}

static void log_frame(const char *path, const char *dir, byte port, const Frame *f, double time) {
	if (path) log_line(path, dir, port, f, time);
	if (ports[port - 1].syslog) log_line("VxCAN_SystemLog.txt", dir, port, f, time);
}

/* The one send path: VxCAN_Send, VxCAN_Send_And_Log and the group threads. The lock is held. */
static uint send_frame(byte port, const Frame *f, const char *path) {
	if (open_port(port)) return ERR_VxCANPortError;
	if (invalid(f)) return ERR_InvalidSetting;
	Port *sender = &ports[port - 1];
	for (Port *p = ports; p < ports + found; p++) {
		if (p == sender || !p->open || p->baud != sender->baud) continue;
		if (p->count == RX_SIZE) { p->overrun = 1; continue; }
		Frame *slot = &p->rx[(p->head + p->count++) % RX_SIZE];
		*slot = *f;
		slot->time = clock_ms(p);
	}
	log_frame(path, "Tx", port, f, clock_ms(sender));
	return VxCAN_NoError;
}

static void stop_group(Group *g) {
	g->stop = 1;
	pthread_cond_broadcast(&wake);
	while (g->sending) pthread_cond_wait(&wake, &lock);
}

static void stop_groups(Port *p) {
	for (Group *g = p->groups; g < p->groups + GROUPS; g++) stop_group(g);
}

uint VxCAN_DLL_Ver(char *VerInfo) {
	strcpy(VerInfo, "VxCAN stand-in 1.0");
	return VxCAN_NoError;
}

static uint listed(uint value, const void *list, int count, int wide) {
	for (int i = 0; i < count; i++)
		if (value == (wide ? ((const uint *)list)[i] : ((const byte *)list)[i])) return 1;
	return 0;
}

/* A COM port count of -1 finds every module. */
static uint search(int com_count, const byte *com_list, int baud_count, const uint *baud_list) {
	pthread_mutex_lock(&lock);
	for (Port *p = ports; p < ports + found; p++) stop_groups(p);
	memset(ports, 0, sizeof ports);
	found = 0;
	for (int m = 0; m < MODULES; m++) {
		if (com_count >= 0 && (!bench[m].com_baud || !listed(bench[m].id, com_list, com_count, 0) ||
				!listed(bench[m].com_baud, baud_list, baud_count, 1)))
			continue;
		for (uint local = 1; local <= bench[m].ports; local++, found++) {
			ports[found].module = m;
			ports[found].local = local;
		}
	}
	percent = 100;
	pthread_mutex_unlock(&lock);
	return VxCAN_NoError;
}

uint VxCAN_SearchCANModule(void) { return search(-1, NULL, 0, NULL); }

uint VxCAN_SearchCANModuleEx(byte COMPortListCount, const byte *COMPortList, byte BaudRateListCount, const uint *BaudRateList) {
	return search(COMPortListCount, COMPortList, BaudRateListCount, BaudRateList);
}

uint VxCAN_StopSearch(void) { return VxCAN_NoError; }

uint VxCAN_IsSearchCANModuleOK(byte *Percentage) {
	*Percentage = percent;
	return VxCAN_NoError;
}

uint VxCAN_TotalCANPort(byte *TotalVxCANPort, uint *NameIDList, uint *IDList, uint *COMPortBaudRate, char **NameStr, char **VerStr, byte *LocalPortIDList) {
	pthread_mutex_lock(&lock);
	*TotalVxCANPort = found;
	for (int i = 0; i < found; i++) {
		int m = ports[i].module;
		NameIDList[i] = bench[m].name_id;
		IDList[i] = bench[m].id;
		COMPortBaudRate[i] = bench[m].com_baud;
		strcpy(NameStr[i], bench[m].name);
		strcpy(VerStr[i], bench[m].ver);
		LocalPortIDList[i] = ports[i].local;
	}
	pthread_mutex_unlock(&lock);
	return VxCAN_NoError;
}

uint VxCAN_GetCANPortInfo(byte VxCANPort, uint *ID, char *NameStr, char *VerStr) {
	if (found_port(VxCANPort)) return ERR_VxCANPortError;
	int m = ports[VxCANPort - 1].module;
	*ID = bench[m].id;
	strcpy(NameStr, bench[m].name);
	strcpy(VerStr, bench[m].ver);
	return VxCAN_NoError;
}

uint VxCAN_OpenCAN(byte VxCANPort, uint dwBaudRate) {
	static const uint rates[] = {10000, 20000, 50000, 100000, 125000, 250000, 500000, 800000, 1000000};
	if (found_port(VxCANPort)) return ERR_VxCANPortError;
	if (!listed(dwBaudRate, rates, 9, 1)) return ERR_InvalidSetting;
	pthread_mutex_lock(&lock);
	Port *p = &ports[VxCANPort - 1];
	p->open = 1;
	p->baud = dwBaudRate;
	p->head = p->count = p->overrun = 0;
	clock_gettime(CLOCK_MONOTONIC, &p->start);
	pthread_mutex_unlock(&lock);
	return VxCAN_NoError;
}

uint VxCAN_CloseCAN(byte VxCANPort) {
	if (open_port(VxCANPort)) return ERR_VxCANPortError;
	pthread_mutex_lock(&lock);
	stop_groups(&ports[VxCANPort - 1]);
	ports[VxCANPort - 1].open = 0;
	pthread_mutex_unlock(&lock);
	return VxCAN_NoError;
}

uint VxCAN_Send_And_Log(byte VxCANPort, uint ID, byte Mode, byte RTR, byte Len, const byte *Data, const char *TxTLogFilePath) {
	Frame f = {ID, Mode, RTR, Len};
	if (Len <= 8 && Data) memcpy(f.data, Data, Len);
	pthread_mutex_lock(&lock);
	uint err = send_frame(VxCANPort, &f, TxTLogFilePath);
	pthread_mutex_unlock(&lock);
	return err;
}

uint VxCAN_Send(byte VxCANPort, uint ID, byte Mode, byte RTR, byte Len, const byte *Data) {
	return VxCAN_Send_And_Log(VxCANPort, ID, Mode, RTR, Len, Data, NULL);
}

uint VxCAN_Receive_And_Log(byte VxCANPort, uint *ID, byte *Mode, byte *RTR, byte *Len, byte *Data, double *MsgTimeStamps, const char *RxTLogFilePath) {
	pthread_mutex_lock(&lock);
	uint err = open_port(VxCANPort);
	if (!err && !ports[VxCANPort - 1].count) err = ERR_CANIN_EMPTY;
	if (!err) {
		Port *p = &ports[VxCANPort - 1];
		const Frame *f = &p->rx[p->head];
		p->head = (p->head + 1) % RX_SIZE;
		p->count--;
		*ID = f->id, *Mode = f->mode, *RTR = f->rtr, *Len = f->len, *MsgTimeStamps = f->time;
		memcpy(Data, f->data, f->len);
		log_frame(RxTLogFilePath, "Rx", VxCANPort, f, f->time);
	}
	pthread_mutex_unlock(&lock);
	return err;
}

uint VxCAN_Receive(byte VxCANPort, uint *ID, byte *Mode, byte *RTR, byte *Len, byte *Data, double *MsgTimeStamps) {
	return VxCAN_Receive_And_Log(VxCANPort, ID, Mode, RTR, Len, Data, MsgTimeStamps, NULL);
}

uint VxCAN_RxMsgCount(byte VxCANPort, unsigned short *MsgCount) {
	if (open_port(VxCANPort)) return ERR_VxCANPortError;
	*MsgCount = ports[VxCANPort - 1].count;
	return VxCAN_NoError;
}

uint VxCAN_CANStatus(byte VxCANPort, uint *ModuleStatus, uint *CANChipStatus) {
	if (open_port(VxCANPort)) return ERR_VxCANPortError;
	const Port *p = &ports[VxCANPort - 1];
	*ModuleStatus = 0;
	/* SJA1000 status bits: receive buffer holds frames, data overrun, transmit buffer free, transmission complete */
	*CANChipStatus = (p->count > 0) | p->overrun << 1 | 4 | 8;
	return VxCAN_NoError;
}

uint VxCAN_ClearRxBuffer(byte VxCANPort) {
	if (open_port(VxCANPort)) return ERR_VxCANPortError;
	pthread_mutex_lock(&lock);
	ports[VxCANPort - 1].count = ports[VxCANPort - 1].overrun = 0;
	pthread_mutex_unlock(&lock);
	return VxCAN_NoError;
}

uint VxCAN_ClearTxBuffer(byte VxCANPort) { return open_port(VxCANPort); }

uint VxCAN_ResetCAN(byte VxCANPort) { return VxCAN_ClearTxBuffer(VxCANPort) ? ERR_VxCANPortError : VxCAN_ClearRxBuffer(VxCANPort); }

uint VxCAN_EnableSystemLog(byte VxCANPort, byte IsEnable) {
	if (open_port(VxCANPort)) return ERR_VxCANPortError;
	ports[VxCANPort - 1].syslog = IsEnable;
	return VxCAN_NoError;
}

uint VxCAN_dwIPToBYTEArray(uint dwIP, byte *IPArray) {
	for (int i = 0; i < 4; i++) IPArray[i] = dwIP >> (24 - 8 * i);
	return VxCAN_NoError;
}

uint VxCAN_BYTEArrayTodwIP(const byte *IPArray, uint *dwIP) {
	*dwIP = (uint)IPArray[0] << 24 | IPArray[1] << 16 | IPArray[2] << 8 | IPArray[3];
	return VxCAN_NoError;
}

uint VxCAN_GetErrorString(uint ErrorCode, char *ErrorDescriptionStr) {
	static const struct { uint code; const char *text; } errors[] = {
		{VxCAN_NoError, "No error"}, {ERR_CANIN_EMPTY, "Receive buffer is empty"}, {ERR_InvalidSetting, "Invalid setting"},
		{ERR_VxCANPortError, "Port not found or not open"}, {SetGroupError, "Group send setting error"}};
	const char *text = "Unknown error code";
	for (int i = 0; i < 5; i++)
		if (errors[i].code == ErrorCode) text = errors[i].text;
	strcpy(ErrorDescriptionStr, text);
	return VxCAN_NoError;
}

/* Sends each message Times[i] times, Interval[i] ms apart, then waits Terminal_Interval[i] ms. */
static void *group_run(void *arg) {
	Group *g = arg;
	pthread_mutex_lock(&lock);
	while (!g->stop && g->index < g->tot) {
		if (g->cyclic == g->times[g->index]) {
			g->index++, g->cyclic = 0;
			continue;
		}
		send_frame(g->port, &g->msg[g->index], NULL);
		uint ms = ++g->cyclic < g->times[g->index] ? g->interval[g->index] : g->terminal[g->index];
		struct timespec until;
		clock_gettime(CLOCK_REALTIME, &until);
		long long ns = until.tv_nsec + ms * 1000000LL;
		until.tv_sec += ns / 1000000000, until.tv_nsec = ns % 1000000000;
		while (!g->stop && !pthread_cond_timedwait(&wake, &lock, &until));
	}
	g->sending = 0;
	pthread_cond_broadcast(&wake);
	pthread_mutex_unlock(&lock);
	return NULL;
}

/* The lock is held; gives NULL and the error for a port that is not open or a GroupID over 7. */
static Group *group(byte port, byte GroupID, uint *err) {
	*err = open_port(port) ? ERR_VxCANPortError : GroupID >= GROUPS ? SetGroupError : VxCAN_NoError;
	return *err ? NULL : &ports[port - 1].groups[GroupID];
}

uint VxCAN_SetGroupMsg(byte VxCANPort, byte GroupID, byte TotMsg, const byte *CAN_Msg, const uint *Interval, const uint *Times, const uint *Terminal_Interval) {
	uint err;
	pthread_mutex_lock(&lock);
	Group *g = group(VxCANPort, GroupID, &err);
	if (g && (!TotMsg || g->sending)) g = NULL, err = SetGroupError;
	for (int i = 0; g && i < TotMsg; i++) {
		const byte *row = CAN_Msg + 15 * i;
		Frame f = {(uint)row[2] << 24 | row[3] << 16 | row[4] << 8 | row[5], row[0], row[1], row[6]};
		memcpy(f.data, row + 7, 8);
		if (invalid(&f)) err = SetGroupError;
		g->msg[i] = f, g->interval[i] = Interval[i], g->times[i] = Times[i], g->terminal[i] = Terminal_Interval[i];
	}
	if (g) g->tot = TotMsg, g->set = !err; /* a refused row leaves the group unset */
	pthread_mutex_unlock(&lock);
	return err;
}

uint VxCAN_GroupSendStart(byte VxCANPort, byte GroupID) {
	uint err;
	pthread_mutex_lock(&lock);
	Group *g = group(VxCANPort, GroupID, &err);
	if (g && (!g->set || g->sending)) err = SetGroupError;
	if (!err) {
		pthread_t thread;
		g->port = VxCANPort, g->index = g->cyclic = g->stop = 0, g->sending = 1;
		pthread_create(&thread, NULL, group_run, g);
		pthread_detach(thread);
	}
	pthread_mutex_unlock(&lock);
	return err;
}

uint VxCAN_GroupSendStop(byte VxCANPort, byte GroupID) {
	uint err;
	pthread_mutex_lock(&lock);
	Group *g = group(VxCANPort, GroupID, &err);
	if (g) stop_group(g);
	pthread_mutex_unlock(&lock);
	return err;
}

uint VxCAN_GroupSendIsTerminal(byte VxCANPort, byte GroupID, byte *SCANIndex, byte *TotCANCount, uint *SCyclicIndex, uint *TotCyclicCount) {
	uint err;
	pthread_mutex_lock(&lock);
	Group *g = group(VxCANPort, GroupID, &err);
	if (g) {
		*SCANIndex = g->index, *TotCANCount = g->tot, *SCyclicIndex = g->cyclic;
		*TotCyclicCount = g->index < g->tot ? g->times[g->index] : 0;
	}
	pthread_mutex_unlock(&lock);
	return err;
}
