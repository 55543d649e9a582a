// A stand-in for RhinoCommon's Rhino.Commands, written for Caddis: not Rhino's code. A command runs
// inside its own undo record (unless one is open already) between BeginCommand and EndCommand. The
// stand-in's own commands: Line and Point add a plain object (no geometry is computed), Delete
// removes the selected objects, Undo reverts the last undo record, ViewCaptureToFile writes a PNG
// of the active view. A command that needs input its script does not give waits at a prompt.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Rhino.DocObjects;

namespace Rhino.Commands
{
    /// <summary>
    /// Only four results. RhinoCommon's Result also has values such as UnknownCommand and
    /// ExitRhino.
    /// </summary>
    public enum Result { Success, Cancel, Nothing, Failure }

    public enum RunMode { Interactive, Scripted }

    public class CommandEventArgs : EventArgs
    {
        internal CommandEventArgs(string name, Result result)
        {
            CommandEnglishName = name;
            CommandResult = result;
        }

        public string CommandEnglishName { get; }

        public Result CommandResult { get; }
    }

    internal enum UndoRedoKind { BeginRecording, PurgeRecord, BeginUndo }

    public class UndoRedoEventArgs : EventArgs
    {
        readonly UndoRedoKind kind;

        internal UndoRedoEventArgs(UndoRedoKind kind, uint serial)
        {
            this.kind = kind;
            UndoSerialNumber = serial;
        }

        public uint UndoSerialNumber { get; }
        public bool IsBeginRecording => kind == UndoRedoKind.BeginRecording;
        public bool IsPurgeRecord => kind == UndoRedoKind.PurgeRecord;
        public bool IsBeginUndo => kind == UndoRedoKind.BeginUndo;
        public bool IsBeginRedo => false;
    }

    public abstract class Command
    {
        static readonly List<Command> commands = new List<Command>();
        static int running;

        static Command()
        {
            new LineCommand();
            new PointCommand();
            new DeleteCommand();
            new UndoCommand();
            new ViewCaptureToFileCommand();
        }

        /// A new command is known to Rhino by its name from then on.
        protected Command()
        {
            lock (commands)
            {
                commands.RemoveAll(c => string.Equals(c.EnglishName, EnglishName, StringComparison.OrdinalIgnoreCase));
                commands.Add(this);
            }
        }

        /// <summary>
        /// The name comes from the class name with a trailing "Command" cut off, so LineCommand
        /// gives Line. In RhinoCommon this property is abstract and each command must supply its
        /// own name.
        /// </summary>
        public virtual string EnglishName => GetType().Name.EndsWith("Command") ? GetType().Name[..^7] : GetType().Name;

        internal virtual bool RecordsUndo => true;

        protected abstract Result RunCommand(RhinoDoc doc, RunMode mode);

        public static event EventHandler<CommandEventArgs> BeginCommand;

        public static event EventHandler<CommandEventArgs> EndCommand;

        public static event EventHandler<UndoRedoEventArgs> UndoRedo;

        public static bool InCommand() => running > 0;

        internal static void RaiseUndoRedo(UndoRedoKind kind, uint serial) =>
            UndoRedo?.Invoke(null, new UndoRedoEventArgs(kind, serial));

        /// The command a script word names: its name with '-', '_' or '!' before it.
        internal static Command Find(string word)
        {
            string name = word.TrimStart('-', '_', '!');
            lock (commands)
                return commands.FirstOrDefault(c => string.Equals(c.EnglishName, name, StringComparison.OrdinalIgnoreCase));
        }

        internal static Result Execute(Command command, RunMode mode)
        {
            RhinoDoc doc = RhinoDoc.ActiveDoc;
            running++;
            BeginCommand?.Invoke(null, new CommandEventArgs(command.EnglishName, Result.Success));
            uint record = command.RecordsUndo ? doc.BeginUndoRecord(command.EnglishName) : 0;
            Result result;
            try
            {
                result = command.RunCommand(doc, mode);
            }
            catch (Exception e)
            {
                RhinoApp.WriteLine(command.EnglishName + " failed: " + e.Message);
                result = Result.Failure;
            }
            finally
            {
                if (record != 0)
                    doc.EndUndoRecord(record);
                running--;
            }
            EndCommand?.Invoke(null, new CommandEventArgs(command.EnglishName, result));
            return result;
        }

