/*
 * Answers "describe this name" queries from the types loaded in the current app domain. Describe
 * cleans the query, then tries a type, then a namespace, then a type-plus-member split, and
 * otherwise suggests similar type names. Signatures are written in F# source spelling, and
 * summaries come from the XML doc files beside assemblies. Per-assembly type lists and parsed doc
 * tables are cached by assembly reference. Assemblies are ranked: priority paths first, then other
 * user code, then framework assemblies.
 */
namespace Caddis;

using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;

/// <summary>A structured answer to "describe this name" — signature, summary, members.</summary>
public partial class ApiDocs(ICaddisHost host)
{
    internal ICaddisHost host = host;

    // ApiDocsFunctions' static constructor sets the statics below to the values they are used with.
    internal static int staticInitStage;

    /// <summary>
    /// C# runs the static field initializers below before this body; reading the marker then makes
    /// ApiDocsFunctions' type initializer run.
    /// </summary>
    static ApiDocs() => _ = ApiDocsFunctions.StaticInitMarker;

    internal static int maxChars = 7_000;
    internal static int maxSearchResults = 25;
    internal static int maxSuggestions = 10;

    /// <summary>
    /// Without DeclaredOnly, reflection also returns inherited public members. Describe relies on
    /// this when it asks whether a type has a member.
    /// </summary>
    internal static BindingFlags anyMember =
        BindingFlags.Public | BindingFlags.Static | BindingFlags.Instance;
    /// <summary>
    /// Limits reflection to members declared on the type itself.
    /// </summary>
    internal static BindingFlags declaredOnly =
        BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.Static | BindingFlags.Instance;

    internal static IDictionary<string, string> abbreviations = new Dictionary<string, string>
    {
        ["json"] = "JSON", ["xml"] = "XML", ["http"] = "HTTP", ["url"] = "URL", ["uri"] = "URI", ["api"] = "API",
        ["ip"] = "IP", ["tcp"] = "TCP", ["udp"] = "UDP", ["html"] = "HTML", ["css"] = "CSS", ["ok"] = "OK",
        ["uuid"] = "UUID", ["sql"] = "SQL", ["utf"] = "UTF", ["tls"] = "TLS", ["ssl"] = "SSL", ["dns"] = "DNS",
        ["ws"] = "WS", ["id"] = "ID", ["ui"] = "UI", ["io"] = "IO", ["fs"] = "FS"
    };

    /// <summary>
    /// Maps IL operator method names to F# operator spellings for signature. An op_ name not listed
    /// here is shown as is.
    /// </summary>
    internal static IDictionary<string, string> operatorNames = new Dictionary<string, string>
    {
        ["op_Addition"] = "( + )", ["op_Subtraction"] = "( - )", ["op_Multiply"] = "( * )", ["op_Division"] = "( / )",
        ["op_Modulus"] = "( % )", ["op_UnaryNegation"] = "( ~-)", ["op_UnaryPlus"] = "( ~+)", ["op_Equality"] = "( = )",
        ["op_Inequality"] = "( <> )", ["op_LessThan"] = "( < )", ["op_LessThanOrEqual"] = "( <= )",
        ["op_GreaterThan"] = "( > )", ["op_GreaterThanOrEqual"] = "( >= )", ["op_BitwiseAnd"] = "( &&& )",
        ["op_BitwiseOr"] = "( ||| )", ["op_ExclusiveOr"] = "( ^^^ )", ["op_Implicit"] = "(implicit)", ["op_Explicit"] = "(explicit)"
    };

    /// <summary>Compiler-generated members and plumbing that users should never see.</summary>
    internal static FSharpSet<string> objectMethods = new(new[]
    {
        "Equals", "GetHashCode", "GetType", "ToString", "ReferenceEquals", "MemberwiseClone", "Finalize",
        "IsDefined", "MemberType", "DeclaringType", "AsDelegate", "as_empty", "as_cons",
        "GetIndexedPropertyItemNoInline", "GetUnionCaseFieldNoInline", "Deconstruct", "Clone",
        "HasSubtypeOrInterface", "ctor", "cctor"
    });

    /// <summary>
    /// The punctuation must be followed by whitespace or the end of the text, so "System.IO is" is
    /// not cut at its dot.
    /// </summary>
    internal static Regex sentenceEnd = new(@"[.!?](\s|$)");

