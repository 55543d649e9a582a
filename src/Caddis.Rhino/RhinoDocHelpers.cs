/*
 * Helpers and event handlers for a host object that drives Rhino while Caddis runs scripts and
 * commands. The plain methods summarize the document as JSON, select objects by id, undo a run
 * through Rhino's `_Undo`, and report which touched objects changed. Most of the nested classes
 * come in sets, one set per Rhino static event. A subscriber adds a delegate and an unsubscriber
 * removes it. A factory wraps a curried callback in a relay to make an `EventHandler`. A handler
 * updates fields shared on `RhinoHost`, such as undo serials, the script command stack and the
 * ended commands. `RunStartAction` and `RunEndAction` bracket each run and must be called in that
 * order. `RhinoHostTaskRunner` runs work inside `RunWithUiDepth`, so commands that begin during
 * that work count as UI-driven.
 */
using System;
using System.Collections.Generic;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using Rhino;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.DocObjects.Tables;

namespace Caddis.Rhino {
    internal static class RhinoDocHelpers
    {
        /// <summary>
        /// Builds the summary object from the fields in the order they are consed onto the F# list.
        /// The layers array is built once and feeds two fields: `layerCount` gets its full length
        /// and `layers` gets at most its first 100 entries. With 250 live layers, for example,
        /// `layerCount` is 250 and `layers` holds 100 paths. Units come from the enum's `ToString`,
        /// so they are written as the enum member name. The unit argument only lets the method be
        /// called with `()`.
        /// </summary>
        internal static JsonNode BuildDocumentSummary(global::Rhino.RhinoDoc doc, global::Microsoft.FSharp.Core.Unit unitVar0) {
            global::System.String[] layers;
            global::Rhino.DocObjects.Tables.LayerTable layerTable = doc.Layers;
            // Deleted layers are filtered out before they are mapped to full paths. The counts and
            // names therefore describe only layers that are still in the table.
            layers = ArrayModule.OfSeq<string>(SeqModule.Map<global::Rhino.DocObjects.Layer, string>(LayerPathSelector.Instance, SeqModule.Filter<global::Rhino.DocObjects.Layer>(LayerNotDeletedPredicate.Instance, layerTable)));
            return global::Caddis.Json.obj(
                FSharpList<Tuple<string, JsonNode>>.Cons(new Tuple<string, JsonNode>("name", global::Caddis.Json.ofString(doc.Name)),
                FSharpList<Tuple<string, JsonNode>>.Cons(new Tuple<string, JsonNode>("path", global::Caddis.Json.ofString(doc.Path)),
                FSharpList<Tuple<string, JsonNode>>.Cons(new Tuple<string, JsonNode>("units", global::Caddis.Json.ofString(doc.ModelUnitSystem.ToString())),
                FSharpList<Tuple<string, JsonNode>>.Cons(new Tuple<string, JsonNode>("absoluteTolerance", JsonValue.Create(doc.ModelAbsoluteTolerance)),
                FSharpList<Tuple<string, JsonNode>>.Cons(new Tuple<string, JsonNode>("angleToleranceDegrees", JsonValue.Create(doc.ModelAngleToleranceDegrees)),
                FSharpList<Tuple<string, JsonNode>>.Cons(new Tuple<string, JsonNode>("objectCount", JsonValue.Create(doc.Objects.ObjectCount(new global::Rhino.DocObjects.ObjectEnumeratorSettings()))),
                FSharpList<Tuple<string, JsonNode>>.Cons(new Tuple<string, JsonNode>("selectedObjectCount", JsonValue.Create(SeqModule.Length<global::Rhino.DocObjects.RhinoObject>(doc.Objects.GetSelectedObjects(false, false)))),
                FSharpList<Tuple<string, JsonNode>>.Cons(new Tuple<string, JsonNode>("currentLayer", global::Caddis.Json.ofString(doc.Layers.CurrentLayer.FullPath)),
                FSharpList<Tuple<string, JsonNode>>.Cons(new Tuple<string, JsonNode>("layerCount", JsonValue.Create(layers.Length)),
                FSharpList<Tuple<string, JsonNode>>.Cons(new Tuple<string, JsonNode>("layers", global::Caddis.Json.ofStrings(ArrayModule.Truncate<string>(100, layers))),
                FSharpList<Tuple<string, JsonNode>>.Empty)))))))))));
        }

        /// <summary>
        /// Runs the function while `uiCallDepth` on the host is raised by one. Work that this work
        /// starts can see that it happens inside a UI-driven call. `ScriptCommandStartHandler`
        /// reads `uiCallDepth &gt; 0` for this. Nested calls stack: inside two nested calls the
        /// depth is 2, and it only returns to 0 when both have finished.
        /// </summary>
        internal static T RunWithUiDepth<T>(global::Caddis.Rhino.RhinoHost @this, global::Microsoft.FSharp.Core.FSharpFunc<global::Microsoft.FSharp.Core.Unit, T> f, global::Microsoft.FSharp.Core.Unit unitVar0) {
            @this.uiCallDepth = @this.uiCallDepth + 1;
            T result;
            try {
                result = f.Invoke(null);
            }
            finally {
                // The decrement is in `finally`, so an exception from the function still restores
                // the depth. Without it a single failure would leave the depth above zero, and
                // every later command would be taken as UI-driven.
                @this.uiCallDepth = @this.uiCallDepth - 1;
            }
            return result;
        }

        /// <summary>
        /// Clears the whole selection and then tries to select each id, counting the ones where
        /// `Select` reports success. Ids of missing objects, or of objects that can't be selected,
        /// are skipped. For three ids with one deleted object the result is 2. `Filter` is lazy, so
        /// the selecting happens while `Length` enumerates. Without that call nothing would be
        /// selected.
        /// </summary>
        internal static global::System.Int32 SelectIdsAndCount(global::Rhino.RhinoDoc doc, global::System.Collections.Generic.IEnumerable<global::System.Guid> ids) {
            // Unselecting first makes the ids passed in the only selected objects afterwards,
            // instead of adding them to whatever the user had selected.
            doc.Objects.UnselectAll();
            return SeqModule.Length<global::System.Guid>(SeqModule.Filter<global::System.Guid>(new ObjectSelectPredicate(doc), ids));
        }

        /// <summary>
        /// Undoes up to `run.UndoSteps` steps. It returns Ok only when exactly that many steps
        /// went, and an Error otherwise. The three guards run before any undo and return at once
        /// without changing the run. When `UndoSteps` is 0 the loop does nothing. Because `undone
        /// == run.UndoSteps` is checked before `undone == 0`, that case returns Ok.
        /// </summary>
        internal static FSharpResult<string, string> UndoRun(global::Caddis.Run run, global::Microsoft.FSharp.Core.Unit unitVar) {
            // The run keeps the serial number of the document it recorded into. A null here means
            // that no open document has that serial any more.
            global::Rhino.RhinoDoc doc = global::Rhino.RhinoDoc.FromRuntimeSerialNumber(run.DocSerial);
            if (doc == null) {
                return FSharpResult<string, string>.NewError("The document of this run is closed.");
            }
            // `_Undo` is sent through the command line, which works on the active document. If the
            // run's document is not active, undo would act on a different model, so the call stops
            // here.
            if (!global::System.Object.ReferenceEquals(doc, global::Rhino.RhinoDoc.ActiveDoc)) {
                return FSharpResult<string, string>.NewError("The document of this run is not the active one.");
            }
            // `_Undo` is not sent while another Rhino command is in progress. The user gets a
            // message asking them to end that command first.
            if (global::Rhino.Commands.Command.InCommand()) {
                return FSharpResult<string, string>.NewError("A Rhino command is running. Finish or cancel it first.");
            }
            var undone = 0;
            // `RunScript` with echo off runs one `_Undo` at a time. The loop stops at the first
            // false, so with 3 steps, one success followed by a failure leaves `undone` at 1. The
            // partial message then reads "undid only 1 of the 3".
            while (undone < run.UndoSteps && global::Rhino.RhinoApp.RunScript("_Undo", false)) {
                undone = undone + 1;
            }
            if (undone > 0) {
                // `UndoSerial` is cleared as soon as any step went, even on partial success. Only
                // a run that nothing was undone for keeps its serial.
                run.UndoSerial = null;
            }
            if (undone == run.UndoSteps) {
                return FSharpResult<string, string>.NewOk("Undid run '" + run.Id + "'.");
            }
            if (undone == 0) {
                return FSharpResult<string, string>.NewError("Rhino could not undo the run.");
            }
            return FSharpResult<string, string>.NewError($"Rhino undid only {undone} of the {run.UndoSteps} undo steps of run '{run.Id}'.");
        }

