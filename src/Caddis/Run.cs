/*
 * Holds the whole state of a run and turns it into the JSON that describes it. The constructor
 * fills the fields, and other code in the assembly updates them through the internal fields or the
 * public setters. The outcome's status drives IsFinished and Duration. ToJson reads the outcome
 * once, then emits a fixed list of properties: identity, status, timing, captured streams,
 * diagnostics, exception, command report, undo flag and files.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;

using static Caddis.Json;

namespace Caddis;

//
//       Run - one unit of work.  A run is created by submitting a script, accumulates
//       captured output as the script executes, and ends with a recorded outcome.
//       Cancellation is requested through the run's token, never forced.
//
public partial class Run {

    internal string scriptPath;
    internal bool recordUndo;
    internal string outDir;
    internal ThreadMode mode;
    internal RunKind kind;
    internal string id;
    internal string code;
    internal DateTime startedAt;
    internal Stopwatch watch;
    internal CaptureBuffer stdOut;
    internal CaptureBuffer stdErr;
    internal CaptureBuffer fsiOut;
    internal CaptureBuffer commandLine;
    internal TaskCompletionSource completion;
    internal RunOutcome outcome;
    /// <summary>
    /// Read by Duration only once the status is no longer Running; while the run is running, the
    /// stopwatch is used instead.
    /// </summary>
    internal TimeSpan duration;
    internal FileItem[] files;
    internal CancellationTokenSource cancellation;
    /// <summary>
    /// Is 0 until the first TryStartCancellation, then 1. It is changed only through Interlocked,
    /// so exactly one caller wins.
    /// </summary>
    internal int cancellationStarted;
    internal object uiCallbackLock = new object();
    /// <summary>
    /// Number of Script.OnUi callbacks in progress, guarded by uiCallbackLock.
    /// </summary>
    internal int activeUiCallbacks;
    internal bool timeoutRequested;
    /// <summary>
    /// Guarded by locking the list itself, in both Notes and AddNote.
    /// </summary>
    internal List<string> notes = new List<string>();
    internal bool isStarted;
    /// <summary>
    /// Some when the run recorded an undo. ToJson reports undoable from this alone.
    /// </summary>
    internal FSharpOption<uint> undoSerial;
    internal int undoSteps;
    internal uint docSerial;
    internal FSharpOption<CommandReport> commandReport;
    internal FSharpOption<TimeSpan> inputTimeout;

    public string Id { get { return id; } }
    public RunKind Kind { get { return kind; } }
    public ThreadMode Mode { get { return mode; } }
    public string Code { get { return code; } }
    public string ScriptPath { get { return scriptPath; } }
    public string OutDir { get { return outDir; } }
    public bool RecordUndo { get { return recordUndo; } }

    public DateTime StartedAt { get { return startedAt; } }
    public CaptureBuffer StdOut { get { return stdOut; } }
    public CaptureBuffer StdErr { get { return stdErr; } }
    public CaptureBuffer FsiOut { get { return fsiOut; } }
    public CaptureBuffer CommandLine { get { return commandLine; } }

    public RunOutcome Outcome { get { return outcome; } }
    public RunStatus Status { get { return outcome.StatusValue; } }
    public bool IsFinished {
        get {
            var s = outcome.StatusValue;
            // Any status other than Running counts as finished.
            return !s.Equals(RunStatus.Running);
        }
    }
    public TimeSpan Duration {
        get {
            RunStatus s = outcome.StatusValue;
            // Live stopwatch time while running, the stored duration after. A run 1.5 s in reports
            // 1.5 s, then the stored value once its status changes.
            return s.Equals(RunStatus.Running) ? watch.Elapsed : duration;
        }
    }
    public Task Completion { get { return completion.Task; } }

    public FileItem[] Files { get { return files; } }
    public bool Started { get { return isStarted; } set { isStarted = value; } }
    /// <summary>
    /// Reflects the token source, so it turns true once anyone has requested cancellation, whether
    /// or not TryStartCancellation was called.
    /// </summary>
    public bool CancelRequested { get { return cancellation.IsCancellationRequested; } }
    public bool TimeoutRequested { get { return timeoutRequested; } }
    internal CancellationToken CancellationToken { get { return cancellation.Token; } }
    /// <summary>
    /// Only the first caller gets true: CompareExchange swaps 0 for 1 once, and later calls see 1
    /// and get false.
    /// </summary>
    internal bool TryStartCancellation() { return Interlocked.CompareExchange(ref cancellationStarted, 1, 0) == 0; }
    public void MarkTimeoutRequested() { timeoutRequested = true; }

    // If this run recorded an undo, its serial, and the undo-step count that goes with it.
    public FSharpOption<uint> UndoSerial { get { return undoSerial; } set { undoSerial = value; } }
    public int UndoSteps { get { return undoSteps; } set { undoSteps = value; } }

    // The document's generation after this run, when it changed the document.
    public uint DocSerial { get { return docSerial; } set { docSerial = value; } }

    public FSharpOption<CommandReport> Commands { get { return commandReport; } set { commandReport = value; } }

    public FSharpOption<TimeSpan> InputTimeout { get { return inputTimeout; } set { inputTimeout = value; } }


    public JsonObject ToJson(string baseUrl) {
        static Tuple<string, JsonNode> Field(string name, JsonNode node) => new Tuple<string, JsonNode>(name, node);

        // The outcome reference is read once, so status, message, value, diagnostics and exception
        // come from one outcome even if the field is replaced meanwhile. Duration reads the field
        // separately.
        RunOutcome result = outcome;
        JsonNode value = null;
        // The value object is built only when the outcome has a value pair, with its first item as
        // type and its second as text. Otherwise value is JSON null.
        if (result.ValuePair != null) {
            Tuple<string, string> pair = result.ValuePair.Value;
            value = obj(ListModule.OfArray(new[] {
                Field("type", ofString(pair.Item1)),
                Field("text", ofString(pair.Item2)) }));
        }
        //  Inline the captured text of every stream, and flag when any of it overflowed.
        bool truncated = stdOut.overflowed || stdErr.overflowed || fsiOut.overflowed || commandLine.overflowed;

        // Properties appear in this array's order, since obj adds them in turn. Each stream is
        // viewed from offset 0 with Int32.MaxValue as the limit, and Item1 of the view is its
        // text. durationMs drops the fraction, so 1234.9 ms becomes 1234.
        return obj(ListModule.OfArray(new[] {
            Field("id", ofString(id)),
            Field("kind", ofString(RunKindModule.toString(kind))),
            Field("status", ofString(RunStatusModule.toString(result.StatusValue))),
            Field("started", JsonValue.Create(isStarted)),
            Field("mode", ofString(ThreadModeModule.toString(mode))),
            Field("scriptPath", ofString(scriptPath)),
            Field("startedAt", ofString(startedAt.ToString("o"))),
            Field("durationMs", JsonValue.Create((long)Duration.TotalMilliseconds)),
            Field("message", ofOption<string>(RecordHelpers.StringJsonConverter.Instance, result.MessageText)),
            Field("notes", arr(SeqModule.Map<string, JsonNode>(RecordHelpers.StringJsonConverter.Instance, Notes))),
            Field("value", value),
            Field("stdout", ofString(stdOut.View(0L, Int32.MaxValue).Item1)),
            Field("stderr", ofString(stdErr.View(0L, Int32.MaxValue).Item1)),
            Field("fsiOutput", ofString(fsiOut.View(0L, Int32.MaxValue).Item1)),
            Field("commandLine", ofString(commandLine.View(0L, Int32.MaxValue).Item1)),
            Field("outputTruncated", JsonValue.Create(truncated)),
            Field("diagnostics", arr(SeqModule.Map<Diagnostic, JsonNode>(RecordHelpers.DiagnosticJsonConverter.Instance, result.DiagnosticsValue))),
            Field("exception", ofOption<ExceptionInfo>(RecordHelpers.ExceptionInfoJsonConverter.Instance, result.FailureInfo)),
            Field("commands", ofOption<CommandReport>(RecordHelpers.CommandReportJsonConverter.Instance, commandReport)),
            Field("undoable", JsonValue.Create(undoSerial != null)),
            Field("outDir", ofString(outDir)),
            Field("files", arr(SeqModule.Map<FileItem, JsonNode>(new RecordHelpers.FileJsonMapper(baseUrl, id), files))) }));
    }
}