    /// <summary>
    /// Keyed by reference identity, so each distinct Assembly object gets its own entry.
    /// </summary>
    internal ConcurrentDictionary<Assembly, Type[]> typesCache = new(ReferenceEqualityComparer.Instance);
    /// <summary>
    /// Filled by docsOf. A failed or missing doc file is stored as an empty table, so it is not
    /// retried.
    /// </summary>
    internal ConcurrentDictionary<Assembly, IReadOnlyDictionary<string, string>> docsCache = new(ReferenceEqualityComparer.Instance);

    /// Assemblies of the user's own code, shown first.
    internal HashSet<string> priorityPaths = new(
        host.priorityAssemblyPaths().Select(p => Path.GetFullPath(p)), StringComparer.OrdinalIgnoreCase);

    /// <summary>One API answer, as an LLM in an agent loop needs it: signature, summary, members.</summary>
    public string Describe(string name, string filter)
    {
        // Trims the query, turns '+' into '.' and removes generic brackets, backtick arities and
        // everything from '(' on. For example "Dictionary`2+Enumerator" becomes
        // "Dictionary.Enumerator", and "List<int>.Add" becomes "List.Add".
        var q = Regex.Replace(name.Trim().Replace('+', '.'), @"<.*>|`\d+|\(.*$", "").Trim('.', ' ');
        // A query that cleans down to nothing, such as "()" or "...", is rejected.
        if (q.Length == 0) throw new ArgumentException(
            "Provide the name of a namespace, type or member, e.g. 'System.IO', 'File' or 'File.ReadAllText'.", nameof(name));
        var types = findTypes(q);
        if (types.Length == 0)
        {
            // A namespace is tried only after no type matched, so a type whose name equals a
            // namespace wins.
            if (namespaceOf(q) is { } ns) return describeNamespace(ns.Value);
            // Leading dots were trimmed, so i is either -1 (no dot) or a real split point. The
            // holder candidates are ordered with false sorting first, so types that have the
            // member lead; stable ordering keeps findTypes' order otherwise.
            var i = q.LastIndexOf('.');
            // Types of one name, e.g. Task and Task<'TResult>: the ones that have the member first.
            var holder = i <= 0 ? Array.Empty<Type>() : findTypes(q[..i]).OrderBy(t => t.GetMember(q[(i + 1)..], anyMember | BindingFlags.IgnoreCase).Length == 0).ToArray();
            if (holder.Length == 0)
            {
                var member = q[(i + 1)..];
                // Suggestions come only from non-framework types. With no dot, the whole query is
                // compared.
                var similar = ApiDocs.similar(member, allTypes().Where(t => !isFramework(t.Assembly)).Select(plainName));
                // An empty F# list has a null TailOrNull, so this tests for no suggestions.
                return similar.TailOrNull == null
                    ? $"Nothing named '{q}' was found in the loaded assemblies. "
                      + "Types of assemblies that a script loads with #r are found after the run that loads them."
                    : $"Nothing named '{q}' was found in the loaded assemblies. Similar types: {String.Join(", ", similar)}\n"
                      + "Types of assemblies that a script loads with #r are found after the run that loads them.";
            }
            // Describes the member on the best holder, and OtherTypesNote accounts for the other
            // types that share the name.
            return describeMember(holder[0], q[(i + 1)..]) + ApiDocsFunctions.OtherTypesNote(holder);
        }
        return describeType(types[0], filter) + ApiDocsFunctions.OtherTypesNote(types);
    }

    // --- Names ---

    internal static string collapse(string s) => Regex.Replace(s.Trim(), @"\s+", " ");

    /// <summary>
    /// Drops the backtick arity and prefixes declaring types, so the nested type
    /// Dictionary`2+Enumerator becomes "Dictionary.Enumerator". Generic parameters report a
    /// declaring type too, so they are excluded to avoid "List.T".
    /// </summary>
    internal static string plainName(Type t)
    {
        var i = t.Name.IndexOf('`');
        var name = i >= 0 ? t.Name[..i] : t.Name;
        return t.IsNested && !t.IsGenericParameter ? plainName(t.DeclaringType!) + "." + name : name;
    }

