// A stand-in for RhinoCommon's Rhino.RhinoDoc and Rhino.DocObjects, written for Caddis: not Rhino's
// code. A document holds plain objects (an id, a kind, a description and a layer, no geometry),
// layers, a selection, views and undo records, and raises the object and undo events as they change.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Rhino.Commands;
using Rhino.Display;
using Rhino.DocObjects;
using Rhino.DocObjects.Tables;

namespace Rhino
{
    public enum UnitSystem { None, Millimeters, Centimeters, Meters, Inches, Feet }

    public class RhinoDoc
    {
        static readonly List<RhinoDoc> open = new List<RhinoDoc>();
        static uint docSerials, undoSerials;

        sealed class UndoRecord
        {
            internal uint serial;
            internal readonly List<Action> undo = new List<Action>();
        }

        UndoRecord recording;
        readonly List<UndoRecord> undoStack = new List<UndoRecord>();

        RhinoDoc()
        {
            RuntimeSerialNumber = ++docSerials;
            Objects = new ObjectTable(this);
            Layers = new LayerTable();
            Views = new ViewTable();
            lock (open)
                open.Add(this);
        }

        /// Rhino starts with one new, unsaved document.
        public static RhinoDoc ActiveDoc { get; } = new RhinoDoc();

        public static RhinoDoc FromRuntimeSerialNumber(uint serialNumber)
        {
            lock (open)
                return open.FirstOrDefault(d => d.RuntimeSerialNumber == serialNumber);
        }

        public static RhinoDoc[] OpenDocuments()
        {
            lock (open)
                return open.ToArray();
        }

        public uint RuntimeSerialNumber { get; }
        public string Name => "";
        public string Path => "";
        public UnitSystem ModelUnitSystem { get; set; } = UnitSystem.Millimeters;
        public double ModelAbsoluteTolerance { get; set; } = 0.001;
        public double ModelAngleToleranceDegrees { get; set; } = 1.0;
        public ObjectTable Objects { get; }
        public LayerTable Layers { get; }
        public ViewTable Views { get; }

        public static event EventHandler<RhinoObjectEventArgs> AddRhinoObject;
        public static event EventHandler<RhinoObjectEventArgs> DeleteRhinoObject;
        public static event EventHandler<RhinoObjectEventArgs> UndeleteRhinoObject;
        public static event EventHandler<RhinoReplaceObjectEventArgs> ReplaceRhinoObject;
        public static event EventHandler<RhinoModifyObjectAttributesEventArgs> ModifyObjectAttributes;
        public static event EventHandler<LayerTableEventArgs> LayerTableEvent;

        internal void Raise(EventHandler<RhinoObjectEventArgs> e, RhinoObject o) => e?.Invoke(this, new RhinoObjectEventArgs(o));
        internal void Added(RhinoObject o) => Raise(AddRhinoObject, o);
        internal void Deleted(RhinoObject o) => Raise(DeleteRhinoObject, o);
        internal void Undeleted(RhinoObject o) => Raise(UndeleteRhinoObject, o);

        /// Starts recording changes for one undo step; 0 while a record is open already.
        public uint BeginUndoRecord(string description)
        {
            if (recording != null)
                return 0;
            recording = new UndoRecord { serial = ++undoSerials };
            Command.RaiseUndoRedo(UndoRedoKind.BeginRecording, recording.serial);
            return recording.serial;
        }

        /// Ends the record; a record without changes is purged.
        public bool EndUndoRecord(uint undoRecordSerialNumber)
        {
            if (recording == null || recording.serial != undoRecordSerialNumber)
                return false;
            UndoRecord done = recording;
            recording = null;
            if (done.undo.Count == 0)
                Command.RaiseUndoRedo(UndoRedoKind.PurgeRecord, done.serial);
            else
                undoStack.Add(done);
            return true;
        }

        internal void Recorded(Action undo) => recording?.undo.Add(undo);

        /// Reverts the last undo record.
        internal bool UndoLast()
        {
            if (undoStack.Count == 0)
                return false;
            // The reverted record is dropped and no redo stack is kept, unlike Rhino, where an
            // undone step can be redone.
            UndoRecord last = undoStack[^1];
            undoStack.RemoveAt(undoStack.Count - 1);
            Command.RaiseUndoRedo(UndoRedoKind.BeginUndo, last.serial);
            for (int i = last.undo.Count - 1; i >= 0; i--)
                last.undo[i]();
            return true;
        }

        /// Writes the objects to a plain text file, whatever format the extension names.
        public bool Export(string filePath) => write(filePath, Objects.ToArray());

        public bool ExportSelected(string filePath) => write(filePath, Objects.GetSelectedObjects(false, false).ToArray());

