/* Stand-in for the native ffmpeg_writer library that RmRecorder imports: the BGRA frames it is fed
   go to Debian's ffmpeg (rawvideo on its stdin, turned upright with vflip), which encodes them with
   the encoder named in Init into <filepath>/<filename>.mkv. Call order: Init, Start, FeedIMG per
   frame, Stop, Finished, Release. */
#define _GNU_SOURCE
#include <fcntl.h>
#include <spawn.h>
#include <stdarg.h>
#include <stdio.h>
#include <string.h>
#include <sys/wait.h>
#include <unistd.h>

#define FORMATE_BGRA_FLIP 1 /* FFMPEG_PixFormat.FORMATE_BGRA_FLIP */

typedef void (*log_fn)(const char *);
extern char **environ;

static log_fn log_erro, log_warning, log_info;
static int img_w, img_h, inited;
static float img_fps;
static char file_path[1024], file_name[512], encoder[64];
static FILE *pipe_in;
static pid_t ffmpeg_pid;
static long frames;

static void say(log_fn fn, const char *fmt, ...)
{
    char buf[2048];
    va_list ap;
    if (!fn)
        return;
    va_start(ap, fmt);
    vsnprintf(buf, sizeof buf, fmt, ap);
    va_end(ap);
    fn(buf);
}

void Regist_Log_Outpu_ERRO(log_fn f) { log_erro = f; }
void Regist_Log_Outpu_WARNING(log_fn f) { log_warning = f; }
void Regist_Log_Outpu_INFO(log_fn f) { log_info = f; }

int ffmpeg_writer_Init(int w, int h, int type, float fps, const char *path, const char *name, const char *enc)
{
    if (type != FORMATE_BGRA_FLIP || w <= 0 || h <= 0 || fps <= 0) {
        say(log_erro, "ffmpeg_writer: unsupported frames (format %d, %dx%d, %g fps)", type, w, h, fps);
        return 0;
    }
    img_w = w;
    img_h = h;
    img_fps = fps;
    snprintf(file_path, sizeof file_path, "%s", path);
    snprintf(file_name, sizeof file_name, "%s", name);
    snprintf(encoder, sizeof encoder, "%s", enc);
    frames = 0;
    inited = 1;
    return 1;
}

int ffmpeg_writer_SetVideoName(const char *name)
{
    snprintf(file_name, sizeof file_name, "%s", name);
    return inited;
}

int ffmpeg_writer_Start(void)
{
    char size[32], rate[32], out[1600];
    int fds[2], rc;
    size_t n = strlen(file_path);
    posix_spawn_file_actions_t fa;

    if (!inited || pipe_in)
        return 0;
    snprintf(size, sizeof size, "%dx%d", img_w, img_h);
    snprintf(rate, sizeof rate, "%g", img_fps);
    snprintf(out, sizeof out, "%s%s%s.mkv", file_path, n && file_path[n - 1] != '/' ? "/" : "", file_name);
    char *argv[] = {"ffmpeg", "-y", "-loglevel", "error", "-f", "rawvideo", "-pix_fmt", "bgra", "-s", size,
                    "-r", rate, "-i", "-", "-vf", "vflip", "-c:v", encoder, "-pix_fmt", "yuv420p", out, NULL};
    if (pipe2(fds, O_CLOEXEC) != 0) {
        say(log_erro, "ffmpeg_writer: pipe failed");
        return 0;
    }
    posix_spawn_file_actions_init(&fa);
    posix_spawn_file_actions_adddup2(&fa, fds[0], 0);
    rc = posix_spawnp(&ffmpeg_pid, "ffmpeg", &fa, NULL, argv, environ);
    posix_spawn_file_actions_destroy(&fa);
    close(fds[0]);
    if (rc != 0) {
        close(fds[1]);
        ffmpeg_pid = 0;
        say(log_erro, "ffmpeg_writer: cannot run ffmpeg (%s)", strerror(rc));
        return 0;
    }
    pipe_in = fdopen(fds[1], "w");
    say(log_info, "ffmpeg_writer: recording %s (%s, %s, %s fps)", out, encoder, size, rate);
    return 1;
}

int ffmpeg_writer_FeedIMG(const unsigned char *data)
{
    size_t n = (size_t)img_w * img_h * 4;
    if (!pipe_in || fwrite(data, 1, n, pipe_in) != n) {
        say(log_warning, "ffmpeg_writer: frame %ld not written", frames);
        return 0;
    }
    frames++;
    return 1;
}

/* Closing ffmpeg's stdin ends its input; it then finishes the file. */
int ffmpeg_writer_Stop(void)
{
    int rc;
    if (!pipe_in)
        return 0;
    rc = fclose(pipe_in);
    pipe_in = NULL;
    return rc == 0;
}

/* Waits until ffmpeg has written the whole file. */
int ffmpeg_writer_Finished(void)
{
    int status = 0;
    if (ffmpeg_pid <= 0 || waitpid(ffmpeg_pid, &status, 0) != ffmpeg_pid)
        return 0;
    ffmpeg_pid = 0;
    if (!WIFEXITED(status) || WEXITSTATUS(status) != 0) {
        say(log_erro, "ffmpeg_writer: ffmpeg failed (status %d)", status);
        return 0;
    }
    say(log_info, "ffmpeg_writer: %ld frames written", frames);
    return 1;
}

int ffmpeg_writer_Release(void)
{
    ffmpeg_writer_Stop();
    ffmpeg_writer_Finished();
    inited = 0;
    return 1;
}
