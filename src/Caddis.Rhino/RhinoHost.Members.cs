/*
 * Connects Caddis' host interface to a running Rhino. The constructor creates the shared
 * collections and attaches handler objects to Rhino's document and command events, which record
 * ended commands, undo records and touched or added objects into them. runCommands clears those
 * collections, runs each macro through RhinoApp.RunScript under an idle-time input watch, and
 * builds its CommandReport and undo data from what the handlers recorded. Echo buffers output and
 * writes it line by line; captureView and export switch the view or selection they need and put it
 * back afterwards.
 */
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Core.CompilerServices;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json.Nodes;
using Rhino;
using Rhino.Display;
using Caddis;

namespace Caddis.Rhino
{
    public partial class RhinoHost
    {
        public RhinoHost()
        {
            // Locations of RhinoCommon, Eto and this plug-in's assembly; libFolders keeps each
            // folder once, e.g. two entries if RhinoCommon and Eto share a folder and the plug-in
            // has its own.
            this.references = new[] { typeof(RhinoDoc).Assembly.Location, typeof(Eto.Forms.Control).Assembly.Location, typeof(RhinoHost).Assembly.Location };
            this.libFolders = this.references.Select(Path.GetDirectoryName).Distinct().ToArray();
            this.description = "Rhino " + RhinoApp.Version;
            // The event handlers subscribed below and runCommands fill these collections, so they
            // must exist before any subscription.
            this.echoBuffer = new StringBuilder();
            this.endedCommands = new List<Tuple<string, string>>();
            this.commandUndoRecords = new List<uint>();
            this.touchedObjects = new List<Guid>();
            this.addedFirst = new Dictionary<Guid, bool>();
            this.scriptCommands = new Stack<bool>();
            this.scriptNotes = new List<string>();
            this.stopWatchingScript = RhinoDocHelpers.NoOpAction.Instance;
            // Each call wires one Rhino event to a handler object holding this host;
            // end-of-command is attached twice, to the EndedCommandRecorder and to the
            // ScriptCancelHandler, so both see every ended command.
            subscribe(RhinoDocHelpers.UndoRedoSubscriber.Instance, RhinoDocHelpers.UndoRedoUnsubscriber.Instance, RhinoDocHelpers.UndoRedoHandlerFactory.Instance, new RhinoDocHelpers.UndoRecordTracker { @this = this });
            subscribe(RhinoDocHelpers.EndCommandSubscriber.Instance, RhinoDocHelpers.EndCommandUnsubscriber.Instance, RhinoDocHelpers.CommandEventHandlerFactory.Instance, new RhinoDocHelpers.EndedCommandRecorder { @this = this });
            subscribe(RhinoDocHelpers.RhinoObjectAddSubscriber.Instance, RhinoDocHelpers.RhinoObjectAddUnsubscriber.Instance, RhinoDocHelpers.RhinoObjectEventHandlerFactory.Instance, new RhinoDocHelpers.ObjectAddedHandler { @this = this });
            subscribe(RhinoDocHelpers.RhinoObjectDeleteSubscriber.Instance, RhinoDocHelpers.RhinoObjectDeleteUnsubscriber.Instance, RhinoDocHelpers.RhinoObjectEventHandlerFactory.Instance, new RhinoDocHelpers.ObjectDeletedHandler { @this = this });
            subscribe(RhinoDocHelpers.ReplaceSubscriber.Instance, RhinoDocHelpers.ReplaceUnsubscriber.Instance, RhinoDocHelpers.ReplaceEventHandlerFactory.Instance, new RhinoDocHelpers.ReplaceChangedHandler { @this = this });
            subscribe(RhinoDocHelpers.UndeleteSubscriber.Instance, RhinoDocHelpers.UndeleteUnsubscriber.Instance, RhinoDocHelpers.RhinoObjectEventHandlerFactory.Instance, new RhinoDocHelpers.ObjectChangedHandler { @this = this });
            subscribe(RhinoDocHelpers.ModifyAttributesSubscriber.Instance, RhinoDocHelpers.ModifyAttributesUnsubscriber.Instance, RhinoDocHelpers.ModifyAttributesHandlerFactory.Instance, new RhinoDocHelpers.ModifyAttributesTouchHandler { @this = this });
            subscribe(RhinoDocHelpers.LayerTableSubscriber.Instance, RhinoDocHelpers.LayerTableUnsubscriber.Instance, RhinoDocHelpers.LayerTableHandlerFactory.Instance, new RhinoDocHelpers.LayerTableChangedHandler { @this = this });
            subscribe(RhinoDocHelpers.BeginCommandSubscriber.Instance, RhinoDocHelpers.BeginCommandUnsubscriber.Instance, RhinoDocHelpers.CommandEventHandlerFactory.Instance, new RhinoDocHelpers.ScriptCommandStartHandler { @this = this });
            subscribe(RhinoDocHelpers.EndCommandSubscriber.Instance, RhinoDocHelpers.EndCommandUnsubscriber.Instance, RhinoDocHelpers.CommandEventHandlerFactory.Instance, new RhinoDocHelpers.ScriptCancelHandler { @this = this });
        }

