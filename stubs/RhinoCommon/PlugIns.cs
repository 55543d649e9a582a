// A stand-in for RhinoCommon's Rhino.PlugIns and Rhino.UI, written for Caddis: not Rhino's code.
// PlugIn.Load does what Rhino does when it loads a plug-in assembly: it creates the plug-in and its
// commands and calls OnLoad. Panels are registered by type, with their icon; the theme is a fixed
// light one.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Rhino.Commands;

namespace Rhino.PlugIns
{
    public enum LoadReturnCode { Success, ErrorShowDialog, ErrorNoDialog }

    public abstract class PlugIn
    {
        protected virtual LoadReturnCode OnLoad(ref string errorMessage) => LoadReturnCode.Success;

        /// Loads the plug-in of an assembly as Rhino does, on the UI thread.
        public static LoadReturnCode Load(Assembly assembly, out string errorMessage)
        {
            Type type = assembly.GetTypes().Single(t => t.IsSubclassOf(typeof(PlugIn)) && !t.IsAbstract);
            var plugIn = (PlugIn)Activator.CreateInstance(type);
            foreach (Type t in assembly.GetTypes().Where(t => t.IsSubclassOf(typeof(Command)) && !t.IsAbstract))
                Activator.CreateInstance(t);
            string message = "";
            LoadReturnCode code = plugIn.OnLoad(ref message);
            errorMessage = message;
            return code;
        }
    }
}

namespace Rhino.UI
{
    public enum PanelType { PerDoc, System }

    public static class Panels
    {
        static readonly List<Type> registered = new List<Type>();

        /// Registers a panel type; its icon must be a resource of the given assembly.
        public static void RegisterPanel(PlugIns.PlugIn plugin, Type panelType, string caption, Assembly iconAssembly, string iconResourceId, PanelType panelType2)
        {
            using var icon = iconAssembly.GetManifestResourceStream(iconResourceId)
                ?? throw new ArgumentException($"The icon '{iconResourceId}' is not a resource of {iconAssembly.GetName().Name}.");
            lock (registered)
                registered.Add(panelType);
        }

        /// The panel types registered so far.
        public static Type[] RegisteredPanels
        {
            get { lock (registered) return registered.ToArray(); }
        }
    }

    public class ThemeColors
    {
        public Eto.Drawing.Color Background { get; } = Eto.Drawing.Color.FromArgb(245, 245, 245);
        public Eto.Drawing.Color Foreground { get; } = Eto.Drawing.Color.FromArgb(30, 30, 30);
    }

    public static class ThemeSettings
    {
        public static ThemeColors Content { get; } = new ThemeColors();

        public static event EventHandler ThemeChanged;
    }
}
