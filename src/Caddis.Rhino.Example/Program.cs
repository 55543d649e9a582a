using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Threading;
using Caddis.Rhino;
using Caddis.UI;
using Microsoft.FSharp.Core;
using Rhino;
using Rhino.PlugIns;
using Rhino.UI;

// Rhino's part for the Caddis plug-in, on the stand-in Rhino: loads the plug-in as Rhino does, runs
// Rhino's UI thread, passes each line typed on standard input to Rhino's command line (e.g.
// 'Caddis Start') and shows the Caddis panel. Rhino embeds the panel's Avalonia content in its own
// window through Win32, which can't run here: the example shows that content in an Avalonia window.
var quit = new CancellationTokenSource();
// True only when the plug-in loaded; the panel thread waits on it and shows nothing otherwise.
var loaded = new TaskCompletionSource<bool>();
RhinoApp.InvokeOnUiThread(new Action(() =>
{
    LoadReturnCode code = PlugIn.Load(typeof(CaddisPlugIn).Assembly, out string error);
    Console.WriteLine(code == LoadReturnCode.Success
        ? "Caddis is loaded. Type Rhino commands, e.g. 'Caddis Start', 'Caddis Stop', 'Caddis CopyMcpCommand', '-_Line 0,0,0 10,0,0'; Ctrl+D quits."
        : "Caddis did not load: " + error);
    loaded.SetResult(code == LoadReturnCode.Success);
}));

// What the Caddis command copies, as a person would see it after pasting.
string clipboard = Eto.Forms.Clipboard.Instance.Text;
// Each idle pass compares the clipboard with the last text seen and prints only a change, so one
// copy is shown once.
RhinoApp.Idle += (_, _) =>
{
    if (Eto.Forms.Clipboard.Instance.Text != clipboard)
        Console.WriteLine("(clipboard) " + (clipboard = Eto.Forms.Clipboard.Instance.Text));
};

new Thread(() =>
{
    try
    {
        if (!loaded.Task.Result)
            return;
        // Avalonia is set up on this thread, which then runs its loop; Rhino's UI thread stays on
        // the main thread.
        AvaloniaSetup.ensure(FSharpFunc<AppBuilder, AppBuilder>.FromConverter(builder => builder.UsePlatformDetect()));
        // Single throws unless exactly one panel is registered; that lands in the catch below.
        var panel = (Eto.Forms.Panel)Activator.CreateInstance(Panels.RegisteredPanels.Single());
        var window = new Window { Title = "Caddis (Rhino panel)", Width = 520, Height = 640, Content = ((AvaloniaHost)panel.Content).content };
        window.Show();
        // Runs until quit is cancelled, which happens once standard input ends.
        Dispatcher.UIThread.MainLoop(quit.Token);
    }
    catch (Exception e)
    {
        Console.WriteLine("The panel can't be shown (" + e.Message + "); the command line works without it.");
    }
}) { IsBackground = true }.Start();

new Thread(() =>
{
    string line;
    while ((line = Console.ReadLine()) != null)
        RhinoApp.SendKeystrokes(line, true);
    RhinoApp.SendKeystrokes("\u001b", false); // Esc: a command that waits for input ends first
    // Ends both UI loops, so Main returns and the background threads end with the process.
    quit.Cancel();
}) { IsBackground = true }.Start();

// Blocks the main thread until quit is cancelled.
RhinoApp.RunUiThread(quit.Token);
