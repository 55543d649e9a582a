// A stand-in for Eto.Forms, written for Caddis: not Eto's code. It holds only the members the
// Caddis Rhino plug-in calls, so that the plug-in builds and runs without Rhino. There is no window
// system behind it: a panel holds its content, the clipboard is this process's own.
using System;
using System.Diagnostics;

namespace Eto.Forms
{
    public abstract class Control : IDisposable
    {
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing) { }
    }

    public class Panel : Control
    {
        public Control Content { get; set; }
    }

    public class CreateNativeControlArgs : EventArgs
    {
        public object NativeControl { get; set; }
    }

    /// A control that shows a native window of another UI toolkit. The stand-in has no native
    /// windows, so it never asks for one.
    public class NativeControlHost : Control
    {
        protected virtual void OnCreateNativeControl(CreateNativeControlArgs e) { }
    }

    public class Application
    {
        public static Application Instance { get; } = new Application();

        /// Opens a URL with the program the system has for it.
        public void Open(string url)
        {
            try
            {
                Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("Could not open " + url + ": " + e.Message);
            }
        }
    }

    /// The clipboard of this process.
    public class Clipboard
    {
        public static Clipboard Instance { get; } = new Clipboard();

        public string Text { get; set; }
    }

    public enum DialogResult { None, Ok, Cancel }

    /// A save-file dialog. Without a window system nobody can pick a file, so the dialog answers as
    /// a person who accepts the proposed name would: FileName in the current folder.
    public class SaveFileDialog
    {
        public string Title { get; set; }

        public string FileName { get; set; }

        public DialogResult ShowDialog(Control parent)
        {
            if (string.IsNullOrWhiteSpace(FileName))
                return DialogResult.Cancel;
            FileName = System.IO.Path.GetFullPath(FileName);
            return DialogResult.Ok;
        }
    }
}
