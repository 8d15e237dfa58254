/*
 * Stand-in for the Windows IP Helper library (iphlpapi.dll) on Linux.
 * It holds the one call the program makes, GetExtendedTcpTable, for the
 * TCP_TABLE_OWNER_PID_* classes, answered from /proc/net/tcp{,6} and the
 * socket inodes under /proc/<pid>/fd. The tables have the Windows row layouts
 * (MIB_TCPROW_OWNER_PID, MIB_TCP6ROW_OWNER_PID) that TcpPortOwnerLookup reads.
 * Built as out/native/libiphlpapi.so; Mono finds it for DllImport("iphlpapi.dll").
 */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <stdint.h>
#include <dirent.h>
#include <unistd.h>
#include <arpa/inet.h>

#define NO_ERROR 0
#define ERROR_NOT_SUPPORTED 50
#define ERROR_INVALID_PARAMETER 87
#define ERROR_INSUFFICIENT_BUFFER 122
#define AF_INET_WIN 2
#define AF_INET6_WIN 23
#define TCP_OWNER_PID_LISTENER 3
#define TCP_OWNER_PID_CONNECTIONS 4
#define TCP_OWNER_PID_ALL 5
#define MIB_TCP_STATE_LISTEN 2

typedef struct { uint32_t dwState, dwLocalAddr, dwLocalPort, dwRemoteAddr, dwRemotePort, dwOwningPid; } ROW4;
typedef struct {
	uint8_t ucLocalAddr[16]; uint32_t dwLocalScopeId, dwLocalPort;
	uint8_t ucRemoteAddr[16]; uint32_t dwRemoteScopeId, dwRemotePort, dwState, dwOwningPid;
} ROW6;

typedef struct { uint8_t local[16], remote[16]; unsigned lport, rport, state; unsigned long inode; uint32_t pid; } ENTRY;

/* Linux tcp_states.h order (1..11) to MIB_TCP_STATE values */
static const uint32_t stateMap[12] = { 0, 5, 3, 4, 6, 7, 11, 1, 8, 10, 2, 9 };

static void parseAddr(const char *hex, uint8_t *out, int words)
{
	for (int i = 0; i < words; i++) {
		char part[9];
		memcpy(part, hex + i * 8, 8);
		part[8] = 0;
		uint32_t v = (uint32_t)strtoul(part, NULL, 16); /* the kernel prints each raw 32-bit word */
		memcpy(out + i * 4, &v, 4);
	}
}

static int readTable(const char *path, int words, ENTRY **pEntries)
{
	FILE *f = fopen(path, "r");
	if (!f) return -1;
	char line[512], la[33], ra[33];
	int n = 0, cap = 64;
	ENTRY *arr = malloc(cap * sizeof(ENTRY));
	if (!fgets(line, sizeof line, f)) { fclose(f); *pEntries = arr; return 0; }
	while (fgets(line, sizeof line, f)) {
		ENTRY e;
		memset(&e, 0, sizeof e);
		if (sscanf(line, " %*d: %32[0-9A-Fa-f]:%x %32[0-9A-Fa-f]:%x %x %*s %*s %*s %*s %*s %lu",
				la, &e.lport, ra, &e.rport, &e.state, &e.inode) != 6) continue;
		parseAddr(la, e.local, words);
		parseAddr(ra, e.remote, words);
		if (n == cap) arr = realloc(arr, (cap *= 2) * sizeof(ENTRY));
		arr[n++] = e;
	}
	fclose(f);
	*pEntries = arr;
	return n;
}

/* Gives each entry the pid whose open descriptors hold its socket inode. */
static void findOwners(ENTRY *arr, int n)
{
	DIR *proc = opendir("/proc");
	if (!proc) return;
	struct dirent *pd;
	while ((pd = readdir(proc)) != NULL) {
		char *end;
		long pid = strtol(pd->d_name, &end, 10);
		if (*end || pid <= 0) continue;
		char fdPath[64];
		snprintf(fdPath, sizeof fdPath, "/proc/%ld/fd", pid);
		DIR *fds = opendir(fdPath);
		if (!fds) continue;
		struct dirent *fd;
		while ((fd = readdir(fds)) != NULL) {
			char linkPath[320], target[64];
			snprintf(linkPath, sizeof linkPath, "%s/%s", fdPath, fd->d_name);
			ssize_t len = readlink(linkPath, target, sizeof target - 1);
			if (len <= 0) continue;
			target[len] = 0;
			unsigned long inode;
			if (sscanf(target, "socket:[%lu]", &inode) != 1) continue;
			for (int i = 0; i < n; i++)
				if (arr[i].inode == inode && arr[i].pid == 0) arr[i].pid = (uint32_t)pid;
		}
		closedir(fds);
	}
	closedir(proc);
}

uint32_t GetExtendedTcpTable(void *pTcpTable, uint32_t *pdwSize, int bOrder, uint32_t ulAf, int tableClass, uint32_t reserved)
{
	(void)bOrder; (void)reserved;
	if (!pdwSize) return ERROR_INVALID_PARAMETER;
	if (ulAf != AF_INET_WIN && ulAf != AF_INET6_WIN) return ERROR_INVALID_PARAMETER;
	if (tableClass < TCP_OWNER_PID_LISTENER || tableClass > TCP_OWNER_PID_ALL) return ERROR_NOT_SUPPORTED;
	int v6 = ulAf == AF_INET6_WIN;
	ENTRY *arr;
	int n = readTable(v6 ? "/proc/net/tcp6" : "/proc/net/tcp", v6 ? 4 : 1, &arr);
	if (n < 0) n = 0, arr = NULL;
	int kept = 0;
	for (int i = 0; i < n; i++) {
		uint32_t st = arr[i].state < 12 ? stateMap[arr[i].state] : 0;
		int listening = st == MIB_TCP_STATE_LISTEN;
		if ((tableClass == TCP_OWNER_PID_LISTENER && !listening) || (tableClass == TCP_OWNER_PID_CONNECTIONS && listening)) continue;
		arr[i].state = st;
		arr[kept++] = arr[i];
	}
	size_t rowSize = v6 ? sizeof(ROW6) : sizeof(ROW4);
	uint32_t needed = (uint32_t)(4 + kept * rowSize);
	if (!pTcpTable || *pdwSize < needed) {
		*pdwSize = needed;
		free(arr);
		return ERROR_INSUFFICIENT_BUFFER;
	}
	findOwners(arr, kept);
	uint8_t *p = pTcpTable;
	memcpy(p, &kept, 4);
	for (int i = 0; i < kept; i++) {
		ENTRY *e = &arr[i];
		if (v6) {
			ROW6 r;
			memset(&r, 0, sizeof r);
			memcpy(r.ucLocalAddr, e->local, 16);
			memcpy(r.ucRemoteAddr, e->remote, 16);
			r.dwLocalPort = htons((uint16_t)e->lport);
			r.dwRemotePort = htons((uint16_t)e->rport);
			r.dwState = e->state;
			r.dwOwningPid = e->pid;
			memcpy(p + 4 + i * rowSize, &r, rowSize);
		} else {
			ROW4 r;
			memcpy(&r.dwLocalAddr, e->local, 4);
			memcpy(&r.dwRemoteAddr, e->remote, 4);
			r.dwLocalPort = htons((uint16_t)e->lport);
			r.dwRemotePort = htons((uint16_t)e->rport);
			r.dwState = e->state;
			r.dwOwningPid = e->pid;
			memcpy(p + 4 + i * rowSize, &r, rowSize);
		}
	}
	*pdwSize = needed;
	free(arr);
	return NO_ERROR;
}
