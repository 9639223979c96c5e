/*
 * Plain stand-in for the capture-board SDK IKapBoard.dll (016 SysaLix.IKapBoard): one PCIe
 * line-scan capture board with a camera on it, and only the entry points 016 calls.
 *
 * - One board (index 0) of type PCIe; any other index or type fails, and IKapGetLastError tells
 *   IKStatus_BoardNotFound. Each open gives a new handle; calls with another handle fail.
 * - IKapSetInfo keeps every node it is given and IKapGetInfo reads it back; IKP_GRAB_STATUS tells
 *   whether the board grabs. Width, height, image type (0 mono, else BGR), data format (bits per
 *   sample; above 8 two bytes) and the line frequency come from there, with defaults at each open.
 * - IKapLoadConfigurationFromFile reads "NAME=VALUE" lines (names below; other lines are skipped);
 *   a file that cannot be opened fails with IKStatus_ConfigFilePathInvalid.
 * - IKP_FRAME_COUNT sets the number of buffers and empties them. Each buffer is the board's own
 *   memory of width x height x pixel size (rows packed), or the memory IKapSetBufferAddress gave.
 * - IKapStartGrab starts a thread that grabs frame after frame, frame k into buffer k % count, line
 *   by line at the line frequency, with a generated image: sample c of pixel x on line y of frame k
 *   is (x + y + 16k + 64c) & 255 (shifted to the top bits of a wider sample). Each buffer's status
 *   tells transfer and line count while it fills, full after; IKapReleaseBuffer empties it. When
 *   the next buffer is not yet released, the frame is lost: FrameLost is called and the board tries
 *   again one frame time later.
 * - Callbacks run on the grab thread: GrabStart, then per frame FrameReady (also when registered
 *   together with GrabLineEnd) and the rising and falling edge of general input 1 (the trigger-end
 *   signal) before the buffer's transfer ends, FrameLost as above, GrabStop at the end.
 * Built by the build into libIKapBoard.so beside each program (see Directory.Build.targets).
 */
#include <pthread.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>

#define IK_RTN_OK 1
#define IK_RTN_ERROR 0

#define IKStatus_BoardNotFound 0x2
#define IKStatus_AllocMemoryFail 0x3
#define IKStatus_InvalidParameter 0x4
#define IKStatus_ConfigFilePathInvalid 0x9
#define IKStatus_ConfigParameterInvalid 0xa
#define IKStatus_NodeNotExist 0x10
#define IKStatus_BufferTooSmall 0x1d
#define IKStatus_Invalid_Handle 0x26
#define IKStatus_Grab_Pending 0x28
#define IKStatus_Insufficient_Resource 0x29

#define IKBoardALL 0
#define IKBoardPCIE 2

#define IKP_IMAGE_WIDTH 0x10000001u
#define IKP_IMAGE_HEIGHT 0x10000002u
#define IKP_DATA_FORMAT 0x10000003u
#define IKP_IMAGE_TYPE 0x1000000Au
#define IKP_FRAME_COUNT 0x1000000Bu
#define IKP_INTEGRATION_TRIGGER_FREQUENCY 0x10000028u
#define IKP_GRAB_STATUS 0x10000063u

#define IKEvent_GrabStart 0x0u
#define IKEvent_FrameReady 0x1u
#define IKEvent_GrabStop 0x2u
#define IKEvent_FrameLost 0x3u
#define IKEvent_GrabLineEnd 0x200000u
#define IKEvent_INPUT_FALLING_EDGE 0x400000u
#define IKEVENT_INPUT_RISING_EDGE 0x800000u
#define GENERAL_INPUT_1 2u

typedef struct
{
    unsigned int uFull, uEmpty, uTransfer, uOverflow, uLineNum;
} IKAPBUFFERSTATUS;

typedef struct
{
    unsigned int uBoardType, uBoardIndex, uErrorCode;
} IKAPERRORINFO;

typedef void (*IKapCallBack)(void *param);

typedef struct
{
    unsigned char *own;
    size_t ownSize;
    unsigned char *user;
    IKAPBUFFERSTATUS status;
    int releasePending;
} Buffer;

typedef struct
{
    unsigned int id;
    int value;
} Node;

typedef struct
{
    unsigned int id;
    IKapCallBack fn;
    void *param;
} Callback;

#define MAX_NODES 64
#define MAX_CALLBACKS 16

