using System;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;

namespace Caddis
{
    /// <summary>
    /// The synchronous core of the tools: runs the requested work via the FSI host
    /// (on the UI thread where needed) and reports results as plain values and JSON nodes.
    /// </summary>
    public class CaddisService
    {
        /// <summary>
        /// 3000 ms, that is 3 seconds.
        /// </summary>
        private const int defaultInputTimeoutMs = 3000;

        internal SettingsStore store;
        internal RunRegistry runs;
        internal ICaddisHost host;
        internal CaddisSettings settings;
        internal FsiHost fsi;
        internal ApiDocs api;
        internal string version;

        public CaddisService(SettingsStore store, RunRegistry runs, ICaddisHost host, CaddisSettings settings, FsiHost fsi, ApiDocs api, string version)
        {
            this.store = store;
            this.runs = runs;
            this.host = host;
            this.settings = settings;
            this.fsi = fsi;
            this.api = api;
            this.version = version;
        }

        /// <summary>The default for how long a 'run_commands' call waits for the first prompt.</summary>
        public static int DefaultInputTimeoutMs => defaultInputTimeoutMs;

        public ICaddisHost Host => host;

        public FsiHost Fsi => fsi;

        public RunRegistry Runs => runs;

        public SettingsStore Store => store;

        public string Version => version;

        public CaddisSettings Settings => settings;

        public void UpdateSettings(FSharpFunc<CaddisSettings, CaddisSettings> f)
        {
            // The new settings are in memory before Save runs. If Save throws, they stay in use
            // without being persisted.
            settings = f.Invoke(settings);
            store.Save(settings);
        }

        /// <summary>Saves the thread mode and starts a new F# session in it.</summary>
        public Task SetMode(ThreadMode mode)
        {
            // The session reset starts before the settings are saved. The caller awaits the reset,
            // not the save.
            Task reset = fsi.SetMode(mode);
            UpdateSettings(FSharpFunc<CaddisSettings, CaddisSettings>.FromConverter(x =>
                new CaddisSettings(x.port, x.listenOnLan, x.autoStart, mode, x.echoOutput, x.cancelWaitingCommands, x.maxOutputChars, x.extraFsiArgs)));
            return reset;
        }

        /// <summary>
        /// Evaluates 'code', or the script file at 'path' (its content when no 'code' is given),
        /// with an optional timeout, and returns the started run.
        /// </summary>
        public Task<Run> StartEval(EvalArgs args)
        {
            var (script, filePath) = resolveCode(args.codeValue, args.pathValue);
            // A timeout of zero or less means no timeout.
            FSharpOption<TimeSpan> timeout =
                args.timeoutMsValue != null && args.timeoutMsValue.Value > 0
                    ? FSharpOption<TimeSpan>.Some(TimeSpan.FromMilliseconds(args.timeoutMsValue.Value))
                    : null;
            return fsi.Evaluate(new EvalRequest(script, filePath, args.recordUndoValue, timeout));
        }

        /// <summary>
        /// Runs scripting commands (leading '!' and whitespace are removed) and returns the started run.
        /// </summary>
        public Run StartCommands(CommandArgs args)
        {
            if (host.Info.mcpTexts.commandTexts == null)
                throw new Exception($"{host.Info.appNameValue} has no commands to run, use /eval instead.");
            string[] trimmed = args.commands
                .Select(c => c.TrimStart().TrimStart('!').TrimStart())
                .ToArray();
            // Entries that are blank after trimming are dropped. If none remain, the call is
            // rejected.
            string[] commands = ArrayModule.Filter(HelperFunctions.IsNonBlankFunc.Instance, trimmed);
            if (commands.Length == 0)
                throw new ArgumentException("Provide 'commands', e.g. [\"-_Line 0,0,0 10,0,0\"].", "commands");
            // A missing timeout means 3000 ms. An explicit 0 or a negative value means no timeout.
            int timeout = args.inputTimeoutMs != null ? args.inputTimeoutMs.Value : defaultInputTimeoutMs;
            return fsi.StartCommands(new CommandRequest(commands, args.select,
                timeout > 0 ? FSharpOption<TimeSpan>.Some(TimeSpan.FromMilliseconds(timeout)) : null));
        }

