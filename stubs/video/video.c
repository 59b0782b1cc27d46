/*
 * Stand-in for the native camera library "video.dll" that VideoAccess and VideoAccessForm
 * (001_RalronixCLRUIClrCtrls) call through P/Invoke: start, pause and close video in a window,
 * image rotation, overlay lines, crosshairs, frame grab, and the conversions between image
 * pixels and instrument az/el angles.
 *
 * There is no camera here. The library keeps what it is given (window handle, flip and
 * inverted flags, rotation and rotation offset, overlay lines, crosshairs and their colour,
 * zoom and focus) in memory, returns a blank frame of the camera's size, and computes the
 * pixel/angle conversions from the zoom, focus and rotation it holds with a plain camera model:
 *   - the camera is CAMERA_WIDTH x CAMERA_HEIGHT pixels with a horizontal field of view of
 *     FOV_AT_ZOOM_1 degrees at zoom 1; a pixel spans FOV_AT_ZOOM_1 / CAMERA_WIDTH / zoom degrees;
 *   - the camera sits CAMERA_BASELINE metres below the beam, so the beam (the crosshair)
 *     appears atan(baseline / range) above the image centre;
 *   - the captured image turns with the azimuth: it is rotated by az + rotation offset
 *     (+180 when the scanner is inverted) and mirrored when flipHorizontal is set;
 *   - the display shows the captured image turned back by the held rotation (SetRotation), so
 *     it is upright for an image taken at that azimuth.
 * Angles are in degrees, as VideoAccess passes them. Pixel coordinates have their origin at
 * the top left of the image, y down.
 *
 * Mono finds it under the name "video.dll" through the dllmap in
 * Ralronix.CLR.UI.ClrCtrls.dll.config (built as libvideo.so beside the UI assembly).
 * C types follow Mono's default marshalling on 64-bit Linux: bool -> 4-byte int,
 * Int64 -> int64_t, ref double -> double*, IntPtr -> void*.
 */
#include <math.h>
#include <pthread.h>
#include <stdint.h>
#include <stdlib.h>
#include <string.h>

#define EXPORT __attribute__((visibility("default")))

#define CAMERA_WIDTH 640
#define CAMERA_HEIGHT 480
#define FOV_AT_ZOOM_1 40.0
#define CAMERA_BASELINE 0.05
#define CROSSHAIR_COUNT 7

#define DEG2RAD(d) ((d) * M_PI / 180.0)
#define RAD2DEG(r) ((r) * 180.0 / M_PI)

typedef struct { int64_t x1, y1, x2, y2; } Line;
typedef struct { double x, y; } Point;

static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;

static void *window = NULL;
static int running = 0;
static int paused = 0;
static int flip = 0;
static int inverted = 0;
static int silent = 0;
static int directX = 0;
static int configDialogs = 0;

static double rotation = 0.0;
static double rotationOffset = 0.0;

static double zoom = -1.0;
static double focus = -1.0;

static Line *lines = NULL;
static size_t lineCount = 0, lineCapacity = 0;
static int64_t penX = 0, penY = 0;

static Point crosshairCenter = { CAMERA_WIDTH / 2.0, CAMERA_HEIGHT / 2.0 };
static Point crosshairs[CROSSHAIR_COUNT];
static float crosshairColor[3] = { 1.0f, 0.0f, 0.0f };

static unsigned char *frame = NULL;

static void add_line(int64_t x1, int64_t y1, int64_t x2, int64_t y2)
{
    if (lineCount == lineCapacity)
    {
        size_t capacity = lineCapacity ? lineCapacity * 2 : 16;
        Line *grown = realloc(lines, capacity * sizeof(Line));
        if (grown == NULL) return;
        lines = grown;
        lineCapacity = capacity;
    }
    lines[lineCount].x1 = x1;
    lines[lineCount].y1 = y1;
    lines[lineCount].x2 = x2;
    lines[lineCount].y2 = y2;
    lineCount++;
}

/* Zoom and focus given to a call win; values of zero or below (unknown) fall back to the held ones. */
static double use_zoom(double given)
{
    if (given > 0) return given;
    if (zoom > 0) return zoom;
    return 1.0;
}

static double degrees_per_pixel(double z)
{
    return FOV_AT_ZOOM_1 / CAMERA_WIDTH / z;
}

/* Where the beam at this range appears, as an upright offset (right, up) from the image centre in degrees. */
static double parallax_degrees(double range)
{
    if (range <= 0) return 0.0;
    return RAD2DEG(atan(CAMERA_BASELINE / range));
}

