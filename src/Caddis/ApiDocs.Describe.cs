/*
 * Produces text descriptions of the types and members in the loaded assemblies: name search,
 * namespace listings, type outlines, member details with their XML docs, and suggestions for names
 * that don't match. Each answer is built as lines and passed through clip, which bounds it by
 * maxChars. Types come from allTypes, which caches each assembly's visible types in typesCache.
 * Reflection failures from assemblies that can't be fully loaded are caught, so one bad type
 * doesn't end a description. docId and docTypeName spell members the way XML documentation files
 * do, and docText turns a doc element back into plain text. memberLines formats a type's members
 * at three levels of detail, and describeType keeps the most detailed level that passes its size
 * check.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;

namespace Caddis
{
public partial class ApiDocs
{
    /// <summary>Types and members whose name contains <paramref name="query"/>, best matches first.</summary>
    public string Search(string query)
    {
        var q = query.Trim();
        var found = new List<Tuple<Tuple<int, int, string>, string>>();
        // A line already added, such as the same text from another assembly, isn't added again;
        // its first rank is kept.
        var seen = new HashSet<string>();
        void add(FSharpOption<int> rank, string name, string line)
        {
            // MatchRank returns None when the name doesn't match, which drops the entry. Otherwise
            // the sort key is built by AddLengthToTuple from the rank and the plain name.
            if (rank != null && seen.Add(line))
                found.Add(new(ApiDocsFunctions.AddLengthToTuple.Instance.Invoke(new(rank.Value, name)), line));
        }
        foreach (var t in allTypes())
        {
            // The type itself is matched by its Name but listed under its display name and kind.
            add(ApiDocsFunctions.MatchRank(q, t.Name), plainName(t), $"{displayName(t)} ({kindOf(t)})");
            MemberInfo[] members;
            // GetMembers can throw for a type whose assembly can't be fully loaded; such a type
            // still matches by name, but its members are skipped.
            try { members = t.GetMembers(declaredOnly); } catch { continue; }
            foreach (var m in members)
                try
                {
                    if (m is not ConstructorInfo && m is not Type && isListed(m) && isVisible(m))
                        add(ApiDocsFunctions.MatchRank(q, m.Name), plainName(t) + "." + m.Name, $"{displayName(t)}.{m.Name}: {collapse(signature(m))}");
                }
                catch { } // a type of its signature is in an assembly that can't be loaded
        }
        // Sorted ascending by the key, so lower ranks come first; at most maxSearchResults lines
        // are kept.
        var best = found.OrderBy(ApiDocsFunctions.InnerTupleFirstSelector.Instance.Invoke).Take(maxSearchResults).Select(x => x.Item2).ToList();
        if (best.Count == 0)
            return $"Nothing in the loaded assemblies has a name that contains '{q}'.";
        // For example, with 130 matches and 50 kept, the heading gains ", the first 50 of 130".
        var more = found.Count > best.Count ? $", the first {best.Count} of {found.Count}" : "";
        return clip($"Names that contain '{q}'{more}:\n" + String.Join("\n", best));
    }

    /// <summary>A namespace: its types by kind, and the namespaces in it.</summary>
    internal string describeNamespace(string ns)
    {
        // DistinctBy FullName lists a type once even when two loaded assemblies define it.
        var types = allTypes().Where(new ApiDocsFunctions.TopLevelNamespaceTypeFilter(ns).Invoke).DistinctBy(t => t.FullName).ToArray();
        var lines = new List<string> { "namespace " + ns };
        foreach (var g in types.GroupBy(ApiDocsFunctions.KindSelector.Instance.Invoke).OrderBy(g => g.Key))
            lines.Add($"{g.Key} ({g.Count()}): " + String.Join(", ", g.Select(displayName).Select(n => n.Substring(ns.Length + 1)).OrderBy(n => n)));
        var children = allTypes().Select(t => t.Namespace).Where(n => n != null && new ApiDocsFunctions.NamespacePrefixFilter(ns).Invoke(n))
            .Select(new ApiDocsFunctions.ChildNamespaceSelector(ns).Invoke).Distinct().OrderBy(n => n).ToArray();
        if (children.Length > 0)
            lines.Add("namespaces: " + String.Join(", ", children));
        return clip(String.Join("\n", lines));
    }

    /// <summary>A type: its kind, summary, base types and members, in as much detail as fits.</summary>
    internal string describeType(Type t, string filter)
    {
        // The chain of base types is produced by BaseTypeSelector, starting from t.BaseType.
        var bases = ListModule.Unfold(ApiDocsFunctions.BaseTypeSelector.Instance, t.BaseType);
        var header = new List<string> { $"{displayName(t)} ({kindOf(t)}), assembly {t.Assembly.GetName().Name}" };
        var summary = summaryOf(t);
        if (summary != "") header.Add(summary);
        if (!bases.IsEmpty) header.Add("inherits: " + String.Join(" -> ", bases.Select(fsName)));
        var interfaces = t.GetInterfaces().Where(i => i.IsVisible).Select(fsName).OrderBy(n => n).ToArray();
        if (interfaces.Length > 0) header.Add("interfaces: " + String.Join(", ", interfaces));
        if (t.IsEnum) header.Add("values: " + String.Join(", ", Enum.GetNames(t)));
        var detailed = new ApiDocsFunctions.DetailLinesProvider { @this = this, SourceType = t, filter = filter, bases = bases, header = ListModule.OfSeq(header) };
        // All three detail levels are built. The first that passes MaxCharsLinesCheck is used; if
        // none passes, the names-only level is clipped instead.
        var levels = new[] { 2, 1, 0 }.Select(detailed.Invoke).ToArray();
        return clip(String.Join("\n", levels.FirstOrDefault(ApiDocsFunctions.MaxCharsLinesCheck.Instance.Invoke) ?? levels[2]));
    }

    /// <summary>The members of a type with a name: their signatures and docs.</summary>
    internal string describeMember(Type t, string name)
    {
        // GetMembers on an interface leaves out the members of the interfaces it extends, so those
        // are added.
        var all = t.GetMembers(anyMember).Concat(t.IsInterface ? t.GetInterfaces().SelectMany(ApiDocsFunctions.MembersSelector.Instance.Invoke) : [])
            .Where(ApiDocsFunctions.ListedVisibleFilter.Instance.Invoke).ToArray();
        var named = all.Where(new ApiDocsFunctions.MemberNameEqualsFilter(name).Invoke).ToArray();
        // An exact name match wins; a case-insensitive match is only the fallback.
        if (named.Length == 0) named = all.Where(new ApiDocsFunctions.MemberNameIgnoreCaseFilter(name).Invoke).ToArray();
        if (named.Length == 0)
        {
            // With no match at all, suggestions are drawn from the distinct names of the listed
            // members.
            var similarMembers = similar(name, all.Select(ApiDocsFunctions.MemberNameSelector.Instance.Invoke).Distinct()).Select(new ApiDocsFunctions.QualifiedNameSelector(t).Invoke);
            return $"{displayName(t)} has no member '{name}'." + (similarMembers.Any() ? " Similar members: " + String.Join(", ", similarMembers) : "");
        }
        var lines = new List<string>();
        foreach (var m in named.OrderBy(ApiDocsFunctions.ObsoleteParamCountSelector.Instance.Invoke))
        {
            lines.Add($"{displayName(m.DeclaringType!)}.{m.Name}: {signature(m)}");
            // docOf gives an option, and a non-null result carries the member's doc element in
            // Value.
            if (docOf(m) is { } d)
            {
                foreach (var s in ApiDocsFunctions.ChildDocTexts(d.Value, "summary")) lines.Add("  " + s);
                foreach (var p in d.Value.Elements("param"))
                    lines.Add($"  {ApiDocsFunctions.GetAttributeValue(p, "name")}: {docText(p)}");
                foreach (var s in ApiDocsFunctions.ChildDocTexts(d.Value, "returns")) lines.Add("  returns: " + s);
            }
        }
        return clip(String.Join("\n", lines));
    }

    /// <summary>The candidates that look like <paramref name="name"/>, most alike first.</summary>
    internal static FSharpList<string> similar(string name, IEnumerable<string> candidates)
    {
        // The second argument is a third of the name's length, at least 1: "ReadAllText" (11
        // chars) gives 3, and "Id" gives 1.
        var matcher = new ApiDocsFunctions.SuggestionMatcher(name, Math.Max(1, name.Length / 3), words(name));
        // The matcher returns null for candidates that don't qualify; the rest are sorted by the
        // AddLengthToTuple key, and at most maxSuggestions names are kept.
        return ListModule.OfSeq(candidates.Distinct().Select(matcher.Invoke).Where(x => x != null).Select(x => x.Value)
            .OrderBy(ApiDocsFunctions.AddLengthToTuple.Instance.Invoke).Take(maxSuggestions).Select(x => x.Item2));
    }

    /// <summary>The visible types of the loaded assemblies, of the user's own code first.</summary>
    internal Type[] allTypes() =>
        assemblies().Where(ApiDocsFunctions.NonDynamicAssemblyFilter.Instance.Invoke)
            .SelectMany(a => typesCache.GetOrAdd(a, x =>
            {
                // The result is cached per assembly, empty results included. e.Types still holds
                // the types that did load, and any other failure gives no types.
                try { return ApiDocsFunctions.VisibleTypes(x.GetTypes()); }
                catch (ReflectionTypeLoadException e) { return ApiDocsFunctions.VisibleTypes(e.Types); }
                catch { return []; }
            }))
            .ToArray();

    /// <summary>The id of a member in XML doc files, e.g. "M:System.IO.File.ReadAllText(System.String)".</summary>
    internal static string docId(MemberInfo m)
    {
        string owner(MemberInfo x) => ApiDocsFunctions.TypeFullDisplayName(x.DeclaringType!);
        switch (m)
        {
            case Type t: return "T:" + ApiDocsFunctions.TypeFullDisplayName(t);
            // Constructors are spelled "#ctor" after the owner, followed by their parameter types.
            case ConstructorInfo c: return $"M:{owner(c)}.#ctor{ApiDocsFunctions.ParameterTypesSignature(c.GetParameters())}";
            case MethodInfo x:
                // A generic method's name gets `` and its arity, e.g. Select<TSource,TResult>
                // becomes "Select``2".
                var arity = x.IsGenericMethod ? "``" + x.GetGenericArguments().Length : "";
                return $"M:{owner(x)}.{x.Name}{arity}{ApiDocsFunctions.ParameterTypesSignature(x.GetParameters())}";
            case PropertyInfo p: return $"P:{owner(p)}.{p.Name}{ApiDocsFunctions.ParameterTypesSignature(p.GetIndexParameters())}";
            case FieldInfo f: return $"F:{owner(f)}.{f.Name}";
            case EventInfo e: return $"E:{owner(e)}.{e.Name}";
            // Any other member kind falls back to its bare name.
            default: return m.Name;
        }
    }

    /// <summary>A parameter type as XML doc ids spell it.</summary>
    internal static string docTypeName(Type t)
    {
        // A ref parameter gets "@" after its element type, and a pointer gets "*".
        if (t.IsByRef) return docTypeName(t.GetElementType()!) + "@";
        if (t.IsPointer) return docTypeName(t.GetElementType()!) + "*";
        // A multi-dimensional array lists "0:" per rank: rank 2 gives "[0:,0:]".
        if (t.IsArray) return docTypeName(t.GetElementType()!) + (t.GetArrayRank() == 1 ? "[]" : "[" + String.Join(",", Enumerable.Repeat("0:", t.GetArrayRank())) + "]");
        // A method's type parameters are written `` plus position and a type's are written ` plus
        // position, e.g. a method's second type parameter is "``1".
        if (t.IsGenericParameter) return (t.DeclaringMethod != null ? "``" : "`") + t.GenericParameterPosition;
        if (t.IsGenericType)
            return Regex.Replace(ApiDocsFunctions.TypeFullDisplayName(t.GetGenericTypeDefinition()), @"`\d+", "")
                + "{" + String.Join(",", t.GetGenericArguments().Select(docTypeName)) + "}";
        return ApiDocsFunctions.TypeFullDisplayName(t);
    }

    /// <summary>The text of an XML doc element, references as short names.</summary>
    internal static string docText(XElement e)
    {
        var sb = new StringBuilder();
        foreach (var node in e.Nodes())
        {
            if (node is XText text) sb.Append(text.Value);
            else if (node is XElement x)
                sb.Append(' ').Append(x.Name.LocalName switch
                {
                    "see" or "seealso" => ApiDocsFunctions.GetAttributeValue(x, "cref") is { } cref ? shortCref(cref)
                        : ApiDocsFunctions.GetAttributeValue(x, "langword") ?? docText(x),
                    "paramref" or "typeparamref" => ApiDocsFunctions.GetAttributeValue(x, "name") ?? "",
                    _ => docText(x)
                }).Append(' ');
        }
        // Element texts were padded with spaces; whitespace is collapsed and spaces before
        // punctuation are removed, so "<see .../>." ends as "File." and not "File .".
        return Regex.Replace(collapse(sb.ToString()), @"\s+([.,;:)])", "$1");
    }

    internal static string clip(string s) => Http.McpView.clip(maxChars, s);
}
}

namespace Caddis
{
    internal static partial class ApiDocsFunctions
    {
        /// The member lines of a type at a level of detail: 2 signatures with the first sentence of
        /// their summaries, 1 signatures only, 0 names only. Only members whose name contains the filter.
        internal static FSharpList<string> memberLines(Caddis.ApiDocs @this, Type t, string filter, FSharpList<Type> bases, int detail)
        {
            // Declared members only; an interface also gets the members of the interfaces it
            // extends, and the filter keeps listed, visible members whose names match.
            var members = t.GetMembers(Caddis.ApiDocs.declaredOnly)
                .Concat(t.IsInterface ? t.GetInterfaces().SelectMany(MembersSelector.Instance.Invoke) : [])
                .Where(new ListedVisibleMemberFilter(filter).Invoke).ToArray();
            var sections = new[]
            {
                ("constructors", (FSharpFunc<MemberInfo, bool>)ConstructorFilter.Instance), ("static members", StaticMemberFilter.Instance),
                ("properties", InstancePropertyOrFieldFilter.Instance), ("methods", InstanceMethodFilter.Instance), ("events", InstanceEventFilter.Instance)
            };
            var lines = new List<string>();
            foreach (var (title, isIn) in sections)
            {
                // Ordered by name, then parameter count, so overloads sit together from fewest
                // parameters.
                var ms = members.Where(isIn.Invoke).OrderBy(MemberNameSelector.Instance.Invoke).ThenBy(Caddis.ApiDocs.paramCount).ToArray();
                if (ms.Length == 0) continue;
                if (detail == 0)
                {
                    // Names only: overloads are counted, e.g. "ReadAllText (2)".
                    lines.Add(title + ": " + String.Join(", ", ms.GroupBy(MemberNameSelector.Instance.Invoke).Select(g => g.Count() > 1 ? $"{g.Key} ({g.Count()})" : g.Key)));
                    continue;
                }
                lines.Add(title + ":");
                foreach (var m in ms)
                {
                    var summary = detail == 2 ? @this.summaryOf(m) : "";
                    // Detail 2 adds the first sentence of the member's summary after "  // ";
                    // detail 1 gives the signature alone.
                    lines.Add("  " + Caddis.ApiDocs.collapse(Caddis.ApiDocs.signature(m)) + (summary == "" ? "" : "  // " + Caddis.ApiDocs.firstSentence(summary)));
                }
            }
            var nested = t.GetNestedTypes().Where(new VisibleTypeNameFilter(filter).Invoke).Select(TypeNameSelector.Instance.Invoke).ToArray();
            if (nested.Length > 0) lines.Add("nested types: " + String.Join(", ", nested));
            foreach (var b in bases)
            {
                // Each base type contributes the distinct names of its own declared, listed,
                // non-constructor members that match the filter.
                var inherited = b.GetMembers(Caddis.ApiDocs.declaredOnly).Where(new ListedNonConstructorFilter(filter).Invoke).Select(MemberNameSelector.Instance.Invoke).Distinct().OrderBy(n => n).ToArray();
                if (inherited.Length > 0) lines.Add($"from {Caddis.ApiDocs.fsName(b)}: " + String.Join(", ", inherited));
            }
            // Only an empty result under a non-blank filter gets this line; a type with nothing to
            // list and no filter gives an empty list.
            if (lines.Count == 0 && !String.IsNullOrWhiteSpace(filter)) lines.Add($"No member name contains '{filter.Trim()}'.");
            return ListModule.OfSeq(lines);
        }

        internal sealed partial class PlainNameNonFrameworkFilter
        {
            internal PlainNameNonFrameworkFilter(Caddis.ApiDocs owner, string name)
            {
                // Keeps the ApiDocs instance and the name for the filter to use.
                @this = owner;
                this.name = name;
            }
        }

        internal sealed partial class PlainNameIgnoreCaseNonFrameworkFilter
        {
            internal PlainNameIgnoreCaseNonFrameworkFilter(Caddis.ApiDocs owner, string name)
            {
                // Keeps the ApiDocs instance and the name for the filter to use.
                @this = owner;
                this.name = name;
            }
        }
    }
}
