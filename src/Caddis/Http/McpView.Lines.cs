using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Microsoft.FSharp.Collections;

namespace Caddis.Http;

public static partial class McpView
{
    /// One line a diagnostic: where it is, its severity, number and message. The file is named
    /// only when it is not the script itself.
    public static FSharpList<string> diagnosticLines(string scriptPath, IEnumerable<Diagnostic> diagnostics) =>
        ListModule.OfSeq(diagnostics.Select(d =>
        {
            // A diagnostic with no file, or with the script's own path in any letter case, counts
            // as the script's own.
            bool own = string.IsNullOrEmpty(d.fileName) || string.Equals(d.fileName, scriptPath, StringComparison.OrdinalIgnoreCase);
            string file = own ? "" : System.IO.Path.GetFileName(d.fileName) + " ";
            // D4 pads the code, e.g. 39 prints as FS0039.
            return $"{file}line {d.startLineNumber}, column {d.startColumnNumber}: {d.severityText} FS{d.errorCode:D4}: {d.messageText}";
        }));

    /// One line a file: its name, size, type and URL; the inlined ones say so.
    public static FSharpList<string> fileLines(string baseUrl, string id, FSharpList<FileItem> inlined, IEnumerable<FileItem> items) =>
        ListModule.OfSeq(items.Select(f =>
            $"{f.itemName} ({formatSize(f.itemSize)}, {f.itemMime}): {FileItemModule.url(baseUrl, id, f)}"
            + (ListContainsFile(f, inlined) ? ", shown as an image" : "")));

    public static string formatSize(long bytes)
    {
        // 1024-based and culture-invariant, e.g. 1536 gives "1.5 KB" and 5242880 gives "5 MB".
        if (bytes < 1024L) return $"{bytes} B";
        if (bytes < 1024L * 1024L) return (bytes / 1024.0).ToString("0.#", CultureInfo.InvariantCulture) + " KB";
        return (bytes / (1024.0 * 1024.0)).ToString("0.#", CultureInfo.InvariantCulture) + " MB";
    }
}
