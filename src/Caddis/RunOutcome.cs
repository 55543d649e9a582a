/*
 * Represents a run's kind as a three-case tagged union and its result as a five-field record, both
 * marked as F# constructs through CompilationMapping attributes. RunKind keeps one shared instance
 * per case and compares, hashes and tests equality by its integer tag alone. RunOutcome bundles a
 * status, an optional pair of strings, a diagnostics array, optional exception info and an
 * optional message, and compares them field by field in that order. In both types the weakly typed
 * equality, comparison and hash overloads cast or pattern-match and pass on to a typed core
 * method, and both types print themselves with F# %A formatting.
 */
using System;
using System.Collections;
using System.Diagnostics;
using Microsoft.FSharp.Core;

namespace Caddis;

// Classifies a run and the corresponding evaluation mode.
[Serializable]
[DebuggerDisplay("{__DebugDisplay(),nq}")]
[CompilationMapping(SourceConstructFlags.SumType)]
public sealed class RunKind : IEquatable<RunKind>, IStructuralEquatable, IComparable<RunKind>, IComparable, IStructuralComparable {
    /// <summary>
    /// The case number: 0 for FSharpCode, 1 for HostCommands and 2 for HostExport. Equality,
    /// hashing and ordering look at nothing else.
    /// </summary>
    internal readonly int _tag;
    /// <summary>
    /// One shared instance per case, so each case property returns the same object every time
    /// instead of allocating.
    /// </summary>
    internal static readonly RunKind _unique_FSharpCode = new RunKind(0);
    internal static readonly RunKind _unique_HostCommands = new RunKind(1);
    internal static readonly RunKind _unique_HostExport = new RunKind(2);

    /// <summary>
    /// Internal, so outside code can only reach the three cases; a tag outside 0..2 would make
    /// every Is property false.
    /// </summary>
    internal RunKind(int _tag) {
        this._tag = _tag;
    }

    public static RunKind FSharpCode { [CompilationMapping(SourceConstructFlags.UnionCase, 0)] get => _unique_FSharpCode; }

    public bool IsFSharpCode => Tag == 0;

    public static RunKind HostCommands { [CompilationMapping(SourceConstructFlags.UnionCase, 1)] get => _unique_HostCommands; }

    public bool IsHostCommands => Tag == 1;

    public static RunKind HostExport { [CompilationMapping(SourceConstructFlags.UnionCase, 2)] get => _unique_HostExport; }

    public bool IsHostExport => Tag == 2;

    public int Tag => _tag;

    /// <summary>
    /// Backs the DebuggerDisplay attribute with the "%+0.8A" format, while ToString below uses
    /// plain "%+A".
    /// </summary>
    internal object __DebugDisplay() {
        return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<RunKind, string>>(new PrintfFormat<FSharpFunc<RunKind, string>, Unit, string, string, string>("%+0.8A")).Invoke(this);
    }

    public override string ToString() {
        return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<RunKind, string>>(new PrintfFormat<FSharpFunc<RunKind, string>, Unit, string, string, RunKind>("%+A")).Invoke(this);
    }

    /// <summary>
    /// Orders cases by tag, and any instance sorts after null. Example: HostExport against
    /// FSharpCode gives 2 - 0 = 2, and FSharpCode against HostCommands gives 0 - 1 = -1; the
    /// subtraction cannot overflow while tags stay within 0..2.
    /// </summary>
    public int CompareTo(RunKind obj) {
        if ((object)obj == null) {
            return 1;
        }
        int left = _tag;
        int right = obj._tag;
        return left == right ? 0 : left - right;
    }

    /// <summary>
    /// A null argument casts to null and yields 1; an object of another type makes the cast throw
    /// InvalidCastException.
    /// </summary>
    public int CompareTo(object obj) {
        return CompareTo((RunKind)obj);
    }

    /// <summary>
    /// The supplied comparer is ignored because ordering depends only on the tag.
    /// </summary>
    public int CompareTo(object obj, IComparer comp) {
        return CompareTo((RunKind)obj);
    }

    /// <summary>
    /// The hash is the tag itself, so the three cases hash to 0, 1 and 2 whatever comparer is
    /// passed.
    /// </summary>
    public int GetHashCode(IEqualityComparer comp) {
        return _tag;
    }

    public sealed override int GetHashCode() {
        return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
    }