        /// <summary>
        /// Checks F# code or a file without side effects (see 'FsiHost.Check').
        /// 'code' is the code, or the file's content when 'path' is also given.
        /// </summary>
        public Task<Diagnostic[]> Check(FSharpOption<string> code, FSharpOption<string> path)
        {
            var (script, filePath) = resolveCode(code, path);
            return fsi.Check(script, filePath);
        }

        /// <summary>
        /// Describes a namespace, type or member by 'name' (with an optional 'filter'),
        /// or searches the documentation for 'search'.
        /// </summary>
        public string Describe(FSharpOption<string> name, FSharpOption<string> search, FSharpOption<string> filter)
        {
            FSharpOption<string> n = HelperFunctions.NonBlankOption(name);
            FSharpOption<string> s = HelperFunctions.NonBlankOption(search);
            // When both are given, name takes precedence over search. A blank name counts as
            // absent.
            if (n != null)
            {
                FSharpOption<string> f = HelperFunctions.NonBlankOption(filter);
                return api.Describe(n.Value, f != null ? f.Value : null);
            }
            if (s != null)
                return api.Search(s.Value);
            throw new ArgumentException("Provide 'name' of a namespace, type or member, e.g. 'System.IO', 'File' or 'File.ReadAllText', or 'search', e.g. 'offset'.", "name");
        }

