/* Stand-in for the native WebRTC engine Video\WebRtcNativeLib.dll (WebRtcLib.NativeMethods of WebRtcNativeSharp).
   Keeps connections by id; once an answer is set the far end echoes what is sent: video goes out as I420
   (optionally halved), comes back (optionally halved again) in the receive format, audio comes back as sent. */
#define _GNU_SOURCE
#include <pthread.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>

enum { I420, NV12, I422, UYVY };
enum { NEW, CONNECTING, CONNECTED, DISCONNECTED, FAILED, CLOSED };

/* Layouts mirror WebRtcNativeSharp.Models. */
typedef struct { int32_t format, width, height; uint8_t *data; int32_t size; int64_t timestamp; } VideoFrame;
typedef struct { const char *stunServer; int32_t minPort, maxPort; const char *turnUrl, *turnUsername, *turnPassword; } PeerConnectionConfig;
typedef struct { int64_t packets, bytes, samples; } AudioStats;
typedef struct { int64_t packets, bytes, frames; int32_t width, height; double framesPerSecond; } VideoStats;

typedef struct Conn {
    char *id;
    void (*state)(int32_t);
    void (*desc)(const char *, const char *);
    void (*ice)(const char *, int32_t, const char *);
    void (*audio)(const void *, int32_t);
    void (*video)(VideoFrame *);
    int state_now, audio_on, video_on, scale_send, scale_recv, recv_format, port;
    AudioStats ain, aout;
    VideoStats vin, vout;
    int64_t vin_start, vout_start;
    uint8_t *last; /* last frame on the wire, I420 */
    int last_w, last_h, last_size;
    int64_t last_ts;
    struct Conn *next;
} Conn;

static pthread_mutex_t lock = PTHREAD_RECURSIVE_MUTEX_INITIALIZER_NP;
static Conn *conns;

static Conn *find(const char *id)
{
    Conn *c = conns;
    while (c && strcmp(c->id, id)) c = c->next;
    return c;
}

static int64_t now_us(void)
{
    struct timespec t;
    clock_gettime(CLOCK_MONOTONIC, &t);
    return (int64_t)t.tv_sec * 1000000 + t.tv_nsec / 1000;
}

static void set_state(Conn *c, int s)
{
    c->state_now = s;
    if (c->state) c->state(s);
}

/* Byte of component k (0 Y, 1 U, 2 V) of pixel x,y; s is the stride of the first plane. */
static uint8_t *at(int f, uint8_t *p, int h, int s, int x, int y, int k)
{
    int cs = f == NV12 ? s : s / 2, ch = f == I422 ? h : (h + 1) / 2, cy = f == I422 ? y : y / 2;
    uint8_t *c = p + s * h;
    if (f == UYVY) return p + y * s + x / 2 * 4 + (k ? (k - 1) * 2 : 1 + (x & 1) * 2);
    if (!k) return p + y * s + x;
    if (f == NV12) return c + cy * s + x / 2 * 2 + k - 1;
    return c + (k - 1) * cs * ch + cy * cs + x / 2;
}

static int frame_size(int f, int s, int h)
{
    return f == UYVY ? s * h : f == NV12 ? s * h + s * ((h + 1) / 2) : f == I422 ? s * h * 2 : s * h + s / 2 * 2 * ((h + 1) / 2);
}

/* Copies a frame into format df, every scale-th pixel; returns the new buffer and its size and dimensions. */
static uint8_t *convert(int sf, uint8_t *src, int w, int h, int ss, int scale, int df, int *dw, int *dh, int *size)
{
    int ow = w / scale, oh = h / scale, os = ((ow + 1) & ~1) * (df == UYVY ? 2 : 1);
    uint8_t *d;
    *size = frame_size(df, os, oh);
    d = calloc(1, *size);
    for (int y = 0; y < oh; y++)
        for (int x = 0; x < ow; x++)
            for (int k = 0; k < 3; k++) *at(df, d, oh, os, x, y, k) = *at(sf, src, h, ss, x * scale, y * scale, k);
    *dw = ow;
    *dh = oh;
    return d;
}

