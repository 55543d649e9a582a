/*
 * Keeps a scripted run's context in an async-local slot, and turns the run's model values into
 * text and JSON. ScriptState.withContext sets that slot for the length of one callback and then
 * restores the previous value. The other modules are pure helpers. They describe dialogs, name run
 * kinds, render command reports as lines or JSON, and list a run folder's top-level files with
 * guessed MIME types and served URLs.
 */
namespace Caddis;

using System;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Core.CompilerServices;

internal static class ScriptState
{
    [Serializable]
    internal sealed class Context(Run run, FSharpFunc<Func<object?>, object?> invokeOnUi)
    {
        internal Run RunValue = run;
        internal FSharpFunc<Func<object?>, object?> UiInvoker = invokeOnUi;

        /// <summary>
        /// These lowercase accessors return the two fields unchanged.
        /// </summary>
        internal Run run => RunValue;
        internal FSharpFunc<Func<object?>, object?> invokeOnUi => UiInvoker;

        public override string ToString() =>
            ExtraTopLevelOperators.PrintFormatToString(new PrintfFormat<FSharpFunc<Context, string>, Unit, string, string, Context>("%+A")).Invoke(this);
    }

    /// <summary>
    /// Each async flow sees its own value. It reads as None (a null option) until withContext sets
    /// it.
    /// </summary>
    internal static System.Threading.AsyncLocal<FSharpOption<Context>> current { get; } = new();

    /// <summary>
    /// Sets the context only while f runs, and restores the previous one in finally, even if f
    /// throws. Nested calls therefore unwind in order: with A outside and B inside, code in the
    /// inner f sees B, and code after it sees A again.
    /// </summary>
    internal static T withContext<T>(Context context, FSharpFunc<Unit, T> f)
    {
        var previous = current.Value;
        current.Value = FSharpOption<Context>.Some(context);
        try {
            // F# unit is represented as null, so null is the argument for a Unit-taking function.
            return f.Invoke(null!);
        }
        finally {
            current.Value = previous;
        }
    }
}

public static class HostDialogModule
{
    /// <summary>A one-line description of a dialog: its title, id, text and the buttons offered.</summary>
    public static string describe(HostDialog d)
    {
        // Text that is null, empty or only whitespace is left out. Any other text is trimmed and
        // put after ": ".
        var text = String.IsNullOrWhiteSpace(d.TextValue) ? "" : String.Concat(": ", d.TextValue.Trim());
        // Each button is quoted and the buttons are joined with ", ". For title Save, id 3, text "
        // Sure? " and buttons Yes and No, the result is "'Save' (id 3): Sure? Buttons: 'Yes',
        // 'No'.". With no buttons it ends in "Buttons: .".
        var buttons = String.Join(", ", ListModule.Map(FSharpFunc<string, string>.FromConverter(b => "'" + b + "'"), d.ButtonList));
        return $"'{d.TitleValue}' (id {d.IdValue}){text} Buttons: {buttons}.";
    }
}

public static class RunKindModule
{
    /// <summary>
    /// Tag 1 gives "commands" and tag 2 gives "export". Tag 0, and any other tag, gives "fsharp".
    /// </summary>
    public static string toString(RunKind k) => k.Tag switch {
        1 => "commands",
        2 => "export",
        _ => "fsharp",
    };
}

/// <summary>Text and JSON renderings of what the commands of a run did.</summary>
public static partial class CommandReportModule
{
    /// <summary>
    /// An empty F# list has a null tail, so a step with no commands reads "no command ran".
    /// Otherwise the pairs are joined as "command: result, command: result".
    /// </summary>
    public static string stepResult(CommandStep s) =>
        s.commandPairs.TailOrNull == null
            ? "no command ran"
            : String.Join(", ", ListModule.Map(FSharpFunc<Tuple<string, string>, string>.FromConverter(tupledArg => {
                var (command, result) = tupledArg;
                return command + ": " + result;
            }), s.commandPairs));

    /// <summary>One line a step: its macro and what each of its commands ended with; then the macros not run.</summary>
    public static FSharpList<string> stepLines(CommandReport r) =>
        ListModule.OfSeq(r.stepList.Select(s => s.macroText + ": " + stepResult(s)
                + (s.waitedAtValue != null ? $" (waited for input at '{s.waitedAtValue.Value}')" : ""))
            .Concat(r.notRunList.Select(m => m + ": not run")));

    /// <summary>Object ids as a JSON array.</summary>
    public static JsonNode idsJson(string[] ids) => Json.ofStrings(ids);

