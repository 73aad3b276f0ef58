/*
 * DActionPlayer.c - a stand-in for the camera maker's native player DLL (DActionPlayer.dll),
 * which can't be had. It decodes and renders no video: it shows a black child window, keeps
 * the state that the managed side (src/Player/PlayerNative.cs) reads back, and reports through
 * the registered callbacks, so every job of the program can run through it.
 *
 * Build (Windows x64, Debian mingw-w64):
 *   x86_64-w64-mingw32-gcc -shared -O2 -Wall -Wextra -static-libgcc -Wl,--kill-at \
 *     -o stubs/DActionPlayer/DActionPlayer.dll stubs/DActionPlayer/DActionPlayer.c -luser32 -lgdi32
 *
 * Conventions: entry points are __stdcall (WINAPI), callbacks __cdecl, every C# bool is a
 * 4-byte BOOL, strings are UTF-16, times prefixed "hns" are 100 ns units (1 s = 10,000,000).
 * Status codes of the recording and export callbacks (V360TaskStatus on the managed side):
 * 0 = done, 1 = error, 2 = in progress (not sent), 3 = encoding started (recording only).
 * Shared state is guarded by one CRITICAL_SECTION per player, never held across a callback.
 */
#define WIN32_LEAN_AND_MEAN
#ifndef _WIN32_WINNT
#define _WIN32_WINNT 0x0601
#endif
#include <windows.h>
#include <stdint.h>
#include <stdlib.h>
#include <string.h>
#include <wchar.h>

#define DAPI __declspec(dllexport)
#define HNS_PER_SEC 10000000LL
#define DEFAULT_SEGMENT_HNS (60 * HNS_PER_SEC) /* a file whose speed list is empty */
#define TICK_MS 100                            /* playback clock period */
#define JOIN_MS 3000                           /* longest wait for a worker thread to end */
#define ZOOM_MAX 4
#define TABLE_TYPES 8
#define PATH_CCH 400
#define KEEP_POS INT64_MIN /* move_to: stay at the current position */

/* PlayerStatus (src/Player/PlayerStatus.cs) */
enum { ST_CLOSED, ST_READY, ST_OPEN_PENDING, ST_OPENED, ST_STARTED, ST_PAUSED, ST_STOPPED, ST_CLOSING };
/* ResumeCode (src/Player/ResumeCode.cs) */
enum { RESUME_NONE, RESUME_END_OF_PLAYLIST, RESUME_END_OF_PLAYLIST_REVERSE };
/* V360TaskStatus: native recording / export status codes */
enum { V360STATUS_DONE = 0, V360STATUS_ERROR = 1, V360STATUS_IN_PROGRESS = 2, V360STATUS_ENCODING = 3 };

typedef void (__cdecl *CbNotifyStatus)(INT32 state, void *userData);
typedef void (__cdecl *CbProgress)(INT64 hnsTime, void *userData);
typedef void (__cdecl *CbFloat)(float value, void *userData); /* NotifyRate, both progress callbacks */
typedef void (__cdecl *CbContinuePlaylist)(UINT64 resumeCode, void *userData);
typedef void (__cdecl *CbNotifyFileChange)(LPCWSTR filePath, INT64 hnsSegmentOffset, void *userData);
typedef void (__cdecl *CbNotifyError)(UINT32 errorCode, void *userData);
typedef void (__cdecl *CbGetFileInfo)(LPCWSTR filePath, UINT32 fileIndex, void *userData);
typedef void (__cdecl *CbPathStatus)(UINT32 status, LPCWSTR outputFilePath, void *userData); /* recording, export */
typedef void (__cdecl *CbScreenshotCompleted)(BOOL success, LPCWSTR outputFilePath, void *userData);

typedef struct { /* in DActionPlayerSetDelegate order */
    CbNotifyStatus status; CbProgress progress; CbFloat rate; CbContinuePlaylist continuePlaylist;
    CbNotifyFileChange fileChange; CbNotifyError error; CbGetFileInfo getFileInfo;
    CbPathStatus recordingStatus; CbFloat recordingProgress; CbScreenshotCompleted screenshot;
    void *user;
} Callbacks;

typedef struct {
    wchar_t *path;
    INT64 length;    /* hns */
    UINT64 fileTime; /* seconds since 1970 */
} Segment;

typedef struct {
    CRITICAL_SECTION cs;
    Callbacks cb;
    HWND hwnd;
    /* playlist and playback clock (pos: hns in the playlist) */
    Segment *segs;
    int count, status;
    INT64 pos;
    float rate, screenRate;
    BOOL scrub;
    ULONGLONG lastTick;
    HANDLE clock, quit;
    /* view settings, kept only */
    int tableMode, zoom[TABLE_TYPES], gamma, selectMovie, dateFormat, speedFormat, dragX, dragY;
    float angle, blockScale, viewArea[6];
    BOOL mute, drawSpeed, drawTime, privacyFilter, creditPlayer, privacyCleared;
    /* screenshot */
    HANDLE shotThread; int shotW, shotH; wchar_t shotPath[PATH_CCH];
    /* screen recording */
    HANDLE recThread; BOOL recCapturing, recCancel; INT64 recStart; UINT32 recW, recH;
    wchar_t *recSrc, recPath[PATH_CCH];
    /* equirectangular export (its callbacks are passed per export, not by SetDelegate) */
    HANDLE expThread; BOOL expCancel; wchar_t *expSrc, *expOut; CbPathStatus expStatus; CbFloat expProgress;
} Player;

