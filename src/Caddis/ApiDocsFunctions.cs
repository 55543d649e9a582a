/*
 * Backs a documentation lookup over reflected types by setting up the static tables that
 * `Caddis.ApiDocs` reads, together with small pure helpers for signatures, name matching and
 * filtering. Most of the file is single-purpose function objects derived from `FSharpFunc` that
 * are passed to `SeqModule`, `ArrayModule` and similar pipelines. Some capture a name, filter or
 * `ApiDocs` owner, while stateless ones share one `Instance`. Lookups by type name come as
 * `Unit`-taking providers that `NonEmptyTypesOption` turns into options. Readers of static fields
 * check `staticInitStage` first, so they fail if the static constructor has not yet assigned what
 * they need.
 */
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Caddis;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;

namespace Caddis
{
    internal static partial class ApiDocsFunctions
    {
        /// <summary>
        /// Hidden from debugger variable views; nothing in this file reads or writes it.
        /// </summary>
        [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        internal static int StaticInitMarker;

        /// <summary>
        /// Assigns each static table on `Caddis.ApiDocs` and raises `staticInitStage` after each
        /// one. A reader compares the stage against the value set right after its field, for
        /// example `MaxCharsLinesCheck` needs at least 1 (after `maxChars`) and
        /// `ObjectMethodFilter` needs at least 23 (after `objectMethods`). Reordering these
        /// assignments without updating those checks would let a reader see an unset field or fail
        /// for no reason.
        /// </summary>
        static ApiDocsFunctions()
        {
          // Upper bound on the total characters of an output, counting one extra per line, as
          // checked by `MaxCharsLinesCheck`.
          Caddis.ApiDocs.maxChars = 16000;
          Caddis.ApiDocs.staticInitStage = 1;
          Caddis.ApiDocs.maxSearchResults = 60;
          Caddis.ApiDocs.staticInitStage = 2;
          Caddis.ApiDocs.maxSuggestions = 8;
          Caddis.ApiDocs.staticInitStage = 3;
          // Public members only, both instance and static; non-public members never reach the
          // member lists built with these flags.
          Caddis.ApiDocs.anyMember = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public;
          Caddis.ApiDocs.staticInitStage = 4;

          // Same as `anyMember` but limited to members declared on the type itself, so inherited
          // ones are left out.
          Caddis.ApiDocs.declaredOnly = Caddis.ApiDocs.anyMember | BindingFlags.DeclaredOnly;
          Caddis.ApiDocs.staticInitStage = 5;
          // Maps CLR full type names to their F# alias spellings, for example `System.Int32` to
          // `int` and `System.Double` to `float`. Both `System.Void` and
          // `Microsoft.FSharp.Core.Unit` map to `unit`, so the table has 19 keys and 18 distinct
          // values.
          Caddis.ApiDocs.abbreviations = ExtraTopLevelOperators.CreateDictionary<string, string>(ListModule.OfArray<Tuple<string, string>>(new Tuple<string, string>[19]
          {
            new Tuple<string, string>("System.Void", "unit"),
            new Tuple<string, string>("Microsoft.FSharp.Core.Unit", "unit"),
            new Tuple<string, string>("System.Boolean", "bool"),
            new Tuple<string, string>("System.Byte", "byte"),
            new Tuple<string, string>("System.SByte", "sbyte"),
            new Tuple<string, string>("System.Int16", "int16"),
            new Tuple<string, string>("System.UInt16", "uint16"),
            new Tuple<string, string>("System.Int32", "int"),
            new Tuple<string, string>("System.UInt32", "uint32"),
            new Tuple<string, string>("System.Int64", "int64"),
            new Tuple<string, string>("System.UInt64", "uint64"),
            new Tuple<string, string>("System.Single", "float32"),
            new Tuple<string, string>("System.Double", "float"),
            new Tuple<string, string>("System.Decimal", "decimal"),
            new Tuple<string, string>("System.Char", "char"),
            new Tuple<string, string>("System.String", "string"),
            new Tuple<string, string>("System.Object", "obj"),
            new Tuple<string, string>("System.IntPtr", "nativeint"),
            new Tuple<string, string>("System.UIntPtr", "unativeint")
          }));
          Caddis.ApiDocs.staticInitStage = 7;
          // Maps CLR operator method names to F# operator syntax, for example `op_Addition` to
          // `(+)` and `op_UnaryNegation` to `(~-)`. Operator names not in this table get no entry.
          Caddis.ApiDocs.operatorNames = ExtraTopLevelOperators.CreateDictionary<string, string>(ListModule.OfArray<Tuple<string, string>>(new Tuple<string, string>[7]
          {
            new Tuple<string, string>("op_Addition", "(+)"),
            new Tuple<string, string>("op_Subtraction", "(-)"),
            new Tuple<string, string>("op_Multiply", "(*)"),
            new Tuple<string, string>("op_Division", "(/)"),
            new Tuple<string, string>("op_Modulus", "(%)"),
            new Tuple<string, string>("op_UnaryNegation", "(~-)"),
            new Tuple<string, string>("op_UnaryPlus", "(~+)")
          }));
          Caddis.ApiDocs.staticInitStage = 17;
          // Names of the methods every type inherits from `System.Object`. `ObjectMethodFilter`
          // tests membership by name only, so an overload with one of these names also counts.
          Caddis.ApiDocs.objectMethods = SetModule.OfArray<string>(new string[6]
          {
            "Equals",
            "GetHashCode",
            "ToString",
            "GetType",
            "Finalize",
            "MemberwiseClone"
          });
          Caddis.ApiDocs.staticInitStage = 23;
          // Matches a period followed by whitespace, except where the period ends `e.g`, `i.e`,
          // `etc` or `vs` in any letter case. In `"Adds items, e.g. lists. Then"` only the period
          // after `lists` matches. A period at the very end of the text has no following
          // whitespace and does not match.
          Caddis.ApiDocs.sentenceEnd = new Regex("(?<!\\b(e\\.g|i\\.e|etc|vs))\\.\\s", RegexOptions.IgnoreCase);
          Caddis.ApiDocs.staticInitStage = 30;
        }

        /// <summary>
        /// Produces a note on other types that share a name, where the first element is taken to be
        /// the one being shown and is skipped. Given `[A; B; C]`, it lists the display names of B
        /// and C with duplicates removed, joined by commas. With zero or one type the result is the
        /// empty string, so the note can be appended unconditionally.
        /// </summary>
        internal static string OtherTypesNote(Type[] ts)
        {
          if (ts.Length > 1)
            return "\nOther types with this name: " + StringModule.Concat(", ", SeqModule.Distinct<string>(SeqModule.Map<Type, string>(ApiDocsFunctions.DisplayNameSelector.Instance, SeqModule.Skip<Type>(1, ts))));
          return "";
        }

        /// <summary>
        /// Ranks how well `name` matches the query `q`, ignoring case; a lower rank is better. For
        /// `q = "list"`: `"List"` gives 0 (exact), `"ListModule"` gives 1 (prefix) and
        /// `"FSharpList"` gives 2 (substring). No match at all gives `None`, so callers can drop
        /// those names.
        /// </summary>
        internal static FSharpOption<int> MatchRank(string q, string name)
        {
          if (string.Equals(name, q, StringComparison.OrdinalIgnoreCase))
            return FSharpOption<int>.Some(0);
          if (name.StartsWith(q, StringComparison.OrdinalIgnoreCase))
            return FSharpOption<int>.Some(1);
          if (name.Contains(q, StringComparison.OrdinalIgnoreCase))
            return FSharpOption<int>.Some(2);
          return null;
        }

        /// <summary>
        /// Formats a parameter list as an F# tuple type. Each parameter is rendered by
        /// `ApiDocs.parameter` and the results are joined with `" * "`. An empty list becomes
        /// `unit`, so a parameterless method reads as taking `unit`.
        /// </summary>
        internal static string ParameterSignature(ParameterInfo[] ps)
        {
          if (ps.Length == 0)
            return "unit";
          string[] array1 = new string[ps.Length];
          for (int index = 0; index < array1.Length; ++index)
            array1[index] = Caddis.ApiDocs.parameter(ps[index]);
          return StringModule.Concat(" * ", array1);
        }

        /// <summary>
        /// Splits a flat parameter list into curried groups and joins their tuple signatures with
        /// `" -&gt; "`. `counts` gives the size of each group in order, and `num` tracks where the
        /// next group starts. For 3 parameters with `counts = [1; 2]`: group one is index 0, group
        /// two is indices 1..2, giving `"a -&gt; b * c"`. If the counts run past the end of `ps`,
        /// `end` is clamped and `length` floors at 0, so the extra groups render as `unit` instead
        /// of throwing. The `Unit` argument is not read.
        /// </summary>
        internal static string GroupedSignatures(ParameterInfo[] ps, int[] counts, Unit unitVar)
        {
          List<string> stringList = new List<string>();
          int num = 0;
          int index = 0;
          while (index < counts.Length)
          {
            int count = counts[index];
            int start = Math.Max(num, 0);
            int end = Math.Min(num + count - 1, ps.Length - 1);
            int length = Math.Max(0, end - start + 1);
            ParameterInfo[] parameterInfoArray = new ParameterInfo[length];
            Array.Copy(ps, start, parameterInfoArray, 0, length);
            stringList.Add(ApiDocsFunctions.ParameterSignature(parameterInfoArray));
            num += count;
            ++index;
          }
          return StringModule.Concat(" -> ", stringList);
        }

        /// <summary>
        /// Uses `Name` when `FullName` is null, as it is for generic type parameters. It then
        /// replaces the nested-type separator `+` with `.`, so `Outer+Inner` shows as
        /// `Outer.Inner`.
        /// </summary>
        internal static string TypeFullDisplayName(Type t)
        {
          return (t.FullName == null ? t.Name : t.FullName).Replace('+', '.');
        }

        /// <summary>
        /// Builds a comma-separated list of parameter types, each rendered by `docTypeName`,
        /// wrapped in parentheses with no spaces, for example `(A,B)`. An empty list yields the
        /// empty string rather than `()`, so a parameterless member gets no suffix at all.
        /// </summary>
        internal static string ParameterTypesSignature(ParameterInfo[] ps)
        {
          if (ps.Length == 0)
            return "";
          string[] array1 = new string[ps.Length];
          for (int index = 0; index < array1.Length; ++index)
          {
            ParameterInfo parameterInfo = ps[index];
            array1[index] = Caddis.ApiDocs.docTypeName(parameterInfo.ParameterType);
          }
          return "(" + StringModule.Concat(",", array1) + ")";
        }

        /// <summary>
        /// Returns null when the element lacks the attribute, so callers must handle a missing
        /// value as null rather than as an empty string.
        /// </summary>
        internal static string GetAttributeValue(XElement el, string name)
        {
          XAttribute xattribute = el.Attribute(XName.Get(name));
          if (xattribute == null)
            return null;
          return xattribute.Value;
        }

        /// <summary>
        /// Keeps only non-null types whose `IsVisible` is true. The null check lets arrays that
        /// contain null entries pass through without throwing.
        /// </summary>
        internal static Type[] VisibleTypes(Type[] ts)
        {
          return ArrayModule.Filter<Type>(ApiDocsFunctions.VisibleTypeFilter.Instance, ts);
        }

        /// <summary>
        /// Collects the `docText` of every direct child element named `name`, in document order.
        /// Empty strings are dropped, but a null text is kept by `NonEmptyTextFilter`.
        /// </summary>
        internal static IEnumerable<string> ChildDocTexts(XElement d, string name)
        {
          return SeqModule.Filter<string>(ApiDocsFunctions.NonEmptyTextFilter.Instance, SeqModule.Map<XElement, string>(ApiDocsFunctions.DocTextSelector.Instance, d.Elements(XName.Get(name))));
        }

        /// <summary>
        /// A null, empty or whitespace-only filter matches every name. Otherwise the filter is
        /// trimmed and searched as a case-insensitive substring, so `" add "` matches `AddRange`.
        /// </summary>
        internal static bool MatchesFilter(string filter, string name)
        {
          if (string.IsNullOrWhiteSpace(filter))
            return true;
          return name.Contains(filter.Trim(), StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Selects attribute data whose type's full name is F#'s
        /// `CompilationArgumentCountsAttribute`. Comparing by name string matches any type with
        /// that full name, whichever assembly loaded it.
        /// </summary>
        [Serializable]
        internal sealed class ArgumentCountsAttributeFilter : FSharpFunc<CustomAttributeData, bool>
        {
          [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
          internal ArgumentCountsAttributeFilter()
          {
          }

          public override bool Invoke(CustomAttributeData a)
          {
            return string.Equals(a.AttributeType.FullName, "Microsoft.FSharp.Core.CompilationArgumentCountsAttribute");
          }

          internal static readonly ApiDocsFunctions.ArgumentCountsAttributeFilter Instance = new ApiDocsFunctions.ArgumentCountsAttributeFilter();
        }

        [Serializable]
        internal sealed class TypedArgumentToInt : FSharpFunc<CustomAttributeTypedArgument, int>
        {
          [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
          internal TypedArgumentToInt()
          {
          }

          /// <summary>
          /// Unboxes the argument value as `int`; any value that is not a boxed `int` throws
          /// `InvalidCastException`.
          /// </summary>
          public override int Invoke(CustomAttributeTypedArgument x)
          {
            return (int) x.Value;
          }

          internal static readonly ApiDocsFunctions.TypedArgumentToInt Instance = new ApiDocsFunctions.TypedArgumentToInt();
        }

        /// <summary>
        /// Selects attribute data whose attribute type equals the captured `attributeType`, using
        /// F# generic equality.
        /// </summary>
        [Serializable]
        internal sealed class AttributeTypeFilter : FSharpFunc<CustomAttributeData, bool>
        {
          [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
          internal AttributeTypeFilter(Type attributeType)
          {
            this.attributeType = attributeType;
          }

          public override bool Invoke(CustomAttributeData a)
          {
            return LanguagePrimitives.HashCompare.GenericEqualityIntrinsic<Type>(a.AttributeType, this.attributeType);
          }

          public Type attributeType;
        }

        [Serializable]
        internal sealed class LowerCaseMatch : FSharpFunc<Match, string>
        {
          [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
          internal LowerCaseMatch()
          {
          }

          /// <summary>
          /// Uses the invariant culture so the lowercased text does not depend on the current
          /// culture.
          /// </summary>
          public override string Invoke(Match match)
          {
            return match.Value.ToLowerInvariant();
          }

          internal static readonly ApiDocsFunctions.LowerCaseMatch Instance = new ApiDocsFunctions.LowerCaseMatch();
        }

        /// <summary>
        /// Scores a candidate name `c` against the searched `name` for "did you mean" suggestions;
        /// a lower score is closer. The tiers are checked in order: containment either way,
        /// ignoring case, scores 0. Next, when `nameWords` holds more than one word and `c`
        /// contains every one of them, the score is 1. Otherwise the score is 1 plus `distance`,
        /// when both the length gap and the distance are within `maxDistance`. Any other candidate
        /// gives `None`.
        /// </summary>
        [Serializable]
        internal sealed class SuggestionMatcher : FSharpFunc<string, FSharpOption<Tuple<int, string>>>
        {
          [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
          internal SuggestionMatcher(string name, int maxDistance, string[] nameWords)
          {
            this.name = name;
            this.maxDistance = maxDistance;
            this.nameWords = nameWords;
          }

          public override FSharpOption<Tuple<int, string>> Invoke(string c)
          {
            // Containment in either direction, so searching `"Map"` suggests `"MapIndexed"`, and
            // searching `"MapIndexed"` suggests `"Map"`.
            if (c.Contains(this.name, StringComparison.OrdinalIgnoreCase) || this.name.Contains(c, StringComparison.OrdinalIgnoreCase))
              return FSharpOption<Tuple<int, string>>.Some(new Tuple<int, string>(0, c));
            // A single-word search skips this tier, because its word test would be the same as the
            // containment test above.
            if (this.nameWords.Length > 1 && ArrayModule.ForAll<string>(new ApiDocsFunctions.ContainsWordFilter(c), this.nameWords))
              return FSharpOption<Tuple<int, string>>.Some(new Tuple<int, string>(1, c));
            // The length gap is checked first, so `distance` is only computed for candidates whose
            // length is already close enough. For `name = "Filter"` and `maxDistance = 2`, a
            // 12-character candidate is rejected here without computing a distance.
            if (Math.Abs(c.Length - this.name.Length) <= this.maxDistance)
            {
              int num = Caddis.ApiDocs.distance(this.name, c);
              if (num <= this.maxDistance)
                return FSharpOption<Tuple<int, string>>.Some(new Tuple<int, string>(1 + num, c));
              return null;
            }
            return null;
          }

          public string name;

          public int maxDistance;

          public string[] nameWords;
        }

        /// <summary>
        /// Case-insensitive test of whether the captured `SearchText` contains a given word; used
        /// by `SuggestionMatcher` to require all words.
        /// </summary>
        [Serializable]
        internal sealed class ContainsWordFilter : FSharpFunc<string, bool>
        {
          [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
          internal ContainsWordFilter(string c)
          {
            this.SearchText = c;
          }

          public override bool Invoke(string w)
          {
            return this.SearchText.Contains(w, StringComparison.OrdinalIgnoreCase);
          }

          public string SearchText;
        }

        [Serializable]
        internal sealed class AddLengthToTuple : FSharpFunc<Tuple<int, string>, Tuple<int, int, string>>
        {
          [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
          internal AddLengthToTuple()
          {
          }

          /// <summary>
          /// Turns `(score, name)` into `(score, length, name)`, so a structural order on the
          /// triple compares score, then name length, then the name. For example, `(1, "Map")`
          /// becomes `(1, 3, "Map")`.
          /// </summary>
          public override Tuple<int, int, string> Invoke(Tuple<int, string> tupledArg)
          {
            int item1 = tupledArg.Item1;
            string y = tupledArg.Item2;
            return new Tuple<int, int, string>(item1, y.Length, y);
          }

          internal static readonly ApiDocsFunctions.AddLengthToTuple Instance = new ApiDocsFunctions.AddLengthToTuple();
        }

        [Serializable]
        internal sealed class NonDynamicAssemblyFilter : FSharpFunc<Assembly, bool>
        {
          [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
          internal NonDynamicAssemblyFilter()
          {
          }

          /// <summary>
          /// Excludes dynamic assemblies and any assembly whose simple name starts with
          /// `FSI-ASSEMBLY`; every other assembly passes.
          /// </summary>
          public override bool Invoke(Assembly a)
          {
            if (a.IsDynamic)
              return false;
            return !a.GetName().Name.StartsWith("FSI-ASSEMBLY");
          }

          internal static readonly ApiDocsFunctions.NonDynamicAssemblyFilter Instance = new ApiDocsFunctions.NonDynamicAssemblyFilter();
        }

        [Serializable]
        internal sealed class AssemblyFullNameSelector : FSharpFunc<Assembly, string>
        {
          [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
          internal AssemblyFullNameSelector()
          {
          }

          public override string Invoke(Assembly a)
          {
            return a.FullName;
          }

          internal static readonly ApiDocsFunctions.AssemblyFullNameSelector Instance = new ApiDocsFunctions.AssemblyFullNameSelector();
        }

        [Serializable]
        internal sealed class AssemblyRankSelector : FSharpFunc<Assembly, int>
        {
          [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
          public Caddis.ApiDocs @this;

          public override int Invoke(Assembly a)
          {
            return this.@this.rank(a);
          }
        }

        [Serializable]
        internal sealed class VisibleTypeFilter : FSharpFunc<Type, bool>
        {
          [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
          internal VisibleTypeFilter()
          {
          }

          public override bool Invoke(Type t)
          {
            if (t != null)
              return t.IsVisible;
            return false;
          }

          internal static readonly ApiDocsFunctions.VisibleTypeFilter Instance = new ApiDocsFunctions.VisibleTypeFilter();
        }

        [Serializable]
        internal sealed class NonEmptyStringFilter : FSharpFunc<string, bool>
        {
          [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
          internal NonEmptyStringFilter()
          {
          }

          public override bool Invoke(string x)
          {
            return !string.IsNullOrEmpty(x);
          }

          internal static readonly ApiDocsFunctions.NonEmptyStringFilter Instance = new ApiDocsFunctions.NonEmptyStringFilter();
        }

        /// <summary>
        /// Joins the captured file name onto each directory. It is paired with `FileExistsFilter`
        /// to keep only candidate paths that exist on disk.
        /// </summary>
        [Serializable]
        internal sealed class PathCombiner : FSharpFunc<string, string>
        {
          [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
          internal PathCombiner(string fileName)
          {
            this.fileName = fileName;
          }

          public override string Invoke(string d)
          {
            return Path.Combine(d, this.fileName);
          }

          public string fileName;
        }

        [Serializable]
        internal sealed class FileExistsFilter : FSharpFunc<string, bool>
        {
          [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
          internal FileExistsFilter()
          {
          }

          public override bool Invoke(string path)
          {
            return File.Exists(path);
          }

          internal static readonly ApiDocsFunctions.FileExistsFilter Instance = new ApiDocsFunctions.FileExistsFilter();
        }

        [Serializable]
        internal sealed class DocTextSelector : FSharpFunc<XElement, string>
        {
          [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
          internal DocTextSelector()
          {
          }

          public override string Invoke(XElement e)
          {
            return Caddis.ApiDocs.docText(e);
          }

          internal static readonly ApiDocsFunctions.DocTextSelector Instance = new ApiDocsFunctions.DocTextSelector();
        }

        [Serializable]
        internal sealed class NonEmptyTextFilter : FSharpFunc<string, bool>
        {
          [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
          internal NonEmptyTextFilter()
          {
          }

          /// <summary>
          /// Keeps null as well as every non-empty string; only `""` is dropped.
          /// </summary>
          public override bool Invoke(string y)
          {
            return y == null || y.Length != 0;
          }

          internal static readonly ApiDocsFunctions.NonEmptyTextFilter Instance = new ApiDocsFunctions.NonEmptyTextFilter();
        }

        /// <summary>
        /// Defers the filtering until invoked with `()`, then returns the types whose `matchName`
        /// equals `name` exactly (ordinal).
        /// </summary>
        [Serializable]
        internal sealed class TypesByNameProvider : FSharpFunc<Unit, Type[]>
        {
          [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
          internal TypesByNameProvider(string name, Type[] types)
          {
            this.name = name;
            this.types = types;
          }

          public override Type[] Invoke(Unit unitVar0)
          {
            return ArrayModule.Filter<Type>(new ApiDocsFunctions.MatchNameFilter(this.name), this.types);
          }

          public string name;

          public Type[] types;
        }

        [Serializable]
        internal sealed class MatchNameFilter : FSharpFunc<Type, bool>
        {
          [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
          internal MatchNameFilter(string name)
          {
            this.name = name;
          }

          public override bool Invoke(Type t)
          {
            return string.Equals(Caddis.ApiDocs.matchName(t), this.name);
          }

          public string name;
        }

        /// <summary>
        /// Like `TypesByNameProvider`, but compares `matchName` without regard to case.
        /// </summary>
        [Serializable]
        internal sealed class TypesByNameIgnoreCaseProvider : FSharpFunc<Unit, Type[]>
        {
          [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
          internal TypesByNameIgnoreCaseProvider(string name, Type[] types)
          {
            this.name = name;
            this.types = types;
          }

          public override Type[] Invoke(Unit unitVar0)
          {
            return ArrayModule.Filter<Type>(new ApiDocsFunctions.MatchNameIgnoreCaseFilter(this.name), this.types);
          }

          public string name;

          public Type[] types;
        }

        [Serializable]
        internal sealed class MatchNameIgnoreCaseFilter : FSharpFunc<Type, bool>
        {
          [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
          internal MatchNameIgnoreCaseFilter(string name)
          {
            this.name = name;
          }

          public override bool Invoke(Type t)
          {
            return string.Equals(Caddis.ApiDocs.matchName(t), this.name, StringComparison.OrdinalIgnoreCase);
          }

          public string name;
        }

        [Serializable]
        internal sealed class TypesByPlainNameProvider : FSharpFunc<Unit, Type[]>
        {
          [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
          public Caddis.ApiDocs @this;

          public string name;

          public Type[] types;

          public override Type[] Invoke(Unit unitVar0)
          {
            return ArrayModule.Filter<Type>(new ApiDocsFunctions.PlainNameNonFrameworkFilter(this.@this, this.name), this.types);
          }
        }

        [Serializable]
        internal sealed partial class PlainNameNonFrameworkFilter : FSharpFunc<Type, bool>
        {
          [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
          public Caddis.ApiDocs @this;

          public string name;

          /// <summary>
          /// Both conditions must hold: the plain name matches exactly, and `isFramework` is false
          /// for the type's assembly. The assembly check runs only for name matches.
          /// </summary>
          public override bool Invoke(Type t)
          {
            if (string.Equals(Caddis.ApiDocs.plainName(t), this.name))
              return !this.@this.isFramework(t.Assembly);
            return false;
          }
        }

        /// <summary>
        /// Same as `TypesByPlainNameProvider` but ignores case on the plain name; all three fields
        /// must be set before invoking.
        /// </summary>
        [Serializable]
        internal sealed class TypesByPlainNameIgnoreCaseProvider : FSharpFunc<Unit, Type[]>
        {
          [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
          public Caddis.ApiDocs @this;

          public string name;

          public Type[] types;

          public override Type[] Invoke(Unit unitVar0)
          {
            return ArrayModule.Filter<Type>(new ApiDocsFunctions.PlainNameIgnoreCaseNonFrameworkFilter(this.@this, this.name), this.types);
          }
        }

        [Serializable]
        internal sealed partial class PlainNameIgnoreCaseNonFrameworkFilter : FSharpFunc<Type, bool>
        {
          [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
          public Caddis.ApiDocs @this;

          public string name;

          /// <summary>
          /// Case-insensitive plain-name match, limited to types from assemblies the owner does not
          /// count as framework.
          /// </summary>
          public override bool Invoke(Type t)
          {
            if (string.Equals(Caddis.ApiDocs.plainName(t), this.name, StringComparison.OrdinalIgnoreCase))
              return !this.@this.isFramework(t.Assembly);
            return false;
          }
        }

        /// <summary>
        /// Deferred exact plain-name lookup with no framework exclusion, so it can return types
        /// that the non-framework providers skip.
        /// </summary>
        [Serializable]
        internal sealed class TypesByPlainNameExactProvider : FSharpFunc<Unit, Type[]>
        {
          [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
          internal TypesByPlainNameExactProvider(string name, Type[] types)
          {
            this.name = name;
            this.types = types;
          }

          public override Type[] Invoke(Unit unitVar0)
          {
            return ArrayModule.Filter<Type>(new ApiDocsFunctions.PlainNameFilter(this.name), this.types);
          }

          public string name;

          public Type[] types;
        }

        [Serializable]
        internal sealed class PlainNameFilter : FSharpFunc<Type, bool>
        {
          [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
          internal PlainNameFilter(string name)
          {
            this.name = name;
          }

          public override bool Invoke(Type t)
          {
            return string.Equals(Caddis.ApiDocs.plainName(t), this.name);
          }

          public string name;
        }

        /// <summary>
        /// Runs a deferred type lookup and turns an empty array into `None`. Any non-empty result
        /// is wrapped in `Some`, which lets lookups be tried in turn until one yields types.
        /// </summary>
        [Serializable]
        internal sealed class NonEmptyTypesOption : FSharpFunc<FSharpFunc<Unit, Type[]>, FSharpOption<Type[]>>
        {
          [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
          internal NonEmptyTypesOption()
          {
          }

          public override FSharpOption<Type[]> Invoke(FSharpFunc<Unit, Type[]> f)
          {
            Type[] objArray = f.Invoke(null);
            if (objArray != null && objArray.Length == 0)
              return null;
            return FSharpOption<Type[]>.Some(objArray);
          }

          internal static readonly ApiDocsFunctions.NonEmptyTypesOption Instance = new ApiDocsFunctions.NonEmptyTypesOption();
        }

        [Serializable]
        internal sealed class TypeNamespaceSelector : FSharpFunc<Type, FSharpOption<string>>
        {
          [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
          internal TypeNamespaceSelector()
          {
          }

          /// <summary>
          /// Maps a type to its namespace as an option; types with no namespace (null) give `None`,
          /// so an option-filtering pipeline drops them.
          /// </summary>
          public override FSharpOption<string> Invoke(Type t)
          {
            string str = t.Namespace;
            if (str == null)
              return null;
            return FSharpOption<string>.Some(str);
          }

          internal static readonly ApiDocsFunctions.TypeNamespaceSelector Instance = new ApiDocsFunctions.TypeNamespaceSelector();
        }

        /// <summary>
        /// Case-insensitive equality against the captured namespace name, so `system.collections`
        /// matches `System.Collections`.
        /// </summary>
        [Serializable]
        internal sealed class NamespaceMatchFilter : FSharpFunc<string, bool>
        {
          [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
          internal NamespaceMatchFilter(string name)
          {
            this.name = name;
          }

          public override bool Invoke(string ns)
          {
            return string.Equals(ns, this.name, StringComparison.OrdinalIgnoreCase);
          }

          public string name;
        }

        [Serializable]
        internal sealed class TopLevelNamespaceTypeFilter : FSharpFunc<Type, bool>
        {
          [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
          internal TopLevelNamespaceTypeFilter(string ns)
          {
            this.NamespaceName = ns;
          }

          /// <summary>
          /// Keeps types whose namespace equals the captured one exactly (ordinal, case-sensitive)
          /// and that are not nested, so only a namespace's top-level types are listed.
          /// </summary>
          public override bool Invoke(Type t)
          {
            if (string.Equals(t.Namespace, this.NamespaceName))
              return !t.IsNested;
            return false;
          }

          public string NamespaceName;
        }

        [Serializable]
        internal sealed class DisplayNameSelector : FSharpFunc<Type, string>
        {
          [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
          internal DisplayNameSelector()
          {
          }

          public override string Invoke(Type t)
          {
            return Caddis.ApiDocs.displayName(t);
          }

          internal static readonly ApiDocsFunctions.DisplayNameSelector Instance = new ApiDocsFunctions.DisplayNameSelector();
        }

        [Serializable]
        internal sealed class TypeNamespaceOptionSelector : FSharpFunc<Type, FSharpOption<string>>
        {
          [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
          internal TypeNamespaceOptionSelector()
          {
          }

          /// <summary>
          /// Same mapping as `TypeNamespaceSelector`: a null namespace becomes `None`.
          /// </summary>
          public override FSharpOption<string> Invoke(Type t)
          {
            string str = t.Namespace;
            if (str == null)
              return null;
            return FSharpOption<string>.Some(str);
          }

          internal static readonly ApiDocsFunctions.TypeNamespaceOptionSelector Instance = new ApiDocsFunctions.TypeNamespaceOptionSelector();
        }

        [Serializable]
        internal sealed class NamespacePrefixFilter : FSharpFunc<string, bool>
        {
          [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
          internal NamespacePrefixFilter(string ns)
          {
            this.NamespaceName = ns;
          }

          /// <summary>
          /// Matches namespaces strictly below the captured one. Appending `"."` stops `"System"`
          /// from matching `"SystemX.Foo"`, and the namespace itself is not matched.
          /// </summary>
          public override bool Invoke(string n)
          {
            return n.StartsWith(this.NamespaceName + ".", StringComparison.Ordinal);
          }

          public string NamespaceName;
        }

        [Serializable]
        internal sealed class ChildNamespaceSelector : FSharpFunc<string, string>
        {
          [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
          internal ChildNamespaceSelector(string ns)
          {
            this.NamespaceName = ns;
          }

          /// <summary>
          /// Cuts a descendant namespace down to its immediate child of the captured namespace. For
          /// `NamespaceName = "System"` and `n = "System.Collections.Generic"`, it takes
          /// `"Collections.Generic"`, keeps `"Collections"` and returns `"System.Collections"`. The
          /// input must already pass `NamespacePrefixFilter`; a shorter string makes `Substring`
          /// throw.
          /// </summary>
          public override string Invoke(string n)
          {
            return this.NamespaceName + "." + n.Substring(this.NamespaceName.Length + 1).Split('.')[0];
          }

          public string NamespaceName;
        }

        [Serializable]
        internal sealed class KindSelector : FSharpFunc<Type, string>
        {
          [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
          internal KindSelector()
          {
          }

          public override string Invoke(Type t)
          {
            return Caddis.ApiDocs.kindOf(t);
          }

          internal static readonly ApiDocsFunctions.KindSelector Instance = new ApiDocsFunctions.KindSelector();
        }

        /// <summary>
        /// Takes the key from a `(key, types)` pair, such as the output of a grouping step.
        /// </summary>
        [Serializable]
        internal sealed class TupleFirstSelector : FSharpFunc<Tuple<string, Type[]>, string>
        {
          [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
          internal TupleFirstSelector()
          {
          }

          public override string Invoke(Tuple<string, Type[]> tupledArg)
          {
            return tupledArg.Item1;
          }

          internal static readonly ApiDocsFunctions.TupleFirstSelector Instance = new ApiDocsFunctions.TupleFirstSelector();
        }

        [Serializable]
        internal sealed class BaseTypeSelector : FSharpFunc<Type, FSharpOption<Tuple<Type, Type>>>
        {
          [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
          internal BaseTypeSelector()
          {
          }

          /// <summary>
          /// Supplies one step of a base-type walk in the `(element, next state)` shape that an
          /// unfold expects. Given `b`, it yields `b` and continues with `b.BaseType`. It stops at
          /// null, `object`, `ValueType` or `Enum`, so those root types never appear. Starting from
          /// a class `D : B`, the walk yields `D`, then `B`, then stops at `object`.
          /// </summary>
          public override FSharpOption<Tuple<Type, Type>> Invoke(Type b)
          {
            if (b == null || LanguagePrimitives.HashCompare.GenericEqualityIntrinsic<Type>(b, typeof (object)) || LanguagePrimitives.HashCompare.GenericEqualityIntrinsic<Type>(b, typeof (ValueType)) || LanguagePrimitives.HashCompare.GenericEqualityIntrinsic<Type>(b, typeof (Enum)))
              return null;
            return FSharpOption<Tuple<Type, Type>>.Some(new Tuple<Type, Type>(b, b.BaseType));
          }

          internal static readonly ApiDocsFunctions.BaseTypeSelector Instance = new ApiDocsFunctions.BaseTypeSelector();
        }

        [Serializable]
        internal sealed class FSharpNameSelector : FSharpFunc<Type, string>
        {
          [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
          internal FSharpNameSelector()
          {
          }

          public override string Invoke(Type t)
          {
            return Caddis.ApiDocs.fsName(t);
          }

          internal static readonly ApiDocsFunctions.FSharpNameSelector Instance = new ApiDocsFunctions.FSharpNameSelector();
        }

        [Serializable]
        internal sealed class ListedVisibleMemberFilter : FSharpFunc<MemberInfo, bool>
        {
          [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
          internal ListedVisibleMemberFilter(string filter)
          {
            this.filter = filter;
          }

          /// <summary>
          /// A member passes only if it is listed, its name matches the filter, and it is visible,
          /// checked in that order. The first false stops the remaining checks.
          /// </summary>
          public override bool Invoke(MemberInfo m)
          {
            if (Caddis.ApiDocs.isListed(m) && ApiDocsFunctions.MatchesFilter(this.filter, m.Name))
              return Caddis.ApiDocs.isVisible(m);
            return false;
          }

          [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
          public string filter;
        }

        [Serializable]
        internal sealed class NameParamCountSelector : FSharpFunc<MemberInfo, Tuple<string, int>>
        {
          [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
          internal NameParamCountSelector()
          {
          }

          /// <summary>
          /// Pairs a member's name with its parameter count, giving a key that tells overloads
          /// apart by arity.
          /// </summary>
          public override Tuple<string, int> Invoke(MemberInfo m)
          {
            return new Tuple<string, int>(m.Name, Caddis.ApiDocs.paramCount(m));
          }

          internal static readonly ApiDocsFunctions.NameParamCountSelector Instance = new ApiDocsFunctions.NameParamCountSelector();
        }

        [Serializable]
        internal sealed class MemberNameSelector : FSharpFunc<MemberInfo, string>
        {
          [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
          internal MemberNameSelector()
          {
          }

          public override string Invoke(MemberInfo m)
          {
            return m.Name;
          }

          internal static readonly ApiDocsFunctions.MemberNameSelector Instance = new ApiDocsFunctions.MemberNameSelector();
        }

        [Serializable]
        internal sealed class ConstructorFilter : FSharpFunc<MemberInfo, bool>
        {
          [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
          internal ConstructorFilter()
          {
          }

          /// <summary>
          /// Selects constructors, both instance and static, since both are `ConstructorInfo`.
          /// </summary>
          public override bool Invoke(MemberInfo m)
          {
            return m is ConstructorInfo;
          }

          internal static readonly ApiDocsFunctions.ConstructorFilter Instance = new ApiDocsFunctions.ConstructorFilter();
        }

        [Serializable]
        internal sealed class StaticMemberFilter : FSharpFunc<MemberInfo, bool>
        {
          [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
          internal StaticMemberFilter()
          {
          }

          /// <summary>
          /// Static members other than constructors, so a static constructor is not listed with the
          /// static methods and properties.
          /// </summary>
          public override bool Invoke(MemberInfo m)
          {
            if (Caddis.ApiDocs.isStatic(m))
              return !(m is ConstructorInfo);
            return false;
          }

          internal static readonly ApiDocsFunctions.StaticMemberFilter Instance = new ApiDocsFunctions.StaticMemberFilter();
        }

        [Serializable]
        internal sealed class InstancePropertyOrFieldFilter : FSharpFunc<MemberInfo, bool>
        {
          [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
          internal InstancePropertyOrFieldFilter()
          {
          }

          /// <summary>
          /// Non-static properties and fields only; instance methods, events and constructors are
          /// rejected.
          /// </summary>
          public override bool Invoke(MemberInfo m)
          {
            if (Caddis.ApiDocs.isStatic(m))
              return false;
            if (m is PropertyInfo)
              return true;
            return m is FieldInfo;
          }

          internal static readonly ApiDocsFunctions.InstancePropertyOrFieldFilter Instance = new ApiDocsFunctions.InstancePropertyOrFieldFilter();
        }

        [Serializable]
        internal sealed class InstanceMethodFilter : FSharpFunc<MemberInfo, bool>
        {
          [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
          internal InstanceMethodFilter()
          {
          }

          /// <summary>
          /// Non-static `MethodInfo` members; constructors are `ConstructorInfo`, not `MethodInfo`,
          /// so they are excluded here.
          /// </summary>
          public override bool Invoke(MemberInfo m)
          {
            if (Caddis.ApiDocs.isStatic(m))
              return false;
            return m is MethodInfo;
          }

          internal static readonly ApiDocsFunctions.InstanceMethodFilter Instance = new ApiDocsFunctions.InstanceMethodFilter();
        }

        [Serializable]
        internal sealed class InstanceEventFilter : FSharpFunc<MemberInfo, bool>
        {
          [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
          internal InstanceEventFilter()
          {
          }

          /// <summary>
          /// Non-static events only.
          /// </summary>
          public override bool Invoke(MemberInfo m)
          {
            if (Caddis.ApiDocs.isStatic(m))
              return false;
            return m is EventInfo;
          }

          internal static readonly ApiDocsFunctions.InstanceEventFilter Instance = new ApiDocsFunctions.InstanceEventFilter();
        }

        [Serializable]
        internal sealed class VisibleTypeNameFilter : FSharpFunc<Type, bool>
        {
          [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
          internal VisibleTypeNameFilter(string filter)
          {
            this.filter = filter;
          }

          /// <summary>
          /// Matches the filter against the type's short `Name` (not its full name), then requires
          /// the type to be visible.
          /// </summary>
          public override bool Invoke(Type n)
          {
            if (ApiDocsFunctions.MatchesFilter(this.filter, n.Name))
              return Caddis.ApiDocs.isVisible(n);
            return false;
          }

          [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
          public string filter;
        }

        [Serializable]
        internal sealed class TypeNameSelector : FSharpFunc<Type, string>
        {
          [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
          internal TypeNameSelector()
          {
          }

          public override string Invoke(Type t)
          {
            return t.Name;
          }

          internal static readonly ApiDocsFunctions.TypeNameSelector Instance = new ApiDocsFunctions.TypeNameSelector();
        }

        /// <summary>
        /// Like `ListedVisibleMemberFilter`, but also drops constructors before the name filter is
        /// applied.
        /// </summary>
        [Serializable]
        internal sealed class ListedNonConstructorFilter : FSharpFunc<MemberInfo, bool>
        {
          [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
          internal ListedNonConstructorFilter(string filter)
          {
            this.filter = filter;
          }

          public override bool Invoke(MemberInfo m)
          {
            if (Caddis.ApiDocs.isListed(m) && !(m is ConstructorInfo) && ApiDocsFunctions.MatchesFilter(this.filter, m.Name))
              return Caddis.ApiDocs.isVisible(m);
            return false;
          }

          [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
          public string filter;
        }

        [Serializable]
        internal sealed class DetailLinesProvider : FSharpFunc<int, FSharpList<string>>
        {
          /// <summary>
          /// Builds the full output for one detail level: the captured `header` lines followed by
          /// `memberLines` for the type, filter and base types at that level. The header stays the
          /// same at every level; only the member lines depend on `detail`. All fields must be set
          /// before invoking.
          /// </summary>
          public override FSharpList<string> Invoke(int detail)
          {
            return Operators.op_Append<string>(this.header, ApiDocsFunctions.memberLines(this.@this, this.SourceType, this.filter, this.bases, detail));
          }

          [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
          public Caddis.ApiDocs @this;

          public Type SourceType;

          public string filter;

          public FSharpList<Type> bases;

          public FSharpList<string> header;
        }

        [Serializable]
        internal sealed class MaxCharsLinesCheck : FSharpFunc<FSharpList<string>, bool>
        {
          [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
          internal MaxCharsLinesCheck()
          {
          }

          /// <summary>
          /// Tests whether a list of lines fits within `maxChars`, counting each line's length plus
          /// 1 for its line break. For `["ab"; "cde"]` the total is 3 + 4 = 7. An empty list counts
          /// as 0 and always fits. The sum is checked arithmetic, so an overflowing total throws
          /// `OverflowException` instead of wrapping around.
          /// </summary>
          public override bool Invoke(FSharpList<string> lines)
          {
            int num;
            if (lines.TailOrNull != null)
            {
              int num1 = 0;
              FSharpList<string> fsharpList1 = lines;
              FSharpList<string> fsharpList2 = fsharpList1.TailOrNull;
              while (fsharpList2 != null)
              {
                string headOrDefault = fsharpList1.HeadOrDefault;
                num1 = checked(num1 + unchecked (headOrDefault.Length + 1));
                fsharpList1 = fsharpList2;
                fsharpList2 = fsharpList1.TailOrNull;
              }
              num = num1;
            }
            else
              num = 0;
            // Stage 1 is set right after `maxChars` is assigned, so reaching it guarantees the
            // limit is initialised before it is compared.
            if (Caddis.ApiDocs.staticInitStage < 1)
            {
              LanguagePrimitives.IntrinsicFunctions.FailStaticInit();
            }
            return num <= Caddis.ApiDocs.maxChars;
          }

          internal static readonly ApiDocsFunctions.MaxCharsLinesCheck Instance = new ApiDocsFunctions.MaxCharsLinesCheck();
        }

        [Serializable]
        internal sealed class MembersSelector : FSharpFunc<Type, MemberInfo[]>
        {
          [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
          internal MembersSelector()
          {
          }

          /// <summary>
          /// Gets the public instance and static members of a type. Any exception from reflection
          /// becomes an empty array, so one type that fails to load its members does not abort a
          /// pipeline over many types.
          /// </summary>
          public override MemberInfo[] Invoke(Type i)
          {
            MemberInfo[] array;
            try
            {
              // Stage 4 follows the assignment of `anyMember`; below that, the binding flags would
              // not yet be set.
              if (Caddis.ApiDocs.staticInitStage < 4)
              {
                LanguagePrimitives.IntrinsicFunctions.FailStaticInit();
              }
              array = i.GetMembers(Caddis.ApiDocs.anyMember);
            }
            catch (Exception)
            {
              array = new MemberInfo[0];
            }
            return array;
          }

          internal static readonly ApiDocsFunctions.MembersSelector Instance = new ApiDocsFunctions.MembersSelector();
        }

        [Serializable]
        internal sealed class ObjectMethodFilter : FSharpFunc<MemberInfo, bool>
        {
          [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
          internal ObjectMethodFilter()
          {
          }

          /// <summary>
          /// Non-methods and listed members always pass. A method that is not listed passes only if
          /// its name is one of the names in `objectMethods`.
          /// </summary>
          public override bool Invoke(MemberInfo m)
          {
            if (!(m is MethodInfo) || Caddis.ApiDocs.isListed(m))
              return true;
            // Stage 23 follows the assignment of `objectMethods`, so the set exists before
            // `Contains` is called on it.
            if (Caddis.ApiDocs.staticInitStage < 23)
            {
              LanguagePrimitives.IntrinsicFunctions.FailStaticInit();
            }
            return Caddis.ApiDocs.objectMethods.Contains(m.Name);
          }

          internal static readonly ApiDocsFunctions.ObjectMethodFilter Instance = new ApiDocsFunctions.ObjectMethodFilter();
        }

        [Serializable]
        internal sealed class MemberNameEqualsFilter : FSharpFunc<MemberInfo, bool>
        {
          [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
          internal MemberNameEqualsFilter(string name)
          {
            this.name = name;
          }

          /// <summary>
          /// Ordinal, case-sensitive member-name equality; `MemberNameIgnoreCaseFilter` is the
          /// case-insensitive form.
          /// </summary>
          public override bool Invoke(MemberInfo m)
          {
            return string.Equals(m.Name, this.name);
          }

          public string name;
        }

        [Serializable]
        internal sealed class MemberNameIgnoreCaseFilter : FSharpFunc<MemberInfo, bool>
        {
          [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
          internal MemberNameIgnoreCaseFilter(string name)
          {
            this.name = name;
          }

          public override bool Invoke(MemberInfo m)
          {
            return string.Equals(m.Name, this.name, StringComparison.OrdinalIgnoreCase);
          }

          public string name;
        }

        [Serializable]
        internal sealed class ListedVisibleFilter : FSharpFunc<MemberInfo, bool>
        {
          [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
          internal ListedVisibleFilter()
          {
          }

          /// <summary>
          /// Member must be both listed and visible; visibility is checked only for listed members.
          /// </summary>
          public override bool Invoke(MemberInfo m)
          {
            if (Caddis.ApiDocs.isListed(m))
              return Caddis.ApiDocs.isVisible(m);
            return false;
          }

          internal static readonly ApiDocsFunctions.ListedVisibleFilter Instance = new ApiDocsFunctions.ListedVisibleFilter();
        }

        [Serializable]
        internal sealed class QualifiedNameSelector : FSharpFunc<string, string>
        {
          [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
          internal QualifiedNameSelector(Type t)
          {
            this.SourceType = t;
          }

          /// <summary>
          /// Prefixes a member name with the captured type's plain name, so `"Map"` on a type with
          /// plain name `List` becomes `"List.Map"`.
          /// </summary>
          public override string Invoke(string n)
          {
            return Caddis.ApiDocs.plainName(this.SourceType) + "." + n;
          }

          public Type SourceType;
        }

        [Serializable]
        internal sealed class ObsoleteParamCountSelector : FSharpFunc<MemberInfo, Tuple<bool, int>>
        {
          [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
          internal ObsoleteParamCountSelector()
          {
          }

          /// <summary>
          /// Pairs whether the member is obsolete with its parameter count. Ordering by this pair
          /// puts non-obsolete members (`false`) first, then fewer parameters first.
          /// </summary>
          public override Tuple<bool, int> Invoke(MemberInfo m)
          {
            return new Tuple<bool, int>(Caddis.ApiDocs.isObsolete(m), Caddis.ApiDocs.paramCount(m));
          }

          internal static readonly ApiDocsFunctions.ObsoleteParamCountSelector Instance = new ApiDocsFunctions.ObsoleteParamCountSelector();
        }

        [Serializable]
        internal sealed class DocIdSelector : FSharpFunc<MemberInfo, string>
        {
          [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
          internal DocIdSelector()
          {
          }

          /// <summary>
          /// Maps a member to the identifier `docId` produces for it, used to find its entry in the
          /// documentation data.
          /// </summary>
          public override string Invoke(MemberInfo m)
          {
            return Caddis.ApiDocs.docId(m);
          }

          internal static readonly ApiDocsFunctions.DocIdSelector Instance = new ApiDocsFunctions.DocIdSelector();
        }

        [Serializable]
        internal sealed class NonFrameworkTypeFilter : FSharpFunc<Type, bool>
        {
          [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
          internal NonFrameworkTypeFilter(Caddis.ApiDocs owner)
          {
            this.Owner = owner;
          }

          /// <summary>
          /// Keeps types from assemblies the captured `Owner` does not count as framework; `Owner`
          /// must be non-null.
          /// </summary>
          public override bool Invoke(Type t)
          {
            return !this.Owner.isFramework(t.Assembly);
          }

          public Caddis.ApiDocs Owner;
        }

        [Serializable]
        internal sealed class PlainNameSelector : FSharpFunc<Type, string>
        {
          [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
          internal PlainNameSelector()
          {
          }

          /// <summary>
          /// Maps a type to its `plainName`, the form used by the plain-name lookups.
          /// </summary>
          public override string Invoke(Type t)
          {
            return Caddis.ApiDocs.plainName(t);
          }

          internal static readonly ApiDocsFunctions.PlainNameSelector Instance = new ApiDocsFunctions.PlainNameSelector();
        }

        [Serializable]
        internal sealed class NonFrameworkAssemblyFilter : FSharpFunc<Assembly, bool>
        {
          [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
          internal NonFrameworkAssemblyFilter(Caddis.ApiDocs owner)
          {
            this.Owner = owner;
          }

          /// <summary>
          /// Keeps assemblies the captured `Owner` does not count as framework.
          /// </summary>
          public override bool Invoke(Assembly x)
          {
            return !this.Owner.isFramework(x);
          }

          public Caddis.ApiDocs Owner;
        }

        [Serializable]
        internal sealed class ListedVisibleOnlyFilter : FSharpFunc<MemberInfo, bool>
        {
          [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
          internal ListedVisibleOnlyFilter()
          {
          }

          /// <summary>
          /// Member must be listed and visible; visibility is checked only for listed members.
          /// </summary>
          public override bool Invoke(MemberInfo m)
          {
            if (Caddis.ApiDocs.isListed(m))
              return Caddis.ApiDocs.isVisible(m);
            return false;
          }

          internal static readonly ApiDocsFunctions.ListedVisibleOnlyFilter Instance = new ApiDocsFunctions.ListedVisibleOnlyFilter();
        }

        [Serializable]
        internal sealed class InnerTupleFirstSelector : FSharpFunc<Tuple<Tuple<int, int, string>, string>, Tuple<int, int, string>>
        {
          [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
          internal InnerTupleFirstSelector()
          {
          }

          /// <summary>
          /// Keeps the `(score, length, name)` triple from a pair and drops the second string,
          /// returning to the shape `AddLengthToTuple` produces.
          /// </summary>
          public override Tuple<int, int, string> Invoke(Tuple<Tuple<int, int, string>, string> tupledArg)
          {
            return tupledArg.Item1;
          }

          internal static readonly ApiDocsFunctions.InnerTupleFirstSelector Instance = new ApiDocsFunctions.InnerTupleFirstSelector();
        }
    }
}
