/* Stand-in for BiosUtility.dll, the BIOS assistant library that 058_SelveZo calls through BiosHelper.
   It plays this machine's firmware: the versions come from /sys (DMI, ACPI FADT, SMBIOS entry point,
   Intel ME), blank where this machine has none; the device spec from /proc/cpuinfo, /proc/meminfo and the
   first disk in /sys/block. The boot functions and the boot logo (interface 2.3, JPEG, BMP and PNG, at
   the frame buffer's size) are available. The boot request, the logo hash and the logo switch are kept
   as set; GetLogoDIYInfo answers the switch back. Strings go back as BSTRs, the length-prefixed UTF-16
   that Mono reads and frees. */
#include <dirent.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

static int boot_request, logo_enabled;
static unsigned char logo_hash[32];

static char *rd(const char *path, char *buf, int n)
{
    FILE *f = fopen(path, "r");
    buf[0] = 0;
    if (f) {
        if (!fgets(buf, n, f)) buf[0] = 0;
        fclose(f);
    }
    buf[strcspn(buf, "\n")] = 0;
    return buf;
}

static uint16_t *bstr(const char *s)
{
    size_t n = strlen(s);
    uint32_t *p = malloc(4 + 2 * n + 2);
    uint16_t *w = (uint16_t *)(p + 1);
    *p = 2 * n;
    for (size_t i = 0; i <= n; i++) w[i] = (unsigned char)s[i];
    return w;
}

static int bytes(const char *path, unsigned char *buf, int n)
{
    FILE *f = fopen(path, "rb");
    int got = f ? (int)fread(buf, 1, n, f) : 0;
    if (f) fclose(f);
    return got;
}

uint16_t *GetBiosHardwareInfo(void)
{
    char bios[128], ec[64], me[64], acpi[16] = "", smbios[16] = "", out[512];
    unsigned char b[132];
    int n = bytes("/sys/firmware/acpi/tables/FACP", b, sizeof b);
    if (n > 8) sprintf(acpi, "%d.%d", b[8], n > 131 ? b[131] : 0);
    n = bytes("/sys/firmware/dmi/tables/smbios_entry_point", b, 10);
    if (n == 10) sprintf(smbios, "%d.%d", b[3] == '3' ? b[7] : b[6], b[3] == '3' ? b[8] : b[7]);
    rd("/sys/class/mei/mei0/fw_ver", me, sizeof me);
    snprintf(out, sizeof out, "{\"acpiVersion\":\"%s\",\"amdPspVersion\":\"\",\"biosVersion\":\"%s\",\"ecVersion\":\"%s\","
             "\"meVersion\":\"%s\",\"smBiosVersion\":\"%s\",\"uefiVersion\":\"\"}", acpi,
             rd("/sys/class/dmi/id/bios_version", bios, sizeof bios), rd("/sys/class/dmi/id/ec_firmware_release", ec, sizeof ec),
             strchr(me, ':') ? strchr(me, ':') + 1 : me, smbios);
    return bstr(out);
}

/* "type:name,serial;..." for the processor, the memory and the first disk. */
uint16_t *GetCurrentSpec(void)
{
    char line[256], cpu[160] = "", disk[256] = "", model[256], serial[96], path[300], out[700];
    long mem = 0;
    FILE *f = fopen("/proc/cpuinfo", "r");
    while (f && fgets(line, sizeof line, f))
        if (!strncmp(line, "model name", 10) && strchr(line, ':')) {
            snprintf(cpu, sizeof cpu, "%s", strchr(line, ':') + 2);
            cpu[strcspn(cpu, "\n")] = 0;
            break;
        }
    if (f) fclose(f);
    f = fopen("/proc/meminfo", "r");
    if (f && fscanf(f, "MemTotal: %ld", &mem) != 1) mem = 0;
    if (f) fclose(f);
    DIR *d = opendir("/sys/block");
    struct dirent *e;
    while (d && (e = readdir(d)))
        if (e->d_name[0] != '.' && strncmp(e->d_name, "loop", 4) && strncmp(e->d_name, "zram", 4) &&
            strncmp(e->d_name, "ram", 3) && strncmp(e->d_name, "dm-", 3)) {
            snprintf(path, sizeof path, "/sys/block/%s/device/model", e->d_name);
            if (!*rd(path, model, sizeof model)) snprintf(model, sizeof model, "%s", e->d_name);
            snprintf(path, sizeof path, "/sys/block/%s/device/serial", e->d_name);
            if (!*rd(path, serial, sizeof serial)) {
                snprintf(path, sizeof path, "/sys/block/%s/serial", e->d_name);
                rd(path, serial, sizeof serial);
            }
            snprintf(disk, sizeof disk, ";Storage:%s,%s", model, serial);
            break;
        }
    if (d) closedir(d);
    snprintf(out, sizeof out, "CPU:%s;Memory:%ld GB%s", cpu, (mem + 524288) / 1048576, disk);
    return bstr(out);
}

/* Nothing has been replaced since the machine was built. */
uint16_t *GetOriginalSpec(void) { return GetCurrentSpec(); }

uint16_t *GetSupportFunction(void)
{
    return bstr("{\"secureWipe\":true,\"setupUtility\":true,\"interruptMenu\":true,\"biosAssistant\":true}");
}

int SetBiosFunction(int type)
{
    if (type < 1 || type > 3) return 0;
    boot_request = type;
    return 1;
}

uint32_t GetLogoDIYVersion(void) { return 0x00020003; }

int GetLogoDIYInfo(int *enable, unsigned char *format, uint32_t *width, uint32_t *height)
{
    char size[32];
    *enable = logo_enabled;
    *format = 0x01 | 0x10 | 0x20;
    *width = *height = 0;
    sscanf(rd("/sys/class/graphics/fb0/virtual_size", size, sizeof size), "%u,%u", width, height);
    return 1;
}

int SetLogoDIYSHA256(const unsigned char *sha256)
{
    memcpy(logo_hash, sha256, sizeof logo_hash);
    return 1;
}

int SetLogoDIYInfo(int enable)
{
    logo_enabled = enable != 0;
    return 1;
}