static struct
{
    pthread_mutex_t lock;
    int open;
    intptr_t handle, lastHandle;
    Node nodes[MAX_NODES];
    int nodeCount;
    Buffer *buffers;
    int bufferCount;
    Callback callbacks[MAX_CALLBACKS];
    int callbackCount;
    pthread_t thread;
    int hasThread, grabbing, frameLimit;
    volatile int stop;
} board = { PTHREAD_MUTEX_INITIALIZER };

static pthread_mutex_t errorLock = PTHREAD_MUTEX_INITIALIZER;
static IKAPERRORINFO lastError;

static int fail(unsigned int type, unsigned int index, unsigned int code)
{
    pthread_mutex_lock(&errorLock);
    lastError.uBoardType = type;
    lastError.uBoardIndex = index;
    lastError.uErrorCode = code;
    pthread_mutex_unlock(&errorLock);
    return IK_RTN_ERROR;
}

static int boardCount(unsigned int type)
{
    return type == IKBoardALL || type == IKBoardPCIE ? 1 : 0;
}

/* Called with the lock held. */
static int *node(unsigned int id)
{
    for (int i = 0; i < board.nodeCount; i++)
        if (board.nodes[i].id == id) return &board.nodes[i].value;
    return NULL;
}

static int nodeValue(unsigned int id)
{
    int *v = node(id);
    return v ? *v : 0;
}

static void emptyStatus(Buffer *b)
{
    memset(&b->status, 0, sizeof b->status);
    b->status.uEmpty = 1;
    b->releasePending = 0;
}

static void freeBuffers(void)
{
    for (int i = 0; i < board.bufferCount; i++) free(board.buffers[i].own);
    free(board.buffers);
    board.buffers = NULL;
    board.bufferCount = 0;
}

static int setBufferCount(int count)
{
    freeBuffers();
    board.buffers = calloc((size_t)count, sizeof(Buffer));
    if (!board.buffers) return IKStatus_AllocMemoryFail;
    board.bufferCount = count;
    for (int i = 0; i < count; i++) emptyStatus(&board.buffers[i]);
    return 0;
}

/* Sets one node as IKapSetInfo and the config file do; 0 or an IKStatus code. Lock held. */
static int setNode(unsigned int id, int value)
{
    if (board.grabbing && (id == IKP_IMAGE_WIDTH || id == IKP_IMAGE_HEIGHT || id == IKP_IMAGE_TYPE ||
                           id == IKP_DATA_FORMAT || id == IKP_FRAME_COUNT))
        return IKStatus_Grab_Pending;
    if ((id == IKP_IMAGE_WIDTH || id == IKP_IMAGE_HEIGHT || id == IKP_FRAME_COUNT) && value < 1)
        return IKStatus_InvalidParameter;
    if (id == IKP_DATA_FORMAT && (value < 8 || value > 16)) return IKStatus_InvalidParameter;
    if (id == IKP_FRAME_COUNT)
    {
        int code = setBufferCount(value);
        if (code) return code;
    }
    int *v = node(id);
    if (!v)
    {
        if (board.nodeCount == MAX_NODES) return IKStatus_Insufficient_Resource;
        board.nodes[board.nodeCount].id = id;
        v = &board.nodes[board.nodeCount++].value;
    }
    *v = value;
    return 0;
}

static int channels(void) { return nodeValue(IKP_IMAGE_TYPE) == 0 ? 1 : 3; }
static int sampleBytes(void) { return nodeValue(IKP_DATA_FORMAT) > 8 ? 2 : 1; }
static size_t stride(void) { return (size_t)nodeValue(IKP_IMAGE_WIDTH) * channels() * sampleBytes(); }

/* The memory buffer i is filled into: the caller's, or the board's own of the present size. */
static unsigned char *bufferData(int i)
{
    Buffer *b = &board.buffers[i];
    if (b->user) return b->user;
    size_t size = stride() * (size_t)nodeValue(IKP_IMAGE_HEIGHT);
    if (!b->own || b->ownSize != size)
    {
        free(b->own);
        b->own = calloc(size, 1);
        b->ownSize = b->own ? size : 0;
    }
    return b->own;
}

/* Checks the handle and takes the lock; on failure the lock is not held. */
static int enter(void *hDev)
{
    pthread_mutex_lock(&board.lock);
    if (board.open && (intptr_t)hDev == board.handle) return 1;
    pthread_mutex_unlock(&board.lock);
    fail(IKBoardPCIE, 0, IKStatus_Invalid_Handle);
    return 0;
}

static int leave(int code)
{
    pthread_mutex_unlock(&board.lock);
    return code ? fail(IKBoardPCIE, 0, (unsigned int)code) : IK_RTN_OK;
}

