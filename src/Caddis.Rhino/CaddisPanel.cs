/*
 * An Eto panel whose content is an AvaloniaHost wrapping the Caddis PanelView built on
 * PanelServices.Host; RhinoAvaloniaSetup.ensure runs first so Avalonia is set up before the view
 * is constructed.
 */
using System;

namespace Caddis.Rhino
{
    [System.Runtime.InteropServices.GuidAttribute("f3b1a864-f96c-4fcc-b7f4-325d0dab262b")]
    [Serializable]
    [Microsoft.FSharp.Core.CompilationMappingAttribute(Microsoft.FSharp.Core.SourceConstructFlags.ObjectType)]
    public class CaddisPanel : global::Eto.Forms.Panel
    {
        internal int State;

        public CaddisPanel()
        {
            RhinoAvaloniaSetup.ensure();
            this.Content = new AvaloniaHost { content = new global::Caddis.UI.PanelView(PanelServices.Host) };
            this.State = 1;
        }
    }
}