/* Angle by which the captured image is turned when taken at this azimuth (degrees). */
static double image_angle(double az)
{
    return az + rotationOffset + (inverted ? 180.0 : 0.0);
}

/* Turns offsets (u, v) by this many degrees, counter-clockwise. */
static void turn(double *u, double *v, double degrees)
{
    double a = DEG2RAD(degrees);
    double tu = *u * cos(a) - *v * sin(a);
    *v = *u * sin(a) + *v * cos(a);
    *u = tu;
}

/* Captured pixel (x, y) -> upright offsets (right, up) from the image centre in pixels. */
static void capture_to_upright(double x, double y, double az, double *u, double *v)
{
    *u = x - CAMERA_WIDTH / 2.0;
    *v = CAMERA_HEIGHT / 2.0 - y;
    if (flip) *u = -*u;
    turn(u, v, image_angle(az));
}

/* Upright offsets (right, up) in pixels -> captured pixel (x, y). */
static void upright_to_capture(double u, double v, double az, double *x, double *y)
{
    turn(&u, &v, -image_angle(az));
    if (flip) u = -u;
    *x = CAMERA_WIDTH / 2.0 + u;
    *y = CAMERA_HEIGHT / 2.0 - v;
}

/* Display pixel (x, y) -> upright offsets for an image taken at az: the display is turned by the held rotation. */
static void display_to_upright(double x, double y, double az, double *u, double *v)
{
    *u = x - CAMERA_WIDTH / 2.0;
    *v = CAMERA_HEIGHT / 2.0 - y;
    turn(u, v, az - rotation);
}

static void upright_to_display(double u, double v, double az, double *x, double *y)
{
    turn(&u, &v, rotation - az);
    *x = CAMERA_WIDTH / 2.0 + u;
    *y = CAMERA_HEIGHT / 2.0 - v;
}

EXPORT void PauseVideo(void)
{
    pthread_mutex_lock(&lock);
    if (running) paused = 1;
    pthread_mutex_unlock(&lock);
}

/* Returns 1 once video runs in the window, 0 without a window. */
EXPORT int StartVideo(void *handle, int flipHorizontal, int invertedScanner)
{
    if (handle == NULL) return 0;
    pthread_mutex_lock(&lock);
    window = handle;
    flip = flipHorizontal != 0;
    inverted = invertedScanner != 0;
    running = 1;
    paused = 0;
    pthread_mutex_unlock(&lock);
    return 1;
}

EXPORT void CloseVideo(void)
{
    pthread_mutex_lock(&lock);
    running = 0;
    paused = 0;
    window = NULL;
    free(frame);
    frame = NULL;
    pthread_mutex_unlock(&lock);
}

EXPORT void SetRotation(double degrees)
{
    pthread_mutex_lock(&lock);
    rotation = degrees;
    pthread_mutex_unlock(&lock);
}

EXPORT void SetRotationOffset(double degrees)
{
    pthread_mutex_lock(&lock);
    rotationOffset = degrees;
    pthread_mutex_unlock(&lock);
}

EXPORT void SetVideoMode(int silentVideo, int directXMode)
{
    pthread_mutex_lock(&lock);
    silent = silentVideo != 0;
    directX = directXMode;
    pthread_mutex_unlock(&lock);
}

EXPORT void ClearLines(void)
{
    pthread_mutex_lock(&lock);
    lineCount = 0;
    pthread_mutex_unlock(&lock);
}

EXPORT void AddLine(int64_t x1, int64_t y1, int64_t x2, int64_t y2)
{
    pthread_mutex_lock(&lock);
    add_line(x1, y1, x2, y2);
    pthread_mutex_unlock(&lock);
}

EXPORT void MoveTo(int64_t x, int64_t y)
{
    pthread_mutex_lock(&lock);
    penX = x;
    penY = y;
    pthread_mutex_unlock(&lock);
}

EXPORT void LineTo(int64_t x, int64_t y)
{
    pthread_mutex_lock(&lock);
    add_line(penX, penY, x, y);
    penX = x;
    penY = y;
    pthread_mutex_unlock(&lock);
}

EXPORT void SetCrosshairColor(float r, float g, float b)
{
    pthread_mutex_lock(&lock);
    crosshairColor[0] = r;
    crosshairColor[1] = g;
    crosshairColor[2] = b;
    pthread_mutex_unlock(&lock);
}

/*
 * A blank (black) frame of the camera's size as a packed DIB: a 40-byte BITMAPINFOHEADER
 * followed by 24-bit rows. The rotated frame is the captured one turned in place, so it has the
 * same size. NULL while no video runs; the buffer stays valid until CloseVideo.
 */
