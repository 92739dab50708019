/*
 * Stand-in for user32!RegisterWindowMessage/PostMessage and kernel32!GetTimeZoneInformation,
 * which Mono cannot give on Linux. Built by Mitano/RalraNia.csproj and joined to the
 * program's DllImports by the dllmap in Mitano/App.config.
 */
#include <stdint.h>
#include <string.h>
#include <time.h>

/* Every process gets the same id for a name: a hash folded into 0xC000..0xFFFF. */
static int message_id(const uint16_t *name)
{
    uint32_t h = 2166136261u;
    for (; *name; name++)
        h = (h ^ *name) * 16777619u;
    return 0xC000 + (int)(h % 0x4000);
}

int RegisterWindowMessageW(const uint16_t *name) { return message_id(name); }

int RegisterWindowMessage(const uint16_t *name) { return message_id(name); }

/* Another Mono process has no window handle to reach, so the message stands in as posted. */
int PostMessage(void *hwnd, int msg, void *wparam, void *lparam) { return 1; }

int PostMessageW(void *hwnd, int msg, void *wparam, void *lparam) { return 1; }

typedef struct { uint16_t year, month, dayOfWeek, day, hour, minute, second, ms; } SYSTEMTIME;

typedef struct {
    int32_t bias;
    uint16_t standardName[32];
    SYSTEMTIME standardDate;
    int32_t standardBias;
    uint16_t daylightName[32];
    SYSTEMTIME daylightDate;
    int32_t daylightBias;
} TIME_ZONE_INFORMATION;

static void copy_name(uint16_t *dest, const char *src)
{
    int i = 0;
    for (; src && src[i] && i < 31; i++)
        dest[i] = (unsigned char)src[i];
    dest[i] = 0;
}

static int days_in_month(int year, int mon)
{
    struct tm n = { 0 };
    n.tm_year = year; n.tm_mon = mon + 1; n.tm_mday = 0;
    time_t x = timegm(&n);
    gmtime_r(&x, &n);
    return n.tm_mday;
}

/* The change is told as Windows does: month, week of the month (5 = last), weekday and the
   local wall-clock time before the change. */
static void set_change(SYSTEMTIME *st, time_t after, long offsetBefore)
{
    time_t before = after + offsetBefore;
    struct tm t;
    gmtime_r(&before, &t);
    st->month = t.tm_mon + 1;
    st->dayOfWeek = t.tm_wday;
    st->day = t.tm_mday + 7 > days_in_month(t.tm_year, t.tm_mon) ? 5 : (t.tm_mday - 1) / 7 + 1;
    st->hour = t.tm_hour;
    st->minute = t.tm_min;
}

int GetTimeZoneInformation(TIME_ZONE_INFORMATION *tzi)
{
    memset(tzi, 0, sizeof(*tzi));
    tzset();
    time_t now = time(NULL);
    struct tm t;
    localtime_r(&now, &t);
    int year = t.tm_year;

    /* Walk the year in hours and note where the offset changes. */
    struct tm jan = { 0 };
    jan.tm_year = year; jan.tm_mday = 1;
    time_t start = timegm(&jan);
    long stdOff = 0, dstOff = 0;
    int hasDst = 0, isDst = 0;
    struct tm prev;
    localtime_r(&start, &prev);
    if (!prev.tm_isdst) stdOff = prev.tm_gmtoff;
    for (time_t s = start + 3600; s < start + 366L * 86400; s += 3600) {
        struct tm cur;
        localtime_r(&s, &cur);
        if (cur.tm_isdst != prev.tm_isdst) {
            time_t lo = s - 3600, hi = s;
            while (hi - lo > 60) {
                time_t mid = lo + (hi - lo) / 2;
                struct tm m;
                localtime_r(&mid, &m);
                if (m.tm_isdst == prev.tm_isdst) lo = mid; else hi = mid;
            }
            if (cur.tm_isdst) { hasDst = 1; dstOff = cur.tm_gmtoff; stdOff = prev.tm_gmtoff; set_change(&tzi->daylightDate, hi, prev.tm_gmtoff); }
            else { stdOff = cur.tm_gmtoff; set_change(&tzi->standardDate, hi, prev.tm_gmtoff); }
        }
        if (!cur.tm_isdst) stdOff = cur.tm_gmtoff;
        prev = cur;
    }
    if (!hasDst && t.tm_isdst == 0)
        stdOff = t.tm_gmtoff;
    tzi->bias = (int32_t)(-stdOff / 60);
    tzi->standardBias = 0;
    tzi->daylightBias = hasDst ? (int32_t)(-(dstOff - stdOff) / 60) : 0;
    copy_name(tzi->standardName, tzname[0]);
    copy_name(tzi->daylightName, tzname[1]);
    isDst = t.tm_isdst;
    return hasDst ? (isDst ? 2 : 1) : 0;
}
