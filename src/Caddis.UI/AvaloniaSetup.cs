using System;
using System.IO;
using Avalonia;
using Avalonia.Markup.Xaml.Styling;
using Avalonia.Themes.Fluent;
using Microsoft.FSharp.Core;

namespace Caddis.UI {

// Avalonia inside a host app: set up once per process, never started with a
// lifetime of its own (the host app runs the message loop).
public static class AvaloniaSetup
{
    // The application: the Fluent theme and the styles of AvaloniaEdit's TextEditor.
    [Serializable]
    internal sealed class CaddisApplication : Application
    {
        public override void Initialize() {
            Styles.Add(new FluentTheme());
            // The base URI resolves relative sources. Source names the AvaloniaEdit styles.
            Styles.Add(new StyleInclude(new Uri("avares://Caddis.UI/")) {
                Source = new Uri("avares://AvaloniaEdit/Themes/Fluent/AvaloniaEdit.xaml")
            });
        }
    }

    internal static readonly object sync = new object();
    internal static bool isSetUp;

    // The folder that holds the native Avalonia library (libAvaloniaNative.dylib on macOS):
    // 'native' beside the Caddis.UI assembly.
    public static string nativeDir =>
        Path.Combine(Path.GetDirectoryName(typeof(CaddisApplication).Assembly.Location), "native");

    // Sets Avalonia up once; 'configure' picks the platform (e.g. UseWin32 or UseAvaloniaNative).
    public static void ensure(FSharpFunc<AppBuilder, AppBuilder> configure) {
        lock (sync) {
            // Also returns if the host app already created an Application. The lock makes
            // concurrent first calls set up only once.
            if (isSetUp || Application.Current != null) return;
            // Sets up without a lifetime, so the host app keeps running the message loop.
            configure.Invoke(AppBuilder.Configure<CaddisApplication>()).SetupWithoutStarting();
            isSetUp = true;
        }
    }
}

}
