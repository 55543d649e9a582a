/*
 * Shows the Caddis panel in a desktop window for a CaddisServer built over a HeadlessHost and a
 * SettingsStore. Main sets Avalonia up with platform detection and wraps the server in a PanelHost
 * whose capabilities are C# lambdas adapted to F# functions. It then runs the dispatcher loop
 * until the window closes, and stops the server after that. The static note is shared state:
 * start, cancel and session actions write failure text into it, and the panel reads it back
 * through the host's message function on each refresh. PickScriptPath returns synchronously by
 * pumping a nested dispatcher loop until the save dialog's task ends.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Media;
using Avalonia.Platform.Storage;
using Avalonia.Styling;
using Avalonia.Threading;
using Caddis;
using Caddis.UI;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;

namespace Caddis.UI.Example;

// The Caddis panel in a desktop window, for a headless Caddis server (the user's settings).
public static class Program {
  /// <summary>
  /// Text the panel shows as its message. Continuations may write it off the UI thread. An empty
  /// string means nothing to show, because PanelView hides the message when its text is null or
  /// empty.
  /// </summary>
  static string note = "";

  /// <summary>
  /// Adapts an Action to an F# unit -&gt; unit function; returning null stands for F#'s unit value.
  /// </summary>
  static FSharpFunc<Unit, Unit> Do(Action a) => FSharpFunc<Unit, Unit>.FromConverter(_ => { a(); return null; });

  /// <summary>
  /// Builds a checkbox setter: UpdateSettings receives a function that takes the current settings,
  /// not a finished value. That function passes those settings and the checkbox state 'on' to
  /// 'set', which returns the new CaddisSettings.
  /// </summary>
  static FSharpFunc<bool, Unit> Setting(CaddisServer server, Func<CaddisSettings, bool, CaddisSettings> set) =>
    FSharpFunc<bool, Unit>.FromConverter(on => {
      server.Service.UpdateSettings(FSharpFunc<CaddisSettings, CaddisSettings>.FromConverter(s => set(s, on)));
      return null;
    });

  // Starts an action of the session; the note says why it failed, e.g. a run in progress.
  static void Finish(Func<Task> action) {
    Task task;
    // A synchronous throw is turned into a faulted task, so both kinds of failure reach the same
    // continuation.
    try { task = action(); } catch (Exception e) { task = Task.FromException(e); }
    // Runs on any outcome. On success t.Exception is null, so note becomes "" and an earlier error
    // is cleared. A BusyException yields a message naming its run id, and any other failure shows
    // the innermost exception's message.
    task.ContinueWith(t => note = t.Exception?.GetBaseException() is BusyException busy
      ? "run '" + busy.runId + "' is in progress, wait for it or cancel it first." : t.Exception?.GetBaseException().Message ?? "");
  }

  // The save dialog of the window, waited for on a nested dispatcher loop.
  static FSharpOption<string> PickScriptPath(Window window, string title, string fileName) {
    Task<IStorageFile> picked = window.StorageProvider.SaveFilePickerAsync(new FilePickerSaveOptions {
      Title = title, SuggestedFileName = fileName, DefaultExtension = "fsx",
      FileTypeChoices = new[] { new FilePickerFileType("F# script") { Patterns = new[] { "*.fsx" } } }
    });
    // Cancelling this token when the dialog's task finishes, whatever its outcome, lets the nested
    // MainLoop below return. Until then that loop keeps pumping UI messages, so the dialog stays
    // responsive.
    var done = new CancellationTokenSource();
    picked.ContinueWith(_ => done.Cancel());
    Dispatcher.UIThread.MainLoop(done.Token);
    // A dismissed dialog gives a null file, so the path is null and the result is None, which
    // FSharpOption represents as null.
    string path = picked.Result?.TryGetLocalPath();
    return path != null ? FSharpOption<string>.Some(path) : null;
  }

  // The application's theme: dark or light, and its base colours.
  static PanelPalette Palette() {
    Application app = Application.Current;
    // Looks the key up for the current theme variant; a missing key or a resource that is not a
    // Color falls back to gray.
    Color colour(string key) =>
      app.TryGetResource(key, app.ActualThemeVariant, out object c) && c is Color found ? found : Colors.Gray;
    return new PanelPalette(app.ActualThemeVariant == ThemeVariant.Dark, ListModule.OfArray(new[] {
      Tuple.Create("Background", colour("SystemAltHighColor")),
      Tuple.Create("Foreground", colour("SystemBaseHighColor"))
    }));
  }

  /// <summary>
  /// Returned by the theme subscription in Host; Dispose removes the same handler from
  /// ActualThemeVariantChanged, so a detached panel stops being notified.
  /// </summary>
  sealed class ThemeSubscription : IDisposable {
    internal EventHandler handler;
    public void Dispose() => Application.Current.ActualThemeVariantChanged -= handler;
  }

  /// <summary>
  /// Arguments are positional to PanelHost's constructor. The first Setting rebuilds CaddisSettings
  /// with 'on' in the autoStart position, and the second in the listenOnLan position, copying every
  /// other field. The two nulls after them pass None for those optional capabilities.
  /// </summary>
  static PanelHost Host(Window window, CaddisServer server) => new PanelHost(
    "Caddis.UI.Example",
    "UI thread: code runs on the headless host's worker thread, one run at a time.\n" +
    "Background thread: runs can be cancelled and time out.\n" +
    "Changing it starts a new F# session, values defined by earlier runs are lost.",
    null, "changes",
    FSharpFunc<Unit, FSharpOption<CaddisServer>>.FromConverter(_ => FSharpOption<CaddisServer>.Some(server)),
    Do(() => {
      // Start returns a Result: an Error's text becomes the note, and success clears it.
      FSharpResult<string, string> started = server.Start();
      note = started.IsError ? started.ErrorValue : "";
    }),
    Do(server.Stop),
    Do(() => window.Clipboard.SetTextAsync(server.ClaudeMcpCommand)),
    Do(() => window.Clipboard.SetTextAsync(server.Token)),
    FSharpFunc<ThreadMode, Unit>.FromConverter(m => { Finish(() => server.Service.SetMode(m)); return null; }),
    Setting(server, (s, on) => new CaddisSettings(s.port, s.listenOnLan, on, s.threadMode, s.echoOutput, s.cancelWaitingCommands, s.maxOutputChars, s.extraFsiArgs)),
    Setting(server, (s, on) => new CaddisSettings(s.port, on, s.autoStart, s.threadMode, s.echoOutput, s.cancelWaitingCommands, s.maxOutputChars, s.extraFsiArgs)),
    null, null,
    Do(() => {
      // Cancel is given None; the note shows the text of either outcome, including the success
      // value.
      FSharpResult<string, string> cancelled = server.Service.Fsi.Cancel(null);
      note = cancelled.IsError ? cancelled.ErrorValue : cancelled.ResultValue;
    }),
    Do(() => Finish(server.Service.Fsi.Reset)),
    FSharpFunc<string, Unit>.FromConverter(url => {
      Console.WriteLine("Open " + url);
      // The launch is started and not awaited; the URL is also printed to the console.
      window.Launcher.LaunchUriAsync(new Uri(url));
      return null;
    }),
    FSharpFunc<string, FSharpFunc<string, FSharpOption<string>>>.FromConverter(title =>
      FSharpFunc<string, FSharpOption<string>>.FromConverter(fileName => PickScriptPath(window, title, fileName))),
    FSharpOption<FSharpFunc<Unit, string>>.Some(FSharpFunc<Unit, string>.FromConverter(_ => note)),
    Do(() => { }),
    FSharpFunc<Unit, PanelPalette>.FromConverter(_ => Palette()),
    FSharpFunc<FSharpFunc<Unit, Unit>, IDisposable>.FromConverter(onChange => {
      // Ignores the event's arguments and calls the panel's callback; PanelView's callback posts
      // its work to the UI thread itself.
      EventHandler handler = (_, _) => onChange.Invoke(null);
      Application.Current.ActualThemeVariantChanged += handler;
      return new ThemeSubscription { handler = handler };
    }));

  /// <summary>
  /// The window's Closed event cancels the token, so MainLoop returns and the server is stopped
  /// only after the window is gone. ensure does nothing if Avalonia is already set up in this
  /// process.
  /// </summary>
  public static int Main(string[] args) {
    AvaloniaSetup.ensure(FSharpFunc<AppBuilder, AppBuilder>.FromConverter(builder => builder.UsePlatformDetect()));
    var server = new CaddisServer(new HeadlessHost(), new SettingsStore());
    var window = new Window { Title = "Caddis", Width = 640, Height = 760 };
    // PanelView's constructor calls refresh, so the host's server and message functions are used
    // at once.
    window.Content = new PanelView(Host(window, server));
    var closed = new CancellationTokenSource();
    window.Closed += (_, _) => closed.Cancel();
    window.Show();
    Dispatcher.UIThread.MainLoop(closed.Token);
    server.Stop();
    return 0;
  }
}
