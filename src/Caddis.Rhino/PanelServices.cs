/*
 * Adapts the plugin's App operations, the theme queries, URL opening and a script file picker into
 * F# function values that F# panel code can call. Each nested class derives from FSharpFunc,
 * overrides Invoke to forward to exactly one call, and exposes a single Shared instance, so
 * callers reuse the same object instead of allocating a closure each time. The Unit-returning
 * adapters return null because F# represents the unit value as null at runtime. The Host property
 * passes through the host held by PanelHostSetup.
 */
using System;
using Caddis.UI;
using Eto.Forms;
using Microsoft.FSharp.Core;

namespace Caddis.Rhino;

internal static partial class PanelServices
{
    /// <summary>
    /// The panel's <see cref="PanelHost"/> wired to the server lifecycle.
    /// </summary>
    internal static PanelHost Host
    {
        get
        {
            // This reads PanelHostSetup on every access and caches nothing, so it returns whatever
            // PanelHostSetup holds at call time.
            return PanelHostSetup.Host;
        }
    }

    [Serializable]
    internal sealed class ServerGetter : FSharpFunc<Unit, FSharpOption<CaddisServer>>
    {
        internal ServerGetter() { }

        /// <summary>
        /// App.server is already an F# option, so it is returned unchanged. An absent server comes
        /// back as None, which F# encodes as null.
        /// </summary>
        public override FSharpOption<CaddisServer> Invoke(Unit _) => App.server;

        /// <summary>
        /// The adapter has no fields, so one shared instance can serve every caller.
        /// </summary>
        internal static readonly ServerGetter Shared = new ServerGetter();
    }

    [Serializable]
    internal sealed class StartAction : FSharpFunc<Unit, Unit>
    {
        internal StartAction() { }

        /// <summary>
        /// App.start runs synchronously on the caller's thread, and any exception it throws reaches
        /// the F# caller.
        /// </summary>
        public override Unit Invoke(Unit _) { App.start(); return null!; }

        internal static readonly StartAction Shared = new StartAction();
    }

    [Serializable]
    internal sealed class StopAction : FSharpFunc<Unit, Unit>
    {
        internal StopAction() { }

        public override Unit Invoke(Unit _) { App.stop(); return null!; }

        internal static readonly StopAction Shared = new StopAction();
    }

    [Serializable]
    internal sealed class CopyMcpCommandAction : FSharpFunc<Unit, Unit>
    {
        internal CopyMcpCommandAction() { }

        public override Unit Invoke(Unit _) { App.copyMcpCommand(); return null!; }

        internal static readonly CopyMcpCommandAction Shared = new CopyMcpCommandAction();
    }

    [Serializable]
    internal sealed class CopyTokenAction : FSharpFunc<Unit, Unit>
    {
        internal CopyTokenAction() { }

        public override Unit Invoke(Unit _) { App.copyToken(); return null!; }

        internal static readonly CopyTokenAction Shared = new CopyTokenAction();
    }

    [Serializable]
    internal sealed class SetModeAction : FSharpFunc<ThreadMode, Unit>
    {
        internal SetModeAction() { }

        /// <summary>
        /// The chosen ThreadMode is passed straight through, with no validation here.
        /// </summary>
        public override Unit Invoke(ThreadMode m) { App.setMode(m); return null!; }

        internal static readonly SetModeAction Shared = new SetModeAction();
    }

    [Serializable]
    internal sealed class SetAutoStartAction : FSharpFunc<bool, Unit>
    {
        internal SetAutoStartAction() { }

        /// <summary>
        /// The boolean is forwarded as-is, so switching a setting on and then off calls
        /// setAutoStart twice with opposite values.
        /// </summary>
        public override Unit Invoke(bool on) { App.setAutoStart(on); return null!; }

        internal static readonly SetAutoStartAction Shared = new SetAutoStartAction();
    }

    [Serializable]
    internal sealed class SetListenOnLanAction : FSharpFunc<bool, Unit>
    {
        internal SetListenOnLanAction() { }

        public override Unit Invoke(bool on) { App.setListenOnLan(on); return null!; }