    public bool Equals(RunKind obj, IEqualityComparer comp) {
        if ((object)obj == null) {
            return false;
        }
        return _tag == obj._tag;
    }

    /// <summary>
    /// Returns false for null or for an object that is not a RunKind rather than throwing, unlike
    /// CompareTo(object).
    /// </summary>
    public bool Equals(object obj, IEqualityComparer comp) {
        if (!(obj is RunKind runKind)) {
            return false;
        }

        return Equals(runKind, comp);
    }

    public bool Equals(RunKind obj) {
        if ((object)obj == null) {
            return false;
        }
        return _tag == obj._tag;
    }

    public sealed override bool Equals(object obj) {
        if (!(obj is RunKind runKind)) {
            return false;
        }

        return Equals(runKind);
    }
}

// The outcome of running code.
[Serializable]
[CompilationMapping(SourceConstructFlags.RecordType)]
public sealed class RunOutcome : IEquatable<RunOutcome>, IStructuralEquatable, IComparable<RunOutcome>, IComparable, IStructuralComparable {
    /// <summary>
    /// Backing fields for the five record fields; the lowercase properties below read them
    /// directly.
    /// </summary>
    internal RunStatus StatusValue;
    internal FSharpOption<Tuple<string, string>> ValuePair;
    internal Diagnostic[] DiagnosticsValue;
    internal FSharpOption<ExceptionInfo> FailureInfo;
    internal FSharpOption<string> MessageText;

    /// <summary>
    /// Stores the arguments as given, with no null checks and no copy of the diagnostics array.
    /// </summary>
    public RunOutcome(
        RunStatus status,
        FSharpOption<Tuple<string, string>> value,
        Diagnostic[] diagnostics,
        FSharpOption<ExceptionInfo> exn,
        FSharpOption<string> message) {
        StatusValue = status;
        ValuePair = value;
        DiagnosticsValue = diagnostics;
        FailureInfo = exn;
        MessageText = message;
    }

    /// <summary>
    /// The Field index gives each property's position in the record, which is also the order
    /// comparison, equality and printing follow.
    /// </summary>
    [CompilationMapping(SourceConstructFlags.Field, 0)]
    public RunStatus status => StatusValue;
    [CompilationMapping(SourceConstructFlags.Field, 1)]
    public FSharpOption<Tuple<string, string>> value => ValuePair;
    [CompilationMapping(SourceConstructFlags.Field, 2)]
    public Diagnostic[] diagnostics => DiagnosticsValue;
    [CompilationMapping(SourceConstructFlags.Field, 3)]
    public FSharpOption<ExceptionInfo> exn => FailureInfo;
    [CompilationMapping(SourceConstructFlags.Field, 4)]
    public FSharpOption<string> message => MessageText;

    public override string ToString() {
        return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<RunOutcome, string>>(new PrintfFormat<FSharpFunc<RunOutcome, string>, Unit, string, string, RunOutcome>("%+A")).Invoke(this);
    }

    /// <summary>
    /// Compares lexicographically: status first, then value, diagnostics, exn and message,
    /// returning the first nonzero result, so a later field matters only when all earlier ones tie.
    /// A null argument gives 1.
    /// </summary>
    public int CompareTo(RunOutcome obj) {
        if ((object)obj == null) {
            return 1;
        } else {
            int num2 = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<RunStatus>(LanguagePrimitives.GenericComparer, status, obj.status);
            if (num2 != 0) {
                return num2;
            } else {
                int num3 = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<FSharpOption<Tuple<string, string>>>(LanguagePrimitives.GenericComparer, value, obj.value);
                if (num3 != 0) {
                    return num3;
                } else {
                    // The diagnostics array goes through F# generic comparison, so its contents
                    // decide the result rather than its reference.
                    int num4 = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<Diagnostic[]>(LanguagePrimitives.GenericComparer, diagnostics, obj.diagnostics);
                    if (num4 != 0) {
                        return num4;
                    } else {
                        int num5 = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<FSharpOption<ExceptionInfo>>(LanguagePrimitives.GenericComparer, exn, obj.exn);
                        return (num5 != 0) ? num5 : LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<FSharpOption<string>>(LanguagePrimitives.GenericComparer, message, obj.message);
                    }
                }
            }
        }
    }

    public int CompareTo(object obj) {
        return CompareTo((RunOutcome)obj);
    }

