/*
 * DeviceDll.c - stand-in for the Windows device library DeviceDll.dll (built as libDeviceDll.so)
 * and, compiled a second time with -DPREFIX='"IXT_DONGLE_"', for DeviceDongleDll.dll (built as
 * libDeviceDongleDll.so), so that the Ixtelin Device Updater can run under Mono on Linux.
 *
 * It simulates one device from environment variables named PREFIX + NAME (PREFIX is IXT_DEV_
 * by default): PRODUCT, VID, PID, BLVID, BLPID, TYPE, MI, VERSION, VERSION_AFTER, FIRMWARE,
 * MODE (normal | bootloader | absent) and FAULT (erase | write | verify | busy: the first write
 * request is refused once | checksum: the checksum cannot be read back). They are read on the
 * first call of any export and again, resetting the device, on SetDeviceAndFirmwareInfo.
 *
 * The device has a mode (normal -> EnterDeviceBootloader -> bootloader -> command 0x84 ->
 * normal) and a simulated 64 KiB flash that the bootloader commands erase, write, compare and
 * checksum against the image held by the FIRMWARE file (Intel HEX or S-record). It only
 * exports what the updater calls. Strings handed to the caller are malloc'd, because Mono
 * frees them with free().
 */
#define _GNU_SOURCE
#include <pthread.h>
#include <stdarg.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>

#ifndef PREFIX
#define PREFIX "IXT_DEV_"
#endif

#define EXPORT __attribute__((visibility("default")))

#define FLASH_SIZE 0x10000
#define STATUS_OK 0x01
#define STATUS_FAIL 0xFF
#define BOOTLOADER_VERSION 1.0f

#define CMD_WRITE 0x81
#define CMD_ERASE 0x82
#define CMD_CHECKSUM 0x83
#define CMD_EXIT_BOOTLOADER 0x84
#define CMD_VERIFY 0x87
#define CMD_STATUS 0x8F

enum mode { MODE_NORMAL, MODE_BOOTLOADER, MODE_ABSENT };
enum fault { FAULT_NONE, FAULT_ERASE, FAULT_WRITE, FAULT_VERIFY, FAULT_BUSY, FAULT_CHECKSUM };

/* What the device says about itself (from the environment). */
static char product[128], vid[16], pid[16], blvid[16], blpid[16], type_number[16], mi[32];
static char version_before[32], version_after[32], firmware_path[1024];
static enum fault fault;

/* The device's changing state. */
static int loaded;
static enum mode mode;
static char version[32];                /* the version the running firmware reports */
static unsigned char flash[FLASH_SIZE];
static int bad_cell = -1;               /* FAULT=verify: address stored inverted, -1 = not yet */
static int refused;                     /* FAULT=busy: a write request was refused already */
static unsigned char last_status = STATUS_OK;
static long difference = -1;            /* last 0x83 result, -1 = none yet */
static char last_error[256];
static unsigned char serial[64];

/* The firmware file: its lines as read, and the bytes its data records hold. */
static char **lines;
static unsigned line_count;
static unsigned char image[FLASH_SIZE];
static unsigned char in_image[FLASH_SIZE];
static unsigned image_size;

static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;

static void read_env(char *buf, size_t size, const char *name, const char *fallback)
{
    char key[64];
    const char *value;

    snprintf(key, sizeof key, "%s%s", PREFIX, name);
    value = getenv(key);
    snprintf(buf, size, "%s", value ? value : fallback);
}

static void set_error(const char *format, ...)
{
    va_list args;

    va_start(args, format);
    vsnprintf(last_error, sizeof last_error, format, args);
    va_end(args);
}

static int hex_byte(const char *s)
{
    int value = 0;

    for (int i = 0; i < 2; i++) {
        char c = s[i];
        int digit = (c >= '0' && c <= '9') ? c - '0'
                  : (c >= 'A' && c <= 'F') ? c - 'A' + 10
                  : (c >= 'a' && c <= 'f') ? c - 'a' + 10 : -1;
        if (digit < 0)
            return -1;
        value = value * 16 + digit;
    }
    return value;
}

