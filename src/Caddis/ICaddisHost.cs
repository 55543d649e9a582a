using System;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;

namespace Caddis;

/// The host app Caddis runs in (Rhino, or none for the headless server): its texts,
/// its UI thread, what it does around a run and the tools that need the app.
[CompilationMapping(SourceConstructFlags.ObjectType)]
public interface ICaddisHost {
  HostInfo Info { get; }
  string Description { get; }
  /// Folders F# Interactive searches for #r and #load.
  string[] LibFolders { get; }
  /// Assemblies the F# session references besides the Caddis assembly.
  string[] References { get; }
  /// <summary>
  /// Runs f on the host's UI thread and completes with its result.
  /// </summary>
  Task<T> InvokeOnUi<T>(FSharpFunc<Unit, T> f);
  /// Why no run can start now, if so.
  FSharpOption<string> CannotRunReason();
  void BeforeRun(Run run);
  /// <summary>
  /// An Error carries a message after the run has ended with this status.
  /// </summary>
  FSharpResult<Unit, string> AfterRun(Run run, RunStatus status);
  /// Shows the output of a run in the host app while echoOutput is on.
  void Echo(OutputKind kind, string text);
  void Log(string msg);
  /// Host properties for caddis_status.
  FSharpList<Tuple<string, JsonNode>> Status();
  void CaptureView(string view, int width, int height, string displayMode, string outputPath);
  void Export(ExportSelection selection, string outputPath);
  /// <summary>
  /// Ok and Error both carry a text for the caller.
  /// </summary>
  FSharpResult<string, string> Undo(Run run);
  FSharpList<HostDialog> Dialogs();
  FSharpResult<string, string> PressDialogButton(string dialog, string button);
  RunOutcome RunCommands(Run run, CommandRequest request);

  /// Assemblies of the user's own code, which ApiDocs lists first.
  string[] priorityAssemblyPaths() => References;
}
