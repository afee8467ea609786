/*
 * Stand-in for the SI28DLL sprite-window library and for the parts of the Windows desktop (user32)
 * that the game calls. One in-memory desktop: its size (DESKTOP_SIZE=WxH, else 1920x1080), its
 * windows (title, rect, shown, named properties), the cursor, shared bitmaps and sprites. Built as one
 * library that is loaded under both names, so the sprites and the windows share one state.
 */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#define MAX_WINDOWS 32
#define MAX_PROPS 8
#define MAX_SPRITES 512
#define MAX_BITMAPS 16

typedef struct { int x, y; } POINT;
typedef struct { int left, top, right, bottom; } RECT;

typedef struct {
    int used, x, y, w, h;
    char title[128];
    char prop_names[MAX_PROPS][64];
    void *prop_values[MAX_PROPS];
} window;

typedef struct {
    int shown, x, y, w, h, bitmap, windowed, movable, resizable, closable;
    int tex_x, tex_y, tex_w, tex_h;
    float scale_x, scale_y;
    unsigned char *pixels;
} sprite;

static window windows[MAX_WINDOWS];
static sprite sprites[MAX_SPRITES];
static int sprite_count;
static unsigned char *bitmaps[MAX_BITMAPS];
static int bitmap_count;
static POINT cursor;
static int refresh_period, desktop_toggled;
static void *master_window;

static int desktop_metric(int index)
{
    int w = 1920, h = 1080;
    const char *size = getenv("DESKTOP_SIZE");
    if (size)
        sscanf(size, "%dx%d", &w, &h);
    return index == 0 ? w : h;
}

static window *win(void *hwnd)
{
    intptr_t i = (intptr_t)hwnd - 1;
    return i >= 0 && i < MAX_WINDOWS && windows[i].used ? &windows[i] : NULL;
}

static sprite *spr(int id)
{
    return id >= 0 && id < sprite_count ? &sprites[id] : NULL;
}

static int new_sprite(int w, int h)
{
    if (sprite_count == MAX_SPRITES)
        return -1;
    sprite *s = &sprites[sprite_count];
    memset(s, 0, sizeof *s);
    s->shown = 1;
    s->w = s->tex_w = w;
    s->h = s->tex_h = h;
    s->scale_x = s->scale_y = 1;
    s->bitmap = -1;
    return sprite_count++;
}

/* ---- the host's side: the engine stand-in, tests and runs ---- */

void desktop_reset(void)
{
    for (int i = 0; i < sprite_count; i++)
        if (sprites[i].bitmap < 0)
            free(sprites[i].pixels);
    for (int i = 0; i < bitmap_count; i++)
        free(bitmaps[i]);
    memset(windows, 0, sizeof windows);
    sprite_count = bitmap_count = refresh_period = desktop_toggled = 0;
    cursor.x = cursor.y = 0;
    master_window = NULL;
}

void *create_window(const char *title, int x, int y, int w, int h)
{
    for (int i = 0; i < MAX_WINDOWS; i++)
        if (!windows[i].used) {
            memset(&windows[i], 0, sizeof windows[i]);
            windows[i].used = 1;
            snprintf(windows[i].title, sizeof windows[i].title, "%s", title);
            windows[i].x = x;
            windows[i].y = y;
            windows[i].w = w;
            windows[i].h = h;
            return (void *)(intptr_t)(i + 1);
        }
    return NULL;
}

int sprite_shown(int id)
{
    sprite *s = spr(id);
    return s && s->shown;
}

int sprite_win_refresh(void) { return refresh_period; }

/* ---- SI28DLL ---- */

void sprite_win_load(int period) { refresh_period = period; }
void set_master_window(void *hwnd) { master_window = hwnd; }
void toggle_desktop(void) { desktop_toggled = !desktop_toggled; }

int create_shared_bitmap(int w, int h)
{
    if (bitmap_count == MAX_BITMAPS)
        return -1;
    bitmaps[bitmap_count] = calloc((size_t)w * h, 4);
    return bitmap_count++;
}

void *shared_bitmap_ptr(int id) { return id >= 0 && id < bitmap_count ? bitmaps[id] : NULL; }

int create_subsprite(int bitmap, int w, int h, int windowed)
{
    int id = new_sprite(w, h);
    if (id >= 0) {
        sprites[id].bitmap = bitmap;
        sprites[id].pixels = shared_bitmap_ptr(bitmap);
        sprites[id].windowed = windowed;
    }
    return id;
}

