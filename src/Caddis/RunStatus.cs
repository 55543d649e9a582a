/*
 * Two closed sets of cases are defined here, the status of a run and the stream a run writes to,
 * along with helpers that build a RunOutcome from a status. Each case is a shared instance that
 * carries an integer tag. Equality, hashing and ordering look only at that tag. Text for a status
 * comes from RunStatusModule.toString, which also backs the debugger display.
 */
using System;
using System.Collections;
using System.Diagnostics;
using Microsoft.FSharp.Core;

namespace Caddis;

// Where a run stands: running, or how it ended.
[Serializable]
[DebuggerDisplay("{__DebugDisplay(),nq}")]
[CompilationMapping(SourceConstructFlags.SumType)]
public sealed class RunStatus : IEquatable<RunStatus>, IStructuralEquatable, IComparable<RunStatus>, IComparable, IStructuralComparable {
    /// <summary>
    /// The tag is 0 to 6 in the order the cases are declared, and it alone decides equality, hash
    /// and order.
    /// </summary>
    internal readonly int _tag;
    internal static readonly RunStatus _unique_Running = new RunStatus(0);
    internal static readonly RunStatus _unique_Ok = new RunStatus(1);
    internal static readonly RunStatus _unique_CompileError = new RunStatus(2);
    internal static readonly RunStatus _unique_RuntimeError = new RunStatus(3);
    internal static readonly RunStatus _unique_Cancelled = new RunStatus(4);
    internal static readonly RunStatus _unique_Timeout = new RunStatus(5);
    internal static readonly RunStatus _unique_Rejected = new RunStatus(6);

    /// <summary>
    /// An instance built with a known tag still equals the shared case, because Equals compares
    /// tags and not references.
    /// </summary>
    internal RunStatus(int _tag) {
        this._tag = _tag;
    }

    public static RunStatus Running { [CompilationMapping(SourceConstructFlags.UnionCase, 0)] get => _unique_Running; }
    public bool IsRunning => Tag == 0;
    public static RunStatus Ok { [CompilationMapping(SourceConstructFlags.UnionCase, 1)] get => _unique_Ok; }
    public bool IsOk => Tag == 1;
    public static RunStatus CompileError { [CompilationMapping(SourceConstructFlags.UnionCase, 2)] get => _unique_CompileError; }
    public bool IsCompileError => Tag == 2;
    public static RunStatus RuntimeError { [CompilationMapping(SourceConstructFlags.UnionCase, 3)] get => _unique_RuntimeError; }
    public bool IsRuntimeError => Tag == 3;
    public static RunStatus Cancelled { [CompilationMapping(SourceConstructFlags.UnionCase, 4)] get => _unique_Cancelled; }
    public bool IsCancelled => Tag == 4;
    public static RunStatus Timeout { [CompilationMapping(SourceConstructFlags.UnionCase, 5)] get => _unique_Timeout; }
    public bool IsTimeout => Tag == 5;
    public static RunStatus Rejected { [CompilationMapping(SourceConstructFlags.UnionCase, 6)] get => _unique_Rejected; }
    public bool IsRejected => Tag == 6;

    public int Tag => _tag;

    internal object __DebugDisplay() => RunStatusModule.toString(this);

    public override string ToString() => RunStatusModule.toString(this);

    /// <summary>
    /// Statuses order by tag, so Running &lt; Ok &lt; CompileError &lt; RuntimeError &lt; Cancelled
    /// &lt; Timeout &lt; Rejected. For example, Ok.CompareTo(Timeout) is 1.CompareTo(5), which is
    /// -1. A null argument gives 1, so null sorts before every status.
    /// </summary>
    public int CompareTo(RunStatus obj) => (object)obj == null ? 1 : _tag.CompareTo(obj._tag);

    /// <summary>
    /// The cast throws InvalidCastException when obj is not a RunStatus.
    /// </summary>
    public int CompareTo(object obj) => CompareTo((RunStatus)obj);

    /// <summary>
    /// The comparer is ignored, because the tag alone gives the order.
    /// </summary>
    public int CompareTo(object obj, IComparer comp) => CompareTo((RunStatus)obj);

    public int GetHashCode(IEqualityComparer comp) => _tag;

    public sealed override int GetHashCode() => _tag;

    public bool Equals(RunStatus obj, IEqualityComparer comp) => Equals(obj);

    public bool Equals(object obj, IEqualityComparer comp) => Equals(obj as RunStatus);

    /// <summary>
    /// A null argument is never equal to any status.
    /// </summary>
    public bool Equals(RunStatus obj) => (object)obj != null && _tag == obj._tag;

    public sealed override bool Equals(object obj) => Equals(obj as RunStatus);
}

// The streams a run writes to.
[Serializable]
[CompilationMapping(SourceConstructFlags.SumType)]
public sealed class OutputKind : IEquatable<OutputKind> {
    /// <summary>
    /// The tag is 0 for Stdout, 1 for Stderr and 2 for FsiOutput. Unlike RunStatus, these cases
    /// have equality but no ordering.
    /// </summary>
    internal readonly int _tag;
    internal static readonly OutputKind _unique_Stdout = new OutputKind(0);
    internal static readonly OutputKind _unique_Stderr = new OutputKind(1);
    internal static readonly OutputKind _unique_FsiOutput = new OutputKind(2);

    internal OutputKind(int _tag) {
        this._tag = _tag;
    }

    public static OutputKind Stdout => _unique_Stdout;
    public bool IsStdout => Tag == 0;
    public static OutputKind Stderr => _unique_Stderr;
    public bool IsStderr => Tag == 1;
    public static OutputKind FsiOutput => _unique_FsiOutput;
    public bool IsFsiOutput => Tag == 2;

    public int Tag => _tag;

    public bool Equals(OutputKind obj) => (object)obj != null && _tag == obj._tag;

    public sealed override bool Equals(object obj) => Equals(obj as OutputKind);

    public sealed override int GetHashCode() => _tag;
}

/// <summary>
/// Both helpers pass an empty diagnostics array and null for the second and fourth arguments.
/// withMessage differs only in wrapping the message in Some as the last argument.
/// </summary>
public static class RunOutcomeModule {
    /// <summary>An outcome with nothing but its status.</summary>
    public static RunOutcome ofStatus(RunStatus status) =>
        new RunOutcome(status, null, Array.Empty<Diagnostic>(), null, null);

    public static RunOutcome withMessage(RunStatus status, string message) =>
        new RunOutcome(status, null, Array.Empty<Diagnostic>(), null, FSharpOption<string>.Some(message));
}