/* Adds the data bytes of one Intel HEX type-00 record or S1 record to the image. */
static void add_record(const char *line)
{
    size_t length = strlen(line);
    int count, high, low;
    const char *data;

    if (line[0] == ':' && length >= 11) {           /* :LLAAAATT<data>CC */
        if (hex_byte(line + 7) != 0x00)
            return;
        count = hex_byte(line + 1);
        high = hex_byte(line + 3);
        low = hex_byte(line + 5);
        data = line + 9;
    } else if (line[0] == 'S' && line[1] == '1' && length >= 10) {  /* S1LLAAAA<data>CC */
        count = hex_byte(line + 2) - 3;             /* LL counts address, data and checksum */
        high = hex_byte(line + 4);
        low = hex_byte(line + 6);
        data = line + 8;
    } else {
        return;
    }
    if (count < 0 || high < 0 || low < 0 || length < (size_t)(data - line) + 2 * count + 2)
        return;

    for (int i = 0; i < count; i++) {
        int value = hex_byte(data + 2 * i);
        unsigned address = (high * 256 + low + i) % FLASH_SIZE;

        if (value < 0)
            return;
        if (!in_image[address])
            image_size++;
        image[address] = (unsigned char)value;
        in_image[address] = 1;
    }
}

static void load_firmware(void)
{
    FILE *file;
    char *line = NULL;
    size_t capacity = 0;

    for (unsigned i = 0; i < line_count; i++)
        free(lines[i]);
    free(lines);
    lines = NULL;
    line_count = 0;
    memset(in_image, 0, sizeof in_image);
    image_size = 0;

    if (firmware_path[0] == '\0')
        return;
    file = fopen(firmware_path, "r");
    if (!file) {
        set_error("Cannot open firmware file %s", firmware_path);
        return;
    }
    while (getline(&line, &capacity, file) > 0) {
        char **grown = realloc(lines, (line_count + 1) * sizeof *lines);
        if (!grown)
            break;
        lines = grown;
        lines[line_count++] = strdup(line);
        add_record(line);
    }
    free(line);
    fclose(file);
}

/* (Re)reads the environment: the device starts afresh in its configured mode. */
static void load_device(void)
{
    char text[32];

    read_env(product, sizeof product, "PRODUCT", "");
    read_env(vid, sizeof vid, "VID", "");
    read_env(pid, sizeof pid, "PID", "");
    read_env(blvid, sizeof blvid, "BLVID", "");
    read_env(blpid, sizeof blpid, "BLPID", "");
    read_env(type_number, sizeof type_number, "TYPE", "");
    read_env(mi, sizeof mi, "MI", "");
    read_env(version_before, sizeof version_before, "VERSION", "");
    read_env(version_after, sizeof version_after, "VERSION_AFTER", version_before);
    read_env(firmware_path, sizeof firmware_path, "FIRMWARE", "");

    read_env(text, sizeof text, "MODE", "normal");
    mode = !strcasecmp(text, "bootloader") ? MODE_BOOTLOADER
         : !strcasecmp(text, "absent") ? MODE_ABSENT : MODE_NORMAL;
    read_env(text, sizeof text, "FAULT", "");
    fault = !strcasecmp(text, "erase") ? FAULT_ERASE
          : !strcasecmp(text, "write") ? FAULT_WRITE
          : !strcasecmp(text, "verify") ? FAULT_VERIFY
          : !strcasecmp(text, "busy") ? FAULT_BUSY
          : !strcasecmp(text, "checksum") ? FAULT_CHECKSUM : FAULT_NONE;

    snprintf(version, sizeof version, "%s", version_before);
    memset(flash, 0x00, sizeof flash);  /* the old firmware: anything but the new image */
    memset(serial, 0, sizeof serial);
    bad_cell = -1;
    refused = 0;
    last_status = STATUS_OK;
    difference = -1;
    last_error[0] = '\0';
    load_firmware();
    loaded = 1;
}

/* Every export runs between enter() and leave(): one device, shared by all threads. */
static void enter(void)
{
    pthread_mutex_lock(&lock);
    if (!loaded)
        load_device();
}

static void leave(void)
{
    pthread_mutex_unlock(&lock);
}

static char *copy(const char *text)
{
    return text ? strdup(text) : NULL;
}

static char *get_string(const char *field)
{
    char *result;

    enter();
    result = copy(field);
    leave();
    return result;
}

static long count_differences(void)
{
    long count = 0;

    for (unsigned a = 0; a < FLASH_SIZE; a++)
        if (in_image[a] && flash[a] != image[a])
            count++;
    return count;
}