static void count_video(VideoStats *st, int64_t *start, int w, int h, int bytes)
{
    int64_t t = now_us();
    if (!st->frames) *start = t;
    st->frames++;
    st->packets += (bytes + 1199) / 1200;
    st->bytes += bytes;
    st->width = w;
    st->height = h;
    st->framesPerSecond = t > *start ? (st->frames - 1) * 1e6 / (t - *start) : 0;
}

/* The far end decodes the last frame on the wire and it arrives in the receive format. */
static void deliver_last(Conn *c)
{
    VideoFrame f;
    int size;
    f.data = convert(I420, c->last, c->last_w, c->last_h, (c->last_w + 1) & ~1, c->scale_recv ? 2 : 1, c->recv_format, &f.width, &f.height, &size);
    f.format = c->recv_format;
    f.size = size;
    f.timestamp = c->last_ts;
    count_video(&c->vin, &c->vin_start, f.width, f.height, c->last_size);
    if (c->video) c->video(&f);
    free(f.data);
}

void Initialize(void) {}

void Dispose(void)
{
    pthread_mutex_lock(&lock);
    while (conns) {
        Conn *c = conns;
        conns = c->next;
        free(c->last);
        free(c->id);
        free(c);
    }
    pthread_mutex_unlock(&lock);
}

void CreateConnection(const char *id, void (*state)(int32_t), void (*desc)(const char *, const char *),
                      void (*ice)(const char *, int32_t, const char *), void (*audio)(const void *, int32_t), void (*video)(VideoFrame *))
{
    Conn *c = calloc(1, sizeof *c);
    c->id = strdup(id);
    c->state = state; c->desc = desc; c->ice = ice; c->audio = audio; c->video = video;
    c->port = 9;
    pthread_mutex_lock(&lock);
    c->next = conns;
    conns = c;
    pthread_mutex_unlock(&lock);
}

void DisposeConnection(const char *id)
{
    pthread_mutex_lock(&lock);
    for (Conn **p = &conns; *p; p = &(*p)->next)
        if (!strcmp((*p)->id, id)) {
            Conn *c = *p;
            *p = c->next;
            free(c->last);
            free(c->id);
            free(c);
            break;
        }
    pthread_mutex_unlock(&lock);
}

void SetConfiguration(const char *id, PeerConnectionConfig *config)
{
    pthread_mutex_lock(&lock);
    Conn *c = find(id);
    if (c && config->minPort > 0) c->port = config->minPort;
    pthread_mutex_unlock(&lock);
}

void CreateOffer(const char *id, int32_t addAudio, int32_t addVideo)
{
    char sdp[1024], cand[128];
    int n, mid = 0;
    pthread_mutex_lock(&lock);
    Conn *c = find(id);
    if (c) {
        c->audio_on = addAudio;
        c->video_on = addVideo;
        set_state(c, CONNECTING);
        n = snprintf(sdp, sizeof sdp, "v=0\r\no=- %lld 2 IN IP4 127.0.0.1\r\ns=-\r\nt=0 0\r\n", (long long)now_us());
        if (addAudio)
            n += snprintf(sdp + n, sizeof sdp - n, "m=audio %d UDP/TLS/RTP/SAVPF 111\r\nc=IN IP4 127.0.0.1\r\na=mid:%d\r\na=sendrecv\r\na=rtpmap:111 opus/48000/2\r\n", c->port, mid++);
        if (addVideo)
            snprintf(sdp + n, sizeof sdp - n, "m=video %d UDP/TLS/RTP/SAVPF 96\r\nc=IN IP4 127.0.0.1\r\na=mid:%d\r\na=sendrecv\r\na=rtpmap:96 VP8/90000\r\n", c->port, mid);
        if (c->desc) c->desc("offer", sdp);
        snprintf(cand, sizeof cand, "candidate:1 1 udp 2122260223 127.0.0.1 %d typ host", c->port);
        if (c->ice) c->ice("0", 0, cand);
    }
    pthread_mutex_unlock(&lock);
}