        static bool write(string path, RhinoObject[] objects)
        {
            if (objects.Length == 0)
                return false;
            // Writes plain text whatever the extension, where Rhino writes the format the
            // extension names.
            File.WriteAllLines(path, objects.Select(o => o.Id + " " + o.ObjectType + " layer '" + o.layer + "': " + o.description)
                .Prepend($"Stand-in Rhino export ({System.IO.Path.GetExtension(path)}), {objects.Length} objects"));
            return true;
        }
    }
}

namespace Rhino.DocObjects
{
    public enum ObjectType { Point, Curve }

    public class RhinoObject
    {
        internal readonly string description;
        internal string layer;
        internal bool selected;

        internal RhinoObject(ObjectType type, string description)
        {
            ObjectType = type;
            this.description = description;
        }

        public Guid Id { get; } = Guid.NewGuid();
        public ObjectType ObjectType { get; }
        public bool IsDeleted { get; internal set; }
    }

    public class ObjectEnumeratorSettings { }

    public class RhinoObjectEventArgs : EventArgs
    {
        internal RhinoObjectEventArgs(RhinoObject o)
        {
            TheObject = o;
        }

        public RhinoObject TheObject { get; }
        public Guid ObjectId => TheObject.Id;
    }

    public class RhinoReplaceObjectEventArgs : EventArgs { }

    public class RhinoModifyObjectAttributesEventArgs : EventArgs
    {
        /// <summary>
        /// It has no setter, so it is always null here, while Rhino sets it to the modified object.
        /// </summary>
        public RhinoObject RhinoObject { get; }
    }

    public class Layer
    {
        internal Layer(string name)
        {
            FullPath = name;
        }

        public string FullPath { get; }
        public bool IsDeleted => false;
    }
}

namespace Rhino.DocObjects.Tables
{
    public class LayerTableEventArgs : EventArgs { }

    public class LayerTable : IEnumerable<Layer>
    {
        readonly List<Layer> layers = new List<Layer> { new Layer("Default") };

        public Layer CurrentLayer => layers[0];

        public IEnumerator<Layer> GetEnumerator() => layers.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// The objects of a document; deleted ones are kept for undo.
    public class ObjectTable : IEnumerable<RhinoObject>
    {
        readonly RhinoDoc doc;
        readonly List<RhinoObject> all = new List<RhinoObject>();

        internal ObjectTable(RhinoDoc doc)
        {
            this.doc = doc;
        }

        RhinoObject[] live()
        {
            lock (all)
                return all.Where(o => !o.IsDeleted).ToArray();
        }

        public int Count => live().Length;

        /// <summary>
        /// The filter is ignored and all live objects are counted, where Rhino counts only those
        /// the settings match.
        /// </summary>
        public int ObjectCount(ObjectEnumeratorSettings filter) => Count;

        public IEnumerator<RhinoObject> GetEnumerator() => ((IEnumerable<RhinoObject>)live()).GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        public RhinoObject FindId(Guid id) => live().FirstOrDefault(o => o.Id == id);

        internal void Add(RhinoObject o)
        {
            o.layer = doc.Layers.CurrentLayer.FullPath;
            lock (all)
                all.Add(o);
            doc.Recorded(() => { o.IsDeleted = true; doc.Deleted(o); });
            doc.Added(o);
        }

        public bool Delete(Guid objectId, bool quiet)
        {
            RhinoObject o = FindId(objectId);
            if (o == null)
                return false;
            o.IsDeleted = true;
            o.selected = false;
            doc.Recorded(() => { o.IsDeleted = false; doc.Undeleted(o); });
            doc.Deleted(o);
            return true;
        }

        /// <summary>
        /// syncHighlight is ignored and no selection event is raised, unlike Rhino, which raises
        /// RhinoDoc.SelectObjects.
        /// </summary>
        public bool Select(Guid objectId, bool select, bool syncHighlight)
        {
            RhinoObject o = FindId(objectId);
            if (o == null)
                return false;
            o.selected = select;
            return true;
        }

        public int UnselectAll()
        {
            RhinoObject[] selected = GetSelectedObjects(false, false).ToArray();
            foreach (RhinoObject o in selected)
                o.selected = false;
            return selected.Length;
        }

        public IEnumerable<RhinoObject> GetSelectedObjects(bool includeLights, bool includeGrips) => live().Where(o => o.selected);
    }

    public class ViewTable
    {
        readonly RhinoView[] views = { new RhinoView("Perspective"), new RhinoView("Top"), new RhinoView("Front"), new RhinoView("Right") };

        public bool RedrawEnabled { get; set; } = true;

        public RhinoView ActiveView { get; set; }

        internal ViewTable()
        {
            ActiveView = views[0];
        }

        public RhinoView Find(string mainViewportName, bool compareCase) =>
            views.FirstOrDefault(v => string.Equals(v.ActiveViewport.Name, mainViewportName, compareCase ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase));

        /// The stand-in draws nothing on screen: views show what they hold when captured.
        public void Redraw() { }
    }
}
