/*
 * Implements `ICaddisHost` for Rhino. It moves work onto Rhino's UI thread, captures
 * command-window output, records document changes and the objects touched during runs, and turns
 * the results of command macros into run outcomes. Run start and end are helper actions run
 * synchronously on the UI thread, and the mutable fields below hold the state between them; the
 * `runActive` and `commandRunActive` flags decide whether `changed` and `touched` record anything.
 * Undo is allowed only while a run's undo serial still equals the latest undo record. While a
 * watched command waits for input, `checkWaiting` posts a Rhino cancel after a timeout or a cancel
 * request.
 */
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Collections;
using System;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Runtime.InteropServices;
using Rhino;
using Rhino.DocObjects;
using Rhino.Commands;
using Rhino.Display;
using Caddis;

namespace Caddis.Rhino
{
    [Serializable]
    public partial class RhinoHost : ICaddisHost
    {
        internal string[] references;

        internal string[] libFolders;

        internal string description;

        internal StringBuilder echoBuffer;

        /// <summary>
        /// Compared in `undo` with a run's `UndoSerial`; a different value means something else was
        /// recorded after that run.
        /// </summary>
        internal uint lastUndoRecord;

        internal uint previousUndoRecord;

        internal bool runActive;

        internal bool docChanged;

        internal bool commandRunActive;

        internal bool macroActive;

        internal List<Tuple<string, string>> endedCommands;

        internal List<uint> commandUndoRecords;

        internal List<Guid> touchedObjects;

        /// <summary>
        /// Keyed by object id; only the first touch of each object during a command run is kept,
        /// with whether that touch was an add.
        /// </summary>
        internal Dictionary<Guid, bool> addedFirst;

        internal bool wasCapturing;

        /// <summary>
        /// Count of captured command-window strings already seen; `takeCaptured` returns only the
        /// strings after it.
        /// </summary>
        internal int capturedCount;

        internal int uiCallDepth;

        /// <summary>
        /// Its top entry decides in `watchedCommandRuns` whether the command currently run by a
        /// script is watched.
        /// </summary>
        internal Stack<bool> scriptCommands;

        internal List<string> scriptNotes;

        internal FSharpOption<DateTime> waitingSince;

        /// <summary>
        /// Time and command prompt at which a cancel was posted; while this is set, `checkWaiting`
        /// posts no further cancel.
        /// </summary>
        internal FSharpOption<Tuple<DateTime, string>> cancelPosted;

        /// <summary>
        /// Set when a posted cancel is more than two seconds old and the command is still running.
        /// </summary>
        internal bool cancelIgnored;

        internal FSharpFunc<Unit, Unit> stopWatchingScript;

        HostInfo ICaddisHost.Info => RhinoInfo.info;

        string ICaddisHost.Description => this.description;

        string[] ICaddisHost.LibFolders => this.libFolders;

        string[] ICaddisHost.References => this.references;

        Task<T> ICaddisHost.InvokeOnUi<T>(FSharpFunc<Unit, T> f)
        {
            return this.invokeOnUi(f);
        }

        /// <summary>
        /// Runs are refused while any Rhino command is active; returning null means no reason (F#
        /// None).
        /// </summary>
        FSharpOption<string> ICaddisHost.CannotRunReason()
        {
            if (Command.InCommand())
            {
                return FSharpOption<string>.Some("A Rhino command is running. Finish or cancel it first.");
            }
            {
                return null;
            }
        }

        void ICaddisHost.BeforeRun(Run run)
        {
            // Blocks until the start action has finished on the UI thread.
            this.onUi(new RhinoDocHelpers.RunStartAction(this, run));
        }

        FSharpResult<Unit, string> ICaddisHost.AfterRun(Run run, RunStatus _status)
        {
            // Echo output is flushed before the end action runs on the UI thread, and the result
            // is Ok whatever the run status.
            this.flushEcho(true);
            this.onUi(new RhinoDocHelpers.RunEndAction(this, run));
            return FSharpResult<Unit, string>.NewOk(null);
        }

        void ICaddisHost.Log(string msg)
        {
            RhinoLog.writeLine(msg);
        }

        void ICaddisHost.CaptureView(string viewName, int width, int height, string displayMode, string path)
        {
            this.captureView(viewName, width, height, displayMode, path);
        }

        void ICaddisHost.Export(ExportSelection selection, string path)
        {
            this.export(selection, path);
        }

        FSharpResult<string, string> ICaddisHost.Undo(Run run)
        {
            return this.undo(run);
        }

        FSharpList<HostDialog> ICaddisHost.Dialogs()
        {
            // No Rhino dialogs are ever listed, which matches `PressDialogButton` always failing.
            return FSharpList<HostDialog>.Empty;
        }

        FSharpResult<string, string> ICaddisHost.PressDialogButton(string _arg2, string _arg3)
        {
            {
                return FSharpResult<string, string>.NewError("Caddis can't press buttons of dialogs in Rhino.");
            }
        }

        RunOutcome ICaddisHost.RunCommands(Run run, CommandRequest request)
        {
            return this.runCommands(run, request);
        }