    /// F# source spelling. Type abbreviations hide behind these spellings, so prefer them.
    internal static string fsName(Type t)
    {
        if (t.IsByRef) return "byref<" + fsName(t.GetElementType()!) + ">";
        // The rank adds commas, so a rank-2 int array prints as "int[,]".
        if (t.IsArray) return fsName(t.GetElementType()!) + "[" + new string(',', t.GetArrayRank() - 1) + "]";
        if (t.IsPointer) return "nativeptr<" + fsName(t.GetElementType()!) + ">";
        // F# writes type parameters with a leading apostrophe: T becomes 'T.
        if (t.IsGenericParameter) return "'" + t.Name;
        if (abbreviations.TryGetValue(t.FullName ?? "", out var abbreviation)) return abbreviation;
        if (!t.IsGenericType) return plainName(t);
        var args = t.GetGenericArguments().Select(fsName).ToArray();
        switch (t.GetGenericTypeDefinition().FullName)
        {
            // Curried functions nest: FSharpFunc<int, FSharpFunc<int, string>> prints as "(int ->
            // (int -> string))".
            case "Microsoft.FSharp.Core.FSharpFunc`2" when args.Length == 2: return $"({args[0]} -> {args[1]})";
            case "Microsoft.FSharp.Core.FSharpOption`1" when args.Length == 1: return args[0] + " option";
            case "Microsoft.FSharp.Collections.FSharpList`1" when args.Length == 1: return args[0] + " list";
            // FullName can be null for open or constructed generics, hence the guard. Only
            // System.Tuple arities match; ValueTuple falls to the default case.
            case var n when n != null && n.StartsWith("System.Tuple`"): return "(" + String.Join(" * ", args) + ")";
            default: return $"{plainName(t)}<{String.Join(", ", args)}>";
        }
    }

    /// <summary>
    /// A type in the global namespace gets no prefix, so no leading dot appears.
    /// </summary>
    internal static string namespacePrefix(Type t) => String.IsNullOrEmpty(t.Namespace) ? "" : t.Namespace + ".";

    /// <summary>Namespace + display name.</summary>
    internal static string displayName(Type t) =>
        namespacePrefix(t) + plainName(t) + (t.IsGenericTypeDefinition
            ? "<" + String.Join(", ", t.GetGenericArguments().Select(fsName)) + ">" : "");

    /// <summary>
    /// Has no generic arguments, matching the query form that Describe leaves after stripping
    /// brackets and arities.
    /// </summary>
    internal static string matchName(Type t) => namespacePrefix(t) + plainName(t);

    /// <summary>
    /// The order of checks matters. Enums are value types, so they are tested first. Delegates are
    /// classes, so they are tested before the class cases. A static class is abstract and sealed in
    /// metadata.
    /// </summary>
    internal static string kindOf(Type t)
    {
        if (t.IsEnum) return "enum";
        if (t.IsValueType) return "struct";
        if (t.IsInterface) return "interface";
        if (typeof(Delegate).IsAssignableFrom(t)) return "delegate";
        return t.IsAbstract && t.IsSealed ? "static class" : t.IsAbstract ? "abstract class" : "class";
    }

    // --- Signatures ---

    internal static string parameter(ParameterInfo p)
    {
        // Parameters without metadata names are shown as "arg".
        var name = String.IsNullOrEmpty(p.Name) ? "arg" : p.Name;
        var arg = fsName(p.ParameterType);
        // Out is tested before the other cases, so an out byref parameter never shows as optional.
        // Optional parameters take F#'s "?name" form.
        return p.IsOut && p.ParameterType.IsByRef ? $"[<Out>] {name}: {arg}"
            : p.IsDefined(typeof(ParamArrayAttribute), inherit: false) ? $"[<ParamArray>] {name}: {arg}"
            : p.IsOptional ? $"?{name}: {arg}"
            : $"{name}: {arg}";
    }

    /// <summary>
    /// How many source arguments each *IL* parameter stands for. An F# `: unit` parameter
    /// is one arity argument and zero IL parameters; a tupled one is many to one. The counts
    /// saved in the assembly say where the cuts fall.
    /// </summary>
    internal static int[] argumentCounts(MethodBase m)
    {
        // Matching by attribute full name avoids loading the attribute type. A missing attribute
        // yields null and no match, so the result is empty. Any reflection failure also gives an
        // empty array.
        try
        {
            return m.CustomAttributes.FirstOrDefault(a => a.AttributeType.FullName == "Microsoft.FSharp.Core.CompilationArgumentCountsAttribute")?.ConstructorArguments
                [0].Value is IReadOnlyCollection<CustomAttributeTypedArgument> counts
                ? counts.Select(c => (int)c.Value!).ToArray()
                : [];
        }
        catch { return []; }
    }

