/*
 * Shows a Caddis server's status and settings, its recent runs, and the code of a selected run,
 * reaching the server and every action only through PanelHost functions. Each button and checkbox
 * goes through act, which runs the host action and then refresh. refresh writes the server's
 * current state into the controls with the refreshing flag set, so those programmatic changes
 * don't trigger host actions. A one-second DispatcherTimer repeats refresh while the view is
 * attached to a visual tree. The panel's theme follows the host's palette and is reapplied when
 * the host reports a theme change. Selecting a run loads its code into an AvaloniaEdit editor, and
 * that text can be saved to an .fsx file the person picks.
 */
using System;
using System.IO;
using System.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Styling;
using Avalonia.Threading;
using AvaloniaEdit;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;

namespace Caddis.UI {

// The Caddis panel: the server's state and actions, the recent runs and the code of the
// selected run, all through the capabilities of a PanelHost.
[Serializable]
public class PanelView : UserControl
{
    internal PanelHost host;
    internal ThemeVariantScope scope;
    internal TextBlock status;
    internal HyperlinkButton url;
    internal SelectableTextBlock mcpUrl;
    internal TextBlock session;
    internal Button startStop;
    internal ComboBox mode;
    internal CheckBox autoStart;
    internal CheckBox listenOnLan;
    internal FSharpOption<CheckBox> echo;
    internal FSharpOption<CheckBox> cancelWaiting;
    internal TextBlock message;
    internal ListBox runList;
    internal TextBlock runInfo;
    internal Button save;
    internal TextEditor editor;
    /// <summary>
    /// Rows last given to runList. refresh compares new rows with them using SequenceEqual, which
    /// relies on RunRow's Equals, and replaces ItemsSource only when they differ rather than on
    /// every timer tick.
    /// </summary>
    internal RunRow[] rows = new RunRow[0];
    /// <summary>
    /// Id of the run whose code is in the editor. It is kept apart from the list's selection, which
    /// is lost when ItemsSource is replaced, and stays null until a run is selected.
    /// </summary>
    internal string shownRunId;
    /// <summary>
    /// True while refresh writes into the controls; the selection and checkbox handlers check it
    /// and ignore those changes.
    /// </summary>
    internal bool refreshing;
    /// <summary>
    /// Created in the constructor, started on attach and stopped on detach, so a panel outside a
    /// visual tree doesn't poll the server.
    /// </summary>
    internal DispatcherTimer timer;
    /// <summary>
    /// The host's theme subscription, held only while the panel is attached.
    /// </summary>
    internal IDisposable themeSubscription;

    public PanelView(PanelHost host) {
        this.host = host;
        status = new TextBlock { FontWeight = FontWeight.SemiBold };
        url = new HyperlinkButton { Padding = new Thickness(0) };
        // The link's text is the server URL, which refresh sets only while the server runs;
        // clicking passes that text to the host's OpenUrl.
        url.Click += (_, _) => act(() => host.OpenUrl.Invoke(url.Content as string));
        mcpUrl = new SelectableTextBlock();
        session = new TextBlock();
        startStop = button("Start", () => {
            // The server is asked for at click time. No server counts as not running, so the click
            // calls Start.
            FSharpOption<CaddisServer> s = host.Server.Invoke(null);
            (s != null && s.Value.IsRunning ? host.Stop : host.Start).Invoke(null);
        });
        // Index 0 means UiThread and 1 means Background; both the handler below and refresh depend
        // on this order.
        mode = new ComboBox { ItemsSource = new[] { "UI thread", "Background thread" }, MinWidth = 160 };
        ToolTip.SetTip(mode, host.ModeTip);
        mode.SelectionChanged += (_, _) => {
            // SelectedIndex is -1 when nothing is selected, and that case sends no mode.
            if (!refreshing && mode.SelectedIndex >= 0)
                act(() => host.SetMode.Invoke(mode.SelectedIndex == 1 ? ThreadMode.Background : ThreadMode.UiThread));
        };
        autoStart = toggle("Start the server when " + host.Name + " starts", host.SetAutoStart);
        listenOnLan = toggle("Listen on the local network", host.SetListenOnLan);
        // CommandLineTitle is an option; None leaves the label with no target.
        string echoTarget = host.CommandLineTitle != null ? " to the " + host.CommandLineTitle.Value : "";
        // The checkbox exists only when the host supplies SetEcho; otherwise the field is None and
        // nothing is added to the layout.
        echo = host.SetEcho != null ? FSharpOption<CheckBox>.Some(toggle("Echo output" + echoTarget, host.SetEcho.Value)) : null;
        cancelWaiting = host.SetCancelWaitingCommands != null
            ? FSharpOption<CheckBox>.Some(toggle("Cancel commands that wait for input", host.SetCancelWaitingCommands.Value))
            : null;
        message = new TextBlock { TextWrapping = TextWrapping.Wrap, IsVisible = false };

        var actions = new WrapPanel();
        actions.Children.Add(startStop);
        actions.Children.Add(button("Copy MCP command", () => host.CopyMcpCommand.Invoke(null)));
        actions.Children.Add(button("Copy token", () => host.CopyToken.Invoke(null)));
        actions.Children.Add(button("Cancel run", () => host.Cancel.Invoke(null)));
        actions.Children.Add(button("Reset session", () => host.Reset.Invoke(null)));
        var modeRow = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8 };
        modeRow.Children.Add(new TextBlock { Text = "Run code on", VerticalAlignment = VerticalAlignment.Center });
        modeRow.Children.Add(mode);

