/*
 * Stand-in for the one kernel32.dll entry point that is not Mono's own: SetSystemTime, called by
 * 007 TimeSyncService to set the clock from an NTP server. Mono maps DllImport("kernel32.dll")
 * to libkernel32.so beside the program (CopyMemory and the other memory calls stay mapped to
 * Mono itself by its config).
 *
 * The clock is never set. Each call is recorded instead: the time given is kept (the last one and
 * how many calls there were) and written to stderr as one line. The recording can be read back with
 * StandIn_GetRecordedSystemTime.
 * Built by the build into libkernel32.so beside each program (see Directory.Build.targets).
 */
#include <stdio.h>
#include <string.h>

/* SYSTEMTIME: eight 16-bit fields, UTC. */
typedef struct
{
    unsigned short wYear;
    unsigned short wMonth;
    unsigned short wDayOfWeek;
    unsigned short wDay;
    unsigned short wHour;
    unsigned short wMinute;
    unsigned short wSecond;
    unsigned short wMilliseconds;
} SYSTEMTIME;

static SYSTEMTIME recorded;
static int recordedCount;

/* Records the time and reports success, as the real call does when the caller may set the clock. */
int SetSystemTime(const SYSTEMTIME *time)
{
    if (time == NULL)
        return 0;
    recorded = *time;
    __sync_fetch_and_add(&recordedCount, 1);
    fprintf(stderr, "kernel32 stand-in: SetSystemTime %04u-%02u-%02u %02u:%02u:%02u.%03u UTC recorded, clock not set\n",
            time->wYear, time->wMonth, time->wDay, time->wHour, time->wMinute, time->wSecond,
            time->wMilliseconds);
    return 1;
}

/* Copies the last recorded time into *time (when given) and returns the number of calls so far. */
int StandIn_GetRecordedSystemTime(SYSTEMTIME *time)
{
    if (time != NULL)
        memcpy(time, &recorded, sizeof recorded);
    return recordedCount;
}
