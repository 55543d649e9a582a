/*
 * Static commands that act on a shared Caddis server option by handing a lambda to withServer,
 * which returns F# unit as null. The commands report through RhinoLog. They start and stop the
 * server, switch the F# session's thread mode or reset it, change stored settings by rebuilding
 * the settings record, and copy the MCP command or the token. shutdown cancels a script still
 * running and then stops serving before Rhino quits.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.FSharp.Core;
using Rhino;

namespace Caddis.Rhino;

public static partial class App
{
    /// <summary>
    /// Running server instance, if any.
    /// </summary>
    public static FSharpOption<CaddisServer> server
    {
        // Reads and writes go through ServerHolder, so the option is shared state. A null value
        // stands for F# None, meaning there is no server.
        get => ServerHolder.Server;
        set => ServerHolder.Server = value;
    }

    /// <summary>
    /// Builds a status text from three parts: the listening state with both URLs, the F# session
    /// state with its thread, and the token file path. The parts are joined with the platform
    /// newline.
    /// </summary>
    public static string info(CaddisServer s)
    {
        var lines = new List<string>();

        if (s.IsRunning)
        {
            lines.Add("Caddis is listening on " + s.Url + " , MCP endpoint: " + s.McpUrl);
        }
        else
        {
            lines.Add("Caddis is stopped.");
        }

        lines.Add(
            "F# session: " + FsiStateModule.toString(s.Service.Fsi.State) + ", runs on: " + (s.Service.Fsi.Mode.IsUiThread ? "ui" : "background") + " thread");
        lines.Add("Token file: " + s.TokenPath);

        return string.Join(Environment.NewLine, lines);
    }

    public static void start() => withServer(FuncConvert.FromFunc<CaddisServer, Unit>(s =>
    {
        FSharpResult<string, string> result = s.Start();
        // On Ok the value is logged as the address, and again with /mcp appended as the MCP
        // endpoint. On Error the message is logged on its own line.
        if (result.IsOk)
            RhinoLog.writeLine("Caddis is listening on " + result.ResultValue + " , MCP endpoint: " + result.ResultValue + "/mcp");
        else
            RhinoLog.writeLine("Caddis could not start:" + Environment.NewLine + result.ErrorValue);
        return null;
    }));

    public static void stop() => withServer(FuncConvert.FromFunc<CaddisServer, Unit>(s =>
    {
        s.Stop();
        RhinoLog.writeLine("Caddis stopped.");
        return null;
    }));

    public static void setMode(ThreadMode m) => withServer(FuncConvert.FromFunc<CaddisServer, Unit>(s =>
    {
        var old = s.Service.Fsi.Mode;

        // Only a real change of mode runs the action, so choosing the current mode leaves the
        // session untouched.
        if (!old.Equals(m))
        {
            runAction(("scripts run on the " + (m.IsUiThread ? "ui" : "background") + " thread now, a new F# session was started."), FuncConvert.FromFunc<Unit, Task>(unitVar0 => s.Service.SetMode(m)));
        }
        return null;
    }));

    public static void reset() => withServer(FuncConvert.FromFunc<CaddisServer, Unit>(s =>
        {
            runAction("a new F# session was started.", FuncConvert.FromFunc<Unit, Task>(unitVar0 => s.Service.Fsi.Reset()));
            return null;
        }
    ));

    public static void cancel() => withServer(FuncConvert.FromFunc<CaddisServer, Unit>(s =>
    {
        var result = s.Service.Fsi.Cancel(null);
        // Both outcomes are logged the same way, with the Ok text or the Error text after the
        // prefix.
        RhinoLog.writeLine("Caddis: " + (result.IsOk ? result.ResultValue : result.ErrorValue));
        return null;
    }));

    public static void setAutoStart(bool on) => withServer(FuncConvert.FromFunc<CaddisServer, Unit>(s =>
    {
        // The record is rebuilt through its constructor, copying every field except autoStart. The
        // arguments must keep the record's field order, or another setting would be overwritten.
        s.Service.UpdateSettings(FuncConvert.FromFunc<CaddisSettings, CaddisSettings>(x =>
            new CaddisSettings(x.port, x.listenOnLan, on, x.threadMode, x.echoOutput, x.cancelWaitingCommands, x.maxOutputChars, x.extraFsiArgs)
        ));

        return null;
    }));

    public static void setEcho(bool on) => withServer(FuncConvert.FromFunc<CaddisServer, Unit>(s =>
    {
        s.Service.UpdateSettings(FuncConvert.FromFunc<CaddisSettings, CaddisSettings>(x =>
            new CaddisSettings(x.port, x.listenOnLan, x.autoStart, x.threadMode, on, x.cancelWaitingCommands, x.maxOutputChars, x.extraFsiArgs)
        ));

        return null;
    }));

    public static void setCancelWaitingCommands(bool on) => withServer(FuncConvert.FromFunc<CaddisServer, Unit>(s =>
    {
        s.Service.UpdateSettings(FuncConvert.FromFunc<CaddisSettings, CaddisSettings>(x =>
            new CaddisSettings(x.port, x.listenOnLan, x.autoStart, x.threadMode, x.echoOutput, on,  x.maxOutputChars, x.extraFsiArgs)
        ));

        return null;
    }));

    public static void setListenOnLan(bool on) => withServer(FuncConvert.FromFunc<CaddisServer, Unit>(s =>
    {
        // The setting is compared first, so an unchanged value neither rewrites the settings nor
        // prints the restart hint.
        if (s.Service.Settings.listenOnLan != on)
        {
            s.Service.UpdateSettings(FuncConvert.FromFunc<CaddisSettings, CaddisSettings>(x => new CaddisSettings(x.port, on, x.autoStart, x.threadMode, x.echoOutput, x.cancelWaitingCommands, x.maxOutputChars, x.extraFsiArgs)));
            if (s.IsRunning)
                RhinoLog.writeLine("Caddis: stop and start the server to apply the network setting.");
        }

        return null;
    }));

    public static void copyMcpCommand() => withServer(FuncConvert.FromFunc<CaddisServer, Unit>(s =>
    {
        // Copying needs a running server; otherwise only a hint is logged.
        if (s.IsRunning)
        {
            copyToClipboard(s.ClaudeMcpCommand);
            RhinoLog.writeLine("Caddis: copied the 'claude mcp add ...' command with the token to the clipboard.");
        }
        else
            RhinoLog.writeLine("Caddis: start the server first.");

        return null;
    }));

    public static void copyToken() => withServer(FuncConvert.FromFunc<CaddisServer, Unit>(s =>
    {
        copyToClipboard(s.Token);
        RhinoLog.writeLine("Caddis: copied the token to the clipboard.");

        return null;
    }));

    public static void newToken() => withServer(FuncConvert.FromFunc<CaddisServer, Unit>(s =>
    {
        // Clients still holding the old token must be reconfigured, as the log line tells the
        // user.
        s.NewToken();
        RhinoLog.writeLine("Caddis: created a new token, the old one does not work anymore. Update your MCP client config.");

        return null;
    }));

    /// <summary>Stop serving before Rhino quits, abandon a script still running in Rhino.</summary>
    public static void shutdown()
    {
        if (server is null) return;

        var s = server.Value;

        var current = s.Service.Fsi.Current;
        // The current run is cancelled before Stop, so a script still executing is abandoned
        // rather than left running.
        if (current is not null)
            s.Service.Fsi.CancelRun(current.Value);

        s.Stop();
    }
}