static void fire(unsigned int id)
{
    IKapCallBack fn = NULL;
    void *param = NULL;
    pthread_mutex_lock(&board.lock);
    for (int i = 0; i < board.callbackCount; i++)
        if (board.callbacks[i].id == id)
        {
            fn = board.callbacks[i].fn;
            param = board.callbacks[i].param;
        }
    pthread_mutex_unlock(&board.lock);
    if (fn) fn(param);
}

/* Sleeps the time of the given lines at the line frequency, in short steps; 0 when stopped. */
static int waitLines(int lines, int frequency)
{
    long long ns = (long long)lines * 1000000000LL / frequency;
    while (ns > 0 && !board.stop)
    {
        long long step = ns < 10000000LL ? ns : 10000000LL;
        struct timespec t = { 0, (long)step };
        nanosleep(&t, NULL);
        ns -= step;
    }
    return !board.stop;
}

static void fillLines(unsigned char *data, int y0, int y1, long long frame, int width, int ch, int bytes,
                      int bits)
{
    for (int y = y0; y < y1; y++)
    {
        unsigned char *row = data + (size_t)y * width * ch * bytes;
        for (int x = 0; x < width; x++)
            for (int c = 0; c < ch; c++)
            {
                unsigned int v = (unsigned int)(x + y + 16 * frame + 64 * c) & 0xFF;
                if (bytes == 1)
                    row[(size_t)x * ch + c] = (unsigned char)v;
                else
                    ((uint16_t *)row)[(size_t)x * ch + c] = (uint16_t)(v << (bits - 8));
            }
    }
}

static void *grabThread(void *arg)
{
    (void)arg;
    fire(IKEvent_GrabStart);
    for (long long frame = 0; !board.stop && (board.frameLimit <= 0 || frame < board.frameLimit);)
    {
        pthread_mutex_lock(&board.lock);
        int width = nodeValue(IKP_IMAGE_WIDTH), height = nodeValue(IKP_IMAGE_HEIGHT);
        int ch = channels(), bytes = sampleBytes(), bits = nodeValue(IKP_DATA_FORMAT);
        int frequency = nodeValue(IKP_INTEGRATION_TRIGGER_FREQUENCY);
        if (frequency <= 0) frequency = 5000;
        Buffer *b = &board.buffers[frame % board.bufferCount];
        if (!b->status.uEmpty)
        {
            /* Not released yet: this frame has nowhere to go. */
            b->status.uOverflow = 1;
            pthread_mutex_unlock(&board.lock);
            fire(IKEvent_FrameLost);
            waitLines(height, frequency);
            continue;
        }
        unsigned char *data = bufferData((int)(frame % board.bufferCount));
        memset(&b->status, 0, sizeof b->status);
        b->status.uTransfer = 1;
        b->releasePending = 0;
        pthread_mutex_unlock(&board.lock);

        int step = frequency / 100 > 0 ? frequency / 100 : 1, y = 0;
        while (y < height && data)
        {
            int n = height - y < step ? height - y : step;
            fillLines(data, y, y + n, frame, width, ch, bytes, bits);
            y += n;
            pthread_mutex_lock(&board.lock);
            b->status.uLineNum = (unsigned int)y;
            pthread_mutex_unlock(&board.lock);
            if (!waitLines(n, frequency)) break;
        }
        if (y == height)
        {
            fire(IKEvent_FrameReady);
            fire(IKEvent_FrameReady | IKEvent_GrabLineEnd);
            fire(IKEvent_GrabLineEnd);
            fire(IKEVENT_INPUT_RISING_EDGE + GENERAL_INPUT_1);
            fire(IKEvent_INPUT_FALLING_EDGE + GENERAL_INPUT_1);
        }
        pthread_mutex_lock(&board.lock);
        b->status.uTransfer = 0;
        b->status.uFull = y == height;
        if (b->releasePending) emptyStatus(b);
        pthread_mutex_unlock(&board.lock);
        if (y < height) break;
        frame++;
    }
    pthread_mutex_lock(&board.lock);
    board.grabbing = 0;
    pthread_mutex_unlock(&board.lock);
    fire(IKEvent_GrabStop);
    return NULL;
}

/* Stops the grab thread and waits for it (unless called from it). Lock not held. */
static void stopGrab(void)
{
    pthread_mutex_lock(&board.lock);
    int has = board.hasThread;
    pthread_t t = board.thread;
    board.hasThread = 0;
    board.stop = 1;
    pthread_mutex_unlock(&board.lock);
    if (!has) return;
    if (pthread_equal(t, pthread_self()))
        pthread_detach(t);
    else
        pthread_join(t, NULL);
}