    /// <summary>
    /// Grouping applies only when there are several groups whose sizes add up to the IL parameter
    /// count. Counts [2;1] over three parameters are grouped. A trailing unit gives counts [2;1]
    /// over two parameters, so the sum 3 differs and the flat signature is used.
    /// </summary>
    internal static string parameters(MethodBase m)
    {
        var parameters = m.GetParameters();
        var counts = argumentCounts(m);
        return counts.Length > 1 && counts.Sum() == parameters.Length
            ? ApiDocsFunctions.GroupedSignatures(parameters, counts, null)
            : ApiDocsFunctions.ParameterSignature(parameters);
    }

    /// <summary>
    /// A property is static if whichever accessor exists is static. An event is judged by its add
    /// accessor. Anything else counts as instance.
    /// </summary>
    internal static bool isStatic(MemberInfo m) => m switch
    {
        MethodBase x => x.IsStatic,
        PropertyInfo x => (x.GetMethod ?? x.SetMethod)!.IsStatic,
        FieldInfo x => x.IsStatic,
        EventInfo x => x.AddMethod?.IsStatic == true,
        _ => false
    };

    internal static string signature(MemberInfo m)
    {
        var keyword = isStatic(m) ? "static " : "";
        switch (m)
        {
            case ConstructorInfo x: return $"new: {parameters(x)} -> {fsName(x.DeclaringType!)}";
            case MethodInfo x:
                // Operator methods display their F# symbol, so op_Addition shows as "( + )".
                var name = operatorNames.TryGetValue(x.Name, out var symbol) ? symbol : x.Name;
                var typeArgs = x.IsGenericMethodDefinition
                    ? "<" + String.Join(", ", x.GetGenericArguments().Select(fsName)) + ">" : "";
                // Interface methods are abstract in metadata, so the label is kept for classes
                // only.
                var abstractness = x.IsAbstract && !x.DeclaringType!.IsInterface ? "abstract " : "";
                return $"{keyword}{abstractness}member {name}{typeArgs}: {parameters(x)} -> {fsName(x.ReturnType)}";
            case PropertyInfo x:
                // GetGetMethod and GetSetMethod return public accessors only. A property with no
                // public getter reads "with set", whatever its setter.
                var accessors = (x.GetGetMethod(), x.GetSetMethod()) switch
                    { (null, _) => "with set", (_, null) => "with get", _ => "with get, set" };
                // Indexers list their index parameters joined by " * " before an arrow, such as
                // "index: int -> string".
                var index = x.GetIndexParameters() is { Length: 0 } ? "" :
                    String.Join(" * ", x.GetIndexParameters().Select(parameter)) + " -> ";
                return $"{keyword}member {x.Name}: {index}{fsName(x.PropertyType)} {accessors}";
            case FieldInfo x:
                // Only literal (const) fields show a value. A const int Max = 5 reads "static val
                // Max: int = 5", and strings are quoted.
                object? value = null;
                if (x.IsLiteral)
                    try { value = x.GetRawConstantValue(); } catch { }
                return $"{keyword}val {x.Name}: {fsName(x.FieldType)}" + value switch
                    { string s => @$" = ""{s}""", { } v => $" = {v}", null => "" };
            case EventInfo x: return $"{keyword}event {x.Name}: {fsName(x.EventHandlerType!)}";
            case Type x: return $"type {plainName(x)} ({kindOf(x)})";
            default: return m.Name;
        }
    }

    // --- Metadata kind ---

    internal static bool hasAttribute(Type attributeType, MemberInfo m)
    {
        // Compares by full name rather than type identity, so the same attribute loaded from
        // another copy of its assembly still matches. Unreadable attributes count as absent.
        try { return m.CustomAttributes.Any(a => a.AttributeType.FullName == attributeType.FullName); }
        catch { return false; }
    }

    internal static bool isObsolete(MemberInfo m) => hasAttribute(typeof(ObsoleteAttribute), m);

    /// <summary>
    /// Obsolete members and those marked EditorBrowsable Never are hidden. If attributes cannot be
    /// read, the member stays visible.
    /// </summary>
    internal static bool isVisible(MemberInfo m)
    {
        if (isObsolete(m)) return false;
        try { return m.GetCustomAttribute<EditorBrowsableAttribute>(inherit: false)?.State != EditorBrowsableState.Never; }
        catch { return true; }
    }

