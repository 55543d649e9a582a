using System;
using System.Text;

namespace Caddis;

// The captured text of one stream of a run. It keeps the first maxChars characters
// (settings.maxOutputChars) and counts the rest.
public sealed class CaptureBuffer {
    internal StringBuilder text = new StringBuilder();
    internal int maxChars;
    internal long count;
    internal bool isOverflowed;

    public CaptureBuffer(int maxChars) {
        this.maxChars = maxChars;
    }

    // Whether characters were dropped because the buffer was full.
    public bool overflowed { get { lock (text) { return isOverflowed; } } }

    // All characters written so far, the dropped ones included.
    public long total { get { lock (text) { return count; } } }

    public void Append(string s) {
        if (String.IsNullOrEmpty(s)) return;
        lock (text) {
            count += s.Length;
            int room = maxChars - text.Length;
            if (s.Length <= room) {
                text.Append(s);
            } else {
                if (room > 0) text.Append(s, 0, room);
                isOverflowed = true;
            }
        }
    }

    // The text from character `from` on, clipped to about maxChars characters, and whether it was clipped.
    public Tuple<string, bool> View(long from, int maxChars) {
        string s;
        lock (text) {
            int start = (int)Math.Min(Math.Max(from, 0L), text.Length);
            s = text.ToString(start, text.Length - start);
        }
        return s.Length <= maxChars
            ? new Tuple<string, bool>(s, false)
            : new Tuple<string, bool>(Http.McpView.clip(maxChars, s), true);
    }
}
