/*
 * Hosts an Avalonia control inside an Eto form by wrapping `content` in an `EmbeddedView` and
 * handing its native handle to Eto. The view is built each time Eto asks for a native control, and
 * it is disposed either when a new one replaces it or when the host is disposed.
 */
using Microsoft.FSharp.Core;
using System;
using Eto.Forms;
using Caddis.UI;

namespace Caddis.Rhino
{
    [Serializable]
    public class AvaloniaHost : Eto.Forms.NativeControlHost
    {
        internal Avalonia.Controls.Control content;

        internal FSharpOption<EmbeddedView> embedded;

        protected override void OnCreateNativeControl(CreateNativeControlArgs e)
        {
            RhinoAvaloniaSetup.ensure();
            // If an earlier call left a view behind, it is disposed before the replacement is
            // built, so the host keeps at most one live view.
            FSharpOption<EmbeddedView> existing = this.embedded;
            if ((existing != null))
            {
                EmbeddedView previous = existing.Value;
                ((IDisposable)previous).Dispose();
            }
            EmbeddedView embedded = new EmbeddedView(this.content);
            this.embedded = FSharpOption<EmbeddedView>.Some(embedded);
            e.NativeControl = embedded.Handle;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                FSharpOption<EmbeddedView> existing = this.embedded;
                if ((existing != null))
                {
                    EmbeddedView previous = existing.Value;
                    ((IDisposable)previous).Dispose();
                }
                // Clearing the option makes a later Dispose call see no view, so the same view is
                // not disposed twice.
                this.embedded = null;
            }
            base.Dispose(disposing);
        }
    }
}