    /// <summary>Drops compiler-generated members and plumbing users should never see.</summary>
    internal static bool isListed(MemberInfo m) => m switch
    {
        MethodInfo x => !x.IsSpecialName || x.Name.StartsWith("op_")
                        ? !objectMethods.Contains(x.Name) : false,
        ConstructorInfo x => !x.IsStatic,
        Type => false,
        FieldInfo x => !x.IsSpecialName,
        _ => true
    };

    /// <summary>
    /// Methods count their parameters and properties count their index parameters; all else is 0.
    /// </summary>
    internal static int paramCount(MemberInfo m) => m switch
    {
        MethodBase x => x.GetParameters().Length,
        PropertyInfo x => x.GetIndexParameters().Length,
        _ => 0
    };

    // --- Docs ---

    /// "T:Some.Type" -> "Type"; "M:Ns.Type.Method(System.String)" -> "Type.Method".
    internal static string shortCref(string cref)
    {
        // Drops a one-letter kind prefix such as "M:".
        var body = cref.Length > 2 && cref[1] == ':' ? cref[2..] : cref;
        // With no '(' IndexOf gives -1, and -1 + 1 == 0 selects the whole body.
        var bare = body[..(body.IndexOf('(') + 1 == 0 ? body.Length : body.IndexOf('('))];
        var parts = bare.Split('.');
        // "M:System.IO.File.ReadAllText(System.String)" gives "File.ReadAllText";
        // "T:System.IO.File" gives "File".
        return cref.StartsWith("T:") || parts.Length < 2 ? parts[^1] : parts[^2] + "." + parts[^1];
    }

    /// <summary>Cuts <paramref name="s"/> at its first sentence or 160 characters.</summary>
    internal static string firstSentence(string s)
    {
        // m.Index + 1 keeps the punctuation itself in the cut.
        var once = sentenceEnd.Match(s) is { Success: true } m ? s[..(m.Index + 1)] : s;
        // Longer text keeps 157 characters plus "...", 160 in all.
        return once.Length > 160 ? once[..157] + "..." : once;
    }

    // --- Search ---

    internal static int distance(string a, string b)
    {
        // Levenshtein edit distance, ignoring case, kept in two rows. "File" against "Fiel" is 2,
        // because a swap costs two substitutions.
        var x = a.ToLowerInvariant();
        var y = b.ToLowerInvariant();
        var row = Enumerable.Range(0, y.Length + 1).ToArray();
        // An empty a skips the loop and returns b's length.
        foreach (var i in Enumerable.Range(1, x.Length))
        {
            var next = new int[y.Length + 1];
            // Column 0 holds the cost of deleting the first i characters.
            next[0] = i;
            foreach (var j in Enumerable.Range(1, y.Length))
                next[j] = Math.Min(Math.Min(row[j] + 1, next[j - 1] + 1),
                                   row[j - 1] + (x[i - 1] == y[j - 1] ? 0 : 1));
            row = next;
        }
        return row[y.Length];
    }

    /// The camelCase words of a name: "fsharpValueOption" → fsharp value option.
    internal static string[] words(string name) =>
        Regex.Matches(name, @"[A-Z]?[a-z0-9]+|[A-Z]+(?![a-z])")
            .Cast<Match>().Select(m => m.Value.ToLowerInvariant()).ToArray();

    // --- Loaded code ---

    /// Where an assembly lives; empty for dynamic ones, which have no Location.
    internal string location(Assembly a)
    {
        // Dynamic assemblies, and any failure to read Location, give "".
        try { return a.IsDynamic ? "" : a.Location; } catch { return ""; }
    }

    internal bool isFramework(Assembly a)
    {
        // Classified by simple name only. Note that "System" has no dot, so any name starting with
        // those letters counts.
        var name = a.GetName().Name!;
        return String.Equals(name, "mscorlib")
            || String.Equals(name, "netstandard")
            || String.Equals(name, "WindowsBase")
            || String.Equals(name, "Accessibility")
            || name.StartsWith("System") || name.StartsWith("Microsoft.") || name.StartsWith("FSharp.")
            || name.StartsWith("Presentation");
    }

    /// <summary>
    /// Lower ranks sort first: 0 for priority paths, 1 for other code, 2 for framework.
    /// </summary>
    internal int rank(Assembly a) => priorityPaths.Contains(location(a)) ? 0 : isFramework(a) ? 2 : 1;

