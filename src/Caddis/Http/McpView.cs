/*
 * Builds the plain-text and JSON views that the MCP endpoint returns for runs, files, images and
 * command reports. `run` is the main path: it takes each captured output through `CaptureOutput`,
 * which clips it and saves the full text to a log when it was cut, then adds the sections in a
 * fixed order and collects notes about saved and overflowed outputs. `exceptionText` and `clip`
 * shorten exception text, and `objectLines` with `SummarizeIds` cap long id lists and move them to
 * log files. `inlineImages` picks up to four images and turns them into base64 MCP image content,
 * with the selection and projection delegated to the small function classes at the end.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.Json.Nodes;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;

namespace Caddis.Http;

/// Tools and resources of the shared MCP endpoint.
[CompilationMapping(SourceConstructFlags.Module)]
public static partial class McpView
{
    /// Clips `s` to about `maxChars` characters: two fifths from the start, the rest from the end
    /// and a marker for the left-out characters between them.
    [CompilationArgumentCounts(new[] { 1, 1 })]
    public static string clip(int maxChars, string s)
    {
        // Text that already fits is returned unchanged, so the marker only appears when something
        // was actually cut.
        if (s.Length <= maxChars)
            return s;
        // With maxChars 4000 the head aims at 1600 characters; the tail gets whatever the head
        // left of the budget, measured from the head it actually returned.
        var h = maxChars * 2 / 5;
        var a = Clip.head(h, s);
        var b = Clip.tail((maxChars - a.Length), s);
        // The marker is told how many characters fell out between head and tail, computed from the
        // real lengths of both pieces.
        return a + Clip.marker(a, s.Length - a.Length - b.Length) + b;
    }

    /// The errors and warnings of the diagnostics.
    internal static Diagnostic[] relevant(Diagnostic[] diagnostics)
    {
        // Keeps only diagnostics whose severity text is exactly "error" or "warning"; anything
        // else, such as info or hidden, is dropped.
        return ArrayModule.Filter(ErrorOrWarningFilter.Instance, diagnostics);
    }

    /// Shortens a stack trace: the script path turns into its file name, and each block of frames
    /// keeps its first five frames and the frames of the script.
    [CompilationArgumentCounts(new[] { 1, 1 })]
    public static string exceptionText(string scriptPath, ExceptionInfo x)
    {
        // Without a script path the code was fed through standard input, so frames are matched
        // against "stdin.fsx" instead.
        string fileName = string.IsNullOrEmpty(scriptPath) ? "stdin.fsx" : System.IO.Path.GetFileName(scriptPath);
        FSharpFunc<string, bool> userCode = new LineReferenceMatcher(fileName);
        // Line endings are normalised first so the split on '\n' gives the same lines for CRLF and
        // LF traces.
        string[] lines = x.exceptionText.Replace("\r\n", "\n").TrimEnd().Split('\n');
        var kept = new List<string>();
        int i = 0;
        while (i < lines.Length)
        {
            // Consecutive "   at " lines form one block of frames; each block is shortened on its
            // own, so inner and outer exception traces keep their own script frames.
            if (lines[i].StartsWith("   at "))
            {
                int start = i;
                while (i < lines.Length && lines[i].StartsWith("   at "))
                    i = i + 1;

                string[] block = lines[start..i];
                FSharpOption<int> firstUser = ArrayModule.TryFindIndex(userCode, block);
                FSharpOption<int> lastUser = ArrayModule.TryFindIndexBack(userCode, block);
                // Both indices come from the same predicate, so either both are present or neither
                // is.
                if (firstUser is not null && lastUser is not null)
                {
                    int f = firstUser.Value;
                    int l = lastUser.Value;
                    // Example: first script frame at index 9 keeps frames 0 to 4, a line "... 4
                    // more frames" for indices 5 to 8, then frames 9 up to the last script frame.
                    // With the first script frame at 6 or earlier everything up to the last script
                    // frame is kept, since eliding one frame saves nothing.
                    if (f > 6)
                    {
                        kept.AddRange(block[..5]);
                        kept.Add($"   ... {f - 5} more frames");
                        kept.AddRange(block[f..(l + 1)]);
                    }
                    else
                    {
                        kept.AddRange(block[..(l + 1)]);
                    }
                }
                else
                {
                    // A block with no script frame keeps only its first five frames plus a count
                    // of the rest.
                    kept.AddRange(ArrayModule.Truncate(5, block));
                    if (block.Length > 5)
                        kept.Add($"   ... {block.Length - 5} more frames");
                }
            }
            else
            {
                // These separator lines between async frame blocks are dropped; every other
                // non-frame line, such as the message, is kept.
                if (!lines[i].Contains("--- End of stack trace from previous location"))
                    kept.Add(lines[i]);

                i = i + 1;
            }
        }

        string s = string.Join("\n", kept);
        int head = 4000;
        // The full script path is replaced by its file name after the frames were chosen, since
        // the matcher already looks for the file name only.
        if (string.IsNullOrEmpty(scriptPath))
            return clip(head, s);
        return clip(head, s.Replace(scriptPath, fileName));
    }

    /// The files to inline as MCP image content, at most four.
    internal static FSharpList<Tuple<FileItem, JsonNode>> inlineImages(IEnumerable<FileItem> files)
    {
        // Filtering by type and size comes before reading, and reading failures are skipped by
        // Choose; since Seq is lazy, files after the fourth successful read are never read.
        return SeqModule.ToList(SeqModule.Truncate(4,
            SeqModule.Choose(InlineImageReader.Instance, SeqModule.Filter(ImageFileFilter.Instance, files))));
    }

    /// The MCP image content of a single file; fails when the file can't be read or is too large.
    public static JsonNode image(FileItem f)
    {
        // The single file goes through the same filter and reader as run images, so this succeeds
        // only when exactly that file passed both.
        FSharpList<Tuple<FileItem, JsonNode>> list = inlineImages(FSharpList<FileItem>.Cons(f, FSharpList<FileItem>.Empty));
        if (!list.IsEmpty && list.Tail.IsEmpty)
            return list.Head.Item2;

        throw new Exception($"The image '{f.itemPath}' could not be read or is larger than {formatSize(3500000L)}.");
    }

    /// The lines about the objects a command created, changed, deleted and selected.
    [CompilationArgumentCounts(new[] { 1, 1, 1 })]
    internal static FSharpList<string> objectLines(RunRegistry runs, string runId, CommandReport c)
    {
        // When per-group counts exist, the changed line shows counts instead of ids and puts the
        // ids in a log file; otherwise the ids themselves are listed.
        FSharpList<Tuple<string, int>> rows = c.changedGroupCounts;
        FSharpList<string> changed;
        if (rows.IsEmpty)
        {
            changed = SummarizeIds(runs, runId, "changed", c.changedIds);
        }
        else if (c.changedIds.Length > 0)
        {
            string counts = string.Join(", ", ListModule.Map(CountLabelFormatter.Instance, rows));
            string text = SaveIdsLog(runs, runId, "changed", c.changedIds);
            changed = FSharpList<string>.Cons($"changed ({c.changedIds.Length}{text}): {counts}", FSharpList<string>.Empty);
        }
        else
        {
            changed = FSharpList<string>.Empty;
        }

        FSharpList<string> created = SummarizeIds(runs, runId, "created", c.createdIds);
        FSharpList<string> deleted = SummarizeIds(runs, runId, "deleted", c.deletedIds);
        FSharpOption<string[]> selected = c.selectedIds;
        // A missing selection gives no line, while an empty selection says "selected: nothing", so
        // reports can tell "not reported" from "nothing selected".
        FSharpList<string> selectedLines;
        if (selected is null)
            selectedLines = FSharpList<string>.Empty;
        else if (selected.Value != null && selected.Value.Length == 0)
            selectedLines = FSharpList<string>.Cons("selected: nothing", FSharpList<string>.Empty);
        else
            selectedLines = SummarizeIds(runs, runId, "selected", selected.Value);

        // Lines come out in the order created, changed, deleted, selected.
        return Operators.op_Append(created, Operators.op_Append(changed, Operators.op_Append(deleted, selectedLines)));
    }

    /// The view of a run: the outcome, fsi, the output, the diagnostics and the value,
    /// with long parts clipped and the full text saved to a file. `stdoutFrom` is the character
    /// the user asked the output from; with a positive value the view says it starts there.
    [CompilationArgumentCounts(new[] { 1, 1, 1, 1, 1, 1 })]
    public static Tuple<string, FSharpList<JsonNode>>
        run
        (string appName, RunRegistry runs, string baseUrl, FSharpList<string> notes, long stdoutFrom, Run r)
    {
        RunOutcome outcome = r.outcome;
        var text = new StringBuilder();
        // The clipped captures, each with the file that holds its full output.
        var saved = new List<Tuple<string, FileItem>>();
        // Each capture is clipped with its own budget; the calls append to `saved` in the order
        // fsi, stdout, stderr, command line, and that is the order of the saved-log notes below.
        string[] fsiLines = ArrayModule.Filter(ExcludeStoppedDueToError.Instance,
                            CaptureOutput(runs, r, saved, "fsi", r.fsiOut, 0L, 6000).Split('\n'));
        // Lines equal to "Stopped due to error" are removed from the fsi output before it is
        // joined again.
        string fsi = string.Join("\n", fsiLines).Replace("\r\n", "\n").TrimEnd();
        string stdout = CaptureOutput(runs, r, saved, "stdout", r.stdOut, stdoutFrom, 12000);
        string stderr = CaptureOutput(runs, r, saved, "stderr", r.stdErr, 0L, 4000);
        string command = CaptureOutput(runs, r, saved, "commandline", r.commandLine, 0L, 8000);
        FSharpList<Tuple<FileItem, JsonNode>> images = inlineImages(r.files);
        // A finished run gets one summary line with status and duration; an unfinished one gets
        // the advice of `AppendRunStatus` on how to wait or cancel.
        if (r.IsFinished)
        {
            string undoable = r.undoSteps > 1 ? $" ({r.undoSteps} undo steps)" : "";
            // The undo hint appears only when the run has an undo serial, and the step count only
            // when there is more than one step.
            string edited = r.undoSerial is not null ? ", its changes can be undone with caddis_undo" + undoable : "";
            text.Append($"Run {r.id}: {RunStatusModule.toString(r.outcome.StatusValue)} after {(long)r.Duration.TotalMilliseconds} ms{edited}.").Append('\n');
        }
        else
        {
            AppendRunStatus(appName, r, text, null);
        }

        if (outcome.MessageText is not null)
            text.Append(outcome.MessageText.Value).Append('\n');

        foreach (string n in r.Notes)
            text.Append(n).Append('\n');

        foreach (string n in notes)
            text.Append(n).Append('\n');

        // The value section is skipped when the fsi output already shows "val it", which would
        // repeat the value.
        if (outcome.ValuePair is not null && !fsi.Contains("val it"))
            AppendSection(text, "value: " + outcome.ValuePair.Value.Item1, clip(4000, outcome.ValuePair.Value.Item2));

        if (r.commandReport is not null)
        {
            CommandReport report = r.commandReport.Value;
            AppendSection(text, "commands", string.Join("\n", CommandReportModule.stepLines(report)));
            AppendSection(text, "objects", string.Join("\n", objectLines(runs, r.id, report)));
        }

        AppendSection(text, "F# Interactive", fsi);
        // A positive `stdoutFrom` changes the section title so the reader knows the text does not
        // start at the first character.
        AppendSection(text, stdoutFrom > 0L ? $"stdout from character {stdoutFrom}" : "stdout", stdout);
        AppendSection(text, appName + " command line", command);
        AppendSection(text, "stderr", stderr);
        AppendSection(text, "diagnostics", string.Join("\n", diagnosticLines(r.scriptPath, relevant(outcome.DiagnosticsValue))));
        if (outcome.FailureInfo is not null)
            AppendSection(text, "exception", exceptionText(r.scriptPath, outcome.FailureInfo.Value));

        // The inlined images are passed along with all run files to `fileLines`.
        AppendSection(text, "files", string.Join("\n",
            fileLines(baseUrl, r.id, ListModule.Map(FirstItemSelector.Instance, images), r.files)));
        foreach (Tuple<string, FileItem> item in saved)
        {
            string name = item.Item1;
            text.Append($"The {name} output was shortened, all captured {name} output is in {item.Item2.itemPath}").Append('\n');
        }
        // A buffer that overflowed kept only its first `maxChars` characters at capture time,
        // which no saved log can bring back, so this note is separate from the saved-log notes.
        foreach (var (name, buffer) in new[] { ("F# Interactive", r.fsiOut), ("stdout", r.stdOut), ("stderr", r.stdErr), (appName + " command line", r.commandLine) })
            if (buffer.overflowed)
                text.Append($"The {name} output has {buffer.total} characters, only the first {buffer.maxChars} were kept (setting maxOutputChars).").Append('\n');

        // For runs still going, the current stdout total is offered as the offset for the next
        // poll so only new output is fetched.
        if (!r.IsFinished && r.stdOut.total > 0L)
            text.Append($"stdout has {r.stdOut.total} characters so far, pass stdoutOffset {r.stdOut.total} to caddis_get_run to get only newer output.").Append('\n');

        return Tuple.Create(text.ToString().Replace("\r\n", "\n").TrimEnd(),
                            ListModule.Map(SecondItemSelector.Instance, images));
    }

    /// A title followed by the lines of the files.
    [CompilationArgumentCounts(new[] { 1, 1, 1, 1 })]
    public static string files(string baseUrl, string id, string title, IEnumerable<FileItem> items)
    {
        // No files are marked as inlined here.
        return title + "\n" + string.Join("\n", fileLines(baseUrl, id, FSharpList<FileItem>.Empty, items));
    }

    /// <summary>
    /// Walks the list with F# generic equality and stops at the first match.
    /// </summary>
    internal static bool ListContainsFile(FileItem f, FSharpList<FileItem> xs1)
    {
        while (!xs1.IsEmpty)
        {
            if (f.Equals(xs1.Head, LanguagePrimitives.GenericEqualityComparer))
                return true;

            xs1 = xs1.Tail;
        }

        return false;
    }

    /// <summary>
    /// Returns the suffix ", all in &lt;path&gt;" for the saved id log, or an empty string when
    /// saving throws, so the caller's line still reads well without the path.
    /// </summary>
    internal static string SaveIdsLog(RunRegistry runs, string runId, string name, string[] ids)
    {
        try
        {
            FileItem fileItem = runs.SaveLog(runId, name, string.Join("\n", ids));
            return ", all in " + fileItem.itemPath;
        }
        catch (Exception)
        {
            return "";
        }
    }

    /// <summary>
    /// At most 50 ids are written inline. Example: 120 created ids give "created (120, the first
    /// 50, all in &lt;path&gt;): id1, ..., id50"; 50 or fewer ids are listed in full with no log
    /// file.
    /// </summary>
    internal static FSharpList<string> SummarizeIds(RunRegistry runs, string runId, string name, string[] ids)
    {
        const int limit = 50;
        if (ids.Length == 0)
            return FSharpList<string>.Empty;

        string value = string.Join(", ", ids.Take(limit));
        string line = ids.Length <= limit
            ? $"{name} ({ids.Length}): {value}"
            : $"{name} ({ids.Length}, the first {limit}{SaveIdsLog(runs, runId, name, ids)}): {value}";
        return FSharpList<string>.Cons(line, FSharpList<string>.Empty);
    }

    /// <summary>
    /// An empty body writes nothing, not even the title, which is how absent sections disappear
    /// from the run view.
    /// </summary>
    internal static void AppendSection(StringBuilder sb, string title, string body)
    {
        if (body != "")
        {
            sb.Append("--- " + title + " ---").Append('\n');
            sb.Append(body).Append('\n');
        }
    }

    internal static string CaptureOutput
        (RunRegistry runs, Run r, List<Tuple<string, FileItem>> saved, string name, CaptureBuffer buffer, long from,
         int maxChars)
    {
        // `View` returns the text from `from` within `maxChars` and a flag; when the flag is set,
        // the whole buffer from character 0 is saved as a log and recorded in `saved`.
        Tuple<string, bool> view = buffer.View(from, maxChars);
        if (view.Item2)
        {
            try
            {
                // A failed save is ignored, so the run view is still built and simply has no
                // saved-log note for that output.
                saved.Add(new Tuple<string, FileItem>(name, runs.SaveLog(r.id, name, buffer.View(0L, int.MaxValue).Item1)));
            }
            catch (Exception)
            {
            }
        }

        // The returned text is normalised to LF and has trailing whitespace removed, so an
        // all-whitespace capture becomes empty and its section is skipped.
        return view.Item1.Replace("\r\n", "\n").TrimEnd();
    }

    /// <summary>
    /// The checks run in order and the first match wins: not started, host command, host export,
    /// background run, and otherwise a run on the UI thread.
    /// </summary>
    internal static void AppendRunStatus(string appName, Run r, StringBuilder sb, Unit unitVar)
    {
        // Invariant culture keeps the decimal point independent of the host's locale, for example
        // "2.5".
        string seconds = r.Duration.TotalSeconds.ToString("F1", CultureInfo.InvariantCulture);
        sb.Append($"Run {r.id}: still running after {seconds} s.").Append('\n');
        if (!r.isStarted)
        {
            sb.Append($"It has not started yet: {appName} runs it only when it is idle, not while a dialog, a command or an edit mode is active in it. Wait for the result with caddis_get_run (runId '{r.id}').").Append('\n');
            return;
        }

        // Host commands are checked before the thread mode, so their advice about dialogs applies
        // whatever their mode is.
        if (r.kind.Equals(RunKind.HostCommands))
        {
            sb.Append($"A command waits in {appName} for input or in a dialog. Wait for the result with caddis_get_run (runId '{r.id}'). caddis_cancel cancels a command that waits for input, a dialog must be closed in {appName}.").Append('\n');
            return;
        }

        if (r.kind.Equals(RunKind.HostExport))
        {
            sb.Append($"The export is still running in {appName}. Wait for the files with caddis_get_run (runId '{r.id}'), an export can't be cancelled.").Append('\n');
            return;
        }

        if (r.mode.Equals(ThreadMode.Background))
        {
            sb.Append("Wait for the result with caddis_get_run (runId '" + r.id + "'), or stop the run with caddis_cancel.").Append('\n');
            return;
        }

        sb.Append($"Wait for the result with caddis_get_run (runId '{r.id}'). It runs on the UI thread, so it can't be cancelled and {appName} is blocked until it finishes.").Append('\n');
    }

    internal sealed class ErrorOrWarningFilter : FSharpFunc<Diagnostic, bool>
    {
        internal ErrorOrWarningFilter()
        { }

        public override bool Invoke(Diagnostic d)
        {
            if (string.Equals(d.severityText, "error"))
                return true;

            return string.Equals(d.severityText, "warning");
        }

        internal static readonly ErrorOrWarningFilter Instance = new ErrorOrWarningFilter();
    }

    internal sealed class LineReferenceMatcher : FSharpFunc<string, bool>
    {
        public string fileName;

        internal LineReferenceMatcher(string fileName)
        {
            this.fileName = fileName;
        }

        public override bool Invoke(string l)
        {
            // An empty file name would match every line containing ":line ", so it matches nothing
            // instead; the comparison ignores case.
            if (fileName != "")
                return l.Contains(fileName + ":line ", StringComparison.OrdinalIgnoreCase);
            return false;
        }
    }

    internal sealed class ImageFileFilter : FSharpFunc<FileItem, bool>
    {
        internal ImageFileFilter()
        { }

        public override bool Invoke(FileItem f)
        {
            // Only PNG, JPEG, GIF and WebP files up to 3,500,000 bytes are candidates for
            // inlining.
            if (f.itemSize <= 3500000L)
            {
                if (string.Equals(f.itemMime, "image/png") || string.Equals(f.itemMime, "image/jpeg") || string.Equals(f.itemMime, "image/gif"))
                    return true;

                return string.Equals(f.itemMime, "image/webp");
            }

            return false;
        }

        internal static readonly ImageFileFilter Instance = new ImageFileFilter();
    }

    internal sealed class InlineImageReader : FSharpFunc<FileItem, FSharpOption<Tuple<FileItem, JsonNode>>>
    {
        internal InlineImageReader()
        { }

        public override FSharpOption<Tuple<FileItem, JsonNode>> Invoke(FileItem f)
        {
            try
            {
                // Any exception from reading the file turns into None, so an unreadable file is
                // left out instead of failing the whole view.
                string data = Convert.ToBase64String(System.IO.File.ReadAllBytes(f.itemPath));
                FSharpList<Tuple<string, JsonNode>> properties = ListModule.OfArray(new[]
                {
                    new Tuple<string, JsonNode>("type", Json.ofString("image")),
                    new Tuple<string, JsonNode>("data", Json.ofString(data)),
                    new Tuple<string, JsonNode>("mimeType", Json.ofString(f.itemMime)),
                });
                return FSharpOption<Tuple<FileItem, JsonNode>>.Some(
                    new Tuple<FileItem, JsonNode>(f, Json.obj(properties)));
            }
            catch (Exception)
            {
                return FSharpOption<Tuple<FileItem, JsonNode>>.None;
            }
        }

        internal static readonly InlineImageReader Instance = new InlineImageReader();
    }

    internal sealed class CountLabelFormatter : FSharpFunc<Tuple<string, int>, string>
    {
        internal CountLabelFormatter()
        { }

        public override string Invoke(Tuple<string, int> tupledArg)
        {
            string name = tupledArg.Item1;
            int count = tupledArg.Item2;
            // Example: ("walls", 3) becomes "3 walls".
            return $"{count} {name}";
        }

        internal static readonly CountLabelFormatter Instance = new CountLabelFormatter();
    }

    internal sealed class ExcludeStoppedDueToError : FSharpFunc<string, bool>
    {
        internal ExcludeStoppedDueToError()
        { }

        public override bool Invoke(string l)
        {
            // Only lines that equal the text exactly are removed; lines that merely contain it
            // stay.
            return !string.Equals(l, "Stopped due to error");
        }

        internal static readonly ExcludeStoppedDueToError Instance = new ExcludeStoppedDueToError();
    }

    internal sealed class FirstItemSelector : FSharpFunc<Tuple<FileItem, JsonNode>, FileItem>
    {
        internal FirstItemSelector()
        { }

        public override FileItem Invoke(Tuple<FileItem, JsonNode> tupledArg)
        {
            return tupledArg.Item1;
        }

        internal static readonly FirstItemSelector Instance = new FirstItemSelector();
    }

    internal sealed class SecondItemSelector : FSharpFunc<Tuple<FileItem, JsonNode>, JsonNode>
    {
        internal SecondItemSelector()
        { }

        public override JsonNode Invoke(Tuple<FileItem, JsonNode> tupledArg)
        {
            return tupledArg.Item2;
        }

        internal static readonly SecondItemSelector Instance = new SecondItemSelector();
    }
}
