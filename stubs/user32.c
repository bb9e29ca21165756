/*
 * A plain stand-in for user32.dll, Windows' window API, which this machine lacks: Mono loads it as
 * libuser32.dll.so from beside SearchBox.exe. It holds only the functions that Form1 imports, with
 * the same signatures. It keeps the layered alpha last set for each window, so that
 * GetLayeredWindowAttributes gives it back (255 for a window not yet set); FindWindowEx finds no
 * window; the rest do nothing and report success.
 */
#include <pthread.h>
#include <stddef.h>

#define MAX_WINDOWS 256

static void *windows[MAX_WINDOWS];
static unsigned char alphas[MAX_WINDOWS];
static int window_count;
static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;

/* The slot of hwnd, added when create is set; -1 when it has none. */
static int find_window(void *hwnd, int create)
{
	int i;
	for (i = 0; i < window_count; i++)
		if (windows[i] == hwnd)
			return i;
	if (!create || window_count == MAX_WINDOWS)
		return -1;
	windows[window_count] = hwnd;
	alphas[window_count] = 255;
	return window_count++;
}

int SendMessage(void *hWnd, unsigned int Msg, unsigned int wParam, int lParam) { return 0; }
int ReleaseCapture(void) { return 1; }
int SetWindowLong(void *hWnd, int nIndex, int dwNewLong) { return 0; }
int SetForegroundWindow(void *hWnd) { return 1; }
void *FindWindowEx(void *hwndParent, void *hwndChildAfter, const char *lpszClass, const char *lpszWindow) { return NULL; }
int ShowWindowAsync(void *hWnd, int cmdShow) { return 1; }

int SetLayeredWindowAttributes(void *hwnd, int crKey, unsigned char bAlpha, unsigned int dwFlags)
{
	int i;
	pthread_mutex_lock(&lock);
	i = find_window(hwnd, 1);
	if (i >= 0)
		alphas[i] = bAlpha;
	pthread_mutex_unlock(&lock);
	return i >= 0;
}

int GetLayeredWindowAttributes(void *hwnd, int *pcrKey, unsigned char *pbAlpha, int *pdwFlags)
{
	int i;
	pthread_mutex_lock(&lock);
	i = find_window(hwnd, 0);
	*pcrKey = 0;
	*pbAlpha = i >= 0 ? alphas[i] : 255;
	*pdwFlags = 2; /* LWA_ALPHA */
	pthread_mutex_unlock(&lock);
	return 1;
}
