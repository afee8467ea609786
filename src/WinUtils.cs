using System;
using System.Runtime.InteropServices;
using UnityEngine;

/// <summary>
/// The desktop seen through user32: the game window is the one titled with the product name.
/// Desktop pixels have y going down, screen pixels (the game view) y going up.
/// </summary>
public static class WinUtils
{
    [StructLayout(LayoutKind.Sequential)]
    public struct Win32Point
    {
        public int x;
        public int y;
    }

    [StructLayout(LayoutKind.Sequential)]
    struct Win32Rect
    {
        public int left;
        public int top;
        public int right;
        public int bottom;
    }

    [DllImport("user32.dll")]
    public static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

    [DllImport("user32.dll")]
    public static extern IntPtr GetPropA(IntPtr hWnd, string lpString);

    [DllImport("user32.dll")]
    static extern bool GetWindowRect(IntPtr hWnd, out Win32Rect lpRect);

    [DllImport("user32.dll")]
    static extern bool ClientToScreen(IntPtr hWnd, ref Win32Point lpPoint);

    [DllImport("user32.dll")]
    static extern int GetSystemMetrics(int nIndex);

    const int SM_CXSCREEN = 0;
    const int SM_CYSCREEN = 1;

    static IntPtr GameWindow()
    {
        return FindWindow(null, Application.productName);
    }

    public static Vector2Int DesktopSize()
    {
        return new Vector2Int(GetSystemMetrics(SM_CXSCREEN), GetSystemMetrics(SM_CYSCREEN));
    }

    /// <summary>
    /// Top-left corner of the game window's client area on the desktop.
    /// </summary>
    public static Vector2Int GameViewPosition()
    {
        Win32Point p = new Win32Point();
        ClientToScreen(GameWindow(), ref p);
        return new Vector2Int(p.x, p.y);
    }

    /// <summary>
    /// Top-left corner of the game window, frame included.
    /// </summary>
    public static Vector2Int WindowPos()
    {
        Rect r = WindowRect(Application.productName);
        return new Vector2Int((int)r.x, (int)r.y);
    }

    public static Rect WindowRect(string title)
    {
        GetWindowRect(FindWindow(null, title), out Win32Rect r);
        return new Rect(r.left, r.top, r.right - r.left, r.bottom - r.top);
    }

    public static Vector2Int ScreenToDesktop(Vector2 screen)
    {
        Vector2Int view = GameViewPosition();
        return new Vector2Int(view.x + (int)screen.x, view.y + Screen.height - (int)screen.y);
    }

    public static Vector2 DesktopToScreen(Vector2Int desktop)
    {
        Vector2Int view = GameViewPosition();
        return new Vector2(desktop.x - view.x, Screen.height - (desktop.y - view.y));
    }
}