        /// <summary>
        /// Returns the ids of the currently selected objects, leaving out lights and grips, as an
        /// array. The array is empty when nothing is selected.
        /// </summary>
        internal static global::System.Guid[] GetSelectedIds(global::Rhino.RhinoDoc doc, global::Microsoft.FSharp.Core.Unit unitVar0) {
            return ArrayModule.OfSeq<global::System.Guid>(SeqModule.Map<global::Rhino.DocObjects.RhinoObject, global::System.Guid>(ObjectIdReader.Instance, doc.Objects.GetSelectedObjects(false, false)));
        }

        /// <summary>
        /// Joins the ids with ", " using `Guid.ToString()` in its default hyphenated form. No ids
        /// gives an empty string, and one id gives that id alone with no separator.
        /// </summary>
        internal static global::System.String JoinIds(global::System.Collections.Generic.IEnumerable<global::System.Guid> ids) {
            return StringModule.Concat(", ", SeqModule.Map<global::System.Guid, global::System.String>(GuidTextConverter.Instance, ids));
        }

        /// <summary>
        /// True when `FindId` finds an object for the id in this document, and false when it
        /// returns null.
        /// </summary>
        internal static global::System.Boolean ObjectExists(global::Rhino.RhinoDoc doc, global::System.Guid id) {
            global::Rhino.DocObjects.RhinoObject obj = doc.Objects.FindId(id);
            return obj != null ? true : false;
        }

        /// <summary>
        /// Picks ids from the host's `touchedObjects` list and returns them as strings. It keeps
        /// those whose `addedFirst` entry equals `wasAdded` and whose present existence equals
        /// `stillExists`. For example, `wasAdded = true, stillExists = false` yields objects that
        /// were first seen being added but are gone now. The list order is kept.
        /// </summary>
        internal static global::System.String[] GetChangedIds(global::Caddis.Rhino.RhinoHost @this, global::Rhino.RhinoDoc doc, global::System.Boolean wasAdded, global::System.Boolean stillExists) {
            GuidTextConverter label = GuidTextConverter.Instance;
            global::System.Collections.Generic.List<global::System.Guid> touched = @this.touchedObjects;
            return ArrayModule.OfSeq<global::System.String>(SeqModule.Map<global::System.Guid, global::System.String>(label, SeqModule.Filter<global::System.Guid>(new ChangeFilter(doc, wasAdded, stillExists, @this), touched)));
        }

        /// <summary>
        /// Adds a delegate to Rhino's static `Command.UndoRedo` event. To remove it,
        /// `UndoRedoUnsubscriber` must be given the same delegate instance. A second delegate from
        /// the factory wraps a different relay and would not match. Like every function class here,
        /// it returns null, which is how the F# unit value is represented.
        /// </summary>
        [global::System.Serializable]
        internal sealed class UndoRedoSubscriber : FSharpFunc<global::System.EventHandler<global::Rhino.Commands.UndoRedoEventArgs>, Unit> {
            [global::System.Diagnostics.DebuggerNonUserCode]
            internal UndoRedoSubscriber() {}
            public override Unit Invoke(global::System.EventHandler<global::Rhino.Commands.UndoRedoEventArgs> eventDelegate) {
                global::Rhino.Commands.Command.UndoRedo += eventDelegate;
                return null;
            }
            internal static readonly UndoRedoSubscriber Instance = new UndoRedoSubscriber();
        }

        /// <summary>
        /// Removes a delegate from `Command.UndoRedo`. Removing a delegate that was never added
        /// does nothing.
        /// </summary>
        [global::System.Serializable]
        internal sealed class UndoRedoUnsubscriber : FSharpFunc<global::System.EventHandler<global::Rhino.Commands.UndoRedoEventArgs>, Unit> {
            [global::System.Diagnostics.DebuggerNonUserCode]
            internal UndoRedoUnsubscriber() {}
            public override Unit Invoke(global::System.EventHandler<global::Rhino.Commands.UndoRedoEventArgs> eventDelegate) {
                global::Rhino.Commands.Command.UndoRedo -= eventDelegate;
                return null;
            }
            internal static readonly UndoRedoUnsubscriber Instance = new UndoRedoUnsubscriber();
        }

        /// <summary>
        /// Holds a curried two-argument F# callback and exposes it as a method with the `(sender,
        /// args)` shape that `EventHandler` needs. `InvokeFast` applies both arguments in one call.
        /// </summary>
        [global::System.Serializable]
        internal sealed class UndoRedoEventRelay {
            [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            public FSharpFunc<object, FSharpFunc<global::Rhino.Commands.UndoRedoEventArgs, Unit>> callback;
            public UndoRedoEventRelay(FSharpFunc<object, FSharpFunc<global::Rhino.Commands.UndoRedoEventArgs, Unit>> callback) {
                this.callback = callback;
            }
            internal void Invoke(object delegateArg0, global::Rhino.Commands.UndoRedoEventArgs delegateArg1) {
                FSharpFunc<object, global::Rhino.Commands.UndoRedoEventArgs>.InvokeFast<Unit>(this.callback, delegateArg0, delegateArg1);
            }
        }

        /// <summary>
        /// Turns a curried callback into an `EventHandler` for undo and redo events. Each call
        /// builds a new relay, so the caller must keep the returned delegate in order to
        /// unsubscribe it later.
        /// </summary>
        [global::System.Serializable]
        internal sealed class UndoRedoHandlerFactory : FSharpFunc<FSharpFunc<object, FSharpFunc<global::Rhino.Commands.UndoRedoEventArgs, Unit>>, global::System.EventHandler<global::Rhino.Commands.UndoRedoEventArgs>> {
            [global::System.Diagnostics.DebuggerNonUserCode]
            internal UndoRedoHandlerFactory() {}
            public override global::System.EventHandler<global::Rhino.Commands.UndoRedoEventArgs> Invoke(FSharpFunc<object, FSharpFunc<global::Rhino.Commands.UndoRedoEventArgs, Unit>> callback) {
                return new global::System.EventHandler<global::Rhino.Commands.UndoRedoEventArgs>(new UndoRedoEventRelay(callback).Invoke);
            }
            internal static readonly UndoRedoHandlerFactory Instance = new UndoRedoHandlerFactory();
        }