        /// <summary>
        /// Builds an F# event from Rhino's add and remove functions and the delegate factory, then
        /// adds the handler at once; no handle to the subscription is kept here, so nothing here
        /// detaches it.
        /// </summary>
        internal static void subscribe<D, A>(FSharpFunc<D, Unit> add, FSharpFunc<D, Unit> remove, FSharpFunc<FSharpFunc<object, FSharpFunc<A, Unit>>, D> create, FSharpFunc<A, Unit> handler) where D : Delegate
        {
            CommonExtensions.AddToObservable(RuntimeHelpers.CreateEvent<D, A>(add, remove, create), handler);
        }

        /// <summary>
        /// Output of every kind goes into one buffer under its lock, then only complete lines are
        /// written, so a partial line waits for its newline or for flushEcho(true).
        /// </summary>
        void ICaddisHost.Echo(OutputKind kind, string text)
        {
            lock (this.echoBuffer)
            {
                this.echoBuffer.Append(text);
            }
            this.flushEcho(false);
        }

        /// Writes the echoed output to the command line: its complete lines, or all of it.
        internal void flushEcho(bool all)
        {
            string text;
            lock (this.echoBuffer)
            {
                string buffered = this.echoBuffer.ToString();
                int end = all ? buffered.Length : buffered.LastIndexOf('\n') + 1;
                if (end == 0)
                {
                    return;
                }
                text = buffered.Substring(0, end);
                this.echoBuffer.Remove(0, end);
            }
            if (text.EndsWith("\n"))
            {
                RhinoLog.write(text);
            }
            else
            {
                RhinoLog.writeLine(text);
            }
        }

        /// <summary>
        /// A single entry, activeDocument, which is JSON null when Rhino has no active document.
        /// </summary>
        FSharpList<Tuple<string, JsonNode>> ICaddisHost.Status()
        {
            RhinoDoc doc = RhinoDoc.ActiveDoc;
            return FSharpList<Tuple<string, JsonNode>>.Cons(new Tuple<string, JsonNode>("activeDocument", (doc == null) ? null : RhinoDocHelpers.BuildDocumentSummary(doc, null)), FSharpList<Tuple<string, JsonNode>>.Empty);
        }

