/*
 * Draws a coloured frame, scaled by display DPI, around the edges of on-screen Rhino viewports
 * while it is turned on. show switches a single lazily created display conduit on or off and
 * redraws every open document so the change is visible at once. ConduitHolder's static constructor
 * fills the conduit's shared static color, thickness and reflected field before it builds the
 * lazy, so they are set before any conduit draws. On each foreground pass the conduit skips
 * captures, printing and detail viewports, checks that the pipeline belongs to the viewport's own
 * view, and then paints four edge strips.
 */
using System;
using System.Drawing;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Collections;

namespace Caddis.Rhino
{
    [Microsoft.FSharp.Core.CompilationMappingAttribute(Microsoft.FSharp.Core.SourceConstructFlags.Module)]
    public static class RunBorder
    {
        [Microsoft.FSharp.Core.CompilationMappingAttribute(Microsoft.FSharp.Core.SourceConstructFlags.Value)]
        internal static System.Lazy<RunBorderConduit> conduit
        {
            get
            {
                // The Lazy lives in ConduitHolder, so the first access runs that class's static
                // constructor and sets up the shared static values.
                return Caddis.Rhino.ConduitHolder.ConduitLazy;
            }
        }

        public static void show(bool visible)
        {
            // Reading Value creates the conduit on first use, and Enabled controls whether Rhino
            // calls its draw overrides.
            conduit.Value.Enabled = visible;
            foreach (global::Rhino.RhinoDoc doc in global::Rhino.RhinoDoc.OpenDocuments())
            {
                // Each open document is redrawn so the border appears or disappears without
                // waiting for some other change.
                doc.Views.Redraw();
            }
        }

        [Serializable]
        internal sealed class ConduitFactory : FSharpFunc<Microsoft.FSharp.Core.Unit, RunBorderConduit>
        {
            [System.Diagnostics.DebuggerNonUserCode]
            internal ConduitFactory()
            {
            }

            public override RunBorderConduit Invoke(Microsoft.FSharp.Core.Unit unitVar)
            {
                return new RunBorderConduit();
            }

            internal static readonly RunBorder.ConduitFactory Instance = new RunBorder.ConduitFactory();
        }
    }
}

namespace Caddis.Rhino
{
    internal static class ConduitHolder
    {
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        internal static readonly System.Lazy<Caddis.Rhino.RunBorderConduit> ConduitLazy;

        static ConduitHolder()
        {
            Caddis.Rhino.RunBorderConduit.color = System.Drawing.Color.FromArgb(210, 160, 0);
            // StaticInitLevel goes from 1 to 3 to record how far the static setup has got.
            Caddis.Rhino.RunBorderConduit.StaticInitLevel = 1;
            Caddis.Rhino.RunBorderConduit.thickness = 4.0d;
            Caddis.Rhino.RunBorderConduit.StaticInitLevel = 2;
            // GetField returns null if the field is absent, and isOnScreen then treats every
            // pipeline as on screen.
            Caddis.Rhino.RunBorderConduit.pointerField = typeof(global::Rhino.Display.DisplayPipeline).GetField("m_ptr", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
            Caddis.Rhino.RunBorderConduit.StaticInitLevel = 3;
            ConduitLazy = Microsoft.FSharp.Control.LazyExtensions.Create<Caddis.Rhino.RunBorderConduit>(Caddis.Rhino.RunBorder.ConduitFactory.Instance);
        }

        internal static void DrawBorder(global::Rhino.Display.DrawEventArgs e, Microsoft.FSharp.Core.Unit unitVar)
        {
            // For example, a thickness of 4 at DpiScale 1.5 gives 6 pixels, and the value never
            // drops below 1.
            int thickness = Math.Max(1, (int)Math.Round(Caddis.Rhino.RunBorderConduit.thickness * e.Display.DpiScale));
            System.Drawing.Size size = e.Viewport.Size;
            int width = size.Width;
            int height = size.Height;
            // The top and bottom strips span the full width, while the side strips start below the
            // top strip and are height minus twice the thickness tall, so the corners are not
            // painted twice; for an 800x600 view at 4 pixels the left strip is (0,4,4,592).
            System.Drawing.Rectangle[] edges =
            {
                new System.Drawing.Rectangle(0, 0, width, thickness),
                new System.Drawing.Rectangle(0, height - thickness, width, thickness),
                new System.Drawing.Rectangle(0, thickness, thickness, height - 2 * thickness),
                new System.Drawing.Rectangle(width - thickness, thickness, thickness, height - 2 * thickness)
            };
            foreach (System.Drawing.Rectangle edge in edges)
            {
                // The stroke is transparent with zero width, so only the fill colour shows.
                e.Display.Draw2dRectangle(edge, System.Drawing.Color.Transparent, 0, Caddis.Rhino.RunBorderConduit.color);
            }
        }
    }
}

namespace Caddis.Rhino
{
    [Serializable]
    public class RunBorderConduit : global::Rhino.Display.DisplayConduit
    {
        internal static System.Drawing.Color color;
        internal static double thickness;
        internal static System.Reflection.FieldInfo pointerField;
        internal static int StaticInitLevel;

        protected override void DrawForeground(global::Rhino.Display.DrawEventArgs e)
        {
            // Because of short-circuit evaluation, the reflection check in isOnScreen runs only
            // after the cheaper checks have passed.
            bool isScreenView = !e.Display.IsInViewCapture && !e.Display.IsPrinting && e.Viewport.ViewportType != global::Rhino.Display.ViewportType.DetailViewport && isOnScreen(e);
            if (isScreenView)
            {
                ConduitHolder.DrawBorder(e, null);
            }
        }

        internal static bool isOnScreen(global::Rhino.Display.DrawEventArgs e)
        {
            var view = e.Viewport.ParentView;
            if ((view == null)){
                return false;
            }
            
            try
            {
                if ((RunBorderConduit.pointerField == null))
                {
                    return true;
                }
                // Matching values of the reflected field mean this pipeline is the one owned by
                // the viewport's parent view.
                return ((IntPtr)RunBorderConduit.pointerField.GetValue(e.Display)) == ((IntPtr)RunBorderConduit.pointerField.GetValue(view.DisplayPipeline));
            }
            catch (Exception exception)
            {
                // If reflection fails, the border is drawn anyway rather than being lost.
                return true;
            }
        }
    }
}