        /// <summary>
        /// Tracks the two newest undo record serials on the host, with 0 meaning none. Branches are
        /// checked in order and return early, so an event is handled by the first flag that
        /// matches. Example: records 5 then 6 give last 6 and previous 5. Purging 6 gives last 5
        /// and previous 0. A third record, 7, would give last 7 and previous 6, and 5 is no longer
        /// tracked.
        /// </summary>
        [global::System.Serializable]
        internal sealed class UndoRecordTracker : FSharpFunc<global::Rhino.Commands.UndoRedoEventArgs, Unit> {
            [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            public global::Caddis.Rhino.RhinoHost @this;
            public override Unit Invoke(global::Rhino.Commands.UndoRedoEventArgs e) {
                if (e.IsBeginRecording) {
                    // The current last record moves down to previous before the new serial takes
                    // its place. Reversing these two lines would lose the older serial.
                    this.@this.previousUndoRecord = this.@this.lastUndoRecord;
                    this.@this.lastUndoRecord = e.UndoSerialNumber;
                    if (this.@this.commandRunActive) {
                        // Serials are collected only while `commandRunActive` is set on the host,
                        // so records begun outside such a run stay out of `commandUndoRecords`.
                        this.@this.commandUndoRecords.Add(e.UndoSerialNumber);
                    }
                    return null;
                }
                if (e.IsPurgeRecord) {
                    // The purged serial is removed from the collected list whether or not it was
                    // collected. `List.Remove` returns false and does nothing for a serial that
                    // isn't there.
                    this.@this.commandUndoRecords.Remove(e.UndoSerialNumber);
                    if (e.UndoSerialNumber == this.@this.lastUndoRecord) {
                        // When the newest record is purged, the previous one becomes the newest
                        // again. Previous is set to 0 because no older serial is kept to move into
                        // it.
                        this.@this.lastUndoRecord = this.@this.previousUndoRecord;
                        this.@this.previousUndoRecord = 0U;
                        return null;
                    }
                    if (e.UndoSerialNumber == this.@this.previousUndoRecord) {
                        this.@this.previousUndoRecord = 0U;
                    }
                    return null;
                }
                if (e.IsBeginUndo || e.IsBeginRedo) {
                    // Any undo or redo sets both serials to 0, so records made before the undo or
                    // redo are no longer reported as last or previous.
                    this.@this.lastUndoRecord = 0U;
                    this.@this.previousUndoRecord = 0U;
                }
                return null;
            }
        }

        /// <summary>
        /// Adds a delegate to Rhino's static `Command.EndCommand` event. It is paired with
        /// `EndCommandUnsubscriber`, which needs the same delegate instance.
        /// </summary>
        [global::System.Serializable]
        internal sealed class EndCommandSubscriber : FSharpFunc<global::System.EventHandler<global::Rhino.Commands.CommandEventArgs>, Unit> {
            [global::System.Diagnostics.DebuggerNonUserCode]
            internal EndCommandSubscriber() {}
            public override Unit Invoke(global::System.EventHandler<global::Rhino.Commands.CommandEventArgs> eventDelegate) {
                global::Rhino.Commands.Command.EndCommand += eventDelegate;
                return null;
            }
            internal static readonly EndCommandSubscriber Instance = new EndCommandSubscriber();
        }

        /// <summary>
        /// Removes a delegate from `Command.EndCommand`.
        /// </summary>
        [global::System.Serializable]
        internal sealed class EndCommandUnsubscriber : FSharpFunc<global::System.EventHandler<global::Rhino.Commands.CommandEventArgs>, Unit> {
            [global::System.Diagnostics.DebuggerNonUserCode]
            internal EndCommandUnsubscriber() {}
            public override Unit Invoke(global::System.EventHandler<global::Rhino.Commands.CommandEventArgs> eventDelegate) {
                global::Rhino.Commands.Command.EndCommand -= eventDelegate;
                return null;
            }
            internal static readonly EndCommandUnsubscriber Instance = new EndCommandUnsubscriber();
        }

        /// <summary>
        /// Adapts a curried callback taking a sender and `CommandEventArgs` to the two-argument
        /// method shape that `EventHandler` needs.
        /// </summary>
        [global::System.Serializable]
        internal sealed class CommandEventRelay {
            [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            public FSharpFunc<object, FSharpFunc<global::Rhino.Commands.CommandEventArgs, Unit>> callback;
            public CommandEventRelay(FSharpFunc<object, FSharpFunc<global::Rhino.Commands.CommandEventArgs, Unit>> callback) {
                this.callback = callback;
            }
            internal void Invoke(object delegateArg0, global::Rhino.Commands.CommandEventArgs delegateArg1) {
                FSharpFunc<object, global::Rhino.Commands.CommandEventArgs>.InvokeFast<Unit>(this.callback, delegateArg0, delegateArg1);
            }
        }

        /// <summary>
        /// Builds a new command event handler around a new relay on every call. Keep the result to
        /// unsubscribe it later.
        /// </summary>
        [global::System.Serializable]
        internal sealed class CommandEventHandlerFactory : FSharpFunc<FSharpFunc<object, FSharpFunc<global::Rhino.Commands.CommandEventArgs, Unit>>, global::System.EventHandler<global::Rhino.Commands.CommandEventArgs>> {
            [global::System.Diagnostics.DebuggerNonUserCode]
            internal CommandEventHandlerFactory() {}
            public override global::System.EventHandler<global::Rhino.Commands.CommandEventArgs> Invoke(FSharpFunc<object, FSharpFunc<global::Rhino.Commands.CommandEventArgs, Unit>> callback) {
                return new global::System.EventHandler<global::Rhino.Commands.CommandEventArgs>(new CommandEventRelay(callback).Invoke);
            }
            internal static readonly CommandEventHandlerFactory Instance = new CommandEventHandlerFactory();
        }

        /// Notes the name and result of each command that ends while commands of a run are running.
        [global::System.Serializable]
        internal sealed class EndedCommandRecorder : FSharpFunc<global::Rhino.Commands.CommandEventArgs, Unit> {
            /// <summary>
            /// Host whose `commandRunActive` flag gates recording and whose `endedCommands` list
            /// receives the entries.
            /// </summary>
            public global::Caddis.Rhino.RhinoHost @this;
            public override Unit Invoke(global::Rhino.Commands.CommandEventArgs e) {
                if (this.@this.commandRunActive) {
                    // The result is stored as the name of its enum member. That is the string form
                    // `IsFailedResultPredicate` compares against "Success" and "Nothing".
                    this.@this.endedCommands.Add(new Tuple<string, string>(e.CommandEnglishName, e.CommandResult.ToString()));
                }
                return null;
            }
        }

        /// <summary>
        /// Adds a delegate to Rhino's static `RhinoDoc.AddRhinoObject` event. Its counterpart is
        /// `RhinoObjectAddUnsubscriber`.
        /// </summary>
        [global::System.Serializable]
        internal sealed class RhinoObjectAddSubscriber : FSharpFunc<global::System.EventHandler<global::Rhino.DocObjects.RhinoObjectEventArgs>, Unit> {
            [global::System.Diagnostics.DebuggerNonUserCode]
            internal RhinoObjectAddSubscriber() {}
            public override Unit Invoke(global::System.EventHandler<global::Rhino.DocObjects.RhinoObjectEventArgs> eventDelegate) {
                global::Rhino.RhinoDoc.AddRhinoObject += eventDelegate;
                return null;
            }
            internal static readonly RhinoObjectAddSubscriber Instance = new RhinoObjectAddSubscriber();
        }

        /// <summary>
        /// Removes a delegate from `RhinoDoc.AddRhinoObject`.
        /// </summary>
        [global::System.Serializable]
        internal sealed class RhinoObjectAddUnsubscriber : FSharpFunc<global::System.EventHandler<global::Rhino.DocObjects.RhinoObjectEventArgs>, Unit> {
            [global::System.Diagnostics.DebuggerNonUserCode]
            internal RhinoObjectAddUnsubscriber() {}
            public override Unit Invoke(global::System.EventHandler<global::Rhino.DocObjects.RhinoObjectEventArgs> eventDelegate) {
                global::Rhino.RhinoDoc.AddRhinoObject -= eventDelegate;
                return null;
            }
            internal static readonly RhinoObjectAddUnsubscriber Instance = new RhinoObjectAddUnsubscriber();
        }

