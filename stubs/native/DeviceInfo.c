/* Stand-in of the native DeviceInfo library: reports the COM port number of each serial device.
 * A device is present when its setting (environment variable) holds a port number n and the
 * device stand-in's link "COM<n>" exists in the working folder; otherwise -1. */
#include <stdio.h>
#include <stdlib.h>
#include <unistd.h>

static int port_of(const char *name)
{
    const char *v = getenv(name);
    char path[32];
    if (v == NULL || *v == 0)
        return -1;
    snprintf(path, sizeof(path), "COM%d", atoi(v));
    return access(path, F_OK) == 0 ? atoi(v) : -1;
}

int GetBrirerelSerialPort(void) { return port_of("RM_RC_PORT"); }
int GetCCSSerialPort(void) { return port_of("RM_CCS_PORT"); }
int GetVideoSerialPort(void) { return port_of("RM_VTM_PORT"); }
