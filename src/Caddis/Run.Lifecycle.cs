/*
 * Creates a run in the Running state and guards its shared note list and callback counter with
 * locks. Notes are added and read under the list's own lock. UI callbacks are counted under
 * uiCallbackLock, so none can begin once the run has finished.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.FSharp.Collections;

namespace Caddis;

public partial class Run {

    public Run(string id, RunKind kind, ThreadMode mode, string code, string scriptPath, bool recordUndo, string outDir, int maxOutputChars) {
        this.id = id;
        this.kind = kind;
        this.mode = mode;
        // A null code is stored as empty text.
        this.code = code ?? "";
        this.scriptPath = scriptPath;
        this.recordUndo = recordUndo;
        this.outDir = outDir;
        startedAt = DateTime.Now;
        watch = Stopwatch.StartNew();
        // Each of the four streams gets its own buffer capped at maxOutputChars.
        stdOut = new CaptureBuffer(maxOutputChars);
        stdErr = new CaptureBuffer(maxOutputChars);
        fsiOut = new CaptureBuffer(maxOutputChars);
        commandLine = new CaptureBuffer(maxOutputChars);
        // RunContinuationsAsynchronously keeps code awaiting Completion from running inline on the
        // thread that completes the run.
        completion = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
        outcome = RunOutcomeModule.ofStatus(RunStatus.Running);
        files = Array.Empty<FileItem>();
        cancellation = new CancellationTokenSource();
    }

    // What the host noted about the run, e.g. a command that waited for input.
    public FSharpList<string> Notes { get { lock (notes) { return ListModule.OfSeq(notes); } } }

    public void AddNote(string note) {
        lock (notes) { notes.Add(note); }
    }

    // A call of Caddis.Script.OnUi starts: false once the run has finished.
    internal bool TryBeginUiCallback() {
        // The finished check and the increment share one lock, so a callback is counted only while
        // the run is still running. Each true result must be paired with one EndUiCallback.
        lock (uiCallbackLock) {
            if (IsFinished) return false;
            activeUiCallbacks++;
            return true;
        }
    }

    internal void EndUiCallback() {
        lock (uiCallbackLock) { activeUiCallbacks--; }
    }
}