        /// <summary>
        /// Adapts a curried callback taking a sender and `RhinoObjectEventArgs` to an
        /// `EventHandler` method. The add, delete and undelete events all use this argument type.
        /// </summary>
        [global::System.Serializable]
        internal sealed class RhinoObjectEventRelay {
            [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            public FSharpFunc<object, FSharpFunc<global::Rhino.DocObjects.RhinoObjectEventArgs, Unit>> callback;
            public RhinoObjectEventRelay(FSharpFunc<object, FSharpFunc<global::Rhino.DocObjects.RhinoObjectEventArgs, Unit>> callback) {
                this.callback = callback;
            }
            internal void Invoke(object delegateArg0, global::Rhino.DocObjects.RhinoObjectEventArgs delegateArg1) {
                FSharpFunc<object, global::Rhino.DocObjects.RhinoObjectEventArgs>.InvokeFast<Unit>(this.callback, delegateArg0, delegateArg1);
            }
        }

        /// <summary>
        /// Builds a new `EventHandler&lt;RhinoObjectEventArgs&gt;` around a new relay on each call.
        /// </summary>
        [global::System.Serializable]
        internal sealed class RhinoObjectEventHandlerFactory : FSharpFunc<FSharpFunc<object, FSharpFunc<global::Rhino.DocObjects.RhinoObjectEventArgs, Unit>>, global::System.EventHandler<global::Rhino.DocObjects.RhinoObjectEventArgs>> {
            [global::System.Diagnostics.DebuggerNonUserCode]
            internal RhinoObjectEventHandlerFactory() {}
            public override global::System.EventHandler<global::Rhino.DocObjects.RhinoObjectEventArgs> Invoke(FSharpFunc<object, FSharpFunc<global::Rhino.DocObjects.RhinoObjectEventArgs, Unit>> callback) {
                return new global::System.EventHandler<global::Rhino.DocObjects.RhinoObjectEventArgs>(new RhinoObjectEventRelay(callback).Invoke);
            }
            internal static readonly RhinoObjectEventHandlerFactory Instance = new RhinoObjectEventHandlerFactory();
        }

        /// <summary>
        /// Reacts to an added object by calling `changed` and then `touched` with the object's id
        /// and `true`. The delete and attribute handlers pass `false` instead.
        /// </summary>
        [global::System.Serializable]
        internal sealed class ObjectAddedHandler : FSharpFunc<global::Rhino.DocObjects.RhinoObjectEventArgs, Unit> {
            [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            public global::Caddis.Rhino.RhinoHost @this;
            public override Unit Invoke(global::Rhino.DocObjects.RhinoObjectEventArgs e) {
                this.@this.changed();
                this.@this.touched(e.ObjectId, true);
                return null;
            }
        }

        /// <summary>
        /// Adds a delegate to Rhino's static `RhinoDoc.DeleteRhinoObject` event.
        /// </summary>
        [global::System.Serializable]
        internal sealed class RhinoObjectDeleteSubscriber : FSharpFunc<global::System.EventHandler<global::Rhino.DocObjects.RhinoObjectEventArgs>, Unit> {
            [global::System.Diagnostics.DebuggerNonUserCode]
            internal RhinoObjectDeleteSubscriber() {}
            public override Unit Invoke(global::System.EventHandler<global::Rhino.DocObjects.RhinoObjectEventArgs> eventDelegate) {
                global::Rhino.RhinoDoc.DeleteRhinoObject += eventDelegate;
                return null;
            }
            internal static readonly RhinoObjectDeleteSubscriber Instance = new RhinoObjectDeleteSubscriber();
        }

        /// <summary>
        /// Removes a delegate from `RhinoDoc.DeleteRhinoObject`.
        /// </summary>
        [global::System.Serializable]
        internal sealed class RhinoObjectDeleteUnsubscriber : FSharpFunc<global::System.EventHandler<global::Rhino.DocObjects.RhinoObjectEventArgs>, Unit> {
            [global::System.Diagnostics.DebuggerNonUserCode]
            internal RhinoObjectDeleteUnsubscriber() {}
            public override Unit Invoke(global::System.EventHandler<global::Rhino.DocObjects.RhinoObjectEventArgs> eventDelegate) {
                global::Rhino.RhinoDoc.DeleteRhinoObject -= eventDelegate;
                return null;
            }
            internal static readonly RhinoObjectDeleteUnsubscriber Instance = new RhinoObjectDeleteUnsubscriber();
        }

        /// <summary>
        /// Reacts to a deleted object the same way as `ObjectAddedHandler`, except that it passes
        /// `false` to `touched`.
        /// </summary>
        [global::System.Serializable]
        internal sealed class ObjectDeletedHandler : FSharpFunc<global::Rhino.DocObjects.RhinoObjectEventArgs, Unit> {
            [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            public global::Caddis.Rhino.RhinoHost @this;
            public override Unit Invoke(global::Rhino.DocObjects.RhinoObjectEventArgs e) {
                this.@this.changed();
                this.@this.touched(e.ObjectId, false);
                return null;
            }
        }

        /// <summary>
        /// Adds a delegate to Rhino's static `RhinoDoc.ReplaceRhinoObject` event.
        /// </summary>
        [global::System.Serializable]
        internal sealed class ReplaceSubscriber : FSharpFunc<global::System.EventHandler<global::Rhino.DocObjects.RhinoReplaceObjectEventArgs>, Unit> {
            [global::System.Diagnostics.DebuggerNonUserCode]
            internal ReplaceSubscriber() {}
            public override Unit Invoke(global::System.EventHandler<global::Rhino.DocObjects.RhinoReplaceObjectEventArgs> eventDelegate) {
                global::Rhino.RhinoDoc.ReplaceRhinoObject += eventDelegate;
                return null;
            }
            internal static readonly ReplaceSubscriber Instance = new ReplaceSubscriber();
        }

        /// <summary>
        /// Removes a delegate from `RhinoDoc.ReplaceRhinoObject`.
        /// </summary>
        [global::System.Serializable]
        internal sealed class ReplaceUnsubscriber : FSharpFunc<global::System.EventHandler<global::Rhino.DocObjects.RhinoReplaceObjectEventArgs>, Unit> {
            [global::System.Diagnostics.DebuggerNonUserCode]
            internal ReplaceUnsubscriber() {}
            public override Unit Invoke(global::System.EventHandler<global::Rhino.DocObjects.RhinoReplaceObjectEventArgs> eventDelegate) {
                global::Rhino.RhinoDoc.ReplaceRhinoObject -= eventDelegate;
                return null;
            }
            internal static readonly ReplaceUnsubscriber Instance = new ReplaceUnsubscriber();
        }

        /// <summary>
        /// Adapts a curried callback taking a sender and `RhinoReplaceObjectEventArgs` to an
        /// `EventHandler` method.
        /// </summary>
        [global::System.Serializable]
        internal sealed class ReplaceEventRelay {
            [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            public FSharpFunc<object, FSharpFunc<global::Rhino.DocObjects.RhinoReplaceObjectEventArgs, Unit>> callback;
            public ReplaceEventRelay(FSharpFunc<object, FSharpFunc<global::Rhino.DocObjects.RhinoReplaceObjectEventArgs, Unit>> callback) {
                this.callback = callback;
            }
            internal void Invoke(object delegateArg0, global::Rhino.DocObjects.RhinoReplaceObjectEventArgs delegateArg1) {
                FSharpFunc<object, global::Rhino.DocObjects.RhinoReplaceObjectEventArgs>.InvokeFast<Unit>(this.callback, delegateArg0, delegateArg1);
            }
        }