static const float kRates[] = { -5.0f, -2.0f, -1.0f, -0.5f, -0.2f, 0.2f, 0.5f, 1.0f, 2.0f, 5.0f };
#define RATE_COUNT ((int)(sizeof(kRates) / sizeof(kRates[0])))
static const wchar_t kWindowClass[] = L"DActionPlayerStubWindow";
static HINSTANCE g_instance;
static UINT32 g_crcTable[256];

BOOL WINAPI DllMain(HINSTANCE instance, DWORD reason, LPVOID reserved) {
    UINT32 n, k, c;
    (void)reserved;
    if (reason != DLL_PROCESS_ATTACH) return TRUE;
    g_instance = instance;
    DisableThreadLibraryCalls(instance);
    for (n = 0; n < 256; n++) {
        for (c = n, k = 0; k < 8; k++) c = (c & 1) ? 0xEDB88320u ^ (c >> 1) : c >> 1;
        g_crcTable[n] = c;
    }
    return TRUE;
}

/* ---- helpers ---------------------------------------------------------------------------- */

static void lock(Player *p) { EnterCriticalSection(&p->cs); }
static void unlock(Player *p) { LeaveCriticalSection(&p->cs); }

static Callbacks get_callbacks(Player *p) {
    Callbacks cb;
    lock(p); cb = p->cb; unlock(p);
    return cb;
}

static BOOL flag_set(Player *p, const BOOL *flag) {
    BOOL v;
    lock(p); v = *flag; unlock(p);
    return v;
}

static HWND get_hwnd(Player *p) {
    HWND h;
    lock(p); h = p->hwnd; unlock(p);
    return h;
}

static void repaint(Player *p) {
    HWND h = get_hwnd(p);
    if (h) InvalidateRect(h, NULL, TRUE);
}

static INT64 total_length(const Player *p) {
    INT64 total = 0;
    int i;
    for (i = 0; i < p->count; i++) total += p->segs[i].length;
    return total;
}

/* Index of the segment holding pos (count must be > 0); *offset gets that segment's start. */
static int segment_of(const Player *p, INT64 pos, INT64 *offset) {
    INT64 off = 0;
    int i;
    for (i = 0; i < p->count - 1 && pos >= off + p->segs[i].length; i++) off += p->segs[i].length;
    if (offset) *offset = off;
    return i;
}

static void free_segments(Segment *segs, int count) {
    int i;
    for (i = 0; segs && i < count; i++) free(segs[i].path);
    free(segs);
}

/* Installs a new playlist (or none) at position 0 with the given status; frees the old one. */
static void replace_playlist(Player *p, Segment *segs, int count, int status) {
    Segment *old;
    int oldCount;
    lock(p);
    old = p->segs;
    oldCount = p->count;
    p->segs = segs;
    p->count = count;
    p->pos = 0;
    p->status = status;
    unlock(p);
    free_segments(old, oldCount);
}

static BOOL thread_busy(HANDLE h) { return h && WaitForSingleObject(h, 0) == WAIT_TIMEOUT; }

/* Waits for a thread and closes its handle; FALSE when it still runs (or is this very thread). */
static BOOL join_thread(HANDLE *h, DWORD ms) {
    if (!*h) return TRUE;
    if (GetThreadId(*h) == GetCurrentThreadId() || WaitForSingleObject(*h, ms) != WAIT_OBJECT_0) return FALSE;
    CloseHandle(*h);
    *h = NULL;
    return TRUE;
}

/* <temp folder><prefix><tick>_<handle><ext>; FALSE when the temp folder is unknown. */
static BOOL temp_name(wchar_t out[PATH_CCH], const wchar_t *prefix, const void *handle, const wchar_t *ext) {
    wchar_t num[24];
    DWORD n = GetTempPathW(MAX_PATH + 1, out);
    if (n == 0 || n > MAX_PATH) return FALSE;
    wcscat(out, prefix);
    wcscat(out, _ui64tow(GetTickCount64(), num, 10));
    wcscat(out, L"_");
    wcscat(out, _ui64tow((UINT64)(ULONG_PTR)handle, num, 16));
    wcscat(out, ext);
    return TRUE;
}

/* Reports progress 0.0 .. 1.0 in ten steps ~100 ms apart; FALSE as soon as *cancel is set. */
static BOOL run_progress(Player *p, const BOOL *cancel, CbFloat progress, void *user) {
    int i;
    for (i = 0; i <= 10; i++) {
        if (i) Sleep(100);
        if (flag_set(p, cancel)) return FALSE;
        if (progress) progress((float)i / 10.0f, user);
    }
    return TRUE;
}

/* What a state change reports once the lock is released. */
typedef struct {
    Callbacks cb;
    wchar_t *path; /* the new segment's file, when it changed */
    INT64 offset, pos;
    int status, resume; /* -1 and RESUME_NONE report nothing */
} Report;

/*
 * Under the lock: moves to pos (clamped to the playlist; KEEP_POS stays put), sets status
 * unless it is -1, and notes the file change (segment changed, or always with forceFile).
 */
