/*
 * A plain stand-in for the remote-session host's wfapi.dll, which these machines don't have.
 * It holds only the functions that VirtualChannel calls. The client end of a channel is the
 * folder <dir>/<session id>/<channel name>/, where <dir> is WFAPI_STUB_DIR or the current folder:
 * the file "client" there is what a query of type 0 returns, "in" holds what the client sent,
 * and writes are appended to "out". Every failure returns 0 or NULL with errno set.
 */
#include <errno.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>
#include <unistd.h>

typedef struct
{
    char path[4096];
    long readOffset;
} Channel;

static FILE *OpenFile(Channel *channel, const char *name, const char *mode)
{
    char file[4200];
    snprintf(file, sizeof file, "%s/%s", channel->path, name);
    return fopen(file, mode);
}

static long FileSize(Channel *channel, const char *name)
{
    struct stat st;
    char file[4200];
    snprintf(file, sizeof file, "%s/%s", channel->path, name);
    return stat(file, &st) == 0 ? (long)st.st_size : 0;
}

void *WFVirtualChannelOpen(void *serverHandle, int sessionId, const char *virtualChannelName)
{
    const char *dir = getenv("WFAPI_STUB_DIR");
    struct stat st;
    Channel *channel = calloc(1, sizeof(Channel));
    (void)serverHandle;
    snprintf(channel->path, sizeof channel->path, "%s/%d/%s", dir ? dir : ".", sessionId, virtualChannelName);
    if (stat(channel->path, &st) != 0 || !S_ISDIR(st.st_mode))
    {
        free(channel);
        errno = ENOENT;
        return NULL;
    }
    return channel;
}

int WFVirtualChannelClose(void *channelHandle)
{
    free(channelHandle);
    return 1;
}

int WFVirtualChannelQuery(void *channelHandle, int queryType, void **buffer, unsigned int *bytesRead)
{
    FILE *file;
    long size;
    if (queryType != 0)
    {
        errno = EINVAL;
        return 0;
    }
    if ((file = OpenFile(channelHandle, "client", "rb")) == NULL)
    {
        return 0;
    }
    size = FileSize(channelHandle, "client");
    *buffer = malloc(size > 0 ? size : 1);
    *bytesRead = (unsigned int)fread(*buffer, 1, size, file);
    fclose(file);
    return 1;
}

int WFVirtualChannelRead(void *channelHandle, int timeout, void *buffer, int bufferSize, unsigned int *bytesRead)
{
    Channel *channel = channelHandle;
    FILE *file;
    int waited = 0;
    while (FileSize(channel, "in") <= channel->readOffset)
    {
        if (waited >= timeout)
        {
            errno = ETIMEDOUT;
            return 0;
        }
        usleep(10000);
        waited += 10;
    }
    file = OpenFile(channel, "in", "rb");
    fseek(file, channel->readOffset, SEEK_SET);
    *bytesRead = (unsigned int)fread(buffer, 1, bufferSize, file);
    fclose(file);
    channel->readOffset += *bytesRead;
    return 1;
}

int WFVirtualChannelWrite(void *channelHandle, void *buffer, int bufferSize, unsigned int *bytesWritten)
{
    FILE *file = OpenFile(channelHandle, "out", "ab");
    if (file == NULL)
    {
        return 0;
    }
    *bytesWritten = (unsigned int)fwrite(buffer, 1, bufferSize, file);
    fclose(file);
    return 1;
}

int WFVirtualChannelPurgeInput(void *channelHandle)
{
    Channel *channel = channelHandle;
    channel->readOffset = FileSize(channel, "in");
    return 1;
}

int WFVirtualChannelPurgeOutput(void *channelHandle)
{
    FILE *file = OpenFile(channelHandle, "out", "wb");
    if (file == NULL)
    {
        return 0;
    }
    fclose(file);
    return 1;
}