        /// <summary>
        /// Builds a new `EventHandler&lt;RhinoReplaceObjectEventArgs&gt;` around a new relay on
        /// each call.
        /// </summary>
        [global::System.Serializable]
        internal sealed class ReplaceEventHandlerFactory : FSharpFunc<FSharpFunc<object, FSharpFunc<global::Rhino.DocObjects.RhinoReplaceObjectEventArgs, Unit>>, global::System.EventHandler<global::Rhino.DocObjects.RhinoReplaceObjectEventArgs>> {
            [global::System.Diagnostics.DebuggerNonUserCode]
            internal ReplaceEventHandlerFactory() {}
            public override global::System.EventHandler<global::Rhino.DocObjects.RhinoReplaceObjectEventArgs> Invoke(FSharpFunc<object, FSharpFunc<global::Rhino.DocObjects.RhinoReplaceObjectEventArgs, Unit>> callback) {
                return new global::System.EventHandler<global::Rhino.DocObjects.RhinoReplaceObjectEventArgs>(new ReplaceEventRelay(callback).Invoke);
            }
            internal static readonly ReplaceEventHandlerFactory Instance = new ReplaceEventHandlerFactory();
        }

        /// <summary>
        /// On a replace it only calls `changed`. It makes no `touched` call, so this handler adds
        /// no ids for replaced objects.
        /// </summary>
        [global::System.Serializable]
        internal sealed class ReplaceChangedHandler : FSharpFunc<global::Rhino.DocObjects.RhinoReplaceObjectEventArgs, Unit> {
            [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            public global::Caddis.Rhino.RhinoHost @this;
            public override Unit Invoke(global::Rhino.DocObjects.RhinoReplaceObjectEventArgs args) {
                this.@this.changed();
                return null;
            }
        }

        /// <summary>
        /// Adds a delegate to Rhino's static `RhinoDoc.UndeleteRhinoObject` event.
        /// </summary>
        [global::System.Serializable]
        internal sealed class UndeleteSubscriber : FSharpFunc<global::System.EventHandler<global::Rhino.DocObjects.RhinoObjectEventArgs>, Unit> {
            [global::System.Diagnostics.DebuggerNonUserCode]
            internal UndeleteSubscriber() {}
            public override Unit Invoke(global::System.EventHandler<global::Rhino.DocObjects.RhinoObjectEventArgs> eventDelegate) {
                global::Rhino.RhinoDoc.UndeleteRhinoObject += eventDelegate;
                return null;
            }
            internal static readonly UndeleteSubscriber Instance = new UndeleteSubscriber();
        }

        /// <summary>
        /// Removes a delegate from `RhinoDoc.UndeleteRhinoObject`.
        /// </summary>
        [global::System.Serializable]
        internal sealed class UndeleteUnsubscriber : FSharpFunc<global::System.EventHandler<global::Rhino.DocObjects.RhinoObjectEventArgs>, Unit> {
            [global::System.Diagnostics.DebuggerNonUserCode]
            internal UndeleteUnsubscriber() {}
            public override Unit Invoke(global::System.EventHandler<global::Rhino.DocObjects.RhinoObjectEventArgs> eventDelegate) {
                global::Rhino.RhinoDoc.UndeleteRhinoObject -= eventDelegate;
                return null;
            }
            internal static readonly UndeleteUnsubscriber Instance = new UndeleteUnsubscriber();
        }

        /// <summary>
        /// Takes `RhinoObjectEventArgs` and only calls `changed`. Unlike the add and delete
        /// handlers, it records no id through `touched`.
        /// </summary>
        [global::System.Serializable]
        internal sealed class ObjectChangedHandler : FSharpFunc<global::Rhino.DocObjects.RhinoObjectEventArgs, Unit> {
            [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            public global::Caddis.Rhino.RhinoHost @this;
            public override Unit Invoke(global::Rhino.DocObjects.RhinoObjectEventArgs args) {
                this.@this.changed();
                return null;
            }
        }

        /// <summary>
        /// Adds a delegate to Rhino's static `RhinoDoc.ModifyObjectAttributes` event.
        /// </summary>
        [global::System.Serializable]
        internal sealed class ModifyAttributesSubscriber : FSharpFunc<global::System.EventHandler<global::Rhino.DocObjects.RhinoModifyObjectAttributesEventArgs>, Unit> {
            [global::System.Diagnostics.DebuggerNonUserCode]
            internal ModifyAttributesSubscriber() {}
            public override Unit Invoke(global::System.EventHandler<global::Rhino.DocObjects.RhinoModifyObjectAttributesEventArgs> eventDelegate) {
                global::Rhino.RhinoDoc.ModifyObjectAttributes += eventDelegate;
                return null;
            }
            internal static readonly ModifyAttributesSubscriber Instance = new ModifyAttributesSubscriber();
        }

        /// <summary>
        /// Removes a delegate from `RhinoDoc.ModifyObjectAttributes`.
        /// </summary>
        [global::System.Serializable]
        internal sealed class ModifyAttributesUnsubscriber : FSharpFunc<global::System.EventHandler<global::Rhino.DocObjects.RhinoModifyObjectAttributesEventArgs>, Unit> {
            [global::System.Diagnostics.DebuggerNonUserCode]
            internal ModifyAttributesUnsubscriber() {}
            public override Unit Invoke(global::System.EventHandler<global::Rhino.DocObjects.RhinoModifyObjectAttributesEventArgs> eventDelegate) {
                global::Rhino.RhinoDoc.ModifyObjectAttributes -= eventDelegate;
                return null;
            }
            internal static readonly ModifyAttributesUnsubscriber Instance = new ModifyAttributesUnsubscriber();
        }

        /// <summary>
        /// Adapts a curried callback taking a sender and `RhinoModifyObjectAttributesEventArgs` to
        /// an `EventHandler` method.
        /// </summary>
        [global::System.Serializable]
        internal sealed class ModifyAttributesEventRelay {
            [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            public FSharpFunc<object, FSharpFunc<global::Rhino.DocObjects.RhinoModifyObjectAttributesEventArgs, Unit>> callback;
            public ModifyAttributesEventRelay(FSharpFunc<object, FSharpFunc<global::Rhino.DocObjects.RhinoModifyObjectAttributesEventArgs, Unit>> callback) {
                this.callback = callback;
            }
            internal void Invoke(object delegateArg0, global::Rhino.DocObjects.RhinoModifyObjectAttributesEventArgs delegateArg1) {
                FSharpFunc<object, global::Rhino.DocObjects.RhinoModifyObjectAttributesEventArgs>.InvokeFast<Unit>(this.callback, delegateArg0, delegateArg1);
            }
        }

        /// <summary>
        /// Builds a new `EventHandler&lt;RhinoModifyObjectAttributesEventArgs&gt;` around a new
        /// relay on each call.
        /// </summary>
        [global::System.Serializable]
        internal sealed class ModifyAttributesHandlerFactory : FSharpFunc<FSharpFunc<object, FSharpFunc<global::Rhino.DocObjects.RhinoModifyObjectAttributesEventArgs, Unit>>, global::System.EventHandler<global::Rhino.DocObjects.RhinoModifyObjectAttributesEventArgs>> {
            [global::System.Diagnostics.DebuggerNonUserCode]
            internal ModifyAttributesHandlerFactory() {}
            public override global::System.EventHandler<global::Rhino.DocObjects.RhinoModifyObjectAttributesEventArgs> Invoke(FSharpFunc<object, FSharpFunc<global::Rhino.DocObjects.RhinoModifyObjectAttributesEventArgs, Unit>> callback) {
                return new global::System.EventHandler<global::Rhino.DocObjects.RhinoModifyObjectAttributesEventArgs>(new ModifyAttributesEventRelay(callback).Invoke);
            }
            internal static readonly ModifyAttributesHandlerFactory Instance = new ModifyAttributesHandlerFactory();
        }

        /// <summary>
        /// On an attribute change it calls `changed`, then `touched` with the id read from
        /// `e.RhinoObject` and `false`, the same flag the delete handler uses.
        /// </summary>
        [global::System.Serializable]
        internal sealed class ModifyAttributesTouchHandler : FSharpFunc<global::Rhino.DocObjects.RhinoModifyObjectAttributesEventArgs, Unit> {
            [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            public global::Caddis.Rhino.RhinoHost @this;
            public override Unit Invoke(global::Rhino.DocObjects.RhinoModifyObjectAttributesEventArgs e) {
                this.@this.changed();
                this.@this.touched(e.RhinoObject.Id, false);
                return null;
            }
        }