static void move_locked(Player *p, INT64 pos, int status, BOOL forceFile, Report *r) {
    INT64 total = total_length(p);
    if (pos == KEEP_POS) pos = p->pos;
    r->pos = pos = pos > total ? total : pos < 0 ? 0 : pos;
    r->path = NULL;
    r->offset = 0;
    if (p->count) {
        int oldSegment = segment_of(p, p->pos, NULL), segment = segment_of(p, pos, &r->offset);
        if (segment != oldSegment || forceFile) r->path = _wcsdup(p->segs[segment].path);
    }
    p->pos = pos;
    if ((r->status = status) >= 0) {
        p->status = status;
        p->lastTick = GetTickCount64();
    }
    r->resume = RESUME_NONE;
    r->cb = p->cb;
}

/* Outside the lock: file change, progress, ContinuePlaylist, status. */
static void send_report(Report *r) {
    Callbacks *cb = &r->cb;
    if (r->path && cb->fileChange) cb->fileChange(r->path, r->offset, cb->user);
    free(r->path);
    if (cb->progress) cb->progress(r->pos, cb->user);
    /* ContinuePlaylist goes before Paused, so the managed handler still counts this player Started. */
    if (r->resume != RESUME_NONE && cb->continuePlaylist) cb->continuePlaylist((UINT64)r->resume, cb->user);
    if (r->status >= 0 && cb->status) cb->status(r->status, cb->user);
}

static void move_to(Player *p, INT64 pos, int status, BOOL forceFile) {
    Report r;
    lock(p);
    move_locked(p, pos, status, forceFile, &r);
    unlock(p);
    send_report(&r);
}

static void set_status(Player *p, int status) { move_to(p, KEEP_POS, status, FALSE); }

static void set_rate(Player *p, float rate) {
    Callbacks cb;
    lock(p); p->rate = rate; cb = p->cb; unlock(p);
    if (cb.rate) cb.rate(rate, cb.user);
}

static int rate_index(float rate) {
    int i, best = 0;
    for (i = 1; i < RATE_COUNT; i++)
        if ((kRates[i] - rate) * (kRates[i] - rate) < (kRates[best] - rate) * (kRates[best] - rate)) best = i;
    return best;
}

/* One step of the playback clock: advances by rate x elapsed wall time while Started. */
static void clock_tick(Player *p) {
    Report r;
    INT64 pos, total;
    int resume = RESUME_NONE;
    ULONGLONG now, elapsed;
    lock(p);
    now = GetTickCount64(); /* read under the lock: other calls restart lastTick */
    elapsed = now > p->lastTick ? now - p->lastTick : 0;
    p->lastTick = now;
    if (p->status != ST_STARTED || p->count == 0 || p->scrub) {
        unlock(p);
        return;
    }
    total = total_length(p);
    pos = p->pos + (INT64)((double)p->rate * (double)elapsed * 10000.0);
    if (pos >= total && p->rate > 0) resume = RESUME_END_OF_PLAYLIST;
    if (pos <= 0 && p->rate < 0) resume = RESUME_END_OF_PLAYLIST_REVERSE;
    move_locked(p, pos, resume != RESUME_NONE ? ST_PAUSED : -1, FALSE, &r);
    r.resume = resume;
    unlock(p);
    send_report(&r);
}

static DWORD WINAPI clock_main(LPVOID arg) {
    Player *p = (Player *)arg;
    while (WaitForSingleObject(p->quit, TICK_MS) == WAIT_TIMEOUT) clock_tick(p);
    return 0;
}

static LRESULT CALLBACK window_proc(HWND hwnd, UINT msg, WPARAM wParam, LPARAM lParam) {
    if (msg == WM_PAINT) {
        PAINTSTRUCT ps;
        HDC dc = BeginPaint(hwnd, &ps);
        FillRect(dc, &ps.rcPaint, (HBRUSH)GetStockObject(BLACK_BRUSH));
        EndPaint(hwnd, &ps);
        return 0;
    }
    return DefWindowProcW(hwnd, msg, wParam, lParam);
}

static BOOL own_window(HWND h) { return GetWindowThreadProcessId(h, NULL) == GetCurrentThreadId(); }

/* Destroys the window on its own thread, or asks that thread to (WM_CLOSE -> DestroyWindow). */
static void close_window(Player *p) {
    HWND h;
    lock(p); h = p->hwnd; p->hwnd = NULL; unlock(p);
    if (!h || !IsWindow(h)) return;
    if (own_window(h)) DestroyWindow(h);
    else PostMessageW(h, WM_CLOSE, 0, 0);
}

/* ---- blank PNG -------------------------------------------------------------------------- */

typedef struct { HANDLE file; UINT32 crc; BOOL ok; } PngOut;

static void png_bytes(PngOut *o, const void *data, DWORD n) {
    const BYTE *b = (const BYTE *)data;
    DWORD i, written;
    for (i = 0; i < n; i++) o->crc = g_crcTable[(o->crc ^ b[i]) & 0xFF] ^ (o->crc >> 8);
    if (o->ok && (!WriteFile(o->file, data, n, &written, NULL) || written != n)) o->ok = FALSE;
}

static void png_be32(PngOut *o, UINT32 v) {
    BYTE b[4] = { (BYTE)(v >> 24), (BYTE)(v >> 16), (BYTE)(v >> 8), (BYTE)v };
    png_bytes(o, b, 4);
}