        var top = new StackPanel { Spacing = 4, Margin = new Thickness(0, 0, 0, 6) };
        top.Children.Add(status);
        top.Children.Add(url);
        top.Children.Add(mcpUrl);
        top.Children.Add(session);
        top.Children.Add(actions);
        top.Children.Add(modeRow);
        top.Children.Add(autoStart);
        top.Children.Add(listenOnLan);
        if (echo != null) top.Children.Add(echo.Value);
        if (cancelWaiting != null) top.Children.Add(cancelWaiting.Value);
        top.Children.Add(message);

        runList = new ListBox { ItemTemplate = new FuncDataTemplate<RunRow>((row, _) => rowView(row)) };
        runList.SelectionChanged += (_, _) => { if (!refreshing) showSelectedRun(); };
        runInfo = new TextBlock { VerticalAlignment = VerticalAlignment.Center, TextTrimming = TextTrimming.CharacterEllipsis };
        save = button("Save as .fsx", saveCode);
        save.IsEnabled = false;
        var runBar = new DockPanel { Margin = new Thickness(0, 6, 0, 4) };
        DockPanel.SetDock(save, Dock.Right);
        runBar.Children.Add(save);
        runBar.Children.Add(runInfo);
        editor = new TextEditor {
            ShowLineNumbers = true,
            FontFamily = new FontFamily("Cascadia Code,Consolas,Menlo,DejaVu Sans Mono,monospace"),
            HorizontalScrollBarVisibility = Avalonia.Controls.Primitives.ScrollBarVisibility.Auto
        };

        // Rows: the top controls, the runs title, the run list, the run bar, and the editor, which
        // gets twice the list's share of the remaining height.
        var grid = new Grid { RowDefinitions = new RowDefinitions("Auto,Auto,*,Auto,2*") };
        grid.Children.Add(top);
        var runsTitle = new TextBlock { Text = "Recent runs", FontWeight = FontWeight.SemiBold };
        Grid.SetRow(runsTitle, 1);
        Grid.SetRow(runList, 2);
        Grid.SetRow(runBar, 3);
        Grid.SetRow(editor, 4);
        grid.Children.Add(runsTitle);
        grid.Children.Add(runList);
        grid.Children.Add(runBar);
        grid.Children.Add(editor);
        // The ThemeVariantScope lets the panel use the host's dark or light variant even when the
        // surrounding application's variant differs; applyPalette sets it.
        scope = new ThemeVariantScope { Child = grid, Margin = new Thickness(8) };
        Content = scope;