        /// <summary>
        /// Adds a delegate to Rhino's static `RhinoDoc.LayerTableEvent`.
        /// </summary>
        [global::System.Serializable]
        internal sealed class LayerTableSubscriber : FSharpFunc<global::System.EventHandler<global::Rhino.DocObjects.Tables.LayerTableEventArgs>, Unit> {
            [global::System.Diagnostics.DebuggerNonUserCode]
            internal LayerTableSubscriber() {}
            public override Unit Invoke(global::System.EventHandler<global::Rhino.DocObjects.Tables.LayerTableEventArgs> eventDelegate) {
                global::Rhino.RhinoDoc.LayerTableEvent += eventDelegate;
                return null;
            }
            internal static readonly LayerTableSubscriber Instance = new LayerTableSubscriber();
        }

        /// <summary>
        /// Removes a delegate from `RhinoDoc.LayerTableEvent`.
        /// </summary>
        [global::System.Serializable]
        internal sealed class LayerTableUnsubscriber : FSharpFunc<global::System.EventHandler<global::Rhino.DocObjects.Tables.LayerTableEventArgs>, Unit> {
            [global::System.Diagnostics.DebuggerNonUserCode]
            internal LayerTableUnsubscriber() {}
            public override Unit Invoke(global::System.EventHandler<global::Rhino.DocObjects.Tables.LayerTableEventArgs> eventDelegate) {
                global::Rhino.RhinoDoc.LayerTableEvent -= eventDelegate;
                return null;
            }
            internal static readonly LayerTableUnsubscriber Instance = new LayerTableUnsubscriber();
        }

        /// <summary>
        /// Adapts a curried callback taking a sender and `LayerTableEventArgs` to an `EventHandler`
        /// method.
        /// </summary>
        [global::System.Serializable]
        internal sealed class LayerTableEventRelay {
            [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            public FSharpFunc<object, FSharpFunc<global::Rhino.DocObjects.Tables.LayerTableEventArgs, Unit>> callback;
            public LayerTableEventRelay(FSharpFunc<object, FSharpFunc<global::Rhino.DocObjects.Tables.LayerTableEventArgs, Unit>> callback) {
                this.callback = callback;
            }
            internal void Invoke(object delegateArg0, global::Rhino.DocObjects.Tables.LayerTableEventArgs delegateArg1) {
                FSharpFunc<object, global::Rhino.DocObjects.Tables.LayerTableEventArgs>.InvokeFast<Unit>(this.callback, delegateArg0, delegateArg1);
            }
        }

        /// <summary>
        /// Builds a new `EventHandler&lt;LayerTableEventArgs&gt;` around a new relay on each call.
        /// </summary>
        [global::System.Serializable]
        internal sealed class LayerTableHandlerFactory : FSharpFunc<FSharpFunc<object, FSharpFunc<global::Rhino.DocObjects.Tables.LayerTableEventArgs, Unit>>, global::System.EventHandler<global::Rhino.DocObjects.Tables.LayerTableEventArgs>> {
            [global::System.Diagnostics.DebuggerNonUserCode]
            internal LayerTableHandlerFactory() {}
            public override global::System.EventHandler<global::Rhino.DocObjects.Tables.LayerTableEventArgs> Invoke(FSharpFunc<object, FSharpFunc<global::Rhino.DocObjects.Tables.LayerTableEventArgs, Unit>> callback) {
                return new global::System.EventHandler<global::Rhino.DocObjects.Tables.LayerTableEventArgs>(new LayerTableEventRelay(callback).Invoke);
            }
            internal static readonly LayerTableHandlerFactory Instance = new LayerTableHandlerFactory();
        }

        /// <summary>
        /// Any layer table event only calls `changed`. No object id is recorded.
        /// </summary>
        [global::System.Serializable]
        internal sealed class LayerTableChangedHandler : FSharpFunc<global::Rhino.DocObjects.Tables.LayerTableEventArgs, Unit> {
            [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            public global::Caddis.Rhino.RhinoHost @this;
            public override Unit Invoke(global::Rhino.DocObjects.Tables.LayerTableEventArgs args) {
                this.@this.changed();
                return null;
            }
        }

        /// <summary>
        /// Carries work, the host and a `TaskCompletionSource`, so that the work can run somewhere
        /// else and its outcome can reach a waiting task. `Invoke` takes no arguments and returns
        /// nothing, which matches the `Action` delegate shape.
        /// </summary>
        [global::System.Serializable]
        internal sealed class RhinoHostTaskRunner<T> {
            [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            public global::Caddis.Rhino.RhinoHost @this;
            public FSharpFunc<Unit, T> Work;
            public global::System.Threading.Tasks.TaskCompletionSource<T> Completion;
            internal RhinoHostTaskRunner(global::Caddis.Rhino.RhinoHost host, FSharpFunc<Unit, T> work, global::System.Threading.Tasks.TaskCompletionSource<T> completion) {
                this.@this = host;
                this.Work = work;
                this.Completion = completion;
            }
            internal void Invoke() {
                try {
                    // The work runs through `RunWithUiDepth`, so commands it starts are marked
                    // UI-driven while it runs. Its return value completes the task.
                    this.Completion.SetResult(RhinoDocHelpers.RunWithUiDepth<T>(this.@this, this.Work, null));
                }
                catch (global::System.Exception exn) {
                    // An exception thrown by the work is stored on the task instead of escaping,
                    // so the code awaiting the task receives it.
                    this.Completion.SetException(exn);
                }
            }
        }

        /// <summary>
        /// Predicate that selects the object with the given id and returns whether `Select`
        /// succeeded. It changes the selection, so each time a sequence filtered by it is
        /// enumerated, the selection is made again.
        /// </summary>
        [global::System.Serializable]
        internal sealed class ObjectSelectPredicate : FSharpFunc<global::System.Guid, bool> {
            public global::Rhino.RhinoDoc doc;
            [global::System.Diagnostics.DebuggerNonUserCode]
            internal ObjectSelectPredicate(global::Rhino.RhinoDoc doc) {
                this.doc = doc;
            }
            public override bool Invoke(global::System.Guid id) {
                return this.doc.Objects.Select(id, true, true);
            }
        }

        /// <summary>
        /// Calls `checkWaiting` on the host with the run, the input timeout and the document serial
        /// captured in its fields.
        /// </summary>
        [global::System.Serializable]
        internal sealed class WaitCheckRunner : FSharpFunc<Unit, Unit> {
            [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            public global::Caddis.Rhino.RhinoHost @this;
            public global::Caddis.Run run;
            public FSharpOption<global::System.TimeSpan> inputTimeout;
            public global::System.UInt32 docSerial;
            public override Unit Invoke(Unit unitVar0) {
                try {
                    // Any exception from `checkWaiting` is caught and dropped here, so none
                    // reaches whoever invokes this function.
                    this.@this.checkWaiting(this.run, this.inputTimeout, this.docSerial);
                }
                catch (global::System.Exception) {
                }
                return null;
            }
        }

        /// <summary>
        /// Sets a shared F# reference cell to false. Every holder of the same cell sees the change,
        /// because the cell is held by reference, not copied.
        /// </summary>
        [global::System.Serializable]
        internal sealed class WatchingClearer : FSharpFunc<Unit, Unit> {
            public FSharpRef<bool> watching;
            [global::System.Diagnostics.DebuggerNonUserCode]
            internal WatchingClearer(FSharpRef<bool> watching) {
                this.watching = watching;
            }
            public override Unit Invoke(Unit unitVar0) {
                this.watching.contents = false;
                return null;
            }
        }