static void png_chunk_begin(PngOut *o, UINT32 length, const char *type) {
    png_be32(o, length);
    o->crc = 0xFFFFFFFFu;
    png_bytes(o, type, 4);
}

static void png_chunk_end(PngOut *o) { png_be32(o, o->crc ^ 0xFFFFFFFFu); }

/* Black 8-bit RGB PNG; the image data is zlib holding "stored" (uncompressed) deflate blocks. */
static BOOL write_black_png(const wchar_t *path, UINT32 width, UINT32 height) {
    static const BYTE signature[8] = { 137, 80, 78, 71, 13, 10, 26, 10 }, zlibHeader[2] = { 0x78, 0x01 };
    PngOut o;
    BYTE *zeros;
    UINT64 raw = (1 + 3ULL * width) * height; /* filter byte 0 + black pixels: all zero bytes */
    UINT64 left, zlen = 2 + 5 * ((raw + 65534) / 65535) + raw + 4;
    UINT32 adlerA = 1, adlerB = 0;
    if (zlen > 0x7FFFFFFFULL || !(zeros = (BYTE *)calloc(1, 65535))) return FALSE;
    o.file = CreateFileW(path, GENERIC_WRITE, 0, NULL, CREATE_ALWAYS, FILE_ATTRIBUTE_NORMAL, NULL);
    o.crc = 0;
    o.ok = o.file != INVALID_HANDLE_VALUE;
    if (!o.ok) {
        free(zeros);
        return FALSE;
    }
    png_bytes(&o, signature, sizeof(signature));
    png_chunk_begin(&o, 13, "IHDR");
    png_be32(&o, width);
    png_be32(&o, height);
    png_bytes(&o, "\x08\x02\x00\x00\x00", 5); /* depth 8, RGB, deflate, filter 0, no interlace */
    png_chunk_end(&o);
    png_chunk_begin(&o, (UINT32)zlen, "IDAT");
    png_bytes(&o, zlibHeader, 2);
    for (left = raw; left > 0 && o.ok;) {
        DWORD n = left > 65535 ? 65535 : (DWORD)left;
        BYTE header[5] = { (BYTE)(left == n), (BYTE)n, (BYTE)(n >> 8), (BYTE)~n, (BYTE)(~n >> 8) };
        png_bytes(&o, header, 5);
        png_bytes(&o, zeros, n);
        adlerB = (UINT32)((adlerB + (UINT64)adlerA * n) % 65521); /* adler32 over n zero bytes */
        left -= n;
    }
    png_be32(&o, (adlerB << 16) | adlerA);
    png_chunk_end(&o);
    png_chunk_begin(&o, 0, "IEND");
    png_chunk_end(&o);
    free(zeros);
    CloseHandle(o.file);
    if (!o.ok) DeleteFileW(path);
    return o.ok;
}

/* ---- worker threads --------------------------------------------------------------------- */

static DWORD WINAPI screenshot_main(LPVOID arg) {
    Player *p = (Player *)arg;
    wchar_t path[PATH_CCH];
    UINT32 width, height;
    BOOL ok;
    Callbacks cb;
    lock(p); wcscpy(path, p->shotPath); width = (UINT32)p->shotW; height = (UINT32)p->shotH; unlock(p);
    ok = write_black_png(path, width, height);
    cb = get_callbacks(p);
    if (cb.screenshot) cb.screenshot(ok, path, cb.user);
    return 0;
}

static DWORD WINAPI recording_main(LPVOID arg) {
    Player *p = (Player *)arg;
    Callbacks cb = get_callbacks(p);
    wchar_t out[PATH_CCH], *src;
    BOOL ok = FALSE, canceled;
    if (cb.recordingStatus) cb.recordingStatus(V360STATUS_ENCODING, NULL, cb.user);
    if (!run_progress(p, &p->recCancel, cb.recordingProgress, cb.user)) return 0;
    lock(p);
    src = p->recSrc;
    p->recSrc = NULL;
    wcscpy(out, p->recPath);
    unlock(p);
    if (src) ok = CopyFileExW(src, out, NULL, NULL, &p->recCancel, 0);
    free(src);
    if (!ok && !flag_set(p, &p->recCancel)) { /* no readable source: an empty file */
        HANDLE f = CreateFileW(out, GENERIC_WRITE, 0, NULL, CREATE_ALWAYS, FILE_ATTRIBUTE_NORMAL, NULL);
        ok = f != INVALID_HANDLE_VALUE;
        if (ok) CloseHandle(f);
    }
    lock(p);
    canceled = p->recCancel;
    if (!canceled) p->recCapturing = FALSE;
    cb = p->cb;
    unlock(p);
    if (canceled) DeleteFileW(out);
    else if (cb.recordingStatus) cb.recordingStatus(ok ? V360STATUS_DONE : V360STATUS_ERROR, out, cb.user);
    return 0;
}

static DWORD WINAPI export_main(LPVOID arg) {
    Player *p = (Player *)arg;
    wchar_t *src, *out;
    CbPathStatus status;
    CbFloat progress;
    BOOL ok, canceled;
    lock(p);
    src = p->expSrc;
    out = p->expOut;
    progress = p->expProgress;
    unlock(p);
    if (!run_progress(p, &p->expCancel, progress, NULL)) return 0;
    ok = CopyFileExW(src, out, NULL, NULL, &p->expCancel, 0);
    lock(p);
    canceled = p->expCancel;
    status = p->expStatus;
    unlock(p);
    if (canceled) {
        if (ok) DeleteFileW(out); /* an aborted CopyFileEx removes its partial copy itself */
    } else if (status) {
        status(ok ? V360STATUS_DONE : V360STATUS_ERROR, out, NULL);
    }
    return 0;
}