int IKapGetBoardCount(unsigned int resourceType, unsigned int *resourceCount)
{
    if (resourceType != IKBoardALL && resourceType != 1 && resourceType != IKBoardPCIE)
        return fail(resourceType, 0, IKStatus_InvalidParameter);
    *resourceCount = (unsigned int)boardCount(resourceType);
    return IK_RTN_OK;
}

int IKapGetBoardName(unsigned int resourceType, unsigned int resourceIndex, char *resourceName,
                     unsigned int *resourceNameSize)
{
    if (resourceIndex >= (unsigned int)boardCount(resourceType))
        return fail(resourceType, resourceIndex, IKStatus_BoardNotFound);
    char name[64];
    snprintf(name, sizeof name, "IKap PCIe line-scan board %u (stand-in)", resourceIndex);
    unsigned int need = (unsigned int)strlen(name) + 1;
    if (!resourceName)
    {
        *resourceNameSize = need;
        return IK_RTN_OK;
    }
    if (*resourceNameSize < need)
    {
        *resourceNameSize = need;
        return fail(resourceType, resourceIndex, IKStatus_BufferTooSmall);
    }
    memcpy(resourceName, name, need);
    return IK_RTN_OK;
}

void *IKapOpen(unsigned int resourceType, unsigned int resourceIndex)
{
    if (resourceIndex >= (unsigned int)boardCount(resourceType))
    {
        fail(resourceType, resourceIndex, IKStatus_BoardNotFound);
        return (void *)(intptr_t)-1;
    }
    pthread_mutex_lock(&board.lock);
    if (!board.open)
    {
        board.nodeCount = 0;
        setNode(IKP_IMAGE_WIDTH, 1024);
        setNode(IKP_IMAGE_HEIGHT, 1024);
        setNode(IKP_IMAGE_TYPE, 1);
        setNode(IKP_DATA_FORMAT, 8);
        setNode(IKP_INTEGRATION_TRIGGER_FREQUENCY, 5000);
        setNode(IKP_FRAME_COUNT, 1);
        board.callbackCount = 0;
        board.handle = board.lastHandle = board.lastHandle + 0x100;
        board.open = 1;
    }
    void *h = (void *)board.handle;
    pthread_mutex_unlock(&board.lock);
    return h;
}

int IKapClose(void *hDev)
{
    if (!enter(hDev)) return IK_RTN_ERROR;
    pthread_mutex_unlock(&board.lock);
    stopGrab();
    pthread_mutex_lock(&board.lock);
    freeBuffers();
    board.callbackCount = 0;
    board.open = 0;
    board.handle = 0;
    return leave(0);
}

static const struct
{
    const char *name;
    unsigned int id;
} configNames[] = {
    { "IKP_IMAGE_WIDTH", IKP_IMAGE_WIDTH },
    { "IKP_IMAGE_HEIGHT", IKP_IMAGE_HEIGHT },
    { "IKP_IMAGE_TYPE", IKP_IMAGE_TYPE },
    { "IKP_DATA_FORMAT", IKP_DATA_FORMAT },
    { "IKP_INTEGRATION_TRIGGER_FREQUENCY", IKP_INTEGRATION_TRIGGER_FREQUENCY },
};

int IKapLoadConfigurationFromFile(void *hDev, const char *lpFileName)
{
    if (!enter(hDev)) return IK_RTN_ERROR;
    FILE *f = lpFileName ? fopen(lpFileName, "r") : NULL;
    if (!f) return leave(IKStatus_ConfigFilePathInvalid);
    char line[512];
    int code = 0;
    while (!code && fgets(line, sizeof line, f))
    {
        char *eq = strchr(line, '=');
        if (!eq) continue;
        *eq = 0;
        for (size_t i = 0; i < sizeof configNames / sizeof configNames[0]; i++)
        {
            if (strcmp(line, configNames[i].name) != 0) continue;
            char *end;
            long v = strtol(eq + 1, &end, 0);
            while (*end == ' ' || *end == '\r' || *end == '\n' || *end == '\t') end++;
            code = end == eq + 1 || *end ? IKStatus_ConfigParameterInvalid : setNode(configNames[i].id, (int)v);
        }
    }
    fclose(f);
    return leave(code);
}

int IKapSetInfo(void *hDev, unsigned int uType, int nValue)
{
    if (!enter(hDev)) return IK_RTN_ERROR;
    return leave(setNode(uType, nValue));
}

