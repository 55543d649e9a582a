using System;
using System.Runtime.InteropServices;

namespace Caddis.UI {

// The user32 calls EmbeddedView.SyncDpi makes (Windows only).
public static class Win32
{
    /// <summary>
    /// Mirrors the native RECT: four 32-bit ints, marshalled in the declared order.
    /// </summary>
    [Serializable]
    [StructLayout(LayoutKind.Sequential)]
    public struct Rect
    {
        public int Left;
        public int Top;
        public int Right;
        public int Bottom;
    }

    [DllImport("user32.dll")]
    public static extern uint GetDpiForWindow(nint hwnd);

    [DllImport("user32.dll")]
    [return: MarshalAs(UnmanagedType.Bool)]
    public static extern bool GetWindowRect(nint hwnd, ref Rect rect);

    // Maps 'points' points (a Rect holds two) from one window's coordinates to another's.
    [DllImport("user32.dll")]
    public static extern int MapWindowPoints(nint hwndFrom, nint hwndTo, ref Rect rect, uint points);

    [DllImport("user32.dll")]
    public static extern nint GetParent(nint hwnd);

    /// <summary>
    /// The wide-character export. lParam is passed as a pointer to the Rect, which the call may
    /// write to.
    /// </summary>
    [DllImport("user32.dll", EntryPoint = "SendMessageW")]
    public static extern nint SendMessage(nint hwnd, uint msg, nint wParam, ref Rect lParam);
}

}
