/*
 * Stand-in for coredll.dll, the Windows CE system library, for the calls of src/MW/Core/Utils.cs
 * (DllImport "coredll" / "coredll.dll"). Mono loads it as libcoredll.so from the program's folder.
 *
 *  - KernelIoControl: the stand-in device has no hardware ID to give, so the call fails with the
 *    last error ERROR_NOT_SUPPORTED (50). Mono takes the last error of a SetLastError=true call
 *    from errno on Linux, so errno is set to 50.
 *  - ShellExecuteEx: says which file it was asked to open: prints the path (the UTF-16 lpFile of
 *    SHELLEXECUTEINFO) to stdout and appends it as a line to shell.txt in the device state folder:
 *    $MW_DEVICE, or else the folder "Device" beside this library (which lies beside MW.exe).
 *  - LocalAlloc / LocalFree: zero-filled calloc / free.
 *  - GetCapture / SendMessage: there is no native window to give or to send to; they answer 0.
 *
 * Build: gcc -shared -fPIC -O2 -Wall -o <folder of MW.exe>/libcoredll.so stubs/libcoredll/coredll.c -ldl
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>
#include <sys/types.h>

#define ERROR_NOT_SUPPORTED 50

/* SHELLEXECUTEINFO as Utils._SHELLEXECUTEEX lays it out (pointers are 8 bytes under 64-bit mono). */
typedef struct
{
	uint32_t cbSize;
	uint32_t fMask;
	void *hwnd;
	const uint16_t *lpVerb;
	const uint16_t *lpFile;
	const uint16_t *lpParameters;
	const uint16_t *lpDirectory;
	int32_t nShow;
	void *hInstApp;
	void *lpIDList;
	const uint16_t *lpClass;
	void *hkeyClass;
	uint32_t dwHotKey;
	void *hIcon;
	void *hProcess;
} SHELLEXECUTEINFO;

int KernelIoControl(int dwIoControlCode, void *lpInBuf, int nInBufSize,
		void *lpOutBuf, int nOutBufSize, int *lpBytesReturned)
{
	(void)dwIoControlCode; (void)lpInBuf; (void)nInBufSize; (void)lpOutBuf; (void)nOutBufSize;
	if (lpBytesReturned)
		*lpBytesReturned = 0;
	errno = ERROR_NOT_SUPPORTED;
	return 0;
}

/* UTF-16 (the Basic Multilingual Plane, as the program's paths are) to a new UTF-8 string. */
static char *utf16_to_utf8(const uint16_t *s)
{
	size_t n = 0, i, o = 0;
	char *out;

	while (s[n])
		n++;
	out = malloc(n * 3 + 1);
	if (!out)
		return NULL;
	for (i = 0; i < n; i++) {
		uint32_t c = s[i];
		if (c < 0x80) {
			out[o++] = (char)c;
		} else if (c < 0x800) {
			out[o++] = (char)(0xC0 | (c >> 6));
			out[o++] = (char)(0x80 | (c & 0x3F));
		} else {
			out[o++] = (char)(0xE0 | (c >> 12));
			out[o++] = (char)(0x80 | ((c >> 6) & 0x3F));
			out[o++] = (char)(0x80 | (c & 0x3F));
		}
	}
	out[o] = 0;
	return out;
}

/* The device state folder: $MW_DEVICE, or "Device" beside this library. NULL when unknown. */
static char *device_folder(void)
{
	const char *env = getenv("MW_DEVICE");
	Dl_info info;
	const char *slash;
	char *dir;

	if (env && *env)
		return strdup(env);
	if (!dladdr((void *)device_folder, &info) || !info.dli_fname)
		return NULL;
	slash = strrchr(info.dli_fname, '/');
	if (!slash)
		return strdup("Device");
	dir = malloc((size_t)(slash - info.dli_fname) + sizeof("/Device"));
	if (!dir)
		return NULL;
	memcpy(dir, info.dli_fname, (size_t)(slash - info.dli_fname));
	strcpy(dir + (slash - info.dli_fname), "/Device");
	return dir;
}

int ShellExecuteEx(SHELLEXECUTEINFO *ex)
{
	char *path, *dir, *file;
	FILE *f;

	if (!ex || !ex->lpFile)
		return 0;
	path = utf16_to_utf8(ex->lpFile);
	if (!path)
		return 0;

	printf("ShellExecuteEx: %s\n", path);
	fflush(stdout);

	dir = device_folder();
	if (dir) {
		mkdir(dir, 0777);
		file = malloc(strlen(dir) + sizeof("/shell.txt"));
		if (file) {
			strcpy(file, dir);
			strcat(file, "/shell.txt");
			f = fopen(file, "a");
			if (f) {
				fprintf(f, "%s\n", path);
				fclose(f);
			}
			free(file);
		}
		free(dir);
	}
	free(path);
	return 1;
}

void *LocalAlloc(int flags, int size)
{
	(void)flags;
	return calloc(1, size > 0 ? (size_t)size : 1);
}

void *LocalFree(void *ptr)
{
	free(ptr);
	return NULL;
}

void *GetCapture(void)
{
	return NULL;
}

int SendMessage(void *hWnd, unsigned int Msg, int wParam, int lParam)
{
	(void)hWnd; (void)Msg; (void)wParam; (void)lParam;
	return 0;
}