/* ---- service ---------------------------------------------------------------------------- */

DAPI int WINAPI DActionPlayerServiceStartup(void) { return 0; }
DAPI void WINAPI DActionPlayerServiceShutdown(void) {}
DAPI int WINAPI DActionPlayerGetState(void) { return 0; }

/* bit 0: full HD, bit 1: 4K */
DAPI UINT32 WINAPI DActionPlayerCheckEncodingCapability(Player *p) { (void)p; return 3; }

/* ---- player lifetime and window --------------------------------------------------------- */

DAPI void *WINAPI DActionPlayerCreate(void) {
    Player *p = (Player *)calloc(1, sizeof(Player));
    if (!p) return NULL;
    InitializeCriticalSection(&p->cs);
    p->rate = p->screenRate = 1.0f;
    p->status = ST_READY;
    p->lastTick = GetTickCount64();
    p->quit = CreateEventW(NULL, TRUE, FALSE, NULL);
    p->clock = p->quit ? CreateThread(NULL, 0, clock_main, p, 0, NULL) : NULL;
    if (!p->clock) {
        if (p->quit) CloseHandle(p->quit);
        DeleteCriticalSection(&p->cs);
        free(p);
        return NULL;
    }
    return p;
}

DAPI void WINAPI DActionPlayerDelete(Player *p) {
    BOOL ended;
    if (!p) return;
    lock(p);
    memset(&p->cb, 0, sizeof(p->cb)); /* no callback after Delete */
    p->expStatus = NULL;
    p->expProgress = NULL;
    p->recCancel = p->expCancel = TRUE;
    p->status = ST_CLOSED;
    unlock(p);
    SetEvent(p->quit);
    ended = join_thread(&p->clock, JOIN_MS);
    ended = join_thread(&p->shotThread, JOIN_MS) && ended;
    ended = join_thread(&p->recThread, JOIN_MS) && ended;
    ended = join_thread(&p->expThread, JOIN_MS) && ended;
    close_window(p);
    if (!ended) return; /* a thread is stuck in a callback: leak the player rather than free it */
    free_segments(p->segs, p->count);
    free(p->recSrc);
    free(p->expSrc);
    free(p->expOut);
    CloseHandle(p->quit);
    DeleteCriticalSection(&p->cs);
    free(p);
}

DAPI void WINAPI DActionPlayerSetDelegate(Player *p, CbNotifyStatus notifyStatus, CbProgress progress,
    CbFloat notifyRate, CbContinuePlaylist continuePlaylist, CbNotifyFileChange notifyFileChange,
    CbNotifyError notifyError, CbGetFileInfo getFileInfo, CbPathStatus recordingStatus,
    CbFloat recordingEncoderProgress, CbScreenshotCompleted screenshotCompleted, void *userData) {
    Callbacks cb = { notifyStatus, progress, notifyRate, continuePlaylist, notifyFileChange, notifyError,
                     getFileInfo, recordingStatus, recordingEncoderProgress, screenshotCompleted, userData };
    if (!p) return;
    lock(p); p->cb = cb; unlock(p);
}

DAPI HWND WINAPI DActionPlayerInitialize(Player *p, HWND parent, int x, int y, int width, int height) {
    WNDCLASSEXW wc;
    HWND h;
    if (!p || !parent || !IsWindow(parent)) return NULL;
    if ((h = get_hwnd(p)) && IsWindow(h)) { MoveWindow(h, x, y, width, height, TRUE); return h; } /* made before */
    memset(&wc, 0, sizeof(wc));
    wc.cbSize = sizeof(wc);
    wc.style = CS_HREDRAW | CS_VREDRAW;
    wc.lpfnWndProc = window_proc;
    wc.hInstance = g_instance;
    wc.hCursor = LoadCursorW(NULL, (LPCWSTR)IDC_ARROW);
    wc.hbrBackground = (HBRUSH)GetStockObject(BLACK_BRUSH);
    wc.lpszClassName = kWindowClass;
    if (!RegisterClassExW(&wc) && GetLastError() != ERROR_CLASS_ALREADY_EXISTS) return NULL;
    h = CreateWindowExW(0, kWindowClass, L"DActionPlayer", WS_CHILD | WS_VISIBLE | WS_CLIPSIBLINGS,
        x, y, width, height, parent, NULL, g_instance, NULL);
    lock(p); p->hwnd = h; unlock(p);
    return h;
}

DAPI void *WINAPI DActionPlayerShutdown(Player *p) {
    if (!p) return NULL;
    lock(p); p->status = ST_CLOSED; unlock(p);
    close_window(p);
    return p;
}

/* Resize and visibility may come from a worker thread (setFile runs the players in parallel
 * while the UI thread waits), so a window of another thread is changed without blocking. */
