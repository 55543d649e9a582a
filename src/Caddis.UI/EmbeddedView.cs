using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Embedding;
using Avalonia.Styling;

namespace Caddis.UI {

[Serializable]
public class EmbeddedView : IDisposable
{
    internal EmbeddableControlRoot root;
    internal bool disposed;
    /// <summary>
    /// Throws if the root has no platform handle.
    /// </summary>
    public nint Handle => root.TryGetPlatformHandle()!.Handle;

    // A top-level of the platform's embeddable kind holding 'content', laid out and rendering.
    public EmbeddedView(Control content) {
        root = new EmbeddableControlRoot();
        root.Content = content;
        root.Prepare();
        root.StartRendering();
    }

    // Match the embedded window's render scaling to its per-monitor DPI: when
    // they differ, send WM_DPICHANGED with the window's current rectangle in
    // parent coordinates.
    public void SyncDpi() {
        if (!OperatingSystem.IsWindows()) return;
        if (disposed) return;
        var hwnd = root.TryGetPlatformHandle()!.Handle;
        uint dpi = Win32.GetDpiForWindow(hwnd);
        // A dpi of 0 means the query failed. For example, 144 dpi is scaling 1.5, and nothing is
        // sent when the render scaling is within 0.001 of that.
        if (dpi == 0 || Math.Abs(dpi / 96.0 - root.RenderScaling) <= 0.001) return;
        var rect = new Win32.Rect();
        if (!Win32.GetWindowRect(hwnd, ref rect)) return;
        // MapWindowPoints from the desktop turns the screen rectangle, as two points, into the
        // parent's client coordinates.
        Win32.MapWindowPoints(default, Win32.GetParent(hwnd), ref rect, 2);
        // The DPI goes in both 16-bit halves of wParam. For example, 144 becomes 0x00900090.
        Win32.SendMessage(hwnd, 736u /* WM_DPICHANGED */, (nint)((dpi << 16) | dpi), ref rect);
    }
    /// <summary>
    /// Safe to call more than once. Content is detached before the root is disposed.
    /// </summary>
    void IDisposable.Dispose() {
        if (disposed) return;
        disposed = true;
        root.Content = null;
        root.Dispose();
    }
}

}
