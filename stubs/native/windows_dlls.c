/*
 * Native stand-in for the Windows DLL entry points the project imports through [DllImport]
 * (shell32, kernel32, user32, winmm, wininet, sensapi). Windows is the host here: Mono finds
 * this shared object under each imported DLL name in the program's folder (the build copies it
 * there, see Directory.Build.targets). Strings arrive as UTF-8 (Mono marshals Ansi and Auto so).
 *
 * - SHGetFolderPath, CSIDL 46 (common documents): /srv/Documents, created when missing.
 * - GetDiskFreeSpaceEx: the real free space of the folder's file system (statvfs).
 * - InternetGetConnectedState: the host's connectivity as NetworkManager last found it
 *   ("full"); no address is called. Without NetworkManager: not connected.
 * - IsNetworkAlive: a non-loopback interface is up with an address (a LAN).
 * - Window, tray, shutdown and mount-point calls succeed doing nothing; FindWindow finds no
 *   window; GetConsoleWindow gives a dummy non-zero handle.
 */
#include <errno.h>
#include <ifaddrs.h>
#include <net/if.h>
#include <stdint.h>
#include <stdio.h>
#include <string.h>
#include <sys/socket.h>
#include <sys/stat.h>
#include <sys/statvfs.h>

#define COMMON_DOCUMENTS "/srv/Documents"
#define ERROR_PATH_NOT_FOUND 3

static __thread unsigned int last_error;

/* shell32 */
int SHGetFolderPath(void *hwnd, int folder, void *token, unsigned int flags, char *path)
{
	path[0] = 0;
	if ((folder & 0xff) != 46)
		return (int)0x80070057; /* E_INVALIDARG: no other folder is asked for */
	if (mkdir(COMMON_DOCUMENTS, 0777) != 0 && errno != EEXIST)
		return (int)0x80004005; /* E_FAIL */
	strcpy(path, COMMON_DOCUMENTS);
	return 0;
}

/* kernel32 */
void *GetConsoleWindow(void) { return (void *)1; }

int GetDiskFreeSpaceEx(const char *dir, uint64_t *avail, uint64_t *total, uint64_t *free_total)
{
	struct statvfs st;
	if (statvfs(dir ? dir : ".", &st) != 0) {
		last_error = ERROR_PATH_NOT_FOUND;
		return 0;
	}
	if (avail) *avail = (uint64_t)st.f_bavail * st.f_frsize;
	if (total) *total = (uint64_t)st.f_blocks * st.f_frsize;
	if (free_total) *free_total = (uint64_t)st.f_bfree * st.f_frsize;
	return 1;
}

int SetVolumeMountPoint(const char *mount_point, const char *volume) { return 1; }
int DeleteVolumeMountPoint(const char *mount_point) { return 1; }
unsigned int GetLastError(void) { return last_error; }

/* user32 */
int ShowWindow(void *hwnd, int cmd) { return 1; }
int SetForegroundWindow(void *hwnd) { return 1; }
void *FindWindow(const char *class_name, const char *title) { return NULL; }
int GetWindowPlacement(int hwnd, void *placement) { return 1; }
int SetWindowPlacement(int hwnd, void *placement) { return 1; }
int SetWindowPos(void *hwnd, void *after, int x, int y, int cx, int cy, int flags) { return 1; }
void *SendMessage(void *hwnd, int msg, void *wparam, void *lparam) { return NULL; }
int ExitWindowsEx(int flags, int reason) { return 1; }

/* winmm */
int mciSendStringA(const char *command, char *ret, int ret_len, void *callback)
{
	if (ret && ret_len > 0)
		ret[0] = 0;
	return 0;
}

/* wininet */
int InternetGetConnectedState(int *flags, int reserved)
{
	char state[32] = "";
	FILE *nm = popen("nmcli -t networking connectivity 2>/dev/null", "r");
	if (nm) {
		if (!fgets(state, sizeof state, nm))
			state[0] = 0;
		pclose(nm);
	}
	*flags = strncmp(state, "full", 4) == 0 ? 0x2 : 0x20; /* LAN, or OFFLINE */
	return *flags == 0x2;
}

/* sensapi */
int IsNetworkAlive(int *flags)
{
	struct ifaddrs *list, *a;
	*flags = 0;
	if (getifaddrs(&list) != 0)
		return 0;
	for (a = list; a; a = a->ifa_next)
		if (a->ifa_addr && (a->ifa_addr->sa_family == AF_INET || a->ifa_addr->sa_family == AF_INET6)
		    && (a->ifa_flags & IFF_UP) && !(a->ifa_flags & IFF_LOOPBACK))
			*flags = 1; /* NETWORK_ALIVE_LAN */
	freeifaddrs(list);
	return *flags != 0;
}