    /// <summary>The report as JSON: the steps with their commands (in the order the script ran them), the commands not run, and the affected files.</summary>
    public static JsonNode toJson(CommandReport r) {
        // Wraps idsJson as an F# function so that it can be passed to Json.ofOption for the
        // optional selection.
        var idsJsonFunc = FSharpFunc<string[], JsonNode>.FromConverter(idsJson);
        // ListCollector appends in order, so the JSON steps keep the order of stepList.
        var steps = new ListCollector<JsonNode>();
        // The loop stops at the empty list's terminating node, the only node whose tail is null,
        // so it visits every element exactly once.
        for (var e = r.stepList; e.TailOrNull is not null; e = e.TailOrNull) {
            var s = e.HeadOrDefault;
            var commands = new ListCollector<JsonNode>();
            {
                for (var e2 = s.commandPairs; e2.TailOrNull is not null; e2 = e2.TailOrNull) {
                    var (command, result) = e2.HeadOrDefault;
                    commands.Add(Json.obj(ListModule.OfArray(new[] { new Tuple<string, JsonNode>("name", Json.ofString(command)), new Tuple<string, JsonNode>("result", Json.ofString(result)) })));
                }
            }
            // waitedAt is built by Json.ofOption from the optional wait point.
            steps.Add(Json.obj(ListModule.OfArray(new[] { new Tuple<string, JsonNode>("macro", Json.ofString(s.macroText)), new Tuple<string, JsonNode>("commands", Json.arr(commands.Close())), new Tuple<string, JsonNode>("waitedAt", Json.ofOption(FSharpFunc<string, JsonNode>.FromConverter(Json.ofString), s.waitedAtValue)) })));
        }
        // changedByGroup maps each group name to its count. When there are no group counts, the
        // key holds null instead of an empty object. The selected ids are optional and also go
        // through Json.ofOption.
        return Json.obj(ListModule.OfArray(new[] { new Tuple<string, JsonNode>("steps", Json.arr(steps.Close())), new Tuple<string, JsonNode>("notRun", Json.arr(r.notRunList.Select(Json.ofString))), new Tuple<string, JsonNode>("created", idsJson(r.createdIds)), new Tuple<string, JsonNode>("changed", idsJson(r.changedIds)), new Tuple<string, JsonNode>("changedByGroup", r.changedGroupCounts.TailOrNull != null ? Json.obj(ListModule.OfSeq(r.changedGroupCounts.Select(g => {
            var (name, n) = g;
            return new Tuple<string, JsonNode>(name, JsonValue.Create(n));
        }))) : null), new Tuple<string, JsonNode>("deleted", idsJson(r.deletedIds)), new Tuple<string, JsonNode>("selected", Json.ofOption(idsJsonFunc, r.selectedIds)) }));
    }
}

public static partial class FileItemModule
{
    /// <summary>The MIME type guessed from the extension.</summary>
    public static string mimeOf(string path)
    {
        // The extension is lowercased, so ".PNG" and ".png" match. A path with no extension, or
        // one not listed, falls to application/octet-stream.
        switch (Path.GetExtension(path).ToLowerInvariant()) {
            case ".png": return "image/png";
            case ".jpg": case ".jpeg": return "image/jpeg";
            case ".gif": return "image/gif";
            case ".webp": return "image/webp";
            case ".bmp": return "image/bmp";
            case ".tif": case ".tiff": return "image/tiff";
            case ".svg": return "image/svg+xml";
            case ".pdf": return "application/pdf";
            // These or-patterns send source and log files to text/plain.
            case ".txt" or ".log" or ".fsx" or ".fs" or ".py" or ".cs": return "text/plain";
            case ".csv": return "text/csv";
            case ".json": return "application/json";
            case ".html" or ".htm": return "text/html";
            case ".xml": return "application/xml";
            case ".stl": return "model/stl";
            case ".obj": return "model/obj";
            case ".3mf": return "model/3mf";
            case ".step" or ".stp": return "model/step";
            case ".iges" or ".igs": return "model/iges";
            case ".gltf": return "model/gltf+json";
            case ".glb": return "model/gltf-binary";
            case ".dwg": return "image/vnd.dwg";
            case ".dxf": return "image/vnd.dxf";
            case ".zip": return "application/zip";
            default: return "application/octet-stream";
        }
    }

    /// <summary>A file under <c>dir</c>: its name is its path relative to <c>dir</c>, with '/' between folders.</summary>
    public static FileItem ofPath(string dir, string path) =>
        new FileItem(Path.GetRelativePath(dir, path).Replace(Path.DirectorySeparatorChar, '/'), new FileInfo(path).Length, mimeOf(path), path);

    /// <summary>The files in a run folder (top level), sorted by name. A missing folder gives nothing yet.</summary>
    public static FileItem[] listFolder(string dir) =>
        !Directory.Exists(dir) ? []
        : Array.ConvertAll(
            ArrayModule.Sort(Directory.GetFiles(dir, "*", SearchOption.TopDirectoryOnly)),
            p => ofPath(dir, p));

    /// <summary>The URL a file is served at by a host on <c>baseUrl</c> (its base address) for the given id.</summary>
    public static string url(string baseUrl, string id, FileItem f)
    {
        // The name is split on '/' before escaping, so the folder separators stay literal while
        // each segment is percent-encoded. A name of "sub dir/a b.png" becomes
        // "sub%20dir/a%20b.png".
        var rel = String.Join("/", Array.ConvertAll(f.itemName.Split('/'), Uri.EscapeDataString));
        // The id is escaped as a single segment. With base B and id "r 1", the example above gives
        // "B/files/r%201/sub%20dir/a%20b.png".
        return $"{baseUrl}/files/{Uri.EscapeDataString(id)}/{rel}";
    }

    /// <summary>A file entry as JSON: its name, size, MIME type, path and URL.</summary>
    public static JsonNode toJson(string baseUrl, string id, FileItem f) =>
        Json.obj(ListModule.OfArray(new[] { new Tuple<string, JsonNode>("name", Json.ofString(f.itemName)), new Tuple<string, JsonNode>("size", JsonValue.Create(f.itemSize)), new Tuple<string, JsonNode>("mime", Json.ofString(f.itemMime)), new Tuple<string, JsonNode>("path", Json.ofString(f.itemPath)), new Tuple<string, JsonNode>("url", Json.ofString(url(baseUrl, id, f))) }));
}