DAPI void WINAPI DActionPlayerResizeWindow(Player *p, int width, int height) {
    HWND h = p ? get_hwnd(p) : NULL;
    if (h) SetWindowPos(h, NULL, 0, 0, width, height, SWP_NOMOVE | SWP_NOZORDER | SWP_NOACTIVATE |
        (own_window(h) ? 0 : SWP_ASYNCWINDOWPOS));
}

DAPI void WINAPI DActionPlayerRepaint(Player *p) { if (p) repaint(p); }

DAPI void WINAPI DActionPlayerSetVisibility(Player *p, BOOL visible) {
    HWND h = p ? get_hwnd(p) : NULL;
    if (h && own_window(h)) ShowWindow(h, visible ? SW_SHOWNA : SW_HIDE);
    else if (h) ShowWindowAsync(h, visible ? SW_SHOWNA : SW_HIDE);
}

/* ---- playlist --------------------------------------------------------------------------- */

DAPI int WINAPI DActionPlayerSetPlaylist(Player *p, const wchar_t *const *fileURLs, int fileURLCount,
    BOOL playWhenOpened, float screenRate) {
    Segment *segs;
    Callbacks cb;
    int i;
    if (!p || !fileURLs || fileURLCount <= 0) return 1;
    for (i = 0; i < fileURLCount; i++)
        if (!fileURLs[i]) return 1;
    if (!(segs = (Segment *)calloc((size_t)fileURLCount, sizeof(Segment)))) return 2;
    for (i = 0; i < fileURLCount; i++) {
        segs[i].length = DEFAULT_SEGMENT_HNS;
        if (!(segs[i].path = _wcsdup(fileURLs[i]))) {
            free_segments(segs, fileURLCount);
            return 2;
        }
    }
    replace_playlist(p, segs, fileURLCount, ST_OPEN_PENDING);
    lock(p); p->screenRate = screenRate; cb = p->cb; unlock(p);
    /* The managed callback answers synchronously through DActionPlayerSetFileInfo. */
    for (i = 0; i < fileURLCount && cb.getFileInfo; i++) {
        wchar_t *path = NULL;
        lock(p);
        if (i < p->count) path = _wcsdup(p->segs[i].path);
        unlock(p);
        if (path) cb.getFileInfo(path, (UINT32)i, cb.user);
        free(path);
    }
    move_to(p, 0, ST_OPENED, TRUE); /* NotifyFileChange(first, 0), Progress(0), Opened */
    set_rate(p, 1.0f);
    set_status(p, playWhenOpened ? ST_STARTED : ST_PAUSED);
    return 0;
}

DAPI void WINAPI DActionPlayerSetFileInfo(Player *p, LPCWSTR filePath, UINT32 fileIndex, UINT64 fileTime,
    const float *speedArray, UINT32 speedInfoCount) {
    (void)filePath;
    (void)speedArray;
    if (!p) return;
    lock(p);
    if (fileIndex < (UINT32)p->count) {
        p->segs[fileIndex].length = speedInfoCount ? (INT64)speedInfoCount * HNS_PER_SEC : DEFAULT_SEGMENT_HNS;
        p->segs[fileIndex].fileTime = fileTime;
    }
    unlock(p);
}

DAPI BOOL WINAPI DActionPlayerClearPlaylist(Player *p) {
    if (!p) return FALSE;
    replace_playlist(p, NULL, 0, ST_READY);
    repaint(p);
    return TRUE;
}

DAPI int WINAPI DActionPlayerContinuePlaylist(Player *p, UINT64 param) {
    if (!p) return 1;
    if (param == RESUME_END_OF_PLAYLIST || param == RESUME_END_OF_PLAYLIST_REVERSE)
        move_to(p, 0, ST_PAUSED, FALSE);
    return 0;
}

/* ---- playback control ------------------------------------------------------------------- */

DAPI BOOL WINAPI DActionPlayerPlay(Player *p) {
    BOOL has, atEnd;
    if (!p) return FALSE;
    lock(p);
    has = p->count > 0;
    atEnd = has && p->rate > 0 && p->pos >= total_length(p);
    unlock(p);
    if (has) move_to(p, atEnd ? 0 : KEEP_POS, ST_STARTED, FALSE); /* at the end, play from the start */
    return has;
}

DAPI BOOL WINAPI DActionPlayerPause(Player *p) {
    BOOL has;
    if (!p) return FALSE;
    lock(p); has = p->count > 0; unlock(p);
    if (has) set_status(p, ST_PAUSED);
    return has;
}

/* Back to position 0, paused, at 1x (the managed reset() sets Paused and 1x itself as well). */
DAPI void WINAPI DActionPlayerStop(Player *p) {
    if (!p) return;
    set_rate(p, 1.0f);
    move_to(p, 0, ST_PAUSED, FALSE);
}

DAPI BOOL WINAPI DActionPlayerSetPosition(Player *p, INT64 hnsTime) {
    if (!p) return FALSE;
    move_to(p, hnsTime, -1, FALSE);
    return TRUE;
}

DAPI BOOL WINAPI DActionPlayerEnableScrub(Player *p, BOOL scrub, BOOL setNextPosition, INT64 hnsNextPosition) {
    if (!p) return FALSE;
    lock(p);
    p->scrub = scrub; /* the clock holds still while scrubbing */
    p->lastTick = GetTickCount64();
    unlock(p);
    if (setNextPosition) move_to(p, hnsNextPosition, -1, FALSE);
    return TRUE;
}