        /// <summary>
        /// Exports geometry (of a selection or all objects) to the requested 3D file format
        /// (e.g. 'stl', '3dm', 'step') and returns the started run.
        /// </summary>
        public Run StartExport(string format, FSharpOption<string> name, ExportSelection selection)
        {
            // A format of " .STL" becomes "stl".
            string normalized = format == null ? "" : format.Trim().TrimStart('.').ToLowerInvariant();
            // Characters invalid in file names, such as '/', are rejected, since the format
            // becomes a file extension.
            if (normalized.Length == 0 || normalized.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
                throw new ArgumentException($"Invalid file format '{format}', use a file extension like 'stl', '3dm' or 'step'.", "format");
            string fileName =
                name != null && !string.IsNullOrWhiteSpace(name.Value)
                    ? safeFileName(name.Value)
                    : "export";
            return fsi.StartExport(normalized, fileName, selection);
        }

        /// <summary>The open dialog boxes and panels (may include dialogs owned by another process).</summary>
        public FSharpList<HostDialog> Dialogs()
        {
            try
            {
                return host.Dialogs();
            }
            catch (Exception)
            {
                // Errors while listing dialogs give an empty list instead of an exception.
                return FSharpList<HostDialog>.Empty;
            }
        }

        /// <summary>
        /// Presses a button ('OK', 'Cancel', etc.) of an open dialog (see 'dialogId' from
        /// 'get_dialogs') and returns a description of the result.
        /// </summary>
        public FSharpResult<string, string> PressDialogButton(FSharpOption<string> dialogId, string button)
        {
            if (string.IsNullOrWhiteSpace(button))
                throw new ArgumentException("Provide the name of the 'button' to press.", "button");
            // A missing dialogId is passed as an empty string.
            return host.PressDialogButton(dialogId != null ? dialogId.Value : "", button.Trim());
        }

        /// <summary>
        /// Undoes the given run, or else the latest finished one, on the UI thread.
        /// </summary>
        public Task<FSharpResult<string, string>> Undo(FSharpOption<string> runId)
        {
            // false means any run in progress refuses the undo, whatever its thread mode.
            failIfBusy(false);
            FSharpOption<Run> run = runId != null
                ? runs.TryGet(runId.Value)
                : ArrayModule.TryFind(HelperFunctions.IsUndoableRun.Instance, ArrayModule.Reverse(runs.order.ToArray()));
            if (run == null)
            {
                string message = runId != null ? $"Run '{runId.Value}' not found." : "There is no run with an undo record.";
                return Task.FromResult(FSharpResult<string, string>.NewError(message));
            }
            Run r = run.Value;
            // A run found by id may still be in progress.
            if (!r.IsFinished)
                return Task.FromResult(FSharpResult<string, string>.NewError($"Run '{r.id}' is still in progress."));
            return host.InvokeOnUi<FSharpResult<string, string>>(new HelperFunctions.UndoRunFunc(this, r));
        }

        /// <summary>Summarizes a run for 'list_runs'/'get_run_output'.</summary>
        public JsonNode RunSummary(Run r)
        {
            // Lines are trimmed so that indented comment lines are recognised before the first
            // code line is chosen.
            string[] lines = r.code.Split('\n').Select(s => s.Trim()).ToArray();
            FSharpOption<string> first = ArrayModule.TryFind<string>(HelperFunctions.IsNonCommentLine.Instance, lines);
            string firstLine = first != null ? first.Value : "";
            // Cut to 100 characters plus "...", so a 150-character line gives 103.
            firstLine = firstLine.Length > 100 ? firstLine.Substring(0, 100) + "..." : firstLine;
            return Json.obj(ListModule.OfArray(new[]
            {
                new Tuple<string, JsonNode>("id", Json.ofString(r.id)),
                new Tuple<string, JsonNode>("status", Json.ofString(RunStatusModule.toString(r.outcome.status))),
                new Tuple<string, JsonNode>("startedAt", Json.ofString(r.startedAt.ToString("o"))),
                new Tuple<string, JsonNode>("durationMs", JsonValue.Create((long)r.Duration.TotalMilliseconds)),
                new Tuple<string, JsonNode>("firstLine", Json.ofString(firstLine)),
            }));
        }

        /// <summary>
        /// With onlyUiThread true, only a current run in UiThread mode counts as busy. With false,
        /// any current run counts.
        /// </summary>
        internal void failIfBusy(bool onlyUiThread)
        {
            FSharpOption<Run> current = fsi.current;
            if (current != null)
            {
                Run r = current.Value;
                if (!onlyUiThread || r.mode.Equals(ThreadMode.UiThread))
                    throw new BusyException(r.id);
            }
        }

        /// <summary>
        /// Uses the given code or file content as the source, returning it with the absolute
        /// file path (if there is one) to resolve relative file names in it.
        /// </summary>
        internal Tuple<string, string> resolveCode(FSharpOption<string> code, FSharpOption<string> path)
        {
            // A blank path counts as absent. When both are given, code is the source and the path
            // only locates relative names.
            if (path != null && !string.IsNullOrWhiteSpace(path.Value))
            {
                // A relative path is resolved against the current directory.
                string filePath = Path.GetFullPath(path.Value);
                if (code != null)
                    return new Tuple<string, string>(code.Value, filePath);
                if (!File.Exists(filePath))
                    throw new ArgumentException($"File not found: {filePath}", "path");
                return new Tuple<string, string>(File.ReadAllText(filePath), filePath);
            }
            if (code != null)
                return new Tuple<string, string>(code.Value, null);
            throw new ArgumentException("Provide 'code' or 'path'.", "code");
        }

        /// <summary>Formats a string into something safe for use as a filename</summary>
        internal string safeFileName(string s)
        {
            char[] invalidChars = Path.GetInvalidFileNameChars();
            char[] chars = s.Trim().ToCharArray();
            // Each invalid character becomes '_', so the length after trimming is kept: "a/b"
            // gives "a_b".
            return new string(chars.Select(c => invalidChars.Contains(c) ? '_' : c).ToArray());
        }
    }
}
