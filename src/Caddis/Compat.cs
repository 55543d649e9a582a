/*
 * Converts both paths to absolute file URIs and lets Uri derive the relative path from one to the
 * other.
 */
using System;
using System.IO;
using Microsoft.FSharp.Core;

namespace Caddis
{
[AutoOpen]
[CompilationMapping(SourceConstructFlags.Module)]
public static class Compat
{
public static string MakeRelativePath(string relativeTo, string path)
{
    char directorySeparatorChar = Path.DirectorySeparatorChar;
    string text = Path.GetFullPath(relativeTo);
    // A trailing separator makes the base count as a directory; without it, its last segment would
    // be dropped from the relative result.
    if (!text.EndsWith(directorySeparatorChar.ToString()))
    {
        text += directorySeparatorChar;
    }
    Uri uri = new Uri(text).MakeRelativeUri(new Uri(Path.GetFullPath(path)));
    return Uri.UnescapeDataString(uri.ToString()).Replace('/', Path.DirectorySeparatorChar);
}
}
}