int IKapGetInfo(void *hDev, unsigned int uType, int *npValue)
{
    if (!enter(hDev)) return IK_RTN_ERROR;
    if (uType == IKP_GRAB_STATUS)
    {
        *npValue = board.grabbing;
        return leave(0);
    }
    int *v = node(uType);
    if (!v) return leave(IKStatus_NodeNotExist);
    *npValue = *v;
    return leave(0);
}

int IKapRegisterCallback(void *hDev, unsigned int uEventType, IKapCallBack fEventFunc, void *pParam)
{
    if (!enter(hDev)) return IK_RTN_ERROR;
    int i = 0;
    while (i < board.callbackCount && board.callbacks[i].id != uEventType) i++;
    if (i == MAX_CALLBACKS) return leave(IKStatus_Insufficient_Resource);
    if (i == board.callbackCount) board.callbackCount++;
    board.callbacks[i].id = uEventType;
    board.callbacks[i].fn = fEventFunc;
    board.callbacks[i].param = pParam;
    return leave(0);
}

int IKapUnRegisterCallback(void *hDev, unsigned int uEventType)
{
    if (!enter(hDev)) return IK_RTN_ERROR;
    for (int i = 0; i < board.callbackCount; i++)
        if (board.callbacks[i].id == uEventType)
        {
            board.callbacks[i] = board.callbacks[--board.callbackCount];
            return leave(0);
        }
    return leave(IKStatus_InvalidParameter);
}

int IKapStartGrab(void *hDev, int nFrameCount)
{
    if (!enter(hDev)) return IK_RTN_ERROR;
    if (board.grabbing) return leave(IKStatus_Grab_Pending);
    for (int i = 0; i < board.bufferCount; i++)
        if (!bufferData(i)) return leave(IKStatus_AllocMemoryFail);
    pthread_mutex_unlock(&board.lock);
    stopGrab(); /* joins a grab that ended by itself */
    pthread_mutex_lock(&board.lock);
    board.stop = 0;
    board.grabbing = 1;
    /* 0 and 0xFFFFFFFF (-1) grab until stopped. */
    board.frameLimit = nFrameCount;
    if (pthread_create(&board.thread, NULL, grabThread, NULL) != 0)
    {
        board.grabbing = 0;
        return leave(IKStatus_Insufficient_Resource);
    }
    board.hasThread = 1;
    return leave(0);
}

int IKapStopGrab(void *hDev)
{
    if (!enter(hDev)) return IK_RTN_ERROR;
    pthread_mutex_unlock(&board.lock);
    stopGrab();
    return IK_RTN_OK;
}

static int bufferIndexOk(int i)
{
    return i >= 0 && i < board.bufferCount;
}

int IKapGetBufferAddress(void *hDev, int nFrameNum, void **pAddress)
{
    if (!enter(hDev)) return IK_RTN_ERROR;
    if (!bufferIndexOk(nFrameNum)) return leave(IKStatus_InvalidParameter);
    unsigned char *data = bufferData(nFrameNum);
    if (!data) return leave(IKStatus_AllocMemoryFail);
    *pAddress = data;
    return leave(0);
}

int IKapSetBufferAddress(void *hDev, int nFrameNum, void *pAddress)
{
    if (!enter(hDev)) return IK_RTN_ERROR;
    if (!bufferIndexOk(nFrameNum)) return leave(IKStatus_InvalidParameter);
    if (board.grabbing) return leave(IKStatus_Grab_Pending);
    board.buffers[nFrameNum].user = pAddress;
    return leave(0);
}

int IKapGetBufferStatus(void *hDev, int nFrameNum, IKAPBUFFERSTATUS *pIKapBufferStatus)
{
    if (!enter(hDev)) return IK_RTN_ERROR;
    if (!bufferIndexOk(nFrameNum)) return leave(IKStatus_InvalidParameter);
    *pIKapBufferStatus = board.buffers[nFrameNum].status;
    return leave(0);
}

int IKapReleaseBuffer(void *hDev, int nFrameNum)
{
    if (!enter(hDev)) return IK_RTN_ERROR;
    if (!bufferIndexOk(nFrameNum)) return leave(IKStatus_InvalidParameter);
    Buffer *b = &board.buffers[nFrameNum];
    if (b->status.uTransfer)
        b->releasePending = 1; /* emptied when its transfer ends */
    else
        emptyStatus(b);
    return leave(0);
}

int IKapGetLastError(IKAPERRORINFO *pIKapErrorInfo, int bErrorReset)
{
    pthread_mutex_lock(&errorLock);
    *pIKapErrorInfo = lastError;
    if (bErrorReset) memset(&lastError, 0, sizeof lastError);
    pthread_mutex_unlock(&errorLock);
    return IK_RTN_OK;
}