        /// Reads a point "x,y,z" (or "x,y") at a prompt; null when the command ends without one.
        internal static string GetPoint(string prompt, ref Result ended)
        {
            while (true)
            {
                string word = RhinoApp.NextInput(prompt);
                if (word == null || word.Length == 0 || RhinoApp.IsEnter(word))
                {
                    ended = word == null ? Result.Cancel : Result.Nothing;
                    return null;
                }
                string[] parts = word.Split(',');
                if (parts.Length is 2 or 3 && parts.All(p => double.TryParse(p, NumberStyles.Float, CultureInfo.InvariantCulture, out _)))
                    return parts.Length == 2 ? word + ",0" : word;
                RhinoApp.WriteLine("Point expected: " + word);
            }
        }
    }

    sealed class LineCommand : Command
    {
        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            Result ended = Result.Success;
            string start = GetPoint("Start of line", ref ended);
            string end = start == null ? null : GetPoint("End of line", ref ended);
            if (end == null)
                return ended;
            doc.Objects.Add(new RhinoObject(ObjectType.Curve, "line " + start + " " + end));
            return Result.Success;
        }
    }

    sealed class PointCommand : Command
    {
        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            Result ended = Result.Success;
            string at = GetPoint("Location of point object", ref ended);
            if (at == null)
                return ended;
            // Likewise this is only a text, not a point object with a location.
            doc.Objects.Add(new RhinoObject(ObjectType.Point, "point " + at));
            return Result.Success;
        }
    }

    sealed class DeleteCommand : Command
    {
        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            RhinoObject[] selected = doc.Objects.GetSelectedObjects(false, false).ToArray();
            if (selected.Length == 0)
            {
                // The stand-in can't pick objects: any input ends the command.
                return RhinoApp.NextInput("Select objects to delete") == null ? Result.Cancel : Result.Nothing;
            }
            foreach (RhinoObject o in selected)
                doc.Objects.Delete(o.Id, true);
            return Result.Success;
        }
    }

    sealed class UndoCommand : Command
    {
        internal override bool RecordsUndo => false;

        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            if (doc.UndoLast())
                return Result.Success;
            RhinoApp.WriteLine("Nothing to undo.");
            return Result.Nothing;
        }
    }

    /// -_ViewCaptureToFile "file.png" Width=800 Height=600 _Enter: a PNG of the active view.
    sealed class ViewCaptureToFileCommand : Command
    {
        internal override bool RecordsUndo => false;

        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            string path = RhinoApp.NextInput("Save file name");
            if (string.IsNullOrEmpty(path) || RhinoApp.IsEnter(path))
                return path == null ? Result.Cancel : Result.Nothing;
            Display.RhinoViewport viewport = doc.Views.ActiveView.ActiveViewport;
            int width = viewport.Size.Width, height = viewport.Size.Height;
            while (true)
            {
                string word = RhinoApp.NextInput("Image size ( Width=" + width + " Height=" + height + " )");
                if (word == null)
                    return Result.Cancel;
                if (word.Length == 0 || RhinoApp.IsEnter(word))
                    break;
                string[] option = word.TrimStart('_').Split('=');
                if (option.Length == 2 && int.TryParse(option[1], out int n) && n > 0 && option[0].Equals("Width", StringComparison.OrdinalIgnoreCase))
                    width = n;
                else if (option.Length == 2 && int.TryParse(option[1], out n) && n > 0 && option[0].Equals("Height", StringComparison.OrdinalIgnoreCase))
                    height = n;
                else
                    RhinoApp.WriteLine("Unknown option: " + word);
            }
            // This writes the object-count picture of Display.Png, not a rendered view as Rhino's
            // capture does.
            Display.Png.WriteView(path, width, height, doc.Objects.Count);
            return Result.Success;
        }
    }
}

