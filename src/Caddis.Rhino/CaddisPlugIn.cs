/*
 * Loads Caddis into Rhino. It refuses a second load and any runtime older than .NET 8, then
 * installs the assembly resolver and scripting sync, creates the `CaddisServer` and publishes it
 * in `App.server`, where the command finds it. After that it hooks shutdown to Rhino closing,
 * registers the per-document panel, and starts the server when the stored settings ask for auto
 * start. A failure of the resolver or of the panel registration is only logged and loading goes
 * on; any other exception reports the load as failed with a dialog.
 */
using Microsoft.FSharp.Core;
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Rhino;
using Rhino.Commands;
using Rhino.PlugIns;
using Rhino.UI;
using Caddis;

namespace Caddis.Rhino
{
    [Serializable]
    public class CaddisPlugIn : global::Rhino.PlugIns.PlugIn
    {
        protected override LoadReturnCode OnLoad(ref string errorMessage)
        {
            // `App.server` serves as the loaded flag, so a second load is rejected without a
            // dialog.
            if (!(App.server is null))
            {
                errorMessage = "Caddis is already loaded.";
                return LoadReturnCode.ErrorNoDialog;
            }
            if ((Environment.Version.Major < 8))
            {
                errorMessage = "Caddis needs .NET 8, but Rhino is running on " + RuntimeInformation.FrameworkDescription + ". Use the Rhino command 'SetDotNetRuntime' to switch.";
                return LoadReturnCode.ErrorShowDialog;
            }
            try
            {
                // This try has its own catch so that a resolver failure is logged and the later
                // steps still run.
                try
                {
                    FsiAssemblyResolver.install();
                }
                catch (Exception exception)
                {
                    // A non-`Exception` object thrown and wrapped by the runtime is unwrapped, so
                    // the log shows the inner exception's message.
                    Exception error = ((exception is RuntimeWrappedException) && ((RuntimeWrappedException)exception).WrappedException is Exception wrapped) ? wrapped : exception;
                    RhinoLog.writeLine("Caddis: putting its assembly resolver first failed: " + error.Message);
                }
                RhinoScriptingSync.install();
                CaddisServer started = new CaddisServer(new RhinoHost(), new SettingsStore()
                );
                // The server is published before the panel and auto start, so code reached from
                // those steps can already find it through `App.server`.
                App.server = FSharpOption<CaddisServer>.Some(started);
                global::Rhino.RhinoApp.Closing += (sender, args) => App.shutdown();
                try
                {
                    global::Rhino.UI.Panels.RegisterPanel(this, typeof(CaddisPanel), "Caddis", typeof(CaddisPanel).Assembly, "Caddis.Rhino.Resources.Caddis.ico", PanelType.PerDoc);
                }
                catch (Exception exception2)
                {
                    Exception error2 = ((exception2 is RuntimeWrappedException) && ((RuntimeWrappedException)exception2).WrappedException is Exception wrapped2) ? wrapped2 : exception2;
                    RhinoLog.writeLine("Caddis: registering the panel failed: " + error2.Message);
                }
                if (started.Service.Settings.autoStart)
                {
                    App.start();
                }
                return LoadReturnCode.Success;
            }
            catch (Exception exception3)
            {
                Exception error3 = ((exception3 is RuntimeWrappedException) && ((RuntimeWrappedException)exception3).WrappedException is Exception wrapped3) ? wrapped3 : exception3;
                // The whole exception string, with its type and stack trace, goes into the message
                // rather than just `Message`.
                errorMessage = "Caddis failed to load: " + error3;
                return LoadReturnCode.ErrorShowDialog;
            }
        }
    }
}