    /// <summary>
    /// Keeps the first assembly seen for each full name. OrderBy is stable, so load order is kept
    /// within a rank.
    /// </summary>
    internal Assembly[] assemblies() =>
        AppDomain.CurrentDomain.GetAssemblies()
            .Where(a => !a.IsDynamic)
            .DistinctBy(a => a.FullName)
            .OrderBy(rank)
            .ToArray();

    /// The /// docs compiled beside an assembly; none and a script's own types are silence.
    internal IReadOnlyDictionary<string, string> docsOf(Assembly a) =>
        docsCache.GetOrAdd(a, _ =>
        {
            // GetOrAdd may run this factory more than once under contention, but only one result
            // is stored.
            try
            {
                // Assemblies loaded from memory have an empty Location, and so have no doc file.
                if (String.IsNullOrEmpty(a.Location)) return new Dictionary<string, string>();
                // The doc file must sit beside the assembly with the same base name: Foo.dll pairs
                // with Foo.xml.
                var xml = Path.ChangeExtension(a.Location, ".xml");
                if (!File.Exists(xml)) return new Dictionary<string, string>();
                using var stream = new BufferedStream(File.OpenRead(xml), bufferSize: 16 * 1024 * 1024);
                var doc = XDocument.Load(stream);
                // Entries are kept as raw XML strings and parsed per lookup in docOf. A duplicate
                // or missing name attribute throws, and the catch then leaves the whole assembly
                // without docs.
                return doc.Descendants("member").ToDictionary(
                    m => m.Attribute("name")!.Value,
                    m => m.ToString(SaveOptions.DisableFormatting));
            }
            catch { return new Dictionary<string, string>(); }
        });

    /// <summary>The XML doc of a compiled member, if its assembly has one.</summary>
    internal FSharpOption<XElement> docOf(MemberInfo m)
    {
        // A type's docs come from its own assembly, and a member's docs from its declaring type's
        // assembly.
        var docs = m is Type t ? this.docsOf(t.Assembly) : this.docsOf(m.DeclaringType!.Assembly);
        if (docs.TryGetValue(docId(m), out var doc))
            try { return FSharpOption<XElement>.Some(XElement.Parse(doc)); } catch { }
        // A null FSharpOption is F#'s None.
        return null;
    }

    /// <summary>
    /// Empty when there is no doc or no summary element.
    /// </summary>
    internal string summaryOf(MemberInfo m) =>
        this.docOf(m) is { } d && d.Value.Element("summary") is { } s ? docText(s) : "";

    /// Types named so, by full name first, then by plain name; the first tier that finds any wins.
    internal Type[] findTypes(string name)
    {
        // The tiers are exact full name, case-insensitive full name, exact plain name,
        // case-insensitive plain name, and raw metadata Name. The plain-name tiers put the user's
        // own assemblies first. The last tier lets "Enumerator" find nested types whose plain name
        // is "List.Enumerator".
        var types = allTypes();
        var lookups = new Func<Type[]>[]
        {
            () => types.Where(t => matchName(t) == name).ToArray(),
            () => types.Where(t => String.Equals(matchName(t), name, StringComparison.OrdinalIgnoreCase)).ToArray(),
            () => types.Where(t => plainName(t) == name).OrderBy(t => rank(t.Assembly)).ToArray(),
            () => types.Where(t => String.Equals(plainName(t), name, StringComparison.OrdinalIgnoreCase)).OrderBy(t => rank(t.Assembly)).ToArray(),
            () => types.Where(t => t.Name == name).ToArray()
        };
        // Select is lazy and FirstOrDefault stops at the first non-empty tier, so later tiers
        // never run. If every tier is empty, the result is an empty array.
        return lookups.Select(lookup => lookup()).FirstOrDefault(found => found.Length > 0) ?? [];
    }

    /// <summary>
    /// Matches ignoring case, but returns the namespace as spelled by the first type found, so
    /// "system.io" gives "System.IO".
    /// </summary>
    internal FSharpOption<string> namespaceOf(string name) =>
        allTypes().Select(t => t.Namespace)
            .FirstOrDefault(n => n != null && String.Equals(n, name, StringComparison.OrdinalIgnoreCase)) is { } ns
            ? FSharpOption<string>.Some(ns)
            : null;
}