EXPORT void SetDeviceAndFirmwareInfo(const char *vid_arg, const char *pid_arg,
                                     const char *blvid_arg, const char *blpid_arg,
                                     const char *version_arg, const char *name_arg,
                                     const char *file_arg, float firmware_version,
                                     float protocol_version)
{
    /* The arguments are the program's view of the device; the device itself comes from the
     * environment, which is read again here. */
    (void)vid_arg; (void)pid_arg; (void)blvid_arg; (void)blpid_arg; (void)version_arg;
    (void)name_arg; (void)file_arg; (void)firmware_version; (void)protocol_version;
    pthread_mutex_lock(&lock);
    load_device();
    pthread_mutex_unlock(&lock);
}

EXPORT int GetDevice(void)
{
    int present;

    enter();
    present = (mode == MODE_NORMAL);
    leave();
    return present;
}

EXPORT int DevExist(const char *vid_arg, const char *pid_arg)
{
    int exists = 0;

    enter();
    if (vid_arg && pid_arg) {
        if (mode == MODE_NORMAL)
            exists = !strcasecmp(vid_arg, vid) && !strcasecmp(pid_arg, pid);
        else if (mode == MODE_BOOTLOADER)
            exists = !strcasecmp(vid_arg, blvid) && !strcasecmp(pid_arg, blpid);
    }
    leave();
    return exists;
}

EXPORT char *GetDeviceVID(void) { return get_string(vid); }
EXPORT char *GetDevicePID(void) { return get_string(pid); }
EXPORT char *GetDeviceBLVID(void) { return get_string(blvid); }
EXPORT char *GetDeviceBLPID(void) { return get_string(blpid); }
EXPORT char *GetDeviceProductName(void) { return get_string(product); }
EXPORT char *GetDeviceType(void) { return get_string(type_number); }
EXPORT char *GetDeviceInterface(void) { return get_string(mi); }

/* The running firmware reports its version, so only in normal mode ("" otherwise). */
EXPORT char *GetExtendedDeviceVersion(void)
{
    char *result;

    enter();
    result = copy(mode == MODE_NORMAL ? version : "");
    leave();
    return result;
}

/* "01.02.00" gives 1.02 (major + minor / 100); 0 when there is no readable version. */
EXPORT double GetDeviceVersion(void)
{
    unsigned major, minor;
    double result = 0.0;

    enter();
    if (mode == MODE_NORMAL && sscanf(version, "%u.%u", &major, &minor) == 2)
        result = major + minor / 100.0;
    leave();
    return result;
}

EXPORT int GetDeviceSerial(unsigned char *buffer, uint32_t length)
{
    int ok;

    enter();
    ok = (mode == MODE_NORMAL && buffer);
    if (ok) {
        memset(buffer, 0, length);
        memcpy(buffer, serial, length < sizeof serial ? length : sizeof serial);
    } else {
        set_error("GetDeviceSerial: device not in normal mode");
    }
    leave();
    return ok;
}

EXPORT int SetDeviceSerial(const unsigned char *buffer, uint32_t length)
{
    int ok;

    enter();
    ok = (mode == MODE_NORMAL && buffer);
    if (ok) {
        memset(serial, 0, sizeof serial);
        memcpy(serial, buffer, length < sizeof serial ? length : sizeof serial);
    } else {
        set_error("SetDeviceSerial: device not in normal mode");
    }
    leave();
    return ok;
}

EXPORT int EnterDeviceBootloader(void)
{
    int ok;

    enter();
    ok = (mode == MODE_NORMAL);
    if (ok)
        mode = MODE_BOOTLOADER;
    else
        set_error("EnterDeviceBootloader: device not in normal mode");
    leave();
    return ok;
}

EXPORT uint32_t GetDeviceFWNumLines(void)
{
    uint32_t count;

    enter();
    count = line_count;
    leave();
    return count;
}

EXPORT void GetDeviceFWContent(void)
{
    enter();
    load_firmware();
    leave();
}

EXPORT char *GetFirmwareLine(uint32_t number)
{
    char *line;

    enter();
    line = number < line_count ? copy(lines[number]) : NULL;
    leave();
    return line;
}

EXPORT int OpenBootloader(const char *blvid_arg, const char *blpid_arg, const char *vid_arg,
                          const char *pid_arg, float *bootloader_version)
{
    int ok;

    (void)blvid_arg; (void)blpid_arg; (void)vid_arg; (void)pid_arg;
    enter();
    ok = (mode == MODE_BOOTLOADER);
    if (ok && bootloader_version)
        *bootloader_version = BOOTLOADER_VERSION;
    if (!ok)
        set_error("OpenBootloader: no device in bootloader mode");
    leave();
    return ok;
}

EXPORT void CloseBootloader(void) {}
EXPORT int ResetPipe(void) { return 1; }
EXPORT void Close(void) {}