        timer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(1) };
        timer.Tick += (_, _) => refresh();
        // Palette and state are filled in once here, so the panel has content before it is first
        // attached.
        applyPalette();
        refresh();
    }

    protected override void OnAttachedToVisualTree(VisualTreeAttachmentEventArgs e) {
        base.OnAttachedToVisualTree(e);
        applyPalette();
        // Any earlier subscription is disposed first, so attaching again leaves exactly one
        // handler.
        themeSubscription?.Dispose();
        themeSubscription = host.SubscribeTheme.Invoke(new ThemeChanged(this));
        timer.Start();
        refresh();
    }

    protected override void OnDetachedFromVisualTree(VisualTreeAttachmentEventArgs e) {
        base.OnDetachedFromVisualTree(e);
        timer.Stop();
        themeSubscription?.Dispose();
        themeSubscription = null;
    }

    // Called by the host when its theme changes, possibly on another thread.
    [Serializable]
    internal sealed class ThemeChanged : FSharpFunc<Unit, Unit>
    {
        public PanelView view;

        internal ThemeChanged(PanelView view) {
            this.view = view;
        }

        public override Unit Invoke(Unit _) {
            // The host may call this from another thread, and controls may only be changed on the
            // UI thread, so the work is posted there.
            Dispatcher.UIThread.Post(view.applyPalette);
            return null;
        }
    }

    // IsDark picks the theme variant; each named colour becomes a brush resource of that name
    // ("Background" and "Foreground" also colour the panel itself).
    internal void applyPalette() {
        // Each call creates new brushes and overwrites resources of the same name; entries from
        // earlier calls whose names are no longer in the palette stay.
        PanelPalette p = host.Palette.Invoke(null);
        scope.RequestedThemeVariant = p.IsDark ? ThemeVariant.Dark : ThemeVariant.Light;
        foreach (Tuple<string, Color> named in p.Colors) {
            var brush = new SolidColorBrush(named.Item2);
            Resources[named.Item1] = brush;
            if (named.Item1 == "Background") Background = brush;
            if (named.Item1 == "Foreground") Foreground = brush;
        }
    }

    internal Button button(string text, Action onClick) {
        var b = new Button { Content = text, Margin = new Thickness(0, 0, 4, 4) };
        b.Click += (_, _) => act(onClick);
        return b;
    }

    internal CheckBox toggle(string text, FSharpFunc<bool, Unit> set) {
        var c = new CheckBox { Content = text };
        // An indeterminate (null) IsChecked counts as false.
        c.IsCheckedChanged += (_, _) => { if (!refreshing) act(() => set.Invoke(c.IsChecked == true)); };
        return c;
    }

    // Runs an action of the host and refreshes.
    internal void act(Action a) {
        // refresh runs right after the action, so the view shows its effect without waiting for
        // the next tick; if the action throws, refresh is skipped.
        a();
        refresh();
    }

    internal static Control rowView(RunRow row) {
        if (row == null) return new TextBlock(); // a recycled container
        // Columns: id 40, status 80, start time 70, and the first code line in the rest.
        var g = new Grid { ColumnDefinitions = new ColumnDefinitions("40,80,70,*") };
        string[] cells = { row.Id, row.Status, row.Time, row.Code };
        for (int i = 0; i < cells.Length; i++) {
            var t = new TextBlock { Text = cells[i], TextTrimming = TextTrimming.CharacterEllipsis };
            Grid.SetColumn(t, i);
            g.Children.Add(t);
        }
        return g;
    }

    // The first line of code that is not blank and not a comment.
    internal static string firstLine(string code) {
        // Null code is treated as empty; each line is trimmed before the test, and no matching
        // line gives "".
        string[] lines = (code ?? "").Split('\n').Select(s => s.Trim()).ToArray();
        FSharpOption<string> first = ArrayModule.TryFind(HelperFunctions.IsNonCommentLine.Instance, lines);
        return first != null ? first.Value : "";
    }

    internal static RunRow toRow(Run r) =>
        new RunRow(r.Id, RunStatusModule.toString(r.Status), r.StartedAt.ToLocalTime().ToString("HH:mm:ss"), firstLine(r.Code));

    internal void refresh() {
        FSharpOption<CaddisServer> found = host.Server.Invoke(null);
        CaddisServer server = found?.Value;
        // The flag is set before any control is written and cleared in finally, so an exception
        // while reading the server doesn't leave the handlers muted.
        refreshing = true;
        try {
            bool running = server != null && server.IsRunning;
            status.Text = server == null ? "No Caddis server" : running ? "Caddis is running" : "Caddis is stopped";
            url.IsVisible = running;
            mcpUrl.IsVisible = running;
            if (running) {
                url.Content = server.Url;
                mcpUrl.Text = "MCP: " + server.McpUrl;
            }
            startStop.Content = running ? "Stop" : "Start";
            session.IsVisible = server != null;
            RunRow[] now = new RunRow[0];
            if (server != null) {
                FsiHost fsi = server.Service.Fsi;
                session.Text = "F# session: " + FsiStateModule.toString(fsi.State) + " · thread mode: " + ThreadModeModule.toString(fsi.Mode);
                // Setting SelectedIndex raises SelectionChanged; the refreshing flag keeps that
                // from calling SetMode again.
                mode.SelectedIndex = fsi.Mode.IsBackground ? 1 : 0;
                CaddisSettings settings = server.Service.Settings;
                autoStart.IsChecked = settings.autoStart;
                listenOnLan.IsChecked = settings.listenOnLan;
                if (echo != null) echo.Value.IsChecked = settings.echoOutput;
                if (cancelWaiting != null) cancelWaiting.Value.IsChecked = settings.cancelWaitingCommands;
                // The order list is reversed, so the run last in it comes first in the list.
                now = server.Service.Runs.order.Reverse().Select(toRow).ToArray();
            }
            if (!now.SequenceEqual(rows)) {
                rows = now;
                runList.ItemsSource = rows;
                // Selection is restored by id. If the shown run is no longer listed, nothing is
                // selected, but shownRunId and the editor text stay.
                runList.SelectedItem = rows.FirstOrDefault(r => r.Id == shownRunId);
            }
            showRunInfo(server);
            // Message is optional; without it, or when it returns an empty text, the message block
            // is hidden.
            FSharpOption<string> text = host.Message != null ? FSharpOption<string>.Some(host.Message.Value.Invoke(null)) : null;
            message.Text = text?.Value;
            message.IsVisible = !string.IsNullOrEmpty(text?.Value);
        } finally {
            refreshing = false;
        }
        // Called after the flag is cleared, on every refresh including timer ticks.
        host.Refreshed.Invoke(null);
    }

    internal FSharpOption<Run> shownRun(CaddisServer server) =>
        server != null && shownRunId != null ? server.Service.Runs.TryGet(shownRunId) : null;

    internal void showSelectedRun() {
        FSharpOption<CaddisServer> found = host.Server.Invoke(null);
        // Only a different run reloads the editor, so reselecting the same run keeps any edits.
        // With no server, nothing changes except the info line.
        if (runList.SelectedItem is RunRow row && row.Id != shownRunId && found != null) {
            shownRunId = row.Id;
            FSharpOption<Run> run = shownRun(found.Value);
            editor.Text = run != null ? run.Value.Code : "";
        }
        showRunInfo(found?.Value);
    }

    // The shown run's status and duration, and what its commands did to the host's ChangeNoun.
    internal void showRunInfo(CaddisServer server) {
        FSharpOption<Run> run = shownRun(server);
        // Saving is enabled whenever a run id is shown, even if the run is no longer found; it
        // saves the editor's text.
        save.IsEnabled = shownRunId != null;
        if (run == null) {
            runInfo.Text = shownRunId == null ? "Select a run to see its code." : "Run " + shownRunId;
            return;
        }
        Run r = run.Value;
        // The duration's milliseconds are truncated by the cast, e.g. 1.5 s becomes "1500 ms".
        string text = $"Run {r.Id} · {RunStatusModule.toString(r.Status)} · {(long)r.Duration.TotalMilliseconds} ms";
        if (r.Commands != null) {
            CommandReport c = r.Commands.Value;
            text += $" · {host.ChangeNoun}: {c.created.Length} created, {c.changed.Length} changed, {c.deleted.Length} deleted";
        }
        runInfo.Text = text;
    }

    // Saves the editor's code to the .fsx file the host lets the person pick.
    internal void saveCode() {
        // InvokeFast applies the curried title -> file name -> option function to both arguments
        // at once; None means no path was picked.
        FSharpOption<string> path = FSharpFunc<string, string>.InvokeFast(host.PickScriptPath,
            "Save the code of run " + shownRunId, shownRunId + ".fsx");
        // Writes the editor's current text, which may have been edited since the run, and
        // overwrites an existing file.
        if (path != null) File.WriteAllText(path.Value, editor.Text);
    }
}

}