        /// <summary>
        /// Function that does nothing. `RunEndAction` puts it in `stopWatchingScript`, so a later
        /// call to that field has no effect.
        /// </summary>
        [global::System.Serializable]
        internal sealed class NoOpAction : FSharpFunc<Unit, Unit> {
            [global::System.Diagnostics.DebuggerNonUserCode]
            internal NoOpAction() {}
            public override Unit Invoke(Unit unitVar0) {
                return null;
            }
            internal static readonly NoOpAction Instance = new NoOpAction();
        }

        /// <summary>
        /// Adds a delegate to Rhino's static `Command.BeginCommand` event.
        /// </summary>
        [global::System.Serializable]
        internal sealed class BeginCommandSubscriber : FSharpFunc<global::System.EventHandler<global::Rhino.Commands.CommandEventArgs>, Unit> {
            [global::System.Diagnostics.DebuggerNonUserCode]
            internal BeginCommandSubscriber() {}
            public override Unit Invoke(global::System.EventHandler<global::Rhino.Commands.CommandEventArgs> eventDelegate) {
                global::Rhino.Commands.Command.BeginCommand += eventDelegate;
                return null;
            }
            internal static readonly BeginCommandSubscriber Instance = new BeginCommandSubscriber();
        }

        /// <summary>
        /// Removes a delegate from `Command.BeginCommand`.
        /// </summary>
        [global::System.Serializable]
        internal sealed class BeginCommandUnsubscriber : FSharpFunc<global::System.EventHandler<global::Rhino.Commands.CommandEventArgs>, Unit> {
            [global::System.Diagnostics.DebuggerNonUserCode]
            internal BeginCommandUnsubscriber() {}
            public override Unit Invoke(global::System.EventHandler<global::Rhino.Commands.CommandEventArgs> eventDelegate) {
                global::Rhino.Commands.Command.BeginCommand -= eventDelegate;
                return null;
            }
            internal static readonly BeginCommandUnsubscriber Instance = new BeginCommandUnsubscriber();
        }

        /// <summary>
        /// While a run is active, pushes one flag per command that starts: true if it started
        /// inside `RunWithUiDepth` and false otherwise. `ScriptCancelHandler` pops these flags last
        /// in, first out, so nested commands match their own flag. Example: A starts UI-driven and
        /// pushes true, then B starts inside A and pushes false. B's pop then yields false and A's
        /// yields true.
        /// </summary>
        [global::System.Serializable]
        internal sealed class ScriptCommandStartHandler : FSharpFunc<global::Rhino.Commands.CommandEventArgs, Unit> {
            [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            public global::Caddis.Rhino.RhinoHost @this;
            public override Unit Invoke(global::Rhino.Commands.CommandEventArgs args) {
                if (this.@this.runActive) {
                    bool uiDriven = this.@this.uiCallDepth > 0;
                    this.@this.scriptCommands.Push(uiDriven);
                    if (uiDriven) {
                        // Waiting state on the host is reset only when a UI-driven command starts.
                        // Commands that begin outside `RunWithUiDepth` leave it as it is.
                        this.@this.resetWaiting();
                    }
                }
                return null;
            }
        }

        [global::System.Serializable]
        internal sealed class ScriptCancelHandler : FSharpFunc<global::Rhino.Commands.CommandEventArgs, Unit> {
            [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            public global::Caddis.Rhino.RhinoHost @this;
            public override Unit Invoke(global::Rhino.Commands.CommandEventArgs e) {
                // The conditions short-circuit. `Pop` runs only during a run and only on a stack
                // that isn't empty, so it never throws on an empty stack. A popped false still
                // leaves the stack, but nothing else happens for it.
                if (this.@this.runActive && this.@this.scriptCommands.Count > 0 && this.@this.scriptCommands.Pop()) {
                    FSharpOption<global::System.Tuple<global::System.DateTime, global::System.String>> post = this.@this.cancelPosted;
                    // `cancelPosted` is an F# option, and null is None. A note is added only when
                    // a cancel was posted. The prompt text for the note comes from the tuple's
                    // second item.
                    if (post != null) {
                        global::System.String prompt = post.Value.Item2;
                        global::System.String command = e.CommandEnglishName;
                        // `cancelIgnored` picks which note is added: one for a command that stayed
                        // open until someone closed it in Rhino, or one for a command that Caddis
                        // cancelled at a prompt.
                        if (this.@this.cancelIgnored) {
                            this.@this.scriptNotes.Add("The command " + command + " that the script started showed a dialog or another window, which Caddis can't close, and waited until someone closed it in Rhino.");
                        }
                        else {
                            this.@this.scriptNotes.Add($"Caddis cancelled the command {command} that the script started, because it waited for input at the prompt '{prompt}'. The script went on after it. Give all inputs in the macro, or use caddis_command.");
                        }
                    }
                    // The reset runs for every UI-driven command that ends this way, whether or
                    // not a note was written.
                    this.@this.resetWaiting();
                }
                return null;
            }
        }

        /// <summary>
        /// Takes a command name and result pair and is true when the result is neither "Success"
        /// nor "Nothing". The comparison is exact and case-sensitive. `("Move", "Cancel")` gives
        /// true and `("Move", "Nothing")` gives false.
        /// </summary>
        [global::System.Serializable]
        internal sealed class IsFailedResultPredicate : FSharpFunc<global::System.Tuple<global::System.String, global::System.String>, bool> {
            [global::System.Diagnostics.DebuggerNonUserCode]
            internal IsFailedResultPredicate() {}
            public override bool Invoke(global::System.Tuple<global::System.String, global::System.String> tupledArg) {
                global::System.String r = tupledArg.Item2;
                return !global::System.String.Equals(r, "Success") ? !global::System.String.Equals(r, "Nothing") : false;
            }
            internal static readonly IsFailedResultPredicate Instance = new IsFailedResultPredicate();
        }

        /// <summary>
        /// Maps a Rhino object to its id. `GetSelectedIds` uses it.
        /// </summary>
        [global::System.Serializable]
        internal sealed class ObjectIdReader : FSharpFunc<global::Rhino.DocObjects.RhinoObject, global::System.Guid> {
            [global::System.Diagnostics.DebuggerNonUserCode]
            internal ObjectIdReader() {}
            public override global::System.Guid Invoke(global::Rhino.DocObjects.RhinoObject obj) {
                return obj.Id;
            }
            internal static readonly ObjectIdReader Instance = new ObjectIdReader();
        }

        /// <summary>
        /// Maps a `Guid` to its default `ToString()` text. `JoinIds` and `GetChangedIds` both use
        /// it.
        /// </summary>
        [global::System.Serializable]
        internal sealed class GuidTextConverter : FSharpFunc<global::System.Guid, string> {
            [global::System.Diagnostics.DebuggerNonUserCode]
            internal GuidTextConverter() {}
            public override string Invoke(global::System.Guid id) {
                return id.ToString();
            }
            internal static readonly GuidTextConverter Instance = new GuidTextConverter();
        }

        /// <summary>
        /// The inverse of `ObjectExists`: true when `FindId` finds no object for the id in the
        /// document.
        /// </summary>
        [global::System.Serializable]
        internal sealed class ObjectMissingPredicate : FSharpFunc<global::System.Guid, bool> {
            public global::Rhino.RhinoDoc doc;
            [global::System.Diagnostics.DebuggerNonUserCode]
            internal ObjectMissingPredicate(global::Rhino.RhinoDoc doc) {
                this.doc = doc;
            }
            public override bool Invoke(global::System.Guid id) {
                global::Rhino.DocObjects.RhinoObject obj = this.doc.Objects.FindId(id);
                return obj != null ? false : true;
            }
        }