    /// <summary>
    /// Same field order as the typed overload, but each field comparison uses the caller's comparer
    /// instead of GenericComparer; a non-RunOutcome argument makes the cast throw.
    /// </summary>
    public int CompareTo(object obj, IComparer comp) {
        RunOutcome runOutcome = (RunOutcome)obj;
        if ((object)runOutcome == null) {
            return 1;
        } else {
            int num2 = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<RunStatus>(comp, status, runOutcome.status);
            if (num2 != 0) {
                return num2;
            } else {
                int num3 = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<FSharpOption<Tuple<string, string>>>(comp, value, runOutcome.value);
                if (num3 != 0) {
                    return num3;
                } else {
                    int num4 = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<Diagnostic[]>(comp, diagnostics, runOutcome.diagnostics);
                    if (num4 != 0) {
                        return num4;
                    } else {
                        int num5 = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<FSharpOption<ExceptionInfo>>(comp, exn, runOutcome.exn);
                        return (num5 != 0) ? num5 : LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<FSharpOption<string>>(comp, message, runOutcome.message);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Folds the fields in reverse record order, message first and status last; each step adds the
    /// field hash, the constant and a shifted mix of the running value. Example: from num = 0 the
    /// first step leaves -1640531527 plus the message hash, and that value feeds every later step.
    /// The "| 0" terms leave values unchanged.
    /// </summary>
    public int GetHashCode(IEqualityComparer comp) {
        int num = 0;
        num = ((-1640531527) + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<FSharpOption<string>>(comp, message) + (((num << 6) + (num >> 2)) | 0))) | 0;
        num = ((-1640531527) + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<FSharpOption<ExceptionInfo>>(comp, exn) + (((num << 6) + (num >> 2)) | 0))) | 0;
        num = ((-1640531527) + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<Diagnostic[]>(comp, diagnostics) + (((num << 6) + (num >> 2)) | 0))) | 0;
        num = ((-1640531527) + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<FSharpOption<Tuple<string, string>>>(comp, value) + (((num << 6) + (num >> 2)) | 0))) | 0;
        RunStatus runStatus = status;
        // Status contributes through its own GetHashCode(comp) and is mixed in last, so it shifts
        // the final value without being shuffled further.
        num = ((-1640531527) + (runStatus.GetHashCode(comp) + (((num << 6) + (num >> 2)) | 0))) | 0;
        return num;
    }

    /// <summary>
    /// Uses the F# core library's generic equality comparer, so two outcomes with equal field
    /// contents get equal hashes.
    /// </summary>
    public sealed override int GetHashCode() {
        return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
    }

    /// <summary>
    /// Tests fields in record order and stops at the first mismatch; the supplied comparer is
    /// threaded into every field, so the diagnostics array is compared by content rather than by
    /// reference.
    /// </summary>
    public bool Equals(RunOutcome obj, IEqualityComparer comp) {
        if ((object)obj == null) {
            return false;
        } else {
            RunStatus other = status;
            RunStatus runStatus = obj.status;
            return other.Equals(runStatus, comp) && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<FSharpOption<Tuple<string, string>>>(comp, value, obj.value) && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<Diagnostic[]>(comp, diagnostics, obj.diagnostics) && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<FSharpOption<ExceptionInfo>>(comp, exn, obj.exn) && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<FSharpOption<string>>(comp, message, obj.message);
        }
    }

    public bool Equals(object obj, IEqualityComparer comp) {
        if (!(obj is RunOutcome runOutcome)) {
            return false;
        }

        return Equals(runOutcome, comp);
    }

    /// <summary>
    /// Same field order as the comparer overload, but uses the ER form of generic equality, and
    /// status uses its own Equals.
    /// </summary>
    public bool Equals(RunOutcome obj) {
        if ((object)obj == null) {
            return false;
        } else {
            return status.Equals(obj.status) && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<FSharpOption<Tuple<string, string>>>(value, obj.value) && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<Diagnostic[]>(diagnostics, obj.diagnostics) && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<FSharpOption<ExceptionInfo>>(exn, obj.exn) && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<FSharpOption<string>>(message, obj.message);
        }
    }

    /// <summary>
    /// Null or a value of another type gives false; otherwise the typed overload decides.
    /// </summary>
    public sealed override bool Equals(object obj) {
        if (!(obj is RunOutcome runOutcome)) {
            return false;
        }

        return Equals(runOutcome);
    }
}