namespace Rhino.Input.Custom
{
    /// <summary>
    /// Only three results. RhinoCommon's GetResult has many more, such as Number and Point, which
    /// this prompt never returns.
    /// </summary>
    public enum GetResult { Cancel, Nothing, Option }

    public class OptionToggle
    {
        internal readonly string offValue, onValue;

        public OptionToggle(bool initialValue, string offValue, string onValue)
        {
            CurrentValue = initialValue;
            this.offValue = offValue;
            this.onValue = onValue;
        }

        public bool CurrentValue { get; set; }
    }

    public class CommandLineOption
    {
        internal string[] listValues;
        internal OptionToggle toggle;

        public string EnglishName { get; internal set; }
        public int Index { get; internal set; }
        public int CurrentListOptionIndex { get; internal set; }
    }

    /// Asks for one of the command's options at the prompt: "Name", or "Name=Value" for a list
    /// or toggle option (a toggle given without a value flips).
    public class GetOption
    {
        string prompt = "";
        bool acceptNothing;
        readonly List<CommandLineOption> options = new List<CommandLineOption>();
        CommandLineOption picked;

        public void SetCommandPrompt(string prompt) => this.prompt = prompt;

        public void AcceptNothing(bool enable) => acceptNothing = enable;

        int add(CommandLineOption o)
        {
            o.Index = options.Count + 1;
            options.Add(o);
            return o.Index;
        }

        public int AddOption(string englishName) => add(new CommandLineOption { EnglishName = englishName });

        public int AddOptionList(string englishOptionName, IEnumerable<string> listValues, int listCurrentIndex) =>
            add(new CommandLineOption { EnglishName = englishOptionName, listValues = listValues.ToArray(), CurrentListOptionIndex = listCurrentIndex });

        public int AddOptionToggle(string englishName, ref OptionToggle toggleValue) =>
            add(new CommandLineOption { EnglishName = englishName, toggle = toggleValue });

        static string label(CommandLineOption o) =>
            o.listValues != null ? o.EnglishName + "=" + o.listValues[o.CurrentListOptionIndex]
            : o.toggle != null ? o.EnglishName + "=" + (o.toggle.CurrentValue ? o.toggle.onValue : o.toggle.offValue)
            : o.EnglishName;

        static bool named(string name, string word) => string.Equals(name, word.TrimStart('_'), StringComparison.OrdinalIgnoreCase);

        public GetResult Get()
        {
            while (true)
            {
                string word = RhinoApp.NextInput(prompt + " ( " + string.Join(" ", options.Select(label)) + " )");
                if (word == null)
                    return GetResult.Cancel;
                if (word.Length == 0 || RhinoApp.IsEnter(word))
                {
                    if (acceptNothing)
                        return GetResult.Nothing;
                    continue;
                }
                string[] parts = word.Split('=', 2);
                CommandLineOption o = options.FirstOrDefault(x => named(x.EnglishName, parts[0]));
                if (o == null)
                {
                    RhinoApp.WriteLine("Unknown option: " + word);
                    continue;
                }
                if (o.listValues != null)
                {
                    string value = parts.Length == 2 ? parts[1] : RhinoApp.NextInput(o.EnglishName + " ( " + string.Join(" ", o.listValues) + " )");
                    if (value == null)
                        return GetResult.Cancel;
                    int i = Array.FindIndex(o.listValues, v => named(v, value));
                    if (i < 0)
                    {
                        RhinoApp.WriteLine("Unknown value: " + value);
                        continue;
                    }
                    o.CurrentListOptionIndex = i;
                }
                else if (o.toggle != null)
                {
                    if (parts.Length == 1)
                        o.toggle.CurrentValue = !o.toggle.CurrentValue;
                    else if (named(o.toggle.onValue, parts[1]) || named(o.toggle.offValue, parts[1]))
                        o.toggle.CurrentValue = named(o.toggle.onValue, parts[1]);
                    else
                    {
                        RhinoApp.WriteLine("Unknown value: " + parts[1]);
                        continue;
                    }
                }
                picked = o;
                return GetResult.Option;
            }
        }

        public CommandLineOption Option() => picked;
    }
}
