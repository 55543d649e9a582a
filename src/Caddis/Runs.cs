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
    internal TimeSpan duration;
    internal FileItem[] files;
    internal CancellationTokenSource cancellation;
    internal int cancellationStarted;
    internal object uiCallbackLock = new object();
    internal int activeUiCallbacks;
    internal bool timeoutRequested;
    internal List<string> notes = new List<string>();
    internal bool isStarted;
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
    public RunStatus Status { get { return outcome.RunState; } }
    public bool IsFinished {
        get {
            var s = outcome.RunState;
            return !s.Equals(RunStatus.Running);
        }
    }
    public TimeSpan Duration {
        get {
            RunStatus s = outcome.RunState;
            return s.Equals(RunStatus.Running) ? watch.Elapsed : duration;
        }
    }
    public Task Completion { get { return completion.Task; } }

    public FileItem[] Files { get { return files; } }
    public bool Started { get { return isStarted; } set { isStarted = value; } }
    public bool CancelRequested { get { return cancellation.IsCancellationRequested; } }
    public bool TimeoutRequested { get { return timeoutRequested; } }
    internal CancellationToken CancellationToken { get { return cancellation.Token; } }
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

        RunOutcome result = outcome;
        JsonNode value = null;
        if (result.ValuePair != null) {
            Tuple<string, string> pair = result.ValuePair.Value;
            value = obj(ListModule.OfArray(new[] {
                Field("type", ofString(pair.Item1)),
                Field("text", ofString(pair.Item2)) }));
        }
        //  Inline the captured text of every stream, and flag when any of it overflowed.
        bool truncated = stdOut.overflowed || stdErr.overflowed || fsiOut.overflowed || commandLine.overflowed;

        return obj(ListModule.OfArray(new[] {
            Field("id", ofString(id)),
            Field("kind", ofString(kind.Tag == 0 ? "fsharp" :
                                   kind.Tag == 1 ? "commands" : "export")),
            Field("status", ofString(RunStatusModule.toString(result.RunState))),
            Field("started", JsonValue.Create(isStarted)),
            Field("mode", ofString(mode.Tag == 1 ? "background" : "ui")),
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
            Field("diagnostics", arr(SeqModule.Map<Diagnostic, JsonNode>(RecordHelpers.DiagnosticJsonConverter.Instance, result.DiagnosticList))),
            Field("exception", ofOption<ExceptionInfo>(RecordHelpers.ExceptionInfoJsonConverter.Instance, result.FailureInfo)),
            Field("commands", ofOption<CommandReport>(RecordHelpers.CommandReportJsonConverter.Instance, commandReport)),
            Field("undoable", JsonValue.Create(undoSerial != null)),
            Field("outDir", ofString(outDir)),
            Field("files", arr(SeqModule.Map<FileItem, JsonNode>(new RecordHelpers.FileJsonMapper(baseUrl, id), files))) }));
    }
}

// The registry of runs, so a finished run can be read back.
//
// Runs are kept up to maxKept; once there are more, the oldest are dropped first.
public class RunRegistry {
    internal string rootDir;

    // The runs of this process live under the temp folder's Caddis/{process id}.
    public RunRegistry() {
        DeleteStaleFolders();
        rootDir = Path.Combine(Path.GetTempPath(), "Caddis", Environment.ProcessId.ToString());
        Directory.CreateDirectory(rootDir);
        runs = new ConcurrentDictionary<string, Run>();
        order = new ConcurrentQueue<Run>();
        maxKept = 100;
    }

    // Remove stale Caddis scratch directories.
    public static void DeleteStaleFolders() {
        string root = Path.Combine(Path.GetTempPath(), "Caddis");
        
        if (Directory.Exists(root)) {
            foreach (
                string dir in Directory.GetDirectories(root)) {
                    
                    int pid = 0;
                    if (Int32.TryParse(Path.GetFileName(dir), out pid)) {
                        
                        if (pid != Environment.ProcessId && !Proc.isRunning(pid)) {
                            try { 
                                Directory.Delete(dir, true);                     
                            }
                            catch (Exception) { 
                            }
                        }
                    }
                }
        }
    }

    internal ConcurrentDictionary<string, Run> runs;
    internal ConcurrentQueue<Run> order;
    internal int maxKept;
    internal int counter;


    // Write captured console output to a file under the registry's log directory, and
    // describe it as a FileItem for the reply.
    public FileItem SaveLog(string runId, string stream, string text) {
        string dir = Path.Combine(rootDir, "logs");
        DirectoryInfo d = Directory.CreateDirectory(dir);
   
        string path = Path.Combine(dir, runId + "-" + stream + ".txt");
        File.WriteAllText(path, text);
        return FileItemModule.ofPath(dir,  path);
    }

    // Register a run, dropping the oldest runs while more than maxKept are held.
    public void Add(Run run) {
        runs[run.id] = run;
        order.Enqueue(run);
        while (order.Count > maxKept) {
            Run dropped = null;
            if (order.TryDequeue(out dropped)) {
                Run ignored = null;
                runs.TryRemove(dropped.id, out ignored);
            }
        }
    }

    public FSharpOption<Run> TryGet(string id) {
        Run r;
        return runs.TryGetValue(id, out r)
            ? FSharpOption<Run>.Some(r)
            : null;
    }

    // Resolve a file under the registry's root directory for HTTP serving.  The id is a
    // plain path component - no separators, no "." - and the resolved file must lie inside
    // that run's directory, so this cannot be steered outside it.  Returns None if there
    // is no such file.
    public FSharpOption<string> TryGetFile(string id, string name) {
        if (String.IsNullOrWhiteSpace(id) || String.IsNullOrWhiteSpace(name) || id.IndexOfAny(new char[] { '/', '\\', '.' }) >= 0) {
            return null;
        }
        string dir = Path.GetFullPath(Path.Combine(rootDir, id)) + Path.DirectorySeparatorChar;
        string candidate = Path.GetFullPath(Path.Combine(dir, name));
        return candidate.StartsWith(dir, StringComparison.OrdinalIgnoreCase) && File.Exists(candidate)
            ? FSharpOption<string>.Some(candidate)
            : null;
    }
}
