using System;
using System.IO;
using System.Reflection;
using System.Runtime.Loader;

namespace Caddis.Rhino
{
    /// <summary>
    /// Caddis' own resolver for the F# assemblies it brings (FSharp.Core, FSharp.Compiler.Service),
    /// put before the resolvers of Rhino and other plug-ins, so that F# Interactive gets the versions
    /// beside the plug-in.
    /// </summary>
    public static class FsiAssemblyResolver
    {
        /// <summary>
        /// The folder of the plug-in's own assembly.
        /// </summary>
        internal static readonly string folder = Path.GetDirectoryName(typeof(FsiAssemblyResolver).Assembly.Location);

        internal static Assembly resolve(object sender, ResolveEventArgs args)
        {
            string name = new AssemblyName(args.Name).Name;
            string path = Path.Combine(folder, name + ".dll");
            // Only FSharp.* names with a dll in that folder are loaded. Null lets the next handler
            // resolve the name.
            return (name.StartsWith("FSharp.", StringComparison.Ordinal) && File.Exists(path)) ? Assembly.LoadFrom(path) : null;
        }

        public static void install()
        {
            // A private static field reached by reflection; a runtime without it throws here.
            FieldInfo field = typeof(AssemblyLoadContext).GetField("AssemblyResolve", BindingFlags.Static | BindingFlags.NonPublic)
                ?? throw new Exception("this .NET has no AssemblyLoadContext.AssemblyResolve to put it in.");
            // Our handler is combined first, so it is asked first. Calling install twice adds it
            // twice.
            field.SetValue(null, Delegate.Combine(new ResolveEventHandler(resolve), (Delegate)field.GetValue(null)));
        }
    }
}
