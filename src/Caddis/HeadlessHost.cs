/*
 * Implements ICaddisHost for running without a host app: every InvokeOnUi call is handed to a
 * WorkerThread that each instance creates, and log lines go to standard error by default. The
 * static HostInfo supplies the MCP tool descriptions and accepts object ids that parse as GUIDs.
 * The hooks around a run do nothing and report success, while host-only features either throw or
 * return an Error result saying a host app is needed. Disposing closes the worker's queue to new
 * work.
 */
using System;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;

namespace Caddis;

// An ICaddisHost without a host app like Rhino or Revit. Code runs on one
// worker thread.

/// The host object of the headless server.
public class HeadlessHost : IDisposable, ICaddisHost {

  /// <summary>
  /// Every ICaddisHost.Log call goes through this field, so replacing it redirects all logging of
  /// this host.
  /// </summary>
  internal FSharpFunc<string, Unit> log = HeadlessDefaults.ErrorLogger.Instance;

  internal WorkerThread UiThread;

  public HeadlessHost() {
    // Each host creates its own worker, which stands in for the UI thread a host app would
    // provide; disposing the host closes its queue.
    UiThread = new WorkerThread("Caddis UI");
  }

  /// <summary>
  /// Shared by all instances; the id description and GuidValidator tell clients that object ids are
  /// GUIDs, and several tool texts state which features need a host app.
  /// </summary>
  internal static HostInfo info = new HostInfo(
    "Headless",
    "caddis",
    "CaddisServer.ClaudeMcpCommand",
    "an object id (a GUID)",
    HeadlessDefaults.GuidValidator.Instance,
    new McpTexts(
      string.Join("\n", new[] {
        "Caddis runs F# code in a persistent F# Interactive session, here without a host app.",
        "Values, functions and types defined in one caddis_eval call stay available in later calls until caddis_reset.",
        "Files saved to the folder Caddis.Script.OutDir are returned with the result, images inline."
      }),
      "Evaluates F# code in the persistent F# Interactive session and returns the result. Definitions stay available for later calls.",
      "Wrap the run in an undo record of the host app. Default: true.",
      FSharpOption<CommandToolTexts>.Some(new CommandToolTexts(
        "Runs commands of the host app. There is no host app here.",
        "The command macros.",
        "Ids (GUIDs) of objects to select before the first command.",
        "Cancel a command that waits this long for input. Default: 3000.")),
      "Looks up the types and members of the loaded assemblies and returns their signatures in F# syntax with their XML doc summaries.",
      "A namespace ('System.IO'), a type ('File') or a member ('File.ReadAllText').",
      "Returns the state of the F# session, the thread mode, the current run and versions of F# and .NET.",
      "Cancels the current run. Only runs in background mode can be cancelled.",
      "Sets on which thread code runs: 'ui' or 'background'. Changing the mode resets the session.",
      "Undoes the changes a run made. Needs a host app.",
      "Returns a PNG image of a view. Needs a host app.",
      "Name of the view.",
      "Name of a display mode.",
      "Exports objects to a file. Needs a host app.",
      "File extension of the format.",
      "Which objects to export. Default: 'all'.",
      "Ids (GUIDs) of the objects to export. Overrides 'objects'.",
      null));

  #region ICaddisHost

  HostInfo ICaddisHost.Info => info;

  string ICaddisHost.Description => "Headless (no host app)";

  string[] ICaddisHost.LibFolders => Array.Empty<string>();

  string[] ICaddisHost.References => Array.Empty<string>();

  /// <summary>
  /// Hands f to WorkerThread.Invoke and returns its task, so code run in 'ui' mode executes on that
  /// worker thread.
  /// </summary>
  Task<T> ICaddisHost.InvokeOnUi<T>(FSharpFunc<Unit, T> f) => UiThread.Invoke<T>(f);

  /// <summary>
  /// Null is the F# None, so the headless host never gives a reason to refuse a run.
  /// </summary>
  FSharpOption<string> ICaddisHost.CannotRunReason() => null;

  void ICaddisHost.BeforeRun(Run run) { }

  /// <summary>
  /// No undo record is kept, so every run ends with Ok here.
  /// </summary>
  FSharpResult<Unit, string> ICaddisHost.AfterRun(Run run, RunStatus status) =>
    FSharpResult<Unit, string>.NewOk(null);

  void ICaddisHost.Echo(OutputKind kind, string text) { }

  void ICaddisHost.Log(string msg) {
    log.Invoke(msg);
  }

  FSharpList<Tuple<string, JsonNode>> ICaddisHost.Status() => FSharpList<Tuple<string, JsonNode>>.Empty;

  /// <summary>
  /// Capture, export and command runs throw, whereas Undo and PressDialogButton return Error
  /// results.
  /// </summary>
  void ICaddisHost.CaptureView(string view, int width, int height, string displayMode, string outputPath) {
    throw new Exception("Capturing a viewport needs a host app like Rhino or Revit.");
  }

  void ICaddisHost.Export(ExportSelection selection, string outputPath) {
    throw new Exception("Exporting needs a host app like Rhino or Revit.");
  }

  FSharpResult<string, string> ICaddisHost.Undo(Run run) =>
    FSharpResult<string, string>.NewError("Undo needs a host app like Rhino or Revit.");

  FSharpList<HostDialog> ICaddisHost.Dialogs() => FSharpList<HostDialog>.Empty;

  FSharpResult<string, string> ICaddisHost.PressDialogButton(string dialog, string button) =>
    FSharpResult<string, string>.NewError("There is no host app with dialogs.");

  RunOutcome ICaddisHost.RunCommands(Run run, CommandRequest request) {
    throw new Exception("Running commands needs a host app like Rhino.");
  }

  #endregion

  void IDisposable.Dispose() {
    try {
      // Completing the queue stops it taking new work; any exception is swallowed so disposal does
      // not throw.
      UiThread.queue.CompleteAdding();
    } catch (Exception) {
    }
  }
}
