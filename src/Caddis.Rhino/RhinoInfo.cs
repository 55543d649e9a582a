/*
 * Describes the Rhino host to the Caddis server. HostMetadata's static constructor assembles the
 * MCP instructions and the tool and parameter descriptions into one McpTexts, then wraps it,
 * together with the host's names and an id validator, in a HostInfo. RhinoInfo exposes both
 * through properties, and GuidValidator checks whether a string parses as a GUID. The first read
 * of either property runs that constructor once; after that both properties return the same
 * objects.
 */
using System;
using Microsoft.FSharp.Core;

namespace Caddis.Rhino
{
    [Microsoft.FSharp.Core.CompilationMappingAttribute(Microsoft.FSharp.Core.SourceConstructFlags.Module)]
    public static class RhinoInfo
    {
        /// <summary>
        /// Reading this runs HostMetadata's static constructor if it has not run yet; it is also
        /// read from inside that constructor while Host is built.
        /// </summary>
        [Microsoft.FSharp.Core.CompilationMappingAttribute(Microsoft.FSharp.Core.SourceConstructFlags.Value)]
        internal static McpTexts McpDescriptions
        {
            get
            {
                return Caddis.Rhino.HostMetadata.McpTextCatalog;
            }
        }

        /// <summary>
        /// The host description handed to the server, built once, so every read returns the same
        /// instance.
        /// </summary>
        [Microsoft.FSharp.Core.CompilationMappingAttribute(Microsoft.FSharp.Core.SourceConstructFlags.Value)]
        public static HostInfo info
        {
            get
            {
                return Caddis.Rhino.HostMetadata.Host;
            }
        }

        /// <summary>
        /// An F# function value for checking ids: "3f2504e0-4f89-11d3-9a0c-0305e82c3301" and the
        /// same in braces pass, while "abc", an empty string and null give false.
        /// </summary>
        [Serializable]
        internal sealed class GuidValidator : FSharpFunc<string, bool>
        {
            [System.Diagnostics.DebuggerNonUserCode]
            internal GuidValidator()
            {
            }

            /// <summary>
            /// Only whether parsing succeeds counts; the parsed GUID is discarded.
            /// </summary>
            public override bool Invoke(string s)
            {
                System.Guid g;
                return System.Guid.TryParse(s, out g);
            }

            /// <summary>
            /// One shared instance; the function keeps no state, so the same object serves every
            /// call.
            /// </summary>
            internal static readonly RhinoInfo.GuidValidator Instance = new RhinoInfo.GuidValidator();
        }
    }
}

namespace Caddis.Rhino
{
    /// <summary>
    /// Holds the texts in static readonly fields that the static constructor sets once; the
    /// debugger's variable view hides them.
    /// </summary>
    internal static class HostMetadata
    {
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        internal static readonly Caddis.McpTexts McpTextCatalog;
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        internal static readonly Caddis.HostInfo Host;

