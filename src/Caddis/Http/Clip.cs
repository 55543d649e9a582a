using System;
using Microsoft.FSharp.Core;

namespace Caddis.Http;

/// Cutting long texts to a head and a tail, at line breaks where there is one near.
[CompilationMapping(SourceConstructFlags.Module)]
public static class Clip
{
    /// At most `n` characters from the start of `s`.
    public static string head(int n, string s)
    {
        if (s.Length <= n) return s;
        // E.g. n=10, s="abcdef\nghijklmnop": the last '\n' before 10 is at 6, and 6 >= 5, so the
        // result is "abcdef\n".
        int cut = Math.Max(n, 0);
        int nl = cut == 0 ? -1 : s.LastIndexOf('\n', cut - 1);
        if (nl >= cut / 2) cut = nl + 1;
        else if (cut > 0 && char.IsHighSurrogate(s[cut - 1])) cut--;
        return s.Substring(0, cut);
    }

    /// At most `n` characters from the end of `s`.
    public static string tail(int n, string s)
    {
        if (s.Length <= n) return s;
        int start = s.Length - Math.Max(n, 0);
        int nl = s.IndexOf('\n', start);
        // E.g. n=10, s="abcdefgh\nijklmn": start 5, '\n' at 8 < 10, result "ijklmn".
        if (nl >= 0 && nl < start + n / 2) start = nl + 1;
        else if (start < s.Length && char.IsLowSurrogate(s[start])) start++;
        return s.Substring(start);
    }

    /// The line that stands for the `count` characters left out after `head`.
    public static string marker(string head, long count) =>
        (head.Length == 0 || head.EndsWith("\n") ? "" : "\n") + $"[... {count} characters left out ...]\n";
}
