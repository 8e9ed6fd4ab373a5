/*
 * Stand-in for the Windows API that PortViewer calls (iphlpapi.dll, kernel32.dll, shell32.dll),
 * for Mono off Windows. The program's App.config maps those names onto this library.
 *
 * The IPv4 TCP and UDP tables are read from /proc/net/tcp and /proc/net/udp; each row's owning
 * process is the first one found holding the socket's inode under /proc/<pid>/fd. A socket that no
 * process holds (TIME_WAIT, for one) is left out. The shell stand-in finds no icon.
 */
#include <dirent.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <unistd.h>
#include <arpa/inet.h>

#define NO_ERROR 0
#define ERROR_GEN_FAILURE 31
#define ERROR_INVALID_PARAMETER 87
#define ERROR_INSUFFICIENT_BUFFER 122
#define WIN_AF_INET 2

#define TCP_FIELDS 6	/* MIB_TCPROW_OWNER_PID: state, local addr, local port, remote addr, remote port, pid */
#define UDP_FIELDS 3	/* MIB_UDPROWEX: local addr, local port, pid */

/* The kernel's TCP states (1 ESTABLISHED … 11 CLOSING) as MIB_TCP_STATE values. */
static const uint32_t mib_state[] = { 0, 5, 3, 4, 6, 7, 11, 1, 8, 10, 2, 9 };

struct owner { unsigned long inode; uint32_t pid; };

/* Collects the socket inodes that each process holds open. */
static size_t find_owners(struct owner **out)
{
	size_t n = 0, cap = 0;
	struct owner *owners = NULL;
	DIR *proc = opendir("/proc");
	struct dirent *p;
	while (proc && (p = readdir(proc)) != NULL) {
		char path[300], link[64];
		char *end;
		long pid = strtol(p->d_name, &end, 10);
		if (*end != '\0' || pid <= 0)
			continue;
		snprintf(path, sizeof path, "/proc/%ld/fd", pid);
		DIR *fds = opendir(path);
		struct dirent *fd;
		while (fds && (fd = readdir(fds)) != NULL) {
			unsigned long inode;
			snprintf(path, sizeof path, "/proc/%ld/fd/%s", pid, fd->d_name);
			ssize_t len = readlink(path, link, sizeof link - 1);
			if (len <= 0)
				continue;
			link[len] = '\0';
			if (sscanf(link, "socket:[%lu]", &inode) != 1)
				continue;
			if (n == cap) {
				cap = cap ? cap * 2 : 256;
				owners = realloc(owners, cap * sizeof *owners);
			}
			owners[n].inode = inode;
			owners[n].pid = (uint32_t)pid;
			n++;
		}
		if (fds)
			closedir(fds);
	}
	if (proc)
		closedir(proc);
	*out = owners;
	return n;
}

/* Compares rows by their endpoints, each an address and a port, as numbers in host order. */
static int compare_endpoints(const uint32_t *x, const uint32_t *y, int endpoints)
{
	for (int i = 0; i < endpoints * 2; i++) {
		uint32_t u = (i % 2) ? ntohs((uint16_t)x[i]) : ntohl(x[i]);
		uint32_t v = (i % 2) ? ntohs((uint16_t)y[i]) : ntohl(y[i]);
		if (u != v)
			return u < v ? -1 : 1;
	}
	return 0;
}

static int compare_tcp(const void *a, const void *b)
{
	return compare_endpoints((const uint32_t *)a + 1, (const uint32_t *)b + 1, 2);
}

static int compare_udp(const void *a, const void *b)
{
	return compare_endpoints(a, b, 1);
}

/*
 * Reads one table into a newly allocated buffer laid out as the Windows API returns it: a 32-bit
 * row count, then the rows. Addresses stay as the kernel stores them; ports are put in network byte
 * order in the low 16 bits.
 */