        /// <summary>
        /// Tries to select the object and returns true when `Select` fails. Filtering ids with it
        /// selects every id it can as a side effect, and yields only the ids that could not be
        /// selected.
        /// </summary>
        [global::System.Serializable]
        internal sealed class ObjectUnselectedPredicate : FSharpFunc<global::System.Guid, bool> {
            public global::Rhino.RhinoDoc doc;
            [global::System.Diagnostics.DebuggerNonUserCode]
            internal ObjectUnselectedPredicate(global::Rhino.RhinoDoc doc) {
                this.doc = doc;
            }
            public override bool Invoke(global::System.Guid id) {
                return !this.doc.Objects.Select(id, true, true);
            }
        }

        /// <summary>
        /// Predicate for `GetChangedIds`. It keeps an id only when both tests pass: its
        /// `addedFirst` value on the host equals `wasAdded`, and whether it still exists in the
        /// document equals `stillExists`.
        /// </summary>
        [global::System.Serializable]
        internal sealed class ChangeFilter : FSharpFunc<global::System.Guid, bool> {
            [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            public global::Rhino.RhinoDoc doc;
            public bool wasAdded;
            public bool stillExists;
            [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            public global::Caddis.Rhino.RhinoHost @this;
            internal ChangeFilter(global::Rhino.RhinoDoc doc, bool wasAdded, bool stillExists, global::Caddis.Rhino.RhinoHost @this) {
                this.doc = doc;
                this.wasAdded = wasAdded;
                this.stillExists = stillExists;
                this.@this = @this;
            }
            public override bool Invoke(global::System.Guid id) {
                // The existence lookup runs only for ids whose `addedFirst` value matches. Ids
                // that fail the first test are rejected without a document lookup.
                if (this.@this.addedFirst[id] == this.wasAdded) {
                    return RhinoDocHelpers.ObjectExists(this.doc, id) == this.stillExists;
                }
                return false;
            }
        }

        /// <summary>
        /// Starts a run. It sets the run flags, opens an undo record when the run asks for one,
        /// resets the script state, starts the input watcher when a timeout is given, and shows the
        /// run border. `RunEndAction` undoes these steps and must follow it.
        /// </summary>
        [global::System.Serializable]
        internal sealed class RunStartAction : FSharpFunc<Unit, Unit> {
            public global::Caddis.Rhino.RhinoHost Host;
            public global::Caddis.Run run;
            [global::System.Diagnostics.DebuggerNonUserCode]
            internal RunStartAction(global::Caddis.Rhino.RhinoHost host, global::Caddis.Run run) {
                this.Host = host;
                this.run = run;
            }
            public override Unit Invoke(Unit unitVar0) {
                this.Host.runActive = true;
                // `RunEndAction` reads `docChanged` to decide whether the run keeps its undo
                // serial. Clearing it here stops a value from a previous run from carrying over.
                this.Host.docChanged = false;
                global::Rhino.RhinoDoc doc = global::Rhino.RhinoDoc.ActiveDoc;
                if (this.run.RecordUndo) {
                    if (doc != null) {
                        // The undo record is named "Caddis " followed by the run id. A serial of 0
                        // means no record was begun, and then the run's undo fields are left
                        // untouched.
                        global::System.UInt32 serial = doc.BeginUndoRecord("Caddis " + this.run.Id);
                        if (serial != 0U) {
                            this.run.UndoSerial = FSharpOption<global::System.UInt32>.Some(serial);
                            // The whole run is one undo record, so it counts as one step.
                            // `DocSerial` is stored so that `RunEndAction` and `UndoRun` can find
                            // this document even if another one becomes active.
                            this.run.UndoSteps = 1;
                            this.run.DocSerial = doc.RuntimeSerialNumber;
                        }
                    }
                }
                this.Host.beginCapture();
                // The command stack and notes from any earlier run are cleared before this run's
                // commands start, so the flags pushed and popped stay paired within this run.
                this.Host.scriptCommands.Clear();
                this.Host.scriptNotes.Clear();
                this.Host.resetWaiting();
                FSharpOption<global::System.TimeSpan> inputTimeout = this.run.InputTimeout;
                // The active document is read again here, not reused, and its serial is passed to
                // the watcher.
                doc = global::Rhino.RhinoDoc.ActiveDoc;
                if (inputTimeout != null) {
                    if (doc != null) {
                        // A watcher is started only when both a timeout and an active document
                        // exist. The stop function returned by `startWatching` is stored so that
                        // `RunEndAction` can call it.
                        this.Host.stopWatchingScript = this.Host.startWatching(this.run, this.run.InputTimeout, doc.RuntimeSerialNumber);
                    }
                }
                global::Caddis.Rhino.RunBorder.show(true);
                return null;
            }
        }

        [global::System.Serializable]
        internal sealed class RunEndAction : FSharpFunc<Unit, Unit> {
            public global::Caddis.Rhino.RhinoHost Host;
            public global::Caddis.Run run;
            [global::System.Diagnostics.DebuggerNonUserCode]
            internal RunEndAction(global::Caddis.Rhino.RhinoHost host, global::Caddis.Run run) {
                this.Host = host;
                this.run = run;
            }
            public override Unit Invoke(Unit unitVar0) {
                // Stops the watcher, then replaces the stop function with the no-op. If the end
                // action runs again, it does not call the old stop function a second time.
                this.Host.stopWatchingScript.Invoke(null);
                this.Host.stopWatchingScript = NoOpAction.Instance;
                // Notes gathered during the run move onto the run before `runActive` is cleared,
                // which stops the script command handlers from acting.
                foreach (string note in this.Host.scriptNotes) {
                    this.run.AddNote(note);
                }
                this.Host.runActive = false;
                // Captured output is taken and appended to the run's command line text before
                // capture is ended.
                this.run.CommandLine.Append(this.Host.takeCaptured());
                this.Host.endCapture();
                FSharpOption<global::System.UInt32> undoSerial = this.run.UndoSerial;
                if (undoSerial != null) {
                    global::System.UInt32 serial = undoSerial.Value;
                    global::Rhino.RhinoDoc runDoc = global::Rhino.RhinoDoc.FromRuntimeSerialNumber(this.run.DocSerial);
                    // The undo record is closed on the document it was opened on, found by the
                    // stored serial. If that document has closed, the close is skipped.
                    if (runDoc != null) {
                        runDoc.EndUndoRecord(serial);
                    }
                    if (!this.Host.docChanged) {
                        // When `docChanged` is still false at the end, the run's undo serial is
                        // dropped.
                        this.run.UndoSerial = null;
                    }
                }
                global::Rhino.RhinoDoc activeDoc = global::Rhino.RhinoDoc.ActiveDoc;
                if (activeDoc != null) {
                    // Redraw is turned back on for whichever document is active now, which may
                    // differ from the run's document.
                    activeDoc.Views.RedrawEnabled = true;
                }
                global::Caddis.Rhino.RunBorder.show(false);
                return null;
            }
        }

        /// <summary>
        /// Keeps layers that are not marked deleted. `BuildDocumentSummary` uses it so that deleted
        /// layers are not listed or counted.
        /// </summary>
        [global::System.Serializable]
        internal sealed class LayerNotDeletedPredicate : FSharpFunc<global::Rhino.DocObjects.Layer, bool> {
            [global::System.Diagnostics.DebuggerNonUserCode]
            internal LayerNotDeletedPredicate() {}
            public override bool Invoke(global::Rhino.DocObjects.Layer l) {
                return !l.IsDeleted;
            }
            internal static readonly LayerNotDeletedPredicate Instance = new LayerNotDeletedPredicate();
        }

        /// <summary>
        /// Maps a layer to its full path, in which nested layer names are joined by Rhino's "::"
        /// separator.
        /// </summary>
        [global::System.Serializable]
        internal sealed class LayerPathSelector : FSharpFunc<global::Rhino.DocObjects.Layer, string> {
            [global::System.Diagnostics.DebuggerNonUserCode]
            internal LayerPathSelector() {}
            public override string Invoke(global::Rhino.DocObjects.Layer layer) {
                return layer.FullPath;
            }
            internal static readonly LayerPathSelector Instance = new LayerPathSelector();
        }
    }
}
