/*
 * Implements the 'Caddis' command's prompt: each App action and setting becomes a command-line
 * option, seeded from the server's current settings and thread mode, and the picked option is
 * passed to the matching App function; Enter alone prints App.info instead.
 */
using Microsoft.FSharp.Core;
using Rhino.Commands;
using Rhino.Input.Custom;
using Caddis.Rhino;

namespace Caddis.Rhino
{
    internal static class CommandActions
    {
        /// <summary>The Rhino command 'Caddis': one of App's actions, picked as an option, or App.info with none.</summary>
        internal static Result RunCaddis(FSharpOption<CaddisServer> server, Unit unitVar)
        {
            // Reading Value needs the option to hold a server, so this is only called with a
            // loaded one.
            CaddisSettings settings = server.Value.Service.Settings;
            GetOption get = new GetOption();
            get.SetCommandPrompt("Caddis action, Enter for its state");
            // Enter without an option makes Get return GetResult.Nothing, which is handled below
            // as the state report.
            get.AcceptNothing(true);
            int start = get.AddOption("Start");
            int stop = get.AddOption("Stop");
            int copyMcpCommand = get.AddOption("CopyMcpCommand");
            int copyToken = get.AddOption("CopyToken");
            int newToken = get.AddOption("NewToken");
            // List index 0 is UI and 1 is Background, preselected from the session's current mode;
            // the dispatch maps the chosen index back the same way.
            int mode = get.AddOptionList("Mode", new[] { "UI", "Background" }, server.Value.Service.Fsi.Mode.IsUiThread ? 0 : 1);
            int reset = get.AddOption("Reset");
            int cancel = get.AddOption("Cancel");
            // Each toggle starts from the stored setting and is passed by ref, so once the person
            // clicks it, CurrentValue holds the new value that the dispatch passes on.
            OptionToggle autoStart = new OptionToggle(settings.autoStart, "Off", "On");
            OptionToggle listenOnLan = new OptionToggle(settings.listenOnLan, "Off", "On");
            OptionToggle echo = new OptionToggle(settings.echoOutput, "Off", "On");
            OptionToggle cancelWaiting = new OptionToggle(settings.cancelWaitingCommands, "Off", "On");
            int autoStartIndex = get.AddOptionToggle("AutoStart", ref autoStart);
            int listenOnLanIndex = get.AddOptionToggle("ListenOnLan", ref listenOnLan);
            int echoIndex = get.AddOptionToggle("EchoOutput", ref echo);
            int cancelWaitingIndex = get.AddOptionToggle("CancelWaitingCommands", ref cancelWaiting);
            GetResult result = get.Get();
            if (result == GetResult.Nothing)
            {
                RhinoLog.writeLine(App.info(server.Value));
                return Result.Success;
            }
            // Escape or any other result ends the command without changing anything.
            if (result != GetResult.Option)
            {
                return Result.Cancel;
            }
            CommandLineOption option = get.Option();
            // AddOption returned each option's index, so the picked index is matched against the
            // saved ones; an index matching none still returns Success.
            int picked = option.Index;
            if (picked == start) App.start();
            else if (picked == stop) App.stop();
            else if (picked == copyMcpCommand) App.copyMcpCommand();
            else if (picked == copyToken) App.copyToken();
            else if (picked == newToken) App.newToken();
            else if (picked == mode) App.setMode(option.CurrentListOptionIndex == 0 ? ThreadMode.UiThread : ThreadMode.Background);
            else if (picked == reset) App.reset();
            else if (picked == cancel) App.cancel();
            else if (picked == autoStartIndex) App.setAutoStart(autoStart.CurrentValue);
            else if (picked == listenOnLanIndex) App.setListenOnLan(listenOnLan.CurrentValue);
            else if (picked == echoIndex) App.setEcho(echo.CurrentValue);
            else if (picked == cancelWaitingIndex) App.setCancelWaitingCommands(cancelWaiting.CurrentValue);
            return Result.Success;
        }
    }
}