DAPI BOOL WINAPI DActionPlayerGetPosition(Player *p, INT64 *hnsPositionInPlaylist, UINT32 *segmentIndex,
    INT64 *hnsPositionInSegment) {
    INT64 pos = 0, offset = 0;
    int segment = 0;
    BOOL has = FALSE;
    if (p) {
        lock(p);
        has = p->count > 0;
        pos = p->pos;
        if (has) segment = segment_of(p, pos, &offset);
        unlock(p);
    }
    if (hnsPositionInPlaylist) *hnsPositionInPlaylist = pos;
    if (segmentIndex) *segmentIndex = (UINT32)segment;
    if (hnsPositionInSegment) *hnsPositionInSegment = pos - offset;
    return has;
}

DAPI BOOL WINAPI DActionPlayerIsSpeedSupported(Player *p, float speed) {
    int i;
    (void)p;
    for (i = 0; i < RATE_COUNT; i++)
        if (speed > kRates[i] - 0.001f && speed < kRates[i] + 0.001f) return TRUE;
    return FALSE;
}

DAPI void WINAPI DActionPlayerChangeSpeed(Player *p, float speed) {
    if (p && DActionPlayerIsSpeedSupported(p, speed)) set_rate(p, kRates[rate_index(speed)]);
}

static void step_rate(Player *p, int step) {
    int i;
    lock(p); i = rate_index(p->rate) + step; unlock(p);
    set_rate(p, kRates[i < 0 ? 0 : i >= RATE_COUNT ? RATE_COUNT - 1 : i]);
}

DAPI void WINAPI DActionPlayerFastForward(Player *p) { if (p) step_rate(p, 1); }
DAPI void WINAPI DActionPlayerRewind(Player *p) { if (p) step_rate(p, -1); }

/* ---- view settings (kept, nothing rendered) --------------------------------------------- */

static int table_index(int tableType) { return (tableType >= 0 && tableType < TABLE_TYPES) ? tableType : 0; }

/* Zoom steps are kept per table type, so each view mode has its own limits. */
DAPI void WINAPI DActionPlayerZoom(Player *p, int tableType, BOOL zoomIn) {
    int *step;
    if (!p) return;
    lock(p);
    step = &p->zoom[table_index(tableType)];
    if (zoomIn && *step < ZOOM_MAX) ++*step;
    else if (!zoomIn && *step > 0) --*step;
    unlock(p);
    repaint(p);
}

DAPI void WINAPI DActionPlayerGetZoomStatus(Player *p, BOOL *canZoomIn, BOOL *canZoomOut) {
    int step = 0;
    if (p) { lock(p); step = p->zoom[table_index(p->tableMode)]; unlock(p); }
    if (canZoomIn) *canZoomIn = p && step < ZOOM_MAX;
    if (canZoomOut) *canZoomOut = p && step > 0;
}

/* Stores settings under the lock and repaints. */
#define KEEP(assignments) do { if (!p) return; lock(p); assignments; unlock(p); repaint(p); } while (0)

DAPI void WINAPI DActionPlayerSetTableMode(Player *p, int tableType) { KEEP(p->tableMode = tableType); }
DAPI void WINAPI DActionPlayerSetRotateAngle(Player *p, float angle) { KEEP(p->angle = angle); }
DAPI void WINAPI DActionPlayerGamma(Player *p, INT32 gamma) { KEEP(p->gamma = gamma); }
DAPI void WINAPI DActionPlayerSetMute(Player *p, BOOL mute) { KEEP(p->mute = mute); }

DAPI void WINAPI DActionPlayerUpdateRenderSettings(Player *p, BOOL drawSpeed, BOOL drawTime, BOOL privacyFilter,
    BOOL creditPlayer, int selectMovie) {
    KEEP((p->drawSpeed = drawSpeed, p->drawTime = drawTime, p->privacyFilter = privacyFilter,
          p->creditPlayer = creditPlayer, p->selectMovie = selectMovie));
}

DAPI void WINAPI DActionPlayerUpdateDisplayDateFormat(Player *p, int type) { KEEP(p->dateFormat = type); }
DAPI void WINAPI DActionPlayerUpdateDisplaySpeedFormat(Player *p, int type) { KEEP(p->speedFormat = type); }
DAPI void WINAPI DActionPlayerPrivacyFilterClear(Player *p) { KEEP(p->privacyCleared = TRUE); }

DAPI void WINAPI DActionPlayerUpdatePrivacyFilterBlockScale(Player *p, float blockScale) {
    KEEP((p->blockScale = blockScale, p->privacyCleared = FALSE));
}

DAPI void WINAPI DActionPlayerUpdateVirtualViewArea(Player *p, float width, float height, float areaX, float areaY,
    float areaWidth, float areaHeight) {
    KEEP((p->viewArea[0] = width, p->viewArea[1] = height, p->viewArea[2] = areaX,
          p->viewArea[3] = areaY, p->viewArea[4] = areaWidth, p->viewArea[5] = areaHeight));
}

DAPI void WINAPI DActionPlayerDragStart(Player *p, INT32 startX, INT32 startY) { KEEP((p->dragX = startX, p->dragY = startY)); }

DAPI void WINAPI DActionPlayerDragMove(Player *p, INT32 moveX, INT32 moveY, INT32 newPositionX, INT32 newPositionY) {
    (void)moveX; (void)moveY;
    KEEP((p->dragX = newPositionX, p->dragY = newPositionY));
}

