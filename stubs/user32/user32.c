/* Stand-in for the two user32.dll calls the plugin and the Decal stand-in make: GetClientRect and SetClientSize. */

typedef struct { int left, top, right, bottom; } RECT;

/* The client size of the game window, set by the Decal stand-in (ClientHost) whenever the host sizes the window. */
static int client_width = 1024;
static int client_height = 768;

void SetClientSize(int width, int height)
{
    client_width = width;
    client_height = height;
}

/* Any window handle is the game window: its client area starts at 0,0. Returns non-zero for success. */
int GetClientRect(void *hwnd, RECT *rect)
{
    (void)hwnd;
    if (rect == 0)
        return 0;
    rect->left = 0;
    rect->top = 0;
    rect->right = client_width;
    rect->bottom = client_height;
    return 1;
}