        internal static readonly SetListenOnLanAction Shared = new SetListenOnLanAction();
    }

    [Serializable]
    internal sealed class SetEchoAction : FSharpFunc<bool, Unit>
    {
        internal SetEchoAction() { }

        public override Unit Invoke(bool on) { App.setEcho(on); return null!; }

        internal static readonly SetEchoAction Shared = new SetEchoAction();
    }

    [Serializable]
    internal sealed class SetCancelWaitingCommandsAction : FSharpFunc<bool, Unit>
    {
        internal SetCancelWaitingCommandsAction() { }

        /// <summary>
        /// Like the other boolean setters, this one only relays the flag. Whatever
        /// setCancelWaitingCommands does with it happens inside App.
        /// </summary>
        public override Unit Invoke(bool on) { App.setCancelWaitingCommands(on); return null!; }

        internal static readonly SetCancelWaitingCommandsAction Shared = new SetCancelWaitingCommandsAction();
    }

    [Serializable]
    internal sealed class CancelAction : FSharpFunc<Unit, Unit>
    {
        internal CancelAction() { }

        public override Unit Invoke(Unit _) { App.cancel(); return null!; }

        internal static readonly CancelAction Shared = new CancelAction();
    }

    [Serializable]
    internal sealed class ResetAction : FSharpFunc<Unit, Unit>
    {
        internal ResetAction() { }

        public override Unit Invoke(Unit _) { App.reset(); return null!; }

        internal static readonly ResetAction Shared = new ResetAction();
    }

    [Serializable]
    internal sealed class OpenUrlAction : FSharpFunc<string, Unit>
    {
        internal OpenUrlAction() { }

        /// <summary>
        /// The string goes to Eto's Application.Open without any check, and that call asks the
        /// platform to open it.
        /// </summary>
        public override Unit Invoke(string url) { Application.Instance.Open(url); return null!; }

        internal static readonly OpenUrlAction Shared = new OpenUrlAction();
    }

    /// <summary>
    /// Deriving from the two-argument OptimizedClosures.FSharpFunc lets F# callers apply title and
    /// fileName in one call. This avoids building an intermediate partially applied function.
    /// </summary>
    [Serializable]
    internal sealed class ScriptPathPicker : Microsoft.FSharp.Core.OptimizedClosures.FSharpFunc<string, string, FSharpOption<string>>
    {
        internal ScriptPathPicker() { }

        /// <summary>
        /// The option result of pickScriptPath is returned unchanged.
        /// </summary>
        public override FSharpOption<string> Invoke(string title, string fileName) =>
            pickScriptPath(title, fileName);

        internal static readonly ScriptPathPicker Shared = new ScriptPathPicker();
    }

    [Serializable]
    internal sealed class NoOpAction : FSharpFunc<Unit, Unit>
    {
        internal NoOpAction() { }

        /// <summary>
        /// It returns unit and has no side effects, so it fits anywhere a unit callback is required
        /// but nothing should happen.
        /// </summary>
        public override Unit Invoke(Unit _) => null!;

        internal static readonly NoOpAction Shared = new NoOpAction();
    }

    [Serializable]
    internal sealed class PaletteProvider : FSharpFunc<Unit, PanelPalette>
    {
        internal PaletteProvider() { }

        /// <summary>
        /// PanelTheme.palette is called on every invocation, so each call reflects the palette at
        /// that moment rather than one captured at construction.
        /// </summary>
        public override PanelPalette Invoke(Unit _) => PanelTheme.palette();

        internal static readonly PaletteProvider Shared = new PaletteProvider();
    }

    [Serializable]
    internal sealed class ThemeSubscriber : FSharpFunc<FSharpFunc<Unit, Unit>, IDisposable>
    {
        internal ThemeSubscriber() { }

        /// <summary>
        /// The onChange callback is passed to PanelTheme.subscribe, and the IDisposable that
        /// subscribe returns goes back to the caller unchanged.
        /// </summary>
        public override IDisposable Invoke(FSharpFunc<Unit, Unit> onChange) => PanelTheme.subscribe(onChange);

        internal static readonly ThemeSubscriber Shared = new ThemeSubscriber();
    }
}