        /// Selects the objects, runs each macro until one fails, and reports what the commands did.
        internal RunOutcome runCommands(Run run, CommandRequest request)
        {
            RhinoDoc doc = this.activeDoc();
            // Guid.Parse throws on text that is not a GUID. When fewer objects get selected than
            // ids were given, the run fails before any macro: ids with no object are reported
            // first, and only when all exist are the unselected ones listed.
            if (request.select != null)
            {
                Guid[] ids = request.select.Value.Select(Guid.Parse).ToArray();
                if (RhinoDocHelpers.SelectIdsAndCount(doc, ids) < ids.Length)
                {
                    Guid[] missing = ArrayModule.Filter(new RhinoDocHelpers.ObjectMissingPredicate(doc), ids);
                    return (missing.Length > 0)
                        ? RunOutcomeModule.withMessage(RunStatus.RuntimeError, "No objects with the ids " + RhinoDocHelpers.JoinIds(missing) + ".")
                        : RunOutcomeModule.withMessage(RunStatus.RuntimeError, "These objects can't be selected, e.g. because they are locked or hidden: " + RhinoDocHelpers.JoinIds(ArrayModule.Filter(new RhinoDocHelpers.ObjectUnselectedPredicate(doc), ids)) + ".");
                }
            }
            // Snapshot for deciding at the end whether the commands changed the selection.
            Guid[] selectedBefore = RhinoDocHelpers.GetSelectedIds(doc, null);
            // The event handlers add to these collections; clearing them here makes the report
            // cover this call only.
            this.endedCommands.Clear();
            this.commandUndoRecords.Clear();
            this.touchedObjects.Clear();
            this.addedFirst.Clear();
            this.resetWaiting();
            this.commandRunActive = true;
            this.beginCapture();
            // The watch starts before the first macro and is ended in the finally block, even if
            // RunScript throws.
            FSharpFunc<Unit, Unit> stopWatching = this.startWatching(run, request.inputTimeout, doc.RuntimeSerialNumber);
            var steps = new List<CommandStep>();
            FSharpOption<RunOutcome> failure = null;
            try
            {
                foreach (string macro in request.macros)
                {
                    // Ended commands are cleared per macro so each step lists only its own, while
                    // touched objects and undo records keep accumulating over the whole call.
                    this.endedCommands.Clear();
                    this.resetWaiting();
                    this.macroActive = true;
                    bool ran = RhinoApp.RunScript(macro, true);
                    this.macroActive = false;
                    // When cancelPosted is set after this macro, its second item becomes the
                    // step's waitedAt.
                    FSharpOption<string> waitedAt = (this.cancelPosted != null) ? FSharpOption<string>.Some(this.cancelPosted.Value.Item2) : null;
                    CommandStep step = new CommandStep(macro, ListModule.OfSeq(this.endedCommands), waitedAt);
                    steps.Add(step);
                    // The first macro that yields a failure stops the loop; the macros after it
                    // are not run.
                    failure = this.macroFailure(run, ran, this.cancelIgnored, step);
                    if (failure != null)
                    {
                        break;
                    }
                }
            }
            finally
            {
                // Runs even on an exception: the watch ends, the flags drop, and what the commands
                // printed is appended to the run's command-line text before capturing ends.
                stopWatching.Invoke(null);
                this.macroActive = false;
                this.commandRunActive = false;
                this.resetWaiting();
                run.CommandLine.Append(this.takeCaptured());
                this.endCapture();
            }
            Guid[] selectedAfter = RhinoDocHelpers.GetSelectedIds(doc, null);
            // Compared as sorted sequences, so order doesn't matter: before {A, B} and after {B,
            // A} gives None; only a changed selection is reported, as id strings.
            FSharpOption<string[]> selected = selectedAfter.OrderBy(id => id).SequenceEqual(selectedBefore.OrderBy(id => id))
                ? null
                : FSharpOption<string[]>.Some(ArrayModule.Map(RhinoDocHelpers.GuidTextConverter.Instance, selectedAfter));
            // The macros not run are those after the steps taken: with three macros and a failure
            // in the second, steps holds two and the third is listed as not run.
            run.Commands = FSharpOption<CommandReport>.Some(new CommandReport(
                ListModule.OfSeq(steps),
                ListModule.OfSeq(request.macros.Skip(steps.Count)),
                RhinoDocHelpers.GetChangedIds(this, doc, true, true),
                RhinoDocHelpers.GetChangedIds(this, doc, false, true),
                FSharpList<Tuple<string, int>>.Empty,
                RhinoDocHelpers.GetChangedIds(this, doc, false, false),
                selected));
            // Set only when at least one command recorded an undo: the last record's serial, the
            // number of records, and the document's serial that ties them to this document.
            if (this.commandUndoRecords.Count > 0)
            {
                run.UndoSerial = FSharpOption<uint>.Some(this.commandUndoRecords[this.commandUndoRecords.Count - 1]);
                run.UndoSteps = this.commandUndoRecords.Count;
                run.DocSerial = doc.RuntimeSerialNumber;
            }
            return (failure != null) ? failure.Value : RunOutcomeModule.ofStatus(RunStatus.Ok);
        }