static uint32_t read_table(const char *path, int tcp, int order, uint32_t **table, uint32_t *size)
{
	int fields = tcp ? TCP_FIELDS : UDP_FIELDS;
	char line[512];
	FILE *f = fopen(path, "r");
	if (f == NULL)
		return ERROR_GEN_FAILURE;
	if (fgets(line, sizeof line, f) == NULL || strstr(line, "local_address") == NULL) {
		fclose(f);
		return ERROR_GEN_FAILURE;
	}
	struct owner *owners;
	size_t owner_count = find_owners(&owners);
	uint32_t count = 0, cap = 16;
	uint32_t *rows = malloc(cap * fields * sizeof *rows);
	while (fgets(line, sizeof line, f) != NULL) {
		unsigned int laddr, lport, raddr, rport, state;
		unsigned long inode;
		if (sscanf(line, " %*d: %x:%x %x:%x %x %*s %*s %*s %*s %*s %lu",
		           &laddr, &lport, &raddr, &rport, &state, &inode) != 6)
			continue;
		size_t i = 0;
		while (i < owner_count && owners[i].inode != inode)
			i++;
		if (inode == 0 || i == owner_count)
			continue;
		if (count == cap) {
			cap *= 2;
			rows = realloc(rows, cap * fields * sizeof *rows);
		}
		uint32_t *row = rows + count * fields;
		if (tcp) {
			row[0] = state < sizeof mib_state / sizeof *mib_state ? mib_state[state] : 0;
			row[1] = laddr;
			row[2] = htons((uint16_t)lport);
			row[3] = raddr;
			row[4] = htons((uint16_t)rport);
			row[5] = owners[i].pid;
		} else {
			row[0] = laddr;
			row[1] = htons((uint16_t)lport);
			row[2] = owners[i].pid;
		}
		count++;
	}
	fclose(f);
	free(owners);
	if (order)
		qsort(rows, count, fields * sizeof *rows, tcp ? compare_tcp : compare_udp);
	*size = sizeof(uint32_t) * (1 + count * fields);
	*table = malloc(*size);
	(*table)[0] = count;
	memcpy(*table + 1, rows, count * fields * sizeof *rows);
	free(rows);
	return NO_ERROR;
}

/* Copies the table into the caller's buffer, or tells the size it needs. */
static uint32_t get_table(const char *path, int tcp, void *buffer, int32_t *size, int32_t order, uint32_t af)
{
	uint32_t *table, needed;
	if (size == NULL || af != WIN_AF_INET)
		return ERROR_INVALID_PARAMETER;
	uint32_t error = read_table(path, tcp, order, &table, &needed);
	if (error != NO_ERROR)
		return error;
	if (buffer == NULL || *size < (int32_t)needed) {
		*size = (int32_t)needed;
		error = ERROR_INSUFFICIENT_BUFFER;
	} else {
		memcpy(buffer, table, needed);
	}
	free(table);
	return error;
}

/* The table is allocated here and, as on Windows, left to the caller to free with HeapFree; its address goes to *out. */
static uint32_t allocate_table(const char *path, int tcp, void **out, int32_t order, uint32_t af)
{
	uint32_t *table, size;
	if (out == NULL || af != WIN_AF_INET)
		return ERROR_INVALID_PARAMETER;
	uint32_t error = read_table(path, tcp, order, &table, &size);
	if (error == NO_ERROR)
		*out = table;
	return error;
}

uint32_t GetExtendedTcpTable(void *table, int32_t *size, int32_t order, uint32_t af, int32_t table_class, uint32_t reserved)
{
	return get_table("/proc/net/tcp", 1, table, size, order, af);
}

uint32_t GetExtendedUdpTable(void *table, int32_t *size, int32_t order, uint32_t af, int32_t table_class, uint32_t reserved)
{
	return get_table("/proc/net/udp", 0, table, size, order, af);
}

uint32_t AllocateAndGetTcpExTableFromStack(void **table, int32_t order, void *heap, uint32_t flags, uint32_t af)
{
	return allocate_table("/proc/net/tcp", 1, table, order, af);
}

uint32_t AllocateAndGetUdpExTableFromStack(void **table, int32_t order, void *heap, uint32_t flags, uint32_t af)
{
	return allocate_table("/proc/net/udp", 0, table, order, af);
}

void *GetProcessHeap(void)
{
	static int heap;
	return &heap;
}

/* The one heap here is the C library's, so its blocks go back with free. */
int32_t HeapFree(void *heap, uint32_t flags, void *memory)
{
	free(memory);
	return 1;
}

/* There is no Windows shell here, so no icon is ever found. */
void *SHGetFileInfo(const char *path, uint32_t attributes, void *info, uint32_t info_size, uint32_t flags)
{
	return NULL;
}