        internal void changed()
        {
            // Changes made outside an active run are ignored.
            if (this.runActive)
            {
                this.docChanged = true;
            }
        }

        internal void touched(Guid id, bool added)
        {
            // Example: an object added and then modified during a command run keeps `addedFirst`
            // true and appears once in `touchedObjects`, in first-touch order.
            if ((this.commandRunActive && !this.addedFirst.ContainsKey(id)))
            {
                this.addedFirst[id] = added;
                this.touchedObjects.Add(id);
            }
        }

        internal void beginCapture()
        {
            // The previous capture state is saved so `endCapture` can leave a caller's capture
            // running.
            this.wasCapturing = RhinoApp.CommandWindowCaptureEnabled;
            RhinoApp.CommandWindowCaptureEnabled = true;
            // Passing false leaves the buffer intact, so existing strings are skipped by count
            // rather than removed.
            this.capturedCount = RhinoApp.CapturedCommandWindowStrings(false).Length;
        }

        internal string takeCaptured()
        {
            string[] all = RhinoApp.CapturedCommandWindowStrings(false);
            // Example: with `capturedCount` 3 and 5 strings, strings 4 and 5 are joined; if the
            // buffer now holds fewer strings than the count, all of them are returned.
            string found = String.Join("", (all.Length >= this.capturedCount) ? all.Skip(Math.Max(this.capturedCount, 0)).ToArray() : all);
            // Advancing the count means each string is returned at most once.
            this.capturedCount = all.Length;
            return found;
        }

        internal void endCapture()
        {
            // Only when capture was off before is the buffer cleared and capture turned off again;
            // otherwise the earlier capture and its strings are left as they were.
            if ((!this.wasCapturing))
            {
                RhinoApp.CapturedCommandWindowStrings(true);
                RhinoApp.CommandWindowCaptureEnabled = false;
            }
        }

        internal Task<T> invokeOnUi<T>(FSharpFunc<Unit, T> f)
        {
            TaskCompletionSource<T> source;
            // On the UI thread `f` runs inline, and its result or exception becomes an already
            // completed task.
            if (!RhinoApp.InvokeRequired)
            {
                Task<T> found;
                try
                {
                    found = Task.FromResult(RhinoDocHelpers.RunWithUiDepth<T>(this, f, null));
                }
                catch (Exception exception)
                {
                    Exception error = ((exception is RuntimeWrappedException) && ((RuntimeWrappedException)exception).WrappedException is Exception wrapped) ? wrapped : exception;
                    found = Task.FromException<T>(error);
                }
                
                return found;
            }
            // `RunContinuationsAsynchronously` keeps code awaiting the task from running inside
            // the UI-thread callback that completes it.
            source = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
            RhinoApp.InvokeOnUiThread(new Action(new RhinoDocHelpers.RhinoHostTaskRunner<T>(this, f, source).Invoke), Array.Empty<object>());
            return source.Task;
        }

        internal void onUi(FSharpFunc<Unit, Unit> f)
        {
            // Blocks until `f` has finished and rethrows its exception; on the UI thread `f` ran
            // inline, so the wait returns at once instead of waiting on itself.
            this.invokeOnUi(f).GetAwaiter().GetResult();
        }

        internal RhinoDoc activeDoc()
        {
            return RhinoDoc.ActiveDoc ?? throw new Exception("There is no active Rhino document.");
        }

        internal FSharpResult<string, string> undo(Run run)
        {
            FSharpOption<uint> undoSerial = run.UndoSerial;
            // Example: an `UndoSerial` of 42 with `lastUndoRecord` 42 is undone by `UndoRun`; with
            // `lastUndoRecord` 43 a later record exists and the undo is refused; with no serial,
            // the run left nothing to undo.
            if (undoSerial != null)
            {
                uint lastSerial = undoSerial.Value;
                if ((lastSerial == lastUndoRecord))
                {
                    {
                        return RhinoDocHelpers.UndoRun(run, null);
                    }
                    
                }
                {
                    return FSharpResult<string, string>.NewError("Other changes were made in Rhino after this run, undo them in Rhino instead.");
                }
                
            }
            else
            {
                return FSharpResult<string, string>.NewError("Run '" + run.Id + "' made no changes that can be undone.");
            }
        }

        internal void resetWaiting()
        {
            // Clears the wait clock and the cancel state, so the next watched command is timed
            // from scratch.
            this.waitingSince = null;
            this.cancelPosted = null;
            this.cancelIgnored = false;
        }

        internal bool watchedCommandRuns()
        {
            // A command is watched while a macro from a command run is still inside a Rhino
            // command, or, during a script run, when the innermost `scriptCommands` entry is true.
            if (((this.commandRunActive && this.macroActive) && Command.InCommand()))
            {
                return true;
            }
            if ((this.runActive && (this.scriptCommands.Count > 0)))
            {
                return this.scriptCommands.Peek();
            }
            return false;
        }