/* Copies the pixels, flipped as asked. */
int create_sprite_mem(const unsigned char *data, int w, int h, int flip_x, int flip_y)
{
    int id = new_sprite(w, h);
    if (id < 0)
        return id;
    unsigned char *p = malloc((size_t)w * h * 4);
    for (int y = 0; y < h; y++)
        for (int x = 0; x < w; x++)
            memcpy(p + 4 * (y * w + x), data + 4 * ((flip_y ? h - 1 - y : y) * w + (flip_x ? w - 1 - x : x)), 4);
    sprites[id].pixels = p;
    return id;
}

void set_window_flags(int id, int movable, int resizable, int closable)
{
    sprite *s = spr(id);
    if (s) {
        s->movable = movable;
        s->resizable = resizable;
        s->closable = closable;
    }
}

void scale_sprite(int id, float x, float y)
{
    sprite *s = spr(id);
    if (s) {
        s->scale_x = x;
        s->scale_y = y;
    }
}

void move_sprite(int id, int x, int y)
{
    sprite *s = spr(id);
    if (s) {
        s->x = x;
        s->y = y;
    }
}

void show_sprite(int id) { if (spr(id)) sprites[id].shown = 1; }
void hide_sprite(int id) { if (spr(id)) sprites[id].shown = 0; }
void hide_window(int id) { hide_sprite(id); }

/* Position and scaled size. */
void sprite_rect(int id, int *x, int *y, int *w, int *h)
{
    sprite *s = spr(id);
    if (s) {
        *x = s->x;
        *y = s->y;
        *w = (int)(s->w * s->scale_x);
        *h = (int)(s->h * s->scale_y);
    }
}

void set_tex_rect(int id, int x, int y, int w, int h)
{
    sprite *s = spr(id);
    if (s) {
        s->tex_x = x;
        s->tex_y = y;
        s->tex_w = w;
        s->tex_h = h;
    }
}

/* ---- user32 ---- */

void *FindWindow(const char *class_name, const char *title)
{
    for (int i = 0; i < MAX_WINDOWS; i++)
        if (windows[i].used && title && strcmp(windows[i].title, title) == 0)
            return (void *)(intptr_t)(i + 1);
    return NULL;
}

int SetPropA(void *hwnd, const char *name, void *value)
{
    window *w = win(hwnd);
    if (!w)
        return 0;
    int free_slot = -1;
    for (int i = 0; i < MAX_PROPS; i++) {
        if (w->prop_names[i][0] && strcmp(w->prop_names[i], name) == 0) {
            w->prop_values[i] = value;
            return 1;
        }
        if (!w->prop_names[i][0] && free_slot < 0)
            free_slot = i;
    }
    if (free_slot < 0)
        return 0;
    snprintf(w->prop_names[free_slot], sizeof w->prop_names[free_slot], "%s", name);
    w->prop_values[free_slot] = value;
    return 1;
}

void *GetPropA(void *hwnd, const char *name)
{
    window *w = win(hwnd);
    for (int i = 0; w && i < MAX_PROPS; i++)
        if (strcmp(w->prop_names[i], name) == 0)
            return w->prop_values[i];
    return NULL;
}

int GetWindowRect(void *hwnd, RECT *r)
{
    window *w = win(hwnd);
    if (!w)
        return 0;
    r->left = w->x;
    r->top = w->y;
    r->right = w->x + w->w;
    r->bottom = w->y + w->h;
    return 1;
}

/* The stand-in's windows have no frame: the client area is the whole window. */
int ClientToScreen(void *hwnd, POINT *p)
{
    window *w = win(hwnd);
    if (!w)
        return 0;
    p->x += w->x;
    p->y += w->y;
    return 1;
}

int MoveWindow(void *hwnd, int x, int y, int width, int height, int repaint)
{
    window *w = win(hwnd);
    if (!w)
        return 0;
    w->x = x;
    w->y = y;
    w->w = width;
    w->h = height;
    return 1;
}

int GetCursorPos(POINT *p)
{
    *p = cursor;
    return 1;
}

int SetCursorPos(int x, int y)
{
    cursor.x = x;
    cursor.y = y;
    return 1;
}

int GetSystemMetrics(int index) { return index == 0 || index == 1 ? desktop_metric(index) : 0; }

/* ---- the chip puzzle's window; the puzzle inside it is not rebuilt ---- */

void run_chip_puzzle(void)
{
    void *hwnd = FindWindow(NULL, "Loupe magique");
    if (!hwnd)
        hwnd = create_window("Loupe magique", desktop_metric(0) / 4, desktop_metric(1) / 4, 640, 480);
    SetPropA(hwnd, "PuzzleSolved", (void *)0);
}

void stop_chip_puzzle(void)
{
    window *w = win(FindWindow(NULL, "Loupe magique"));
    if (w)
        w->used = 0;
}
