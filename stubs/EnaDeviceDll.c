/*
 * EnaDeviceDll.c - stand-in for the Windows library EnaDeviceDll.dll of the Megalodon headset
 * (built as libEnaDeviceDll.so), so that the Ixtelin Device Updater can run under Mono on Linux.
 *
 * It simulates one headset from environment variables, read on the first call of any export:
 *   IXT_ENA_MODE     normal | update | absent (default normal); update = connected for updating
 *   IXT_ENA_VERSION  firmware version as a number, e.g. 2.11 (default 0)
 *   IXT_ENA_FAULT    erase | write | verify (default none)
 * In update mode the updater connects, erases (SendInitFWCommand), writes the firmware in
 * chunks that the headset stores, commits it (UpdateFirmware) and reads back how many bytes the
 * headset holds (ReadFirmware). It only exports what the updater calls.
 */
#define _GNU_SOURCE
#include <pthread.h>
#include <stdarg.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>

#define EXPORT __attribute__((visibility("default")))

enum mode { MODE_NORMAL, MODE_UPDATE, MODE_ABSENT };
enum fault { FAULT_NONE, FAULT_ERASE, FAULT_WRITE, FAULT_VERIFY };

static int loaded;
static enum mode mode;
static enum fault fault;
static double version;

static int devices_found;     /* set by QueryNumberOfDevices */
static int connected;
static int erased;
static int writing;           /* between InitWriteFirmware and UpdateFirmware */
static unsigned char *stored; /* the bytes the headset holds */
static uint64_t stored_count;
static uint64_t received_count;
static char last_error[256];

static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;

static const char *env(const char *name, const char *fallback)
{
    const char *value = getenv(name);
    return value ? value : fallback;
}

static void set_error(const char *format, ...)
{
    va_list args;

    va_start(args, format);
    vsnprintf(last_error, sizeof last_error, format, args);
    va_end(args);
}

static void enter(void)
{
    pthread_mutex_lock(&lock);
    if (!loaded) {
        const char *text = env("IXT_ENA_MODE", "normal");
        mode = !strcasecmp(text, "update") ? MODE_UPDATE
             : !strcasecmp(text, "absent") ? MODE_ABSENT : MODE_NORMAL;
        text = env("IXT_ENA_FAULT", "");
        fault = !strcasecmp(text, "erase") ? FAULT_ERASE
              : !strcasecmp(text, "write") ? FAULT_WRITE
              : !strcasecmp(text, "verify") ? FAULT_VERIFY : FAULT_NONE;
        version = strtod(env("IXT_ENA_VERSION", "0"), NULL);
        loaded = 1;
    }
}

static void leave(void)
{
    pthread_mutex_unlock(&lock);
}

/* The update commands need a connected headset in update mode. */
static int ready(const char *what)
{
    if (mode == MODE_UPDATE && connected)
        return 1;
    set_error("%s: no headset connected in update mode", what);
    return 0;
}

EXPORT int GetTheDevice(void)
{
    int present;

    enter();
    present = (mode == MODE_NORMAL);
    leave();
    return present;
}

EXPORT double GetFirmwareVersion(void)
{
    double result;

    enter();
    result = mode == MODE_NORMAL ? version : 0.0;
    leave();
    return result;
}

EXPORT void QueryNumberOfDevices(void)
{
    enter();
    devices_found = (mode == MODE_UPDATE);
    leave();
}

EXPORT int ConnectToTheDevice(int connect)
{
    int ok = 1;

    enter();
    if (!connect) {
        connected = 0;
    } else if (mode == MODE_UPDATE && devices_found) {
        connected = 1;
    } else {
        set_error(mode == MODE_UPDATE ? "ConnectToTheDevice: no device queried yet"
                                      : "ConnectToTheDevice: no headset in update mode");
        ok = 0;
    }
    leave();
    return ok;
}

EXPORT int IsWriteable(void)
{
    int ok;

    enter();
    ok = ready("IsWriteable");
    leave();
    return ok;
}

/* The erase. */
EXPORT int SendInitFWCommand(uint32_t size, uint32_t start)
{
    int ok;

    enter();
    ok = ready("SendInitFWCommand");
    if (ok && fault == FAULT_ERASE) {
        set_error("Erase of %u bytes at 0x%X failed (simulated fault)", size, start);
        ok = 0;
    }
    if (ok) {
        free(stored);
        stored = NULL;
        stored_count = 0;
        erased = 1;
    }
    leave();
    return ok;
}

EXPORT int InitWriteFirmware(uint32_t *bytes_to_write, uint32_t start, uint64_t *written)
{
    int ok;

    (void)bytes_to_write; (void)start;
    enter();
    ok = ready("InitWriteFirmware");
    if (ok && !erased) {
        set_error("InitWriteFirmware: flash not erased");
        ok = 0;
    }
    if (ok) {
        free(stored);
        stored = NULL;
        stored_count = 0;
        received_count = 0;
        writing = 1;
        if (written)
            *written = 0;
    }
    leave();
    return ok;
}

EXPORT int WriteFirmware(uint32_t count, const unsigned char *data, uint64_t *written)
{
    int ok;

    enter();
    ok = ready("WriteFirmware");
    if (ok && (!writing || !data)) {
        set_error("WriteFirmware: no write started");
        ok = 0;
    }
    if (ok && fault == FAULT_WRITE) {
        set_error("Write of %u bytes failed (simulated fault)", count);
        ok = 0;
    }
    if (ok) {
        unsigned char *grown = realloc(stored, stored_count + count + 1);
        if (!grown) {
            set_error("WriteFirmware: out of memory");
            ok = 0;
        } else {
            /* FAULT=verify: the first byte received is lost, so the headset holds one fewer. */
            uint32_t skip = (fault == FAULT_VERIFY && received_count == 0 && count > 0) ? 1 : 0;
            stored = grown;
            memcpy(stored + stored_count, data + skip, count - skip);
            stored_count += count - skip;
            received_count += count;
            if (written)
                *written += count;
        }
    }
    leave();
    return ok;
}

/* Commits the write; gives the number of bytes received. */
EXPORT int UpdateFirmware(uint64_t *actual)
{
    int ok;

    enter();
    ok = ready("UpdateFirmware");
    if (ok && !writing) {
        set_error("UpdateFirmware: no write started");
        ok = 0;
    }
    if (ok) {
        writing = 0;
        erased = 0;
        if (actual)
            *actual = received_count;
    }
    leave();
    return ok;
}

/* Gives the number of bytes the headset holds. */
EXPORT int ReadFirmware(uint64_t *count)
{
    int ok;

    enter();
    ok = ready("ReadFirmware");
    if (ok && count)
        *count = stored_count;
    if (ok && stored_count != received_count)
        set_error("ReadFirmware: the headset holds %llu of the %llu bytes written",
                  (unsigned long long)stored_count, (unsigned long long)received_count);
    leave();
    return ok;
}

/* The headset keeps the message; the caller copies it and frees nothing. */
EXPORT const char *GetLastErrorMessage(void)
{
    return last_error;
}