        /// Checks on the UI thread, each time it is idle, whether a command waits for input too long.
        internal FSharpFunc<Unit, Unit> startWatching(Run run, FSharpOption<TimeSpan> inputTimeout, uint docSerial)
        {
            // The flag is shared with the returned WatchingClearer; while it is true every idle
            // runs the wait check, and once it is false the next idle removes the handler on the
            // UI thread.
            FSharpRef<bool> watching = new FSharpRef<bool>(true);
            RhinoDocHelpers.WaitCheckRunner check = new RhinoDocHelpers.WaitCheckRunner { @this = this, run = run, inputTimeout = inputTimeout, docSerial = docSerial };
            // Declared before it is assigned so the lambda can remove itself from Idle.
            EventHandler onIdle = null;
            onIdle = (sender, e) =>
            {
                if (watching.contents)
                {
                    check.Invoke(null);
                }
                else
                {
                    RhinoApp.Idle -= onIdle;
                }
            };
            RhinoApp.Idle += onIdle;
            return new RhinoDocHelpers.WatchingClearer(watching);
        }

        /// A PNG of a view, in a display mode if one is named, through Rhino's -_ViewCaptureToFile.
        internal void captureView(string viewName, int width, int height, string displayMode, string path)
        {
            RhinoDoc doc = this.activeDoc();
            // A null name means the active view; a name with no view throws before anything is
            // changed.
            RhinoView view = (viewName == null) ? doc.Views.ActiveView : doc.Views.Find(viewName, false);
            if (view == null)
            {
                throw new Exception("There is no view named '" + viewName + "'.");
            }
            DisplayModeDescription mode = (displayMode == null) ? view.ActiveViewport.DisplayMode : DisplayModeDescription.FindByName(displayMode);
            if (mode == null)
            {
                throw new Exception("There is no display mode named '" + displayMode + "'.");
            }
            // The active view and the view's display mode are saved so the finally block restores
            // both, whether the capture succeeds or not.
            RhinoView active = doc.Views.ActiveView;
            DisplayModeDescription previous = view.ActiveViewport.DisplayMode;
            doc.Views.ActiveView = view;
            view.ActiveViewport.DisplayMode = mode;
            try
            {
                // Only positive sizes become options: width 800 and height 0 give " _Width=800";
                // the quoted path keeps spaces in it within one input.
                string size = ((width > 0) ? " _Width=" + width : "") + ((height > 0) ? " _Height=" + height : "");
                // A false RunScript result and a missing file at the path both count as failure.
                if (!RhinoApp.RunScript("-_ViewCaptureToFile \"" + path + "\"" + size + " _Enter", false) || !File.Exists(path))
                {
                    throw new Exception("Rhino could not capture the view '" + view.ActiveViewport.Name + "'.");
                }
            }
            finally
            {
                view.ActiveViewport.DisplayMode = previous;
                doc.Views.ActiveView = active;
            }
        }

        /// Exports all objects, the selected ones or the given ones; the selection is kept.
        internal void export(ExportSelection selection, string path)
        {
            RhinoDoc doc = this.activeDoc();
            // All objects and the current selection are exported directly; only explicit ids
            // change the selection, and that path restores the earlier one in the finally block.
            if (selection.IsAllObjects)
            {
                doc.Export(path);
                return;
            }
            if (!(selection is ExportSelection.ObjectIds objectIds))
            {
                doc.ExportSelected(path);
                return;
            }
            Guid[] before = RhinoDocHelpers.GetSelectedIds(doc, null);
            try
            {
                Guid[] ids = objectIds.Item.Select(Guid.Parse).ToArray();
                // The same check as in runCommands, but it throws instead of returning an outcome,
                // and the finally block still re-selects the objects selected before.
                if (RhinoDocHelpers.SelectIdsAndCount(doc, ids) < ids.Length)
                {
                    Guid[] missing = ArrayModule.Filter(new RhinoDocHelpers.ObjectMissingPredicate(doc), ids);
                    throw new Exception((missing.Length > 0)
                        ? "No objects with the ids " + RhinoDocHelpers.JoinIds(missing) + "."
                        : "These objects can't be selected, e.g. because they are locked or hidden: " + RhinoDocHelpers.JoinIds(ArrayModule.Filter(new RhinoDocHelpers.ObjectUnselectedPredicate(doc), ids)) + ".");
                }
                doc.ExportSelected(path);
            }
            finally
            {
                RhinoDocHelpers.SelectIdsAndCount(doc, before);
            }
        }
    }
}
