/* Stand-in for Windows' mpr.dll, as libmpr.so for Mono: the three calls that NetworkShareAccessHelper makes.
   A remote name is a local folder here: connecting succeeds where it exists, and nothing is ever connected or mapped. */
#include <sys/stat.h>

#define ERROR_BAD_NET_NAME 67
#define ERROR_NOT_CONNECTED 2250

typedef struct
{
	int dwScope, dwType, dwDisplayType, dwUsage;
	const char *lpLocalName, *lpRemoteName, *lpComment, *lpProvider;
} NetResource;

int WNetUseConnection(void *windowOwner, const NetResource *netResource, const char *password, const char *userId,
	int flags, const char *accessName, const char *bufferSize, const char *result)
{
	struct stat info;
	return stat(netResource->lpRemoteName, &info) == 0 && S_ISDIR(info.st_mode) ? 0 : ERROR_BAD_NET_NAME;
}

int WNetCancelConnection2(const char *name, int flags, int force)
{
	return ERROR_NOT_CONNECTED;
}

int WNetGetConnection(const unsigned short *localName, unsigned short *remoteName, int *length)
{
	return ERROR_NOT_CONNECTED;
}
