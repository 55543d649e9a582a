/*
 * Finds the Rhino.Scripting assembly by name and uses reflection to set the static SyncContext
 * property of its RhinoSync type. The value set is the context that was current when install ran.
 * install subscribes to AssemblyLoad before scanning the assemblies already loaded, so both
 * earlier and later loads are covered. trySet does the matching and logs any failure instead of
 * throwing.
 */
using System;
using System.Threading;

namespace Caddis.Rhino;

/// <summary>
/// Points Rhino.Scripting's RhinoSync.SyncContext at the synchronization context install runs on,
/// for assemblies already loaded and for those loaded later.
/// </summary>
public static class RhinoScriptingSync
{
    public static void install()
    {
        // Without a current context there is nothing to capture, so install does nothing.
        if (SynchronizationContext.Current is SynchronizationContext ctx)
        {
            var domain = AppDomain.CurrentDomain;
            domain.AssemblyLoad += (sender, e) => trySet(ctx, e.LoadedAssembly);

            foreach (var a in AppDomain.CurrentDomain.GetAssemblies())
                trySet(ctx, a);
        }
    }

    internal static void trySet(SynchronizationContext ctx, System.Reflection.Assembly a)
    {
        if (string.Equals(a.GetName().Name, "Rhino.Scripting"))
        {
            try
            {
                // Two type names are tried, and a missing type or property is skipped silently.
                Type t = a.GetType("Rhino.Scripting.RhinoSync") ?? a.GetType("Rhino.RhinoSync");
                if ( t is not null)
                {
                    System.Reflection.PropertyInfo p = t.GetProperty("SyncContext", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public);
                    if (p is not null) 
                        p.SetValue(null, ctx);
                }
            }
            catch (Exception e)
            {
                var inner = e is System.Runtime.CompilerServices.RuntimeWrappedException w ? w.WrappedException : e;
                RhinoLog.writeLine("Caddis: setting RhinoSync.SyncContext of Rhino.Scripting failed: " + ((Exception)inner).Message);

            }
        }
    }
}