        /// <summary>
        /// Runs once, on the first access to either field, and builds everything from string
        /// constants.
        /// </summary>
        static HostMetadata()
        {
            // The instruction sentences are joined with "\n", so each stands on its own line and
            // none follows the last; the longer descriptions below are joined with a single space
            // into one paragraph instead.
            string instructions = Microsoft.FSharp.Core.StringModule.Concat("\n", Microsoft.FSharp.Collections.FSharpList<string>.Cons("Caddis runs F# code inside a running Rhino 8 in a persistent F# Interactive session. A person is usually working in the same Rhino window.", Microsoft.FSharp.Collections.FSharpList<string>.Cons("Values, functions and types defined in one caddis_eval call stay available in later calls until caddis_reset.", Microsoft.FSharp.Collections.FSharpList<string>.Cons("RhinoCommon is referenced, e.g. use Rhino.RhinoDoc.ActiveDoc for the current document. caddis_status shows its units and tolerance, check them before creating geometry.", Microsoft.FSharp.Collections.FSharpList<string>.Cons("The result shows F# Interactive's output, with the types of new definitions and the value of the last expression, printfn output as stdout, and what was printed to the Rhino command line, e.g. by RhinoApp.WriteLine or commands run via RhinoApp.RunScript. Long output is shortened and saved to a file.", Microsoft.FSharp.Collections.FSharpList<string>.Cons("Each run is one undo step in Rhino, the views are redrawn after it. Files saved to the folder Caddis.Script.OutDir are returned with the result, images inline.", Microsoft.FSharp.Collections.FSharpList<string>.Cons("On the 'ui' thread (the default) Rhino is blocked while code runs and a run can't be cancelled: an endless loop freezes Rhino until it is killed.", Microsoft.FSharp.Collections.FSharpList<string>.Cons("For long or risky code switch to 'background' mode with caddis_set_mode, there timeoutMs and caddis_cancel stop a run.", Microsoft.FSharp.Collections.FSharpList<string>.Cons("caddis_eval returns after waitMs (default 50 s) with status 'running' if the run has not finished. It keeps running, wait for the result with caddis_get_run.", Microsoft.FSharp.Collections.FSharpList<string>.Cons("Don't show modal dialogs or wait for user input in scripts.", Microsoft.FSharp.Collections.FSharpList<string>.Cons("Look up RhinoCommon types and members you are not sure about with caddis_describe instead of guessing their names, overloads or parameter types.", Microsoft.FSharp.Collections.FSharpList<string>.Cons("caddis_command runs Rhino commands like typed at the command line, for what commands do well, e.g. _Zoom, _SetDisplayMode, _Make2D, or to read what _What, _Length or _Area print. Use caddis_eval for logic, loops and geometry math. A command run in caddis_eval via RhinoApp.RunScript must get all its inputs in the macro, otherwise it waits until someone gives them in Rhino, or Caddis cancels it if the person turned that on.", Microsoft.FSharp.Collections.FSharpList<string>.Cons("Use caddis_check to type-check code against the session without running it, and caddis_capture_viewport to see the result.", Microsoft.FSharp.Collections.FSharpList<string>.Empty)))))))))))));
            // Lists the statuses and result fields of an evaluation; it goes into McpTexts second,
            // right after the instructions.
            string evalDescription = Microsoft.FSharp.Core.StringModule.Concat(" ", Microsoft.FSharp.Collections.FSharpList<string>.Cons("Evaluates F# code in the persistent F# Interactive session inside Rhino and returns the result:", Microsoft.FSharp.Collections.FSharpList<string>.Cons("status ('ok', 'compileError', 'runtimeError', 'cancelled', 'timeout', 'rejected' or 'running'),", Microsoft.FSharp.Collections.FSharpList<string>.Cons("F# Interactive's output with the types of new definitions and the value of the last expression,", Microsoft.FSharp.Collections.FSharpList<string>.Cons("stdout, what was printed to the Rhino command line, stderr, compiler errors and warnings, the exception with the script line, and files saved to Caddis.Script.OutDir, images inline.", Microsoft.FSharp.Collections.FSharpList<string>.Cons("Definitions stay available for later calls. RhinoCommon is referenced. NuGet packages can be used via #r \"nuget: Name\".", Microsoft.FSharp.Collections.FSharpList<string>.Cons("Each run is one undo step in Rhino. In background mode code that uses the Rhino UI must be wrapped in Caddis.Script.OnUi(fun () -> ...).", Microsoft.FSharp.Collections.FSharpList<string>.Empty)))))));
            // Single-sentence descriptions are plain literals, since there is nothing to join.
            string undoRecordDescription = "Wrap the run in a Rhino undo record so that caddis_undo can revert it. Default: true.";
            // The command tool's texts: this one, the macro list, the select and the wait
            // descriptions are grouped into a CommandToolTexts and passed as Some, so this host
            // always provides them.
            string commandDescription = Microsoft.FSharp.Core.StringModule.Concat(" ", Microsoft.FSharp.Collections.FSharpList<string>.Cons("Runs Rhino commands as if typed at the Rhino command line, like a button macro.", Microsoft.FSharp.Collections.FSharpList<string>.Cons("Each item of 'commands' is one command with its inputs, they run one after the other until one does not succeed.", Microsoft.FSharp.Collections.FSharpList<string>.Cons("Use the scripted version of a command, with '-', where there is one: without it many commands open a dialog, which blocks Rhino until someone clicks.", Microsoft.FSharp.Collections.FSharpList<string>.Cons("Prefix command and option names with '_' for their English names. Commands work on the selected objects, see 'select'.", Microsoft.FSharp.Collections.FSharpList<string>.Cons("Returns the result of each command, the ids of the objects they created, changed and deleted, the selection if it changed,", Microsoft.FSharp.Collections.FSharpList<string>.Cons("and what they printed to the command line, e.g. the results of _What, _Length or _Area.", Microsoft.FSharp.Collections.FSharpList<string>.Cons("A command that waits for input which the macro does not give is cancelled, the result shows the prompt with its options.", Microsoft.FSharp.Collections.FSharpList<string>.Cons("Each command that changes the document is one undo step in Rhino, caddis_undo undoes all of a call. Not possible while a run is in progress.", Microsoft.FSharp.Collections.FSharpList<string>.Empty)))))))));
            // The quotes of the example array are escaped so they reach the reader exactly as
            // written.
            string commandsDescription = "The command macros, e.g. [\"-_Line 0,0,0 10,0,0\", \"_Zoom _All _Extents\"]. Inputs are separated by spaces: points as x,y,z, numbers, options with their value like '_Cap=_Yes', and '_Enter' to end a prompt.";
            string selectDescription = "Ids (GUIDs) of objects to select before the first command, replacing the selection.";
            string waitMsDescription = "Cancel a command that waits this long for input. 0 waits until the person in Rhino gives it, e.g. picks points for '_Pause'. Default: 3000.";
            // From here to idsDescription each text goes into McpTexts in the order it is
            // declared, after the command tool's group.
            string describeDescription = Microsoft.FSharp.Core.StringModule.Concat(" ", Microsoft.FSharp.Collections.FSharpList<string>.Cons("Looks up the types and members of the loaded assemblies, e.g. RhinoCommon, Eto or a NuGet package loaded via #r,", Microsoft.FSharp.Collections.FSharpList<string>.Cons("and returns their signatures in F# syntax with their XML doc summaries. Use it instead of guessing names, overloads or parameter types.", Microsoft.FSharp.Collections.FSharpList<string>.Cons("Works while a run is in progress.", Microsoft.FSharp.Collections.FSharpList<string>.Empty))));
            string nameDescription = "A namespace ('Rhino.Geometry': its types), a type ('Brep' or 'Rhino.Geometry.Brep': its members) or a member ('Brep.CreateFromBox': all overloads with docs).";
            string statusDescription = "Returns the state of the F# session (e.g. 'ready', 'evaluating'), the thread mode, the current run, versions of Rhino, F# and .NET, and the active document with its units, tolerance and layers.";
            string cancelDescription = "Cancels the current run. Only runs in background mode can be cancelled, and Rhino commands while they wait for input. Queued Script.OnUi calls are skipped; an already-started call must finish first. If the remaining background code does not stop within a few seconds the session is reset.";
            string modeDescription = "Sets on which thread code runs. 'ui': the Rhino UI thread, safest for RhinoCommon, but Rhino is blocked while code runs and runs can't be cancelled. 'background': a separate thread, runs can be cancelled and time out, Rhino stays responsive, UI calls must be wrapped in Caddis.Script.OnUi. Changing the mode resets the session.";
            string undoDescription = "Undoes the changes a run made to the Rhino document. Only works if no other changes were made in Rhino after the run.";
            string viewportDescription = "Returns a PNG image of a Rhino viewport, to see the result of a script. Not possible while a run on the UI thread is in progress.";
            string viewDescription = "Name of the view, e.g. 'Perspective' or 'Top'. Default: the active view.";
            string displayModeDescription = "Name of a display mode, e.g. 'Shaded', 'Rendered', 'Wireframe'. Default: the mode of the view.";
            string exportDescription = "Exports objects of the Rhino document to a file in any format Rhino can write, picked by file extension, except PDF: it opens Rhino's print dialog. Returns the paths of the written files.";
            string formatDescription = "File extension of the format, e.g. '3dm', 'stl', 'obj', 'step', 'iges', 'dwg', 'dxf', '3mf', 'fbx', 'gltf', 'svg'.";
            string scopeDescription = "Which objects to export. Default: 'all'.";
            // The GUID strings it asks for are the form GuidValidator accepts.
            string idsDescription = "A nonempty array of object ids (GUID strings) to export. Overrides 'objects'. Invalid or empty arrays are rejected.";
            McpTextCatalog = new Caddis.McpTexts(instructions, evalDescription, undoRecordDescription, Microsoft.FSharp.Core.FSharpOption<Caddis.CommandToolTexts>.Some(new Caddis.CommandToolTexts(commandDescription, commandsDescription, selectDescription, waitMsDescription)), describeDescription, nameDescription, statusDescription, cancelDescription, modeDescription, undoDescription, viewportDescription, viewDescription, displayModeDescription, exportDescription, formatDescription, scopeDescription, idsDescription, Microsoft.FSharp.Core.FSharpOption<string>.None);
            // Has to come after McpTextCatalog is assigned: RhinoInfo.McpDescriptions reads that
            // field while this constructor is still running, and reading it earlier would hand
            // HostInfo null.
            Host = new Caddis.HostInfo("Rhino", "caddis-rhino", "the Rhino command 'Caddis CopyMcpCommand'", "an object id (a GUID)", Caddis.Rhino.RhinoInfo.GuidValidator.Instance, Caddis.Rhino.RhinoInfo.McpDescriptions);
        }
    }
}