/* Carries out one bootloader command; returns its status (STATUS_OK or STATUS_FAIL). */
static unsigned char run_command(unsigned char command, unsigned value, unsigned index,
                                 unsigned length, const unsigned char *buffer)
{
    switch (command) {
    case CMD_ERASE:
        if (fault == FAULT_ERASE || index < value || index >= FLASH_SIZE) {
            set_error("Erase of 0x%04X-0x%04X failed%s", value, index,
                      fault == FAULT_ERASE ? " (simulated fault)" : "");
            return STATUS_FAIL;
        }
        memset(flash + value, 0xFF, index - value + 1);
        return STATUS_OK;

    case CMD_WRITE:
        if (fault == FAULT_WRITE || !buffer || value + length > FLASH_SIZE) {
            set_error("Write of %u bytes at 0x%04X failed%s", length, value,
                      fault == FAULT_WRITE ? " (simulated fault)" : "");
            return STATUS_FAIL;
        }
        memcpy(flash + value, buffer, length);
        if (fault == FAULT_VERIFY && length > 0) {
            if (bad_cell < 0)
                bad_cell = value;               /* the first byte ever written goes bad */
            if ((unsigned)bad_cell >= value && (unsigned)bad_cell < value + length)
                flash[bad_cell] = (unsigned char)~buffer[bad_cell - value];
        }
        return STATUS_OK;

    case CMD_VERIFY:
        if (!buffer || value + length > FLASH_SIZE) {
            set_error("Verify of %u bytes at 0x%04X: bad range", length, value);
            return STATUS_FAIL;
        }
        for (unsigned i = 0; i < length; i++) {
            if (flash[value + i] != buffer[i]) {
                set_error("Verify failed at 0x%04X: flash holds 0x%02X, expected 0x%02X",
                          value + i, flash[value + i], buffer[i]);
                return STATUS_FAIL;
            }
        }
        return STATUS_OK;

    case CMD_CHECKSUM:
        if (value != 1 || image_size == 0) {
            set_error(image_size == 0 ? "Checksum: no firmware image"
                                      : "Checksum: unknown mode %u", value);
            difference = -1;
            return STATUS_FAIL;
        }
        difference = count_differences();
        if (difference != 0)
            set_error("Checksum: %ld byte(s) differ from the firmware file", difference);
        return STATUS_OK;

    case CMD_EXIT_BOOTLOADER:
        mode = MODE_NORMAL;
        if (image_size > 0 && count_differences() == 0)
            snprintf(version, sizeof version, "%s", version_after);
        return STATUS_OK;

    default:
        set_error("ControlOut: unknown command 0x%02X", command);
        return STATUS_FAIL;
    }
}

EXPORT int ControlOut(unsigned char command, uint16_t value, uint32_t index, uint16_t length,
                      const unsigned char *buffer)
{
    int ok;

    enter();
    ok = (mode == MODE_BOOTLOADER);
    if (ok && fault == FAULT_BUSY && command == CMD_WRITE && !refused) {
        ok = 0;
        refused = 1;
        set_error("ControlOut 0x%02X: device busy (simulated fault)", command);
    } else if (ok) {
        last_status = run_command(command, value, index, length, buffer);
    } else {
        last_status = STATUS_FAIL;
        set_error("ControlOut 0x%02X: device not in bootloader mode", command);
    }
    leave();
    return ok;
}

EXPORT int ControlIn(unsigned char command, uint16_t value, uint32_t index, uint16_t length,
                     unsigned char *buffer)
{
    int ok = 0;

    (void)value; (void)index;
    enter();
    if (mode != MODE_BOOTLOADER || !buffer) {
        set_error("ControlIn 0x%02X: device not in bootloader mode", command);
    } else if (command == CMD_STATUS && length >= 1) {
        buffer[0] = last_status;
        ok = 1;
    } else if (command == CMD_CHECKSUM && fault == FAULT_CHECKSUM) {
        set_error("ControlIn 0x%02X: no answer (simulated fault)", command);
    } else if (command == CMD_CHECKSUM && length >= 2 && difference >= 0) {
        long reported = difference > 0xFFFF ? 0xFFFF : difference;
        buffer[0] = (unsigned char)(reported >> 8);
        buffer[1] = (unsigned char)(reported & 0xFF);
        ok = 1;
    } else {
        set_error("ControlIn 0x%02X (length %u) not available", command, length);
    }
    leave();
    return ok;
}

EXPORT char *GetLastErrorMessage(void)
{
    return get_string(last_error);
}
