/*
 * Stand-in for the host's pipeipc.dll (client side of its pipe IPC), as libpipeipc.so.
 * The pipe is a Unix socket at /tmp/<pipe-name>.sock; each message, both ways, is a 4-byte
 * little-endian length and that many bytes of UTF-8 text.
 */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/socket.h>
#include <sys/un.h>
#include <unistd.h>

static char *g_reply = NULL;

static int io_all(int fd, char *buf, size_t len, int bwrite)
{
    while (len > 0) {
        ssize_t n = bwrite ? write(fd, buf, len) : read(fd, buf, len);
        if (n <= 0)
            return -1;
        buf += n;
        len -= (size_t)n;
    }
    return 0;
}

/* Returns the client id (the socket), or 0 when no host serves the pipe. */
int CltConnectServer(const char *name)
{
    struct sockaddr_un addr;
    int fd = socket(AF_UNIX, SOCK_STREAM, 0);
    if (fd < 0)
        return 0;
    memset(&addr, 0, sizeof(addr));
    addr.sun_family = AF_UNIX;
    snprintf(addr.sun_path, sizeof(addr.sun_path), "/tmp/%s.sock", name);
    if (connect(fd, (struct sockaddr *)&addr, sizeof(addr)) != 0) {
        close(fd);
        return 0;
    }
    return fd;
}

/* Sends the text and returns the host's reply, valid until the next call; "" on failure. */
const char *CltComunicate(int id, const char *text)
{
    uint32_t len = (uint32_t)strlen(text);
    unsigned char head[4] = { len & 0xFF, (len >> 8) & 0xFF, (len >> 16) & 0xFF, len >> 24 };
    free(g_reply);
    g_reply = calloc(1, 1);
    if (io_all(id, (char *)head, 4, 1) || io_all(id, (char *)text, len, 1) || io_all(id, (char *)head, 4, 0))
        return g_reply;
    len = head[0] | (head[1] << 8) | (head[2] << 16) | ((uint32_t)head[3] << 24);
    free(g_reply);
    g_reply = calloc(len + 1, 1);
    if (io_all(id, g_reply, len, 0))
        g_reply[0] = 0;
    return g_reply;
}

void CltDisConnect(int id)
{
    if (id > 0)
        close(id);
}