DAPI void WINAPI DActionPlayerDragStop(Player *p, INT32 moveX, INT32 moveY, INT32 newPositionX, INT32 newPositionY) {
    (void)moveX; (void)moveY;
    KEEP((p->dragX = newPositionX, p->dragY = newPositionY));
}

/* ---- screenshot ------------------------------------------------------------------------- */

DAPI BOOL WINAPI DActionPlayerTakeScreenshot(Player *p, INT64 hnsStartTime, UINT32 segmentIndex, BOOL drawTime,
    BOOL drawSpeed, BOOL drawLogo, UINT64 fileTime, float speed, int width, int height, int selectMovie) {
    wchar_t path[PATH_CCH];
    (void)hnsStartTime; (void)segmentIndex; (void)drawTime; (void)drawSpeed; (void)drawLogo;
    (void)fileTime; (void)speed; (void)selectMovie;
    if (!p || thread_busy(p->shotThread) || !temp_name(path, L"DActionScreenshot_", p, L".png")) return FALSE;
    join_thread(&p->shotThread, 0);
    if (width <= 0 || height <= 0) width = 1280, height = 720;
    lock(p);
    wcscpy(p->shotPath, path);
    p->shotW = width > 16384 ? 16384 : width;
    p->shotH = height > 16384 ? 16384 : height;
    unlock(p);
    p->shotThread = CreateThread(NULL, 0, screenshot_main, p, 0, NULL);
    return p->shotThread != NULL;
}

DAPI void WINAPI DActionPlayerCallbackScreenshotCompletion(Player *p) { (void)p; }

/* ---- screen recording ------------------------------------------------------------------- */

DAPI int WINAPI DActionPlayerScreenRecordingStartCapture(Player *p, INT64 hnsStartTime, BOOL drawTime,
    BOOL drawSpeed, UINT32 outputFrameWidth, UINT32 outputFrameHeight) {
    (void)drawTime; (void)drawSpeed;
    if (!p || thread_busy(p->recThread)) return 1;
    join_thread(&p->recThread, 0);
    lock(p);
    p->recCapturing = TRUE;
    p->recCancel = FALSE;
    p->recStart = hnsStartTime;
    p->recW = outputFrameWidth;
    p->recH = outputFrameHeight;
    unlock(p);
    return 0;
}

DAPI int WINAPI DActionPlayerScreenRecordingStartEncoding(Player *p) {
    wchar_t path[PATH_CCH];
    BOOL capturing;
    if (!p || thread_busy(p->recThread) || !temp_name(path, L"DActionRecording_", p, L".mp4")) return 1;
    lock(p);
    if ((capturing = p->recCapturing)) {
        wcscpy(p->recPath, path);
        free(p->recSrc);
        p->recSrc = p->count ? _wcsdup(p->segs[0].path) : NULL;
        p->recCancel = FALSE;
    }
    unlock(p);
    if (!capturing) return 1;
    join_thread(&p->recThread, 0);
    p->recThread = CreateThread(NULL, 0, recording_main, p, 0, NULL);
    return p->recThread ? 0 : 1;
}

/* The worker stops without a status report and deletes its partial output. */
DAPI void WINAPI DActionPlayerScreenRecordingCancel(Player *p) {
    if (!p) return;
    lock(p); p->recCancel = TRUE; p->recCapturing = FALSE; unlock(p);
    join_thread(&p->recThread, JOIN_MS);
}

DAPI void WINAPI DActionPlayerScreenRecordingContinue(Player *p) { (void)p; }

/* ---- equirectangular export ------------------------------------------------------------- */

DAPI int WINAPI DActionPlayerStartEquirectangularExport(Player *p, const wchar_t *const *filePaths,
    int filePathCount, LPCWSTR outFilePath, UINT32 frameWidth, UINT32 frameHeight, int gamma,
    float rotateAngle, CbPathStatus statusCallback, CbFloat progressCallback) {
    wchar_t *src, *out;
    (void)frameWidth; (void)frameHeight; (void)gamma; (void)rotateAngle;
    if (!p || !filePaths || filePathCount <= 0 || !filePaths[0] || !outFilePath || thread_busy(p->expThread))
        return 1;
    join_thread(&p->expThread, 0);
    src = _wcsdup(filePaths[0]);
    out = _wcsdup(outFilePath);
    if (!src || !out) {
        free(src);
        free(out);
        return 2;
    }
    lock(p);
    free(p->expSrc);
    free(p->expOut);
    p->expSrc = src;
    p->expOut = out;
    p->expStatus = statusCallback;
    p->expProgress = progressCallback;
    p->expCancel = FALSE;
    unlock(p);
    p->expThread = CreateThread(NULL, 0, export_main, p, 0, NULL);
    return p->expThread ? 0 : 3;
}

/* The worker stops without a status report and deletes its partial output. */
DAPI int WINAPI DActionPlayerCancelEquirectangularExport(Player *p) {
    if (!p) return 0;
    lock(p); p->expCancel = TRUE; unlock(p);
    join_thread(&p->expThread, JOIN_MS);
    return 0;
}

DAPI int WINAPI DActionPlayerContinueEquirectangularExport(Player *p) { (void)p; return 0; }