void SetDescription(const char *id, const char *type, const char *sdp)
{
    (void)sdp;
    pthread_mutex_lock(&lock);
    Conn *c = find(id);
    if (c && !strcmp(type, "answer") && c->state_now == CONNECTING) set_state(c, CONNECTED);
    pthread_mutex_unlock(&lock);
}

void SetIceCandidate(const char *id, const char *sdpMid, int32_t sdpMLineIndex, const char *candidate)
{
    (void)id; (void)sdpMid; (void)sdpMLineIndex; (void)candidate;
}

void SendAudio(const char *id, const void *data, int32_t bitsPerSample, int32_t sampleRate, int32_t channels, int32_t frames)
{
    int bytes = bitsPerSample / 8 * channels * frames;
    (void)sampleRate;
    pthread_mutex_lock(&lock);
    Conn *c = find(id);
    if (c && c->state_now == CONNECTED && c->audio_on) {
        c->aout.packets++; c->aout.bytes += bytes; c->aout.samples += frames;
        c->ain.packets++; c->ain.bytes += bytes; c->ain.samples += frames;
        if (c->audio) c->audio(data, bytes);
    }
    pthread_mutex_unlock(&lock);
}

void SendVideo(const char *id, uint8_t *data, int32_t dataSize, int32_t width, int32_t height, int32_t stride, int32_t format, int64_t timestampUs)
{
    pthread_mutex_lock(&lock);
    Conn *c = find(id);
    if (c && c->state_now == CONNECTED && c->video_on && format >= I420 && format <= UYVY && dataSize >= frame_size(format, stride, height)) {
        free(c->last);
        c->last = convert(format, data, width, height, stride, c->scale_send ? 2 : 1, I420, &c->last_w, &c->last_h, &c->last_size);
        c->last_ts = timestampUs ? timestampUs : now_us();
        count_video(&c->vout, &c->vout_start, c->last_w, c->last_h, c->last_size);
        deliver_last(c);
    }
    pthread_mutex_unlock(&lock);
}

void GetStats(const char *id, AudioStats *inAudio, VideoStats *inVideo, AudioStats *outAudio, VideoStats *outVideo)
{
    pthread_mutex_lock(&lock);
    Conn *c = find(id);
    if (c) {
        *inAudio = c->ain; *inVideo = c->vin; *outAudio = c->aout; *outVideo = c->vout;
    }
    pthread_mutex_unlock(&lock);
}

void RequestRefreshFrame(const char *id)
{
    pthread_mutex_lock(&lock);
    Conn *c = find(id);
    if (c && c->state_now == CONNECTED && c->last) deliver_last(c);
    pthread_mutex_unlock(&lock);
}

void ScaleDownSendVideo(const char *id, int32_t set)
{
    pthread_mutex_lock(&lock);
    Conn *c = find(id);
    if (c) c->scale_send = set;
    pthread_mutex_unlock(&lock);
}

void ScaleDownReceivedVideo(const char *id, int32_t set)
{
    pthread_mutex_lock(&lock);
    Conn *c = find(id);
    if (c) c->scale_recv = set;
    pthread_mutex_unlock(&lock);
}

void SetVideoReceiveFormat(const char *id, int32_t format)
{
    pthread_mutex_lock(&lock);
    Conn *c = find(id);
    if (c && format >= I420 && format <= UYVY) c->recv_format = format;
    pthread_mutex_unlock(&lock);
}

void CloseConnection(const char *id)
{
    pthread_mutex_lock(&lock);
    Conn *c = find(id);
    if (c && c->state_now != CLOSED) set_state(c, CLOSED);
    pthread_mutex_unlock(&lock);
}
