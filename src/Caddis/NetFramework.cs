/*
 * Holds .NET Framework helpers: one turns portable PDB line numbers back on in stack traces, the
 * other is a legacy reference resolver that takes its version and root directory from the stored
 * framework reference path and resolves no files.
 */
using System;
using System.IO;
using System.Reflection;
using FSharp.Compiler.CodeAnalysis;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;

namespace Caddis
{
[CompilationMapping(SourceConstructFlags.Module)]
public static class NetFramework
{
public static void showPortablePdbLineNumbers()
{
    AppContext.SetSwitch("Switch.System.Diagnostics.IgnorePortablePDBsInStackTraces", false);
    // Besides the switch, the method writes 0 into the private cached field when it exists, so an
    // already cached value is replaced; it returns quietly if the type or field is missing.
    Type switches = typeof(object).Assembly.GetType("System.AppContextSwitches");
    if (switches == null)
    {
        return;
    }
    FieldInfo cachedSwitch = switches.GetField("_ignorePortablePDBsInStackTraces", BindingFlags.Static | BindingFlags.NonPublic);
    if (cachedSwitch == null)
    {
        return;
    }
    cachedSwitch.SetValue(null, 0);
}

[CompilationMapping(SourceConstructFlags.Value)]
public static LegacyReferenceResolver referenceResolver
{
    get
    {
        return NetFrameworkValues.referenceResolver;
    }
}

[CompilationMapping(SourceConstructFlags.Value)]
internal static string FrameworkReferencePath
{
    get
    {
        return NetFrameworkValues.frameworkReferencePath;
    }
}

[Serializable]
[CompilationMapping(SourceConstructFlags.Closure)]
internal sealed class FrameworkReferenceResolver : ILegacyReferenceResolver
{
    string ILegacyReferenceResolver.HighestInstalledNetFrameworkVersion()
    {
        return Path.GetFileName(NetFramework.FrameworkReferencePath);
    }

    string ILegacyReferenceResolver.DotNetFrameworkReferenceAssembliesRootDirectory
    {
        get
        {
            return Path.GetDirectoryName(NetFramework.FrameworkReferencePath);
        }
    }

    LegacyResolvedFile[] ILegacyReferenceResolver.Resolve(LegacyResolutionEnvironment _arg1, Tuple<string, string>[] _arg2, string _arg3, FSharpList<string> _arg4, string _arg5, string _arg6, FSharpList<string> _arg7, string _arg8, FSharpFunc<string, Unit> _arg9, FSharpFunc<bool, FSharpFunc<string, FSharpFunc<string, Unit>>> _arg10)
    {
        return Array.Empty<LegacyResolvedFile>();
    }
}
}
}
