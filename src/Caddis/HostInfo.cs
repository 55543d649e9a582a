/*
 * Immutable record of what a host adapter supplies: an app name, an MCP server name, a
 * copy-command UI text, an object-id kind, a predicate that tells whether a string is an object
 * id, and the MCP tool texts. The constructor stores its six arguments as given, with no checks.
 * Each public property returns its backing field unchanged. The CompilationMapping field indices 0
 * to 5 give the record's field order, which matches the constructor's parameter order.
 */
using Microsoft.FSharp.Core;

#nullable enable

namespace Caddis
{
  /// <summary>Neutral host texts and APIs supplied by host adapters.</summary>
  [global::System.Serializable]
  [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.RecordType)]
  public sealed class HostInfo
  {
    [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    internal readonly string appNameValue;

    [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    internal readonly string mcpServerNameValue;

    [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    internal readonly string copyMcpCommandUiValue;

    [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    internal readonly string objectIdKindValue;

    [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    internal readonly global::Microsoft.FSharp.Core.FSharpFunc<string, bool> isObjectIdFunc;

    [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    internal readonly global::Caddis.McpTexts mcpTexts;

    /// <summary>
    /// DynamicDependency keeps this type's public and non-public properties and fields through
    /// trimming. Reflection over them, as the %+A format in ToString does, still works after
    /// trimming.
    /// </summary>
    [global::System.Diagnostics.CodeAnalysis.DynamicDependency(global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.PublicProperties | global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.PublicFields | global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.NonPublicProperties | global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.NonPublicFields, typeof(global::Caddis.HostInfo))]
    public HostInfo(string appName, string mcpServerName, string copyMcpCommandUi, string objectIdKind, global::Microsoft.FSharp.Core.FSharpFunc<string, bool> isObjectId, global::Caddis.McpTexts mcp)
    {
      // There are no null checks: a null string, function or McpTexts is kept and later returned
      // by its property.
      this.appNameValue = appName;
      this.mcpServerNameValue = mcpServerName;
      this.copyMcpCommandUiValue = copyMcpCommandUi;
      this.objectIdKindValue = objectIdKind;
      this.isObjectIdFunc = isObjectId;
      this.mcpTexts = mcp;
    }

    [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 0)]
    public string appName
    {
      [global::System.Diagnostics.DebuggerNonUserCode]
      get
      {
        return this.appNameValue;
      }
    }

    [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 1)]
    public string mcpServerName
    {
      [global::System.Diagnostics.DebuggerNonUserCode]
      get
      {
        return this.mcpServerNameValue;
      }
    }

    [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 2)]
    public string copyMcpCommandUi
    {
      [global::System.Diagnostics.DebuggerNonUserCode]
      get
      {
        return this.copyMcpCommandUiValue;
      }
    }

    [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 3)]
    public string objectIdKind
    {
      [global::System.Diagnostics.DebuggerNonUserCode]
      get
      {
        return this.objectIdKindValue;
      }
    }

    [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 4)]
    public global::Microsoft.FSharp.Core.FSharpFunc<string, bool> isObjectId
    {
      [global::System.Diagnostics.DebuggerNonUserCode]
      get
      {
        return this.isObjectIdFunc;
      }
    }

    /// <summary>
    /// Field 5 holds the McpTexts record whose comparison, hashing and equality live in
    /// RecordHelpers.
    /// </summary>
    [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 5)]
    public global::Caddis.McpTexts mcp
    {
      [global::System.Diagnostics.DebuggerNonUserCode]
      get
      {
        return this.mcpTexts;
      }
    }

    public override string ToString()
    {
      // Formats the whole record with F#'s %+A structured printer, which names each field next to
      // its value. The format object is built anew on each call.
      return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<HostInfo, string>>(new PrintfFormat<FSharpFunc<HostInfo, string>, Unit, string, string, HostInfo>("%+A")).Invoke(this);
    }
  }
}
