/*
 * Holds one tool descriptor (name, title, description, a list of property name and JSON node
 * pairs, required names and three hint flags) and gives it value equality. The constructor stores
 * its arguments unchanged, and lowercase properties read them back. Plain Equals compares the
 * fields itself, while the comparer-taking Equals and both GetHashCode overloads hand the work to
 * Caddis.McpHelpers.
 */
using System;
using System.Collections;
using System.Text.Json;
using System.Text.Json.Nodes;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Collections;

namespace Caddis.Http;

/// <summary>
/// Tool descriptor with structural equality.
/// </summary>
[Serializable]
internal sealed class McpTool : IEquatable<McpTool>, IStructuralEquatable
{
    internal string ToolName;
    internal string DisplayTitle;
    internal string HelpText;
    internal FSharpList<Tuple<string, JsonNode>> PropertyPairs;
    internal FSharpList<string> RequiredNames;
    internal bool IsReadOnlyHint;
    internal bool IsDestructiveHint;
    internal bool IsIdempotentHint;

    internal McpTool(
        string name,
        string title,
        string description,
        FSharpList<Tuple<string, JsonNode>> properties,
        FSharpList<string> @required,
        bool readOnly,
        bool destructive,
        bool idempotent)
    {
        ToolName = name;
        DisplayTitle = title;
        HelpText = description;
        PropertyPairs = properties;
        RequiredNames = @required;
        IsReadOnlyHint = readOnly;
        IsDestructiveHint = destructive;
        IsIdempotentHint = idempotent;
    }

    internal string name => ToolName;
    internal string title => DisplayTitle;
    internal string description => HelpText;
    internal FSharpList<Tuple<string, JsonNode>> properties => PropertyPairs;
    internal FSharpList<string> @required => RequiredNames;
    internal bool readOnly => IsReadOnlyHint;
    internal bool destructive => IsDestructiveHint;
    internal bool idempotent => IsIdempotentHint;

    public override string ToString()
    {
        // The F# %A formatter prints every field structurally, and the + flag lets it show
        // non-public members, which all these fields are.
        var format = new PrintfFormat<FSharpFunc<McpTool, string>, Unit, string, string, McpTool>("%+A");
        return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<McpTool, string>>(format).Invoke(this);
    }

    public int GetHashCode(IEqualityComparer comp)
    {
        return Caddis.McpHelpers.GetToolHashCode(comp, this, null);
    }

    public override int GetHashCode()
    {
        // Routes the ordinary hash through the comparer overload using F#'s generic equality
        // comparer.
        return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
    }

    internal bool Equals(McpTool obj, IEqualityComparer comp)
    {
        // Null is rejected here, so the helper is only ever given two real instances.
        if (obj is null)
        {
            return false;
        }
        return Caddis.McpHelpers.ToolsEqual(this, obj, comp, null);
    }

    public bool Equals(object obj, IEqualityComparer comp)
    {
        // The type pattern also fails on null, so null or a non-McpTool object yields false.
        return obj is McpTool other && Equals(other, comp);
    }

    public bool Equals(McpTool obj)
    {
        if (obj is null)
        {
            return false;
        }
        // Strings compare ordinally, and the lists use F# equivalence-relation generic equality,
        // element by element in order, so the same required names in a different order are
        // unequal.
        return string.Equals(ToolName, obj.ToolName)
            && string.Equals(DisplayTitle, obj.DisplayTitle)
            && string.Equals(HelpText, obj.HelpText)
            && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(PropertyPairs, obj.PropertyPairs)
            && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(RequiredNames, obj.RequiredNames)
            && IsReadOnlyHint == obj.IsReadOnlyHint
            && IsDestructiveHint == obj.IsDestructiveHint
            && IsIdempotentHint == obj.IsIdempotentHint;
    }

    public override bool Equals(object obj)
    {
        // Like the comparer overload, this returns false for null or any other type.
        return obj is McpTool other && Equals(other);
    }
}
