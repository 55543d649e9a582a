/*
 * Holds one F# Interactive session shared by all runs and at most one current run at a time.
 * newRun registers a run and makes it current under sync, failIfBusy refusing new work while one
 * is current, and finishRun clears it and completes the run. F# code is evaluated through
 * ensureSession's lazily created session, on the host's UI thread or on a long-running task that a
 * timeout or cancellation can stop; host commands and exports run on the UI thread through
 * startWork. Console output and the session's own output are redirected through RunWriter into the
 * current run's capture buffers. Reset and SetMode replace the session.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using FSharp.Compiler.Diagnostics;
using FSharp.Compiler.Interactive;
using Microsoft.FSharp.Core;

namespace Caddis
{
    /// <summary>
    /// The F# Interactive host: one persistent F# Interactive session, the runs it evaluates, on
    /// the host's UI thread or on a thread of their own, and the runs of the host's commands and exports.
    /// </summary>
    public class FsiHost
    {
        internal ICaddisHost host;
        internal RunRegistry runs;
        internal FSharpFunc<Unit, CaddisSettings> settings;
        /// <summary>
        /// The thread mode that newRun gives each new run; a change affects only runs created
        /// afterwards.
        /// </summary>
        internal ThreadMode mode;
        internal object sync = new object();
        /// <summary>
        /// Lifecycle of the session; the State property reports Evaluating in its place while an F#
        /// code run is current.
        /// </summary>
        internal FsiState state = FsiState.NotLoaded;
        /// <summary>
        /// The task that creates the session, shared so that concurrent callers wait for one
        /// creation; null until first needed and again after Reset.
        /// </summary>
        internal Task<Shell.FsiEvaluationSession> session;
        /// <summary>
        /// The run in progress, null when idle; RunWriter, Cancel and failIfBusy read it without
        /// taking sync.
        /// </summary>
        internal FSharpOption<Run> current;
        /// <summary>
        /// Both session writers capture into the current run's F# Interactive buffer; with no run
        /// current they write to TextWriter.Null, so session output between runs is discarded.
        /// </summary>
        internal TextWriter fsiOut;
        internal TextWriter fsiErr;

        public FsiHost(ICaddisHost host, RunRegistry runs, ThreadMode mode, FSharpFunc<Unit, CaddisSettings> settings)
        {
            this.host = host;
            this.runs = runs;
            this.mode = mode;
            this.settings = settings;
            fsiOut = new RunWriter(this, OutputKind.FsiOutput, TextWriter.Null, new ScriptHostHelpers.EchoOutputForwarder { @this = this });
            fsiErr = new RunWriter(this, OutputKind.FsiOutput, TextWriter.Null, new ScriptHostHelpers.EchoOutputForwarder { @this = this });
            // Replaces the process-wide console; text written while no run is current still
            // reaches the previous console.
            Console.SetOut(new RunWriter(this, OutputKind.Stdout, Console.Out, new ScriptHostHelpers.EchoOutputForwarder { @this = this }));
            Console.SetError(new RunWriter(this, OutputKind.Stderr, Console.Error, new ScriptHostHelpers.EchoOutputForwarder { @this = this }));
        }

        public FsiState State
        {
            get
            {
                lock (sync)
                {
                    return current != null && current.Value.kind.IsFSharpCode ? FsiState.Evaluating : state;
                }
            }
        }

        public ThreadMode Mode => mode;

        public FSharpOption<Run> Current => current;

        /// <summary>Starts evaluating F# code in the session and returns its run.</summary>
        public async Task<Run> Evaluate(EvalRequest req)
        {
            // If creating the session failed, this await throws and no run is created.
            Shell.FsiEvaluationSession s = await ensureSession();
            Run run = newRun(RunKind.FSharpCode, req.code, req.scriptPath, req.recordUndo);
            if (settings.Invoke(null).cancelWaitingCommands)
                run.inputTimeout = FSharpOption<TimeSpan>.Some(TimeSpan.FromMilliseconds(CaddisService.DefaultInputTimeoutMs));
            var work = new ScriptHostHelpers.EvaluateOnThreadClosure { @this = this, Session = s, run = run };
            Task<Unit> done;
            // The run's mode was copied from mode in newRun.
            if (run.mode.IsUiThread)
            {
                done = host.InvokeOnUi(work);
            }
            else
            {
                // LongRunning gives the code a dedicated thread, since it may block for a long
                // time.
                done = Task.Factory.StartNew(() => work.Invoke(null), CancellationToken.None, TaskCreationOptions.LongRunning, TaskScheduler.Default);
                // A timeout is scheduled only for code off the UI thread, the only kind CancelRun
                // can stop.
                if (req.timeout != null)
                    Task.Delay(req.timeout.Value).ContinueWith(new ScriptHostHelpers.TimeoutHandler { @this = this, run = run }.Invoke);
            }
            done.ContinueWith(new ScriptHostHelpers.StripAndFailHandler { @this = this, run = run }.Invoke);
            // Returned at once, before the code finishes; the caller follows its progress through
            // the run.
            return run;
        }

        /// <summary>Type-checks code against the session, without running it.</summary>
        public async Task<Diagnostic[]> Check(string code, string scriptPath)
        {
            Shell.FsiEvaluationSession s = await ensureSession();
            // Checked after the session is ready, so a run that became current meanwhile still
            // makes the check throw BusyException.
            failIfBusy();
            var check = new ScriptHostHelpers.ParseAndCheckDiagnosticsFunc { @this = this, code = code, scriptPath = scriptPath, Session = s };
            return await Task.Run(() => check.Invoke(null));
        }

        /// <summary>Starts the host's commands as a run.</summary>
        public Run StartCommands(CommandRequest req)
        {
            // The macros, one per line, are recorded as the run's code, and an undo step is always
            // recorded.
            Run run = newRun(RunKind.HostCommands, string.Join("\n", req.macros), null, true);
            run.inputTimeout = req.inputTimeout;
            startWork(run, new ScriptHostHelpers.RunCommandsClosure { @this = this, req = req });
            return run;
        }

        /// <summary>Starts an export of the host as a run; the file is saved to the run's folder.</summary>
        public Run StartExport(string extension, string baseName, ExportSelection selection)
        {
            // The run's code is the file name, e.g. "report.pdf" for base name "report" and
            // extension "pdf".
            Run run = newRun(RunKind.HostExport, baseName + "." + extension, null, false);
            startWork(run, new ScriptHostHelpers.ExportRunClosure { @this = this, selection = selection, Extension = extension, baseName = baseName });
            return run;
        }

        /// <summary>Cancels the current run, or only the run <paramref name="runId"/> if it is the current one.</summary>
        public FSharpResult<string, string> Cancel(FSharpOption<string> runId)
        {
            // Read once so both checks and the cancellation see the same run.
            FSharpOption<Run> c = current;
            if (c == null)
                return FSharpResult<string, string>.NewError("No run is in progress.");
            if (runId != null && c.Value.id != runId.Value)
                return FSharpResult<string, string>.NewError($"Run '{runId.Value}' is not in progress, the current run is '{c.Value.id}'.");
            return CancelRun(c.Value);
        }

        /// <summary>
        /// Requests the cancellation of a run. Code on a thread of its own is stopped; on the UI thread
        /// only a command that waits for input is, and an export not at all.
        /// </summary>
        public FSharpResult<string, string> CancelRun(Run run)
        {
            if (run.IsFinished)
                return FSharpResult<string, string>.NewError($"Run '{run.id}' has already finished.");
            if (run.kind.IsHostExport)
                return FSharpResult<string, string>.NewError($"Run '{run.id}' is an export, it can't be cancelled.");
            // Off the caller's thread: stopping code waits until it can be stopped, e.g. after a Sleep or a native call.
            if (run.TryStartCancellation())
                Task.Run(() => new ScriptHostHelpers.CancelSourceFunc(run.cancellation).Invoke(null));
            // Cancellation was still requested above, because it reaches a command the UI-thread
            // code waits in for input, but the code itself keeps running, so this reports an
            // error.
            if (run.kind.IsFSharpCode && run.mode.IsUiThread)
                return FSharpResult<string, string>.NewError($"Run '{run.id}' runs on the UI thread, so it can't be cancelled, only a command it waits in for input is.");
            return FSharpResult<string, string>.NewOk($"Cancelled run '{run.id}'.");
        }

        /// <summary>Starts a new F# Interactive session; a run on a thread of its own is cancelled first.</summary>
        public async Task Reset()
        {
            FSharpOption<Run> c = current;
            // Only background F# code can be stopped; the wait is at most 5 seconds, and a run
            // still current then makes failIfBusy below throw.
            if (c != null && c.Value.kind.IsFSharpCode && c.Value.mode.IsBackground)
            {
                CancelRun(c.Value);
                await Task.WhenAny(c.Value.Completion, Task.Delay(5000));
            }
            Task<Shell.FsiEvaluationSession> old;
            lock (sync)
            {
                failIfBusy();
                old = session;
                // Clearing the field under the lock makes the next ensureSession create a new
                // session; disposing happens outside the lock, and any error, including that of a
                // failed creation, is ignored.
                session = null;
            }
            if (old != null)
            {
                try
                {
                    ((IDisposable)await old).Dispose();
                }
                catch (Exception)
                {
                }
            }
            // The new session is created at once, so Reset completes when it is ready and fails if
            // its creation fails.
            await ensureSession();
        }

        /// <summary>Sets the thread that code runs on, in a new session.</summary>
        public Task SetMode(ThreadMode m)
        {
            lock (sync)
            {
                // Throws before the mode changes, so mode changes only while no run is current.
                failIfBusy();
                mode = m;
            }
            return Reset();
        }

        internal void failIfBusy()
        {
            // Takes no lock itself; newRun, Reset and SetMode call it while holding sync, so its
            // check and their change are atomic.
            FSharpOption<Run> c = current;
            if (c != null)
                throw new BusyException(c.Value.id);
        }

        internal Task<Shell.FsiEvaluationSession> ensureSession()
        {
            lock (sync)
            {
                if (session == null)
                {
                    // The task sets Ready or Failed with the message; a failed task stays in
                    // session, so later calls get the same exception until Reset clears it.
                    state = FsiState.Initializing;
                    session = Task.Run(() =>
                    {
                        try
                        {
                            Shell.FsiEvaluationSession s = createSession();
                            lock (sync) { state = FsiState.Ready; }
                            return s;
                        }
                        catch (Exception e)
                        {
                            lock (sync) { state = FsiState.NewFailed(e.Message); }
                            throw;
                        }
                    });
                }
                return session;
            }
        }

        internal Shell.FsiEvaluationSession createSession()
        {
            // The first argument stands for the program name; this assembly is referenced so
            // scripts can use its types.
            var args = new List<string> { "fsi.exe", "--noninteractive", "--nologo", "--gui-", "-r:" + typeof(FsiHost).Assembly.Location };
            foreach (string r in host.References)
                args.Add("-r:" + r);
            foreach (string folder in host.LibFolders)
                args.Add("--lib:" + folder);
            // Extra arguments from the settings come last.
            args.AddRange(settings.Invoke(null).extraFsiArgs);
            // An empty input reader leaves the session without console input, and false makes its
            // generated assemblies non-collectible.
            return Shell.FsiEvaluationSession.Create(Shell.FsiEvaluationSession.GetDefaultConfiguration(), args.ToArray(),
                new StringReader(""), fsiOut, fsiErr, FSharpOption<bool>.Some(false), null);
        }

        internal Run newRun(RunKind kind, string code, string scriptPath, bool recordUndo)
        {
            lock (sync)
            {
                // The busy check and setting current happen under one lock, so two callers can't
                // both create a current run.
                failIfBusy();
                // Another server of this process may have used an id already.
                string id, outDir;
                do
                {
                    // Ids come from a counter shared through the registry; if folder r5 already
                    // exists, r6 is tried, and so on.
                    id = "r" + Interlocked.Increment(ref runs.counter);
                    outDir = Path.Combine(runs.rootDir, id);
                } while (Directory.Exists(outDir));
                Directory.CreateDirectory(outDir);
                // maxOutputChars is read now, so each run keeps the limit in force when it was
                // created.
                var run = new Run(id, kind, mode, code, scriptPath, recordUndo, outDir, settings.Invoke(null).maxOutputChars);
                runs.Add(run);
                current = FSharpOption<Run>.Some(run);
                return run;
            }
        }

        internal void startWork(Run run, FSharpFunc<Run, RunOutcome> work)
        {
            // Commands and exports both run on the UI thread, with a handler attached for when
            // that work fails.
            host.InvokeOnUi(new ScriptHostHelpers.RunWorkItem(this, work, run))
                .ContinueWith(new ScriptHostHelpers.RunFailureHandler(this, run).Invoke);
        }

        /// <summary>Evaluates a run on the calling thread, between the host's BeforeRun and AfterRun.</summary>
        internal void evaluateOnThisThread(Shell.FsiEvaluationSession session, Run run)
        {
            // Set before the host's check, so a rejected run still counts as started.
            run.isStarted = true;
            FSharpOption<string> reason;
            try
            {
                reason = host.CannotRunReason();
            }
            catch (Exception e)
            {
                // An exception from the check is treated as a reason not to run.
                reason = FSharpOption<string>.Some(e.Message);
            }
            RunOutcome outcome;
            if (reason != null)
            {
                outcome = RunOutcomeModule.withMessage(RunStatus.Rejected, reason.Value);
            }
            else
            {
                host.BeforeRun(run);
                try
                {
                    var ctx = new ScriptState.Context(run, new ScriptHostHelpers.RunUiInvoker(this, run));
                    // The context makes the run available to the code for the duration of the
                    // evaluation.
                    outcome = ScriptState.withContext(ctx, new ScriptHostHelpers.EvaluationFunc { @this = this, Session = session, run = run });
                }
                catch (Exception e)
                {
                    RunOutcome failed = RunOutcomeModule.ofStatus(RunStatus.RuntimeError);
                    // Keeps the status and diagnostics of a plain RuntimeError outcome and adds
                    // the exception, unwrapped by stripInvocation.
                    outcome = new RunOutcome(failed.StatusValue, null, failed.DiagnosticsValue, FSharpOption<ExceptionInfo>.Some(ExceptionInfoModule.ofExn(run.scriptPath, stripInvocation(e))), null);
                }
                // AfterRun gets the final status; its error becomes a note on the run and does not
                // change the outcome.
                FSharpResult<Unit, string> after = host.AfterRun(run, outcome.StatusValue);
                if (after.IsError)
                    run.AddNote(after.ErrorValue);
            }
            // Rejected runs are finished the same way as evaluated ones.
            finishRun(run, outcome);
        }

        /// <summary>
        /// Runs <paramref name="f"/> for Caddis.Script.OnUi: on the UI thread, and for a run on a
        /// thread of its own only until the run is cancelled.
        /// </summary>
        internal object invokeForRun(Run run, Func<object> f)
        {
            if (run.mode.IsUiThread)
                return f();
            // Continuations run asynchronously, so completing this source never runs waiting code
            // inline on the UI thread or in the cancellation callback.
            var completion = new TaskCompletionSource<object>(TaskCreationOptions.RunContinuationsAsynchronously);
            var phase = new FSharpRef<int>(0);
            CancellationToken token = run.CancellationToken;
            // The registration is disposed once the wait ends, so cancelling later no longer
            // touches this completion.
            using (token.Register(new ScriptHostHelpers.CancelOnceCallback(token, completion, phase).Invoke))
            {
                host.InvokeOnUi(new ScriptHostHelpers.UiCallbackRunner { @this = this, run = run, Body = f, token = token, completion = completion, phase = phase })
                    .ContinueWith(new ScriptHostHelpers.TaskCompletionBridge(completion).Invoke);
                // Blocks the run's own thread until the UI call completes or the cancellation
                // callback completes the source.
                return completion.Task.GetAwaiter().GetResult();
            }
        }

        internal void finishRun(Run run, RunOutcome outcome)
        {
            lock (run.uiCallbackLock)
            {
                // A second call for a finished run returns without change, so the first outcome is
                // kept.
                if (run.IsFinished)
                    return;
                // The files are listed at finish, so only files present in the run's folder then
                // are reported.
                run.files = FileItemModule.listFolder(run.outDir);
                run.duration = run.watch.Elapsed;
                run.watch.Stop();
                run.outcome = outcome;
            }
            lock (sync)
            {
                // Cleared only if the run is still current, leaving a newer current run alone.
                if (current != null && current.Value == run)
                    current = null;
            }
            // Completed last, after current is cleared, so a waiter such as Reset finds the host
            // idle.
            run.completion.TrySetResult();
        }

        internal Exception stripInvocation(Exception e)
        {
            // Unwraps chains of single-exception aggregates, e.g. Aggregate(Aggregate(X)) gives X;
            // an aggregate of two stays as it is.
            while (e is AggregateException a && a.InnerExceptions.Count == 1)
                e = a.InnerException;
            return ExceptionInfoModule.strip(e);
        }

        internal void echo(OutputKind kind, string text)
        {
            // The setting is read on every write; an exception from the host's echo is ignored, so
            // capturing goes on.
            if (settings.Invoke(null).echoOutput)
            {
                try
                {
                    host.Echo(kind, text);
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>Adds the folder of a script to the session's include folders, for its #load and #r.</summary>
        internal void includeScriptFolder(Shell.FsiEvaluationSession session, string scriptPath)
        {
            string folder = Path.GetDirectoryName(scriptPath);
            session.EvalInteractionNonThrowing("#I @\"" + folder.Replace("\"", "\"\"") + "\"", "stdin.fsx", null);
        }

        /// <summary>Runs a check with the script's folder as the current folder, so relative paths in it resolve.</summary>
        internal T withCheckFolder<T>(Shell.FsiEvaluationSession session, string scriptPath, FSharpFunc<Unit, T> f)
        {
            string folder = string.IsNullOrEmpty(scriptPath) ? null : Path.GetDirectoryName(scriptPath);
            // With no script path or a missing folder, f runs in the current folder unchanged.
            if (folder == null || !Directory.Exists(folder))
                return f.Invoke(null);
            string previous = Environment.CurrentDirectory;
            // The current folder is process-wide; the finally restores it even if f throws.
            Environment.CurrentDirectory = folder;
            try
            {
                return f.Invoke(null);
            }
            finally
            {
                Environment.CurrentDirectory = previous;
            }
        }

        /// <summary>The distinct diagnostics of F# Interactive; those of the code itself have no file name.</summary>
        internal static Diagnostic[] diagnostics(FSharpDiagnostic[] fcs)
        {
            var marshaled = new Diagnostic[fcs.Length];
            for (int i = 0; i < marshaled.Length; i++)
            {
                Diagnostic d = DiagnosticModule.ofFcs(fcs[i]);
                // Code without a script is evaluated as "stdin.fsx", so those diagnostics get an
                // empty file name; others keep theirs.
                string file = string.Equals(Path.GetFileName(d.fileName), "stdin.fsx", StringComparison.Ordinal) ? "" : d.fileName;
                marshaled[i] = new Diagnostic(d.severityText, d.messageText, d.errorCode, file, d.startLineNumber, d.startColumnNumber, d.endLineNumber, d.endColumnNumber);
            }
            // Repeated diagnostics that compare equal are kept once.
            return Microsoft.FSharp.Collections.ArrayModule.Distinct(marshaled);
        }

        /// <summary>Writes to the stream of its kind of the current run, or else to <c>fallback</c>.</summary>
        internal sealed class RunWriter : TextWriter
        {
            internal FsiHost owner;
            internal OutputKind kind;
            internal TextWriter fallback;
            internal OptimizedClosures.FSharpFunc<OutputKind, string, Unit> echo;

            internal RunWriter(FsiHost owner, OutputKind kind, TextWriter fallback, OptimizedClosures.FSharpFunc<OutputKind, string, Unit> echo)
            {
                this.owner = owner;
                this.kind = kind;
                this.fallback = fallback;
                this.echo = echo;
            }

            public override Encoding Encoding => Encoding.UTF8;

            public override void Write(char value) => Write(value.ToString());

            public override void Write(char[] buffer, int index, int count) => Write(new string(buffer, index, count));

            public override void Write(string value)
            {
                // current is read once, so one whole write goes to the same run or to the
                // fallback.
                FSharpOption<Run> c = owner.current;
                if (c == null)
                {
                    fallback.Write(value);
                    return;
                }
                Run r = c.Value;
                // Stdout and Stderr go to their buffers; FsiOutput, neither of them, goes to the
                // run's fsiOut buffer.
                CaptureBuffer b = kind.IsStdout ? r.stdOut : kind.IsStderr ? r.stdErr : r.fsiOut;
                b.Append(value);
                // Echoed only after capture, and only while a run is current.
                echo.Invoke(kind, value);
            }

            /// <summary>
            /// Only the fallback is flushed; the capture buffers have nothing to flush.
            /// </summary>
            public override void Flush() => fallback.Flush();
        }
    }
}

namespace Caddis
{
    internal static partial class ScriptHostHelpers
    {
        internal sealed partial class CancelSourceFunc
        {
            public override Unit Invoke(Unit unitVar0)
            {
                Source.Cancel();
                return null;
            }
        }

        internal sealed partial class RunUiInvoker
        {
            internal RunUiInvoker(Caddis.FsiHost host, Caddis.Run run)
            {
                @this = host;
                this.run = run;
            }
        }

        internal sealed partial class EvaluationFunc
        {
            // Evaluates the run's code; code on a thread of its own is stopped when the run is cancelled.
            public override Caddis.RunOutcome Invoke(Unit unitVar0)
            {
                Caddis.Run r = run;
                // Code without a script path is named "stdin.fsx", which diagnostics recognises as
                // the code itself.
                string fileName = string.IsNullOrEmpty(r.scriptPath) ? "stdin.fsx" : r.scriptPath;
                Tuple<FSharpChoice<FSharpOption<Shell.FsiValue>, Exception>, FSharpDiagnostic[]> result = null;
                if (!string.IsNullOrEmpty(r.scriptPath) && Directory.Exists(Path.GetDirectoryName(r.scriptPath)))
                    @this.includeScriptFolder(Session, r.scriptPath);
                // One interaction runs only up to its first ';;': the ';;' that end lines go, the lines stay.
                string code = System.Text.RegularExpressions.Regex.Replace(r.code, @";;[ \t]*(?=\r?$)", "", System.Text.RegularExpressions.RegexOptions.Multiline);
                // result stays null if the evaluation is stopped before returning.
                Action eval = () => result = Session.EvalInteractionNonThrowing(code, fileName, FSharpOption<CancellationToken>.Some(r.CancellationToken));
                try
                {
                    // ControlledExecution.Run aborts the code on this thread when the token is
                    // cancelled; UI-thread code only receives the token through the session.
                    if (r.mode.IsBackground)
                    {
#pragma warning disable SYSLIB0046
                        System.Runtime.ControlledExecution.Run(eval, r.CancellationToken);
#pragma warning restore SYSLIB0046
                    }
                    else
                    {
                        eval();
                    }
                }
                catch (OperationCanceledException) when (r.CancelRequested)
                {
                }
                // Without a result there are no diagnostics.
                Caddis.Diagnostic[] diags = result == null ? Array.Empty<Caddis.Diagnostic>() : Caddis.FsiHost.diagnostics(result.Item2);
                bool hasErrors = Array.Exists(diags, d => d.severityText == "error");
                // Ok needs both a value result and no error diagnostics; warnings alone still
                // allow it.
                if (result != null && result.Item1 is FSharpChoice<FSharpOption<Shell.FsiValue>, Exception>.Choice1Of2 ok && !hasErrors)
                {
                    FSharpOption<Shell.FsiValue> v = ok.Item;
                    // A missing or unit value gives no value; otherwise the pair is the F# type
                    // name and the session's formatted text.
                    FSharpOption<Tuple<string, string>> value = v == null || v.Value.ReflectionType == typeof(Unit) ? null
                        : FSharpOption<Tuple<string, string>>.Some(new Tuple<string, string>(Caddis.ApiDocs.fsName(v.Value.ReflectionType), Session.FormatValue(v.Value.ReflectionValue, v.Value.ReflectionType)));
                    return new Caddis.RunOutcome(Caddis.RunStatus.Ok, value, diags, null, null);
                }
                // Checked before the compile errors, so a cancelled run reports Timeout or
                // Cancelled, whichever was requested.
                if (r.CancelRequested)
                {
                    Caddis.RunOutcome stopped = r.timeoutRequested
                        ? Caddis.RunOutcomeModule.withMessage(Caddis.RunStatus.Timeout, "The run took longer than its timeout and was cancelled.")
                        : Caddis.RunOutcomeModule.withMessage(Caddis.RunStatus.Cancelled, "The run was cancelled.");
                    return WithDiagnostics(diags, stopped);
                }
                if (hasErrors)
                    return new Caddis.RunOutcome(Caddis.RunStatus.CompileError, null, diags, null, null);
                // Reached only with a result: a null result implies a caught cancellation, handled
                // above, and a value with errors returned at the compile-error check.
                Exception e = ((FSharpChoice<FSharpOption<Shell.FsiValue>, Exception>.Choice2Of2)result.Item1).Item;
                return new Caddis.RunOutcome(Caddis.RunStatus.RuntimeError, null, diags, FSharpOption<Caddis.ExceptionInfo>.Some(Caddis.ExceptionInfoModule.ofExn(r.scriptPath, @this.stripInvocation(e))), null);
            }
        }
    }

    /// <summary>
    /// Wraps a typed function so a run's context can call it without knowing its result type.
    /// </summary>
    internal static class OnUiCallbacks
    {
        // The function of a Caddis.Script.OnUi call, as the untyped function a run's context invokes.
        [Serializable]
        internal sealed class UiCallback<T>
        {
            public FSharpFunc<Unit, T> f;

            internal UiCallback(FSharpFunc<Unit, T> f)
            {
                this.f = f;
            }

            /// <summary>
            /// Returns f's result as an object, boxed if T is a value type.
            /// </summary>
            internal object Invoke() => f.Invoke(null);
        }
    }
}