        internal void checkWaiting(Run run, FSharpOption<TimeSpan> inputTimeout, uint docSerial)
        {
            // Meant to be called repeatedly while a command waits; the first call starts the
            // clock. Example: with a 5 s timeout, a call 5 s after the first posts a cancel for
            // `docSerial`; if the command is still running more than 2 s after that,
            // `cancelIgnored` is set.
            if (this.watchedCommandRuns())
            {
                DateTime now = DateTime.UtcNow;
                if ((this.cancelPosted != null))
                {
                    if (((now - this.cancelPosted.Value.Item1) > TimeSpan.FromSeconds(2)))
                    {
                        this.cancelIgnored = true;
                    }
                }
                else
                {
                    DateTime since = (this.waitingSince != null) ? this.waitingSince.Value : now;
                    this.waitingSince = FSharpOption<DateTime>.Some(since);
                    // Without a timeout, only a cancel request on the run can post a cancel.
                    bool timedOut = (inputTimeout != null) ? ((now - since) >= inputTimeout.Value) : false;
                    if ((run.CancelRequested || timedOut))
                    {
                        this.cancelPosted = FSharpOption<Tuple<DateTime, string>>.Some(new Tuple<DateTime, string>(now, RhinoApp.CommandPrompt));
                        RhinoApp.PostCancelEvent(docSerial);
                    }
                    
                }
                
            }
        }

        internal string dialogNote(CommandStep step)
        {
            FSharpOption<Tuple<string, string>> first = ListModule.TryHead<Tuple<string, string>>(step.commands);
            // The hint names the first command that ran in the step, or the macro text when no
            // command ran.
            string name = (first != null) ? first.Value.Item1 : step.macro;
            return name + " showed a dialog or another window, which Caddis can't close, and waited until someone closed it in Rhino. Use the scripted version of the command with '-' if there is one, e.g. '-_" + name + "'.";
        }

        internal FSharpOption<RunOutcome> macroFailure(Run run, bool ran, bool inDialog, CommandStep step)
        {
            {
                // A null result means success; otherwise an outcome is built from the first failed
                // command, if any. A non-Cancel result becomes a runtime error, while Cancel is
                // put down to a dialog, the user, `caddis_cancel` or the input timeout, checked in
                // that order.
                FSharpOption<Tuple<string, string>> failed = ListModule.TryFind<Tuple<string, string>>(RhinoDocHelpers.IsFailedResultPredicate.Instance, step.commands);
                if ((failed == null))
                {
                    // `TailOrNull` is null only for the empty list, so this branch is the case
                    // where the macro ran no command.
                    if ((step.commands.TailOrNull == null))
                    {
                        return FSharpOption<RunOutcome>.Some(RunOutcomeModule.withMessage(RunStatus.RuntimeError, "'" + step.macro + "' ran no command, e.g. because the command name is unknown, see the Rhino command line."));
                    }
                    else
                    {
                        // Commands were recorded and none failed, yet a false `ran` is still
                        // reported as an error.
                        if ((ran == true))
                        {
                            return null;
                        }
                        else
                        {
                            return FSharpOption<RunOutcome>.Some(RunOutcomeModule.withMessage(RunStatus.RuntimeError, "Rhino could not run '" + step.macro + "'."));
                        }
                        
                    }
                    
                }
                Tuple<string, string> result = failed.Value;
                RunStatus Cancelled = RunStatus.Cancelled;
                if ((result.Item2 == "Cancel"))
                {
                    if ((inDialog == true))
                    {
                        return FSharpOption<RunOutcome>.Some(RunOutcomeModule.withMessage(Cancelled, this.dialogNote(step)));
                    }
                    else
                    {
                        string command = result.Item1;
                        FSharpOption<string> waitedAt = step.waitedAt;
                        // Without a recorded waiting prompt, the cancel is put down to the user in
                        // Rhino.
                        if (waitedAt == null)
                        {
                            return FSharpOption<RunOutcome>.Some(RunOutcomeModule.withMessage(Cancelled, command + " was cancelled, e.g. with Esc in Rhino."));
                        }
                        else
                        {
                            string prompt = waitedAt.Value;
                            // With a prompt recorded, the cancel came either from a cancel request
                            // on the run or from the input timeout.
                            if (run.CancelRequested)
                            {
                                return FSharpOption<RunOutcome>.Some(RunOutcomeModule.withMessage(Cancelled, command + " was cancelled via caddis_cancel at the prompt '" + prompt + "'."));
                            }
                            else
                            {
                                return FSharpOption<RunOutcome>.Some(RunOutcomeModule.withMessage(Cancelled, $"Caddis cancelled {command} because it waited for input at the prompt '{prompt}', which the macro '{step.macro}' does not give. Add the missing inputs or options to the macro, end option prompts with _Enter, or pass a larger inputTimeoutMs if {command} was still busy."));
                            }
                            
                        }
                        
                    }
                    
                }
                else
                {
                    return FSharpOption<RunOutcome>.Some(RunOutcomeModule.withMessage(RunStatus.RuntimeError, result.Item1 + " ended with the result '" + result.Item2 + "', see the Rhino command line."));
                }
                
            }
        }
    }
}
