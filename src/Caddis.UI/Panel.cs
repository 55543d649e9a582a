/*
 * Two immutable records that carry data from a host into a panel's GUI. PanelPalette pairs a
 * dark-mode flag with an ordered list of named colours, and has value equality and a matching
 * hash. PanelHost bundles display strings with F# function values; the panel invokes these to read
 * host state or to trigger host actions. Neither type checks its inputs, so F# `None` options
 * arrive as null and must be checked before use.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Styling;
using Avalonia.Threading;
using AvaloniaEdit;

namespace Caddis.UI {

// Theme colours the host supplies to a panel.
[Serializable]
public sealed class PanelPalette : IEquatable<PanelPalette>
{
    internal bool isDark;
    /// <summary>
    /// Name and colour pairs stay in the order given, and duplicate names are kept. Equality
    /// compares the two lists element by element, so the same colours in another order make a
    /// different palette.
    /// </summary>
    internal Microsoft.FSharp.Collections.FSharpList<Tuple<string, Color>> colors;

    /// <summary>
    /// Read-only views over the internal fields. Outside this assembly a palette cannot change
    /// after construction.
    /// </summary>
    public bool IsDark => isDark;
    public Microsoft.FSharp.Collections.FSharpList<Tuple<string, Color>> Colors => colors;

    /// <summary>
    /// Tells the trimmer to keep this type's fields and properties whenever the constructor is
    /// kept, so reflection-based access still finds them after trimming.
    /// </summary>
    [System.Diagnostics.CodeAnalysis.DynamicDependency(System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.PublicFields | System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.NonPublicFields | System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.PublicProperties | System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(PanelPalette))]
    public PanelPalette(bool isDark, Microsoft.FSharp.Collections.FSharpList<Tuple<string, Color>> colors) {
        this.isDark = isDark;
        this.colors = colors;
    }

    /// <summary>
    /// The two-argument `Equals` resolves to the static `object.Equals`. It is true when both lists
    /// are null, false when only one is, and otherwise uses the list's own `Equals`, which compares
    /// items in order.
    /// </summary>
    public bool Equals(PanelPalette other) =>
        other is not null && isDark == other.isDark && Equals(colors, other.colors);

    /// <summary>
    /// Any non-PanelPalette object, including null, is unequal; a palette passes to the typed
    /// overload above.
    /// </summary>
    public override bool Equals(object obj) => obj is PanelPalette other && Equals(other);

    /// <summary>
    /// Mixes the same two fields that `Equals` compares, so equal palettes always give equal
    /// hashes.
    /// </summary>
    public override int GetHashCode() {
        int hash = 0;
        // The colour list's hash, or 0 when it is null, is added to shifted copies of the running
        // hash plus a fixed constant. With hash starting at 0, this step gives just the constant
        // plus the list's hash. Overflow wraps silently, since the arithmetic is unchecked.
        hash = -1640531527 + ((colors?.GetHashCode() ?? 0) + ((hash << 6) + (hash >> 2)));
        // The flag contributes 1 or 0 on top of shifts of the first result. The order matters:
        // swapping these two lines would change every hash value.
        hash = -1640531527 + ((isDark ? 1 : 0) + ((hash << 6) + (hash >> 2)));
        return hash;
    }
}

// Capability record the host hands to a panel GUI.
[Serializable]
public sealed class PanelHost
{
    internal string name;
    internal string modeTip;
    /// <summary>
    /// An F# option. `None` is null here, so read `.Value` only after a null check.
    /// </summary>
    internal Microsoft.FSharp.Core.FSharpOption<string> commandLineTitle;
    internal string changeNoun;
    /// <summary>
    /// Kept as a function rather than a value, so the result is obtained each time it is invoked
    /// instead of being fixed when the record is built. It may return `None`, which is null.
    /// </summary>
    internal Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.FSharpOption<CaddisServer>> server;
    /// <summary>
    /// Unit-to-unit callbacks like this one are run with `Invoke(null)`, because F# `unit` is
    /// passed as null from C#.
    /// </summary>
    internal Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit> start;
    internal Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit> stop;
    internal Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit> copyMcpCommand;
    internal Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit> copyToken;
    /// <summary>
    /// Receives the chosen ThreadMode value and returns unit.
    /// </summary>
    internal Microsoft.FSharp.Core.FSharpFunc<ThreadMode, Microsoft.FSharp.Core.Unit> setMode;
    internal Microsoft.FSharp.Core.FSharpFunc<bool, Microsoft.FSharp.Core.Unit> setAutoStart;
    internal Microsoft.FSharp.Core.FSharpFunc<bool, Microsoft.FSharp.Core.Unit> setListenOnLan;
    /// <summary>
    /// This one and `setCancelWaitingCommands` are optional. A null option means the host supplied
    /// no callback, so test it before calling `.Value.Invoke`.
    /// </summary>
    internal Microsoft.FSharp.Core.FSharpOption<Microsoft.FSharp.Core.FSharpFunc<bool, Microsoft.FSharp.Core.Unit>> setEcho;
    internal Microsoft.FSharp.Core.FSharpOption<Microsoft.FSharp.Core.FSharpFunc<bool, Microsoft.FSharp.Core.Unit>> setCancelWaitingCommands;
    internal Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit> cancel;
    internal Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit> reset;
    internal Microsoft.FSharp.Core.FSharpFunc<string, Microsoft.FSharp.Core.Unit> openUrl;
    /// <summary>
    /// A curried function of two strings: apply the first argument, then invoke the returned
    /// function with the second. A null result is `None`, meaning no path was produced.
    /// </summary>
    internal Microsoft.FSharp.Core.FSharpFunc<string, Microsoft.FSharp.Core.FSharpFunc<string, Microsoft.FSharp.Core.FSharpOption<string>>> pickScriptPath;
    /// <summary>
    /// Optional on two levels: the option may be null, and when present it holds a function
    /// yielding the string on demand.
    /// </summary>
    internal Microsoft.FSharp.Core.FSharpOption<Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit, string>> message;
    internal Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit> refreshed;
    /// <summary>
    /// Returns a PanelPalette on each call. Its value equality lets two results be compared
    /// directly.
    /// </summary>
    internal Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit, PanelPalette> palette;
    /// <summary>
    /// Takes a unit callback and returns an IDisposable, which the caller owns for as long as it
    /// holds the subscription.
    /// </summary>
    internal Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit>, IDisposable> subscribeTheme;

    /// <summary>
    /// Getter-only properties over the internal fields: code outside this assembly cannot reassign
    /// any capability after construction.
    /// </summary>
    public string Name => name;
    public string ModeTip => modeTip;
    public Microsoft.FSharp.Core.FSharpOption<string> CommandLineTitle => commandLineTitle;
    public string ChangeNoun => changeNoun;
    public Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.FSharpOption<CaddisServer>> Server => server;
    public Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit> Start => start;
    public Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit> Stop => stop;
    public Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit> CopyMcpCommand => copyMcpCommand;
    public Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit> CopyToken => copyToken;
    public Microsoft.FSharp.Core.FSharpFunc<ThreadMode, Microsoft.FSharp.Core.Unit> SetMode => setMode;
    public Microsoft.FSharp.Core.FSharpFunc<bool, Microsoft.FSharp.Core.Unit> SetAutoStart => setAutoStart;
    public Microsoft.FSharp.Core.FSharpFunc<bool, Microsoft.FSharp.Core.Unit> SetListenOnLan => setListenOnLan;
    public Microsoft.FSharp.Core.FSharpOption<Microsoft.FSharp.Core.FSharpFunc<bool, Microsoft.FSharp.Core.Unit>> SetEcho => setEcho;
    public Microsoft.FSharp.Core.FSharpOption<Microsoft.FSharp.Core.FSharpFunc<bool, Microsoft.FSharp.Core.Unit>> SetCancelWaitingCommands => setCancelWaitingCommands;
    public Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit> Cancel => cancel;
    public Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit> Reset => reset;
    public Microsoft.FSharp.Core.FSharpFunc<string, Microsoft.FSharp.Core.Unit> OpenUrl => openUrl;
    public Microsoft.FSharp.Core.FSharpFunc<string, Microsoft.FSharp.Core.FSharpFunc<string, Microsoft.FSharp.Core.FSharpOption<string>>> PickScriptPath => pickScriptPath;
    public Microsoft.FSharp.Core.FSharpOption<Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit, string>> Message => message;
    public Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit> Refreshed => refreshed;
    public Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit, PanelPalette> Palette => palette;
    public Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit>, IDisposable> SubscribeTheme => subscribeTheme;

    /// <summary>
    /// Same trimming guard as on PanelPalette, keeping all fields and properties reachable by
    /// reflection.
    /// </summary>
    [System.Diagnostics.CodeAnalysis.DynamicDependency(System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.PublicFields | System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.NonPublicFields | System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.PublicProperties | System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(PanelHost))]
    public PanelHost(
        string name, string modeTip, Microsoft.FSharp.Core.FSharpOption<string> commandLineTitle, string changeNoun,
        Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.FSharpOption<CaddisServer>> server,
        Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit> start,
        Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit> stop,
        Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit> copyMcpCommand,
        Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit> copyToken,
        Microsoft.FSharp.Core.FSharpFunc<ThreadMode, Microsoft.FSharp.Core.Unit> setMode,
        Microsoft.FSharp.Core.FSharpFunc<bool, Microsoft.FSharp.Core.Unit> setAutoStart,
        Microsoft.FSharp.Core.FSharpFunc<bool, Microsoft.FSharp.Core.Unit> setListenOnLan,
        Microsoft.FSharp.Core.FSharpOption<Microsoft.FSharp.Core.FSharpFunc<bool, Microsoft.FSharp.Core.Unit>> setEcho,
        Microsoft.FSharp.Core.FSharpOption<Microsoft.FSharp.Core.FSharpFunc<bool, Microsoft.FSharp.Core.Unit>> setCancelWaitingCommands,
        Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit> cancel,
        Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit> reset,
        Microsoft.FSharp.Core.FSharpFunc<string, Microsoft.FSharp.Core.Unit> openUrl,
        Microsoft.FSharp.Core.FSharpFunc<string, Microsoft.FSharp.Core.FSharpFunc<string, Microsoft.FSharp.Core.FSharpOption<string>>> pickScriptPath,
        Microsoft.FSharp.Core.FSharpOption<Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit, string>> message,
        Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit> refreshed,
        Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit, PanelPalette> palette,
        Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit>, IDisposable> subscribeTheme) {
        // Every argument is stored exactly as given, with no null or option checks. Missing
        // options therefore surface only when the panel reads them.
        this.name = name; this.modeTip = modeTip; this.commandLineTitle = commandLineTitle; this.changeNoun = changeNoun;
        this.server = server; this.start = start; this.stop = stop; this.copyMcpCommand = copyMcpCommand; this.copyToken = copyToken;
        this.setMode = setMode; this.setAutoStart = setAutoStart; this.setListenOnLan = setListenOnLan;
        this.setEcho = setEcho; this.setCancelWaitingCommands = setCancelWaitingCommands; this.cancel = cancel; this.reset = reset;
        this.openUrl = openUrl; this.pickScriptPath = pickScriptPath; this.message = message; this.refreshed = refreshed;
        this.palette = palette; this.subscribeTheme = subscribeTheme;
    }
}
}
