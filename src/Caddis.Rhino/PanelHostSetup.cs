/*
 * Builds the one PanelHost that describes the Rhino panel: a name, help text for the thread-mode
 * setting, two labels, and the shared PanelServices instances it is wired to.
 */
using Microsoft.FSharp.Core;
using Caddis.UI;
using Caddis.Rhino;

namespace Caddis.Rhino
{
  internal static class PanelHostSetup
  {
    /// <summary>
    /// Arguments are positional, so their order must match PanelHost's constructor. Joining with
    /// "\n" turns each empty string into a blank line between paragraphs. The echo and
    /// cancel-waiting-commands setters are wrapped in Some, while the Unit-to-string slot gets
    /// None.
    /// </summary>
    internal static readonly PanelHost Host = new(
      "Rhino",
      string.Join(
        "\n",
        new[]
        {
          "UI thread: scripts run on Rhino's UI thread. Safest for RhinoCommon,",
          "but Rhino is blocked while a script runs, and a run can't be cancelled.",
          "",
          "Background thread: Rhino stays usable, runs can be cancelled and time out.",
          "Code that uses the Rhino UI must be wrapped in Caddis.Script.OnUi(fun () -> ...).",
          "",
          "Changing it starts a new F# session, values defined by earlier runs are lost."
        }
      ),
      FSharpOption<string>.Some("Rhino command line"),
      "objects",
      PanelServices.ServerGetter.Shared,
      PanelServices.StartAction.Shared,
      PanelServices.StopAction.Shared,
      PanelServices.CopyMcpCommandAction.Shared,
      PanelServices.CopyTokenAction.Shared,
      PanelServices.SetModeAction.Shared,
      PanelServices.SetAutoStartAction.Shared,
      PanelServices.SetListenOnLanAction.Shared,
      FSharpOption<FSharpFunc<bool, Unit>>.Some(PanelServices.SetEchoAction.Shared),
      FSharpOption<FSharpFunc<bool, Unit>>.Some(PanelServices.SetCancelWaitingCommandsAction.Shared),
      PanelServices.CancelAction.Shared,
      PanelServices.ResetAction.Shared,
      PanelServices.OpenUrlAction.Shared,
      PanelServices.ScriptPathPicker.Shared,
      FSharpOption<FSharpFunc<Unit, string>>.None,
      PanelServices.NoOpAction.Shared,
      PanelServices.PaletteProvider.Shared,
      PanelServices.ThemeSubscriber.Shared
    );
  }
}