EXPORT void *GetVideoFrame(int rotated)
{
    const int32_t rowBytes = (CAMERA_WIDTH * 3 + 3) & ~3;
    const int32_t imageBytes = rowBytes * CAMERA_HEIGHT;
    void *result = NULL;
    (void)rotated;
    pthread_mutex_lock(&lock);
    if (running)
    {
        if (frame == NULL)
        {
            frame = calloc(1, 40 + (size_t)imageBytes);
            if (frame != NULL)
            {
                int32_t header[10] = { 0 };
                header[0] = 40;                       /* biSize */
                header[1] = CAMERA_WIDTH;             /* biWidth */
                header[2] = CAMERA_HEIGHT;            /* biHeight */
                header[3] = 1 | (24 << 16);           /* biPlanes, biBitCount */
                header[5] = imageBytes;               /* biSizeImage */
                memcpy(frame, header, sizeof header);
            }
        }
        result = frame;
    }
    pthread_mutex_unlock(&lock);
    return result;
}

/* No dialog on this machine; the request is counted. */
EXPORT void ShowVideoConfigDlg(void)
{
    pthread_mutex_lock(&lock);
    configDialogs++;
    pthread_mutex_unlock(&lock);
}

EXPORT void SetCameraState(double cameraZoom, double cameraFocus)
{
    pthread_mutex_lock(&lock);
    zoom = cameraZoom;
    focus = cameraFocus;
    pthread_mutex_unlock(&lock);
}

/*
 * Delta az/el (degrees) that bring the feature at pixel (goalPixelX, goalPixelY) onto the
 * crosshair, for an image taken at imageAz/imageEl with this zoom and focus (the focus distance
 * in metres gives the crosshair's place). fromCapture: the pixel is in the captured image;
 * otherwise in the display (turned by the held rotation).
 */
EXPORT int ImagePtsToAzElDelta(double imageAz, double imageEl, double cameraZoom, double cameraFocus,
                               double goalPixelX, double goalPixelY, double *deltaAz, double *deltaEl,
                               int fromCapture)
{
    double u, v, scale, across, up, cosEl;
    pthread_mutex_lock(&lock);
    scale = degrees_per_pixel(use_zoom(cameraZoom));
    if (fromCapture)
        capture_to_upright(goalPixelX, goalPixelY, imageAz, &u, &v);
    else
        display_to_upright(goalPixelX, goalPixelY, imageAz, &u, &v);
    across = u * scale;
    up = v * scale - parallax_degrees(cameraFocus > 0 ? cameraFocus : focus);
    pthread_mutex_unlock(&lock);
    cosEl = cos(DEG2RAD(imageEl));
    if (fabs(cosEl) < 1e-9) return 0;
    *deltaAz = across / cosEl;
    *deltaEl = up;
    return 1;
}

/*
 * Pixel (dX, dY) where an object at az + azDelta, el + elDelta (degrees) and this range appears
 * while the instrument points at az/el with this zoom. fromCapture: in the captured image;
 * otherwise in the display (turned by the held rotation).
 */
EXPORT int AzElDeltaToImagePts(double *dX, double *dY, double az, double el, double azDelta, double elDelta,
                               double cameraZoom, double range, int fromCapture)
{
    double scale, u, v;
    pthread_mutex_lock(&lock);
    scale = degrees_per_pixel(use_zoom(cameraZoom));
    u = azDelta * cos(DEG2RAD(el)) / scale;
    v = (elDelta + parallax_degrees(range)) / scale;
    if (fromCapture)
        upright_to_capture(u, v, az, dX, dY);
    else
        upright_to_display(u, v, az, dX, dY);
    pthread_mutex_unlock(&lock);
    return 1;
}

/*
 * Places the crosshair where the beam at this range appears in the display, with the held
 * zoom and rotation; az/el (degrees) are the pointing the image is taken at.
 */
EXPORT int FindCrosshairCenter(double range, double az, double el)
{
    double scale;
    (void)el;
    pthread_mutex_lock(&lock);
    scale = degrees_per_pixel(use_zoom(0));
    upright_to_display(0.0, parallax_degrees(range) / scale, az, &crosshairCenter.x, &crosshairCenter.y);
    pthread_mutex_unlock(&lock);
    return 1;
}

/* Sets crosshair id (0..6) to the crosshair centre last found. Returns 0 for another id. */
EXPORT int SetCrosshair(int id)
{
    if (id < 0 || id >= CROSSHAIR_COUNT) return 0;
    pthread_mutex_lock(&lock);
    crosshairs[id] = crosshairCenter;
    pthread_mutex_unlock(&lock);
    return 1;
}
