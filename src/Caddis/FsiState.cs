/*
 * Defines three value types for evaluation: a five-case state, an exception carrying a run id, and
 * a four-field request record, each with structural equality, ordering and hashing. FsiState cases
 * are told apart by an integer tag: the shown code creates tags 0–3 as one shared instance each,
 * and tag 4 as a new Failed object on every call to NewFailed. Comparison orders by tag first and
 * then by the Failed message, and equality and hashing use the same fields, so equal values hash
 * alike. FsiStateModule.toString gives a short lower-case label, while ToString uses F# "%+A"
 * formatting.
 */
using System;
using System.Collections;
using System.Diagnostics;
using Microsoft.FSharp.Core;

namespace Caddis
{
    /// Evaluation state.
    [Serializable]
    [DebuggerDisplay("{__DebugDisplay(),nq}")]
    [CompilationMapping(SourceConstructFlags.SumType)]
    public class FsiState : IEquatable<FsiState>, IStructuralEquatable, IComparable<FsiState>, IComparable, IStructuralComparable
    {
        /// <summary>
        /// Case number: 0 NotLoaded, 1 Initializing, 2 Ready, 3 Evaluating, 4 Failed; every Is*
        /// property, comparison, equality and hash branches on it.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal readonly int _tag;

        /// <summary>
        /// One shared instance per payload-free case, so each case property returns the same object
        /// every time.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal static readonly FsiState _unique_NotLoaded = new FsiState(0);

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal static readonly FsiState _unique_Initializing = new FsiState(1);

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal static readonly FsiState _unique_Ready = new FsiState(2);

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal static readonly FsiState _unique_Evaluating = new FsiState(3);

        /// <summary>
        /// Internal, so outside code gets values only through the case properties or NewFailed;
        /// other methods cast to Failed whenever the tag is 4.
        /// </summary>
        [DebuggerNonUserCode]
        internal FsiState(int tag)
        {
            _tag = tag;
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public static FsiState NotLoaded
        {
            [CompilationMapping(SourceConstructFlags.UnionCase, 0)]
            [DebuggerNonUserCode]
            get { return _unique_NotLoaded; }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public bool IsNotLoaded
        {
            [DebuggerNonUserCode]
            get { return Tag == 0; }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public static FsiState Initializing
        {
            [CompilationMapping(SourceConstructFlags.UnionCase, 1)]
            [DebuggerNonUserCode]
            get { return _unique_Initializing; }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public bool IsInitializing
        {
            [DebuggerNonUserCode]
            get { return Tag == 1; }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public static FsiState Ready
        {
            [CompilationMapping(SourceConstructFlags.UnionCase, 2)]
            [DebuggerNonUserCode]
            get { return _unique_Ready; }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public bool IsReady
        {
            [DebuggerNonUserCode]
            get { return Tag == 2; }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public static FsiState Evaluating
        {
            [CompilationMapping(SourceConstructFlags.UnionCase, 3)]
            [DebuggerNonUserCode]
            get { return _unique_Evaluating; }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public bool IsEvaluating
        {
            [DebuggerNonUserCode]
            get { return Tag == 3; }
        }

        /// <summary>
        /// Allocates a new Failed on every call, unlike the other cases; two failures with the same
        /// message are Equal yet distinct objects.
        /// </summary>
        [CompilationMapping(SourceConstructFlags.UnionCase, 4)]
        [DebuggerNonUserCode]
        public static FsiState NewFailed(string item)
        {
            return new Failed(item);
        }

        /// <summary>
        /// Tag 4 is set only by the Failed constructor, so this is true exactly for Failed
        /// instances.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public bool IsFailed
        {
            [DebuggerNonUserCode]
            get { return Tag == 4; }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public int Tag
        {
            [DebuggerNonUserCode]
            get { return _tag; }
        }

        /// <summary>
        /// Debugger display text, using F# structured "%+0.8A" formatting of this value.
        /// </summary>
        [DebuggerNonUserCode]
        internal object __DebugDisplay()
        {
            return ExtraTopLevelOperators.PrintFormatToString(
                new PrintfFormat<FSharpFunc<FsiState, string>, Unit, string, string, FsiState>("%+0.8A")).Invoke(this);
        }

        /// <summary>
        /// Uses F# "%+A" structured formatting, which differs from the short labels of
        /// FsiStateModule.toString.
        /// </summary>
        public override string ToString()
        {
            return ExtraTopLevelOperators.PrintFormatToString(
                new PrintfFormat<FSharpFunc<FsiState, string>, Unit, string, string, FsiState>("%+A")).Invoke(this);
        }

        /// <summary>
        /// Orders by tag first, so NotLoaded &lt; Initializing &lt; Ready &lt; Evaluating &lt;
        /// Failed; a null argument makes this the greater value (returns 1). Tags are 0–4, so the
        /// subtraction cannot overflow: for example, Ready (2) against Failed (4) gives -2.
        /// </summary>
        public int CompareTo(FsiState obj)
        {
            if (obj == null)
            {
                return 1;
            }
            int thisTag = _tag;
            int thatTag = obj._tag;
            if (thisTag != thatTag)
            {
                return thisTag - thatTag;
            }
            // Equal tags of 4 mean both values are Failed, so both casts hold; messages compare
            // ordinally, and CompareOrdinal ranks a null message before any non-null one.
            if (Tag == 4)
            {
                return string.CompareOrdinal(((Failed)this).item, ((Failed)obj).item);
            }
            return 0;
        }

        /// <summary>
        /// The cast throws InvalidCastException for a non-FsiState argument; null passes through
        /// and yields 1.
        /// </summary>
        public int CompareTo(object obj)
        {
            return CompareTo((FsiState)obj);
        }

        /// <summary>
        /// Same ordering as CompareTo(FsiState); the comparer argument is not consulted.
        /// </summary>
        public int CompareTo(object obj, IComparer comp)
        {
            FsiState other = (FsiState)obj;
            if (other == null)
            {
                return 1;
            }
            int thisTag = _tag;
            int thatTag = other._tag;
            if (thisTag != thatTag)
            {
                return thisTag - thatTag;
            }
            if (Tag == 4)
            {
                return string.CompareOrdinal(((Failed)this).item, ((Failed)other).item);
            }
            return 0;
        }

        /// <summary>
        /// Payload-free cases hash to their tag (0–3). Failed mixes tag 4 with the message hash:
        /// for a null message, 4&lt;&lt;6 = 256 plus 4&gt;&gt;2 = 1, so the result is -1640531527 +
        /// 257 = -1640531270.
        /// </summary>
        public int GetHashCode(IEqualityComparer comp)
        {
            if (Tag == 4)
            {
                string item = ((Failed)this).item;
                int hash = 4;
                int itemHash = item == null ? 0 : item.GetHashCode();
                hash = -1640531527 + (itemHash + ((hash << 6) + (hash >> 2)));
                return hash;
            }
            return _tag;
        }

        /// <summary>
        /// Sealed, so Failed shares this hash, which stays consistent with Equals.
        /// </summary>
        public sealed override int GetHashCode()
        {
            return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
        }

        /// <summary>
        /// The comparer is ignored; this delegates to the plain structural Equals.
        /// </summary>
        public bool Equals(FsiState obj, IEqualityComparer comp)
        {
            return Equals(obj);
        }

        public bool Equals(object obj, IEqualityComparer comp)
        {
            FsiState other = obj as FsiState;
            if (other != null)
            {
                return Equals(other, comp);
            }
            return false;
        }

        /// <summary>
        /// Equal when the tags match, and for Failed, when the messages are equal by ordinal string
        /// equality; two null messages count as equal.
        /// </summary>
        public bool Equals(FsiState obj)
        {
            if (obj == null)
            {
                return false;
            }
            if (_tag != obj._tag)
            {
                return false;
            }
            if (Tag == 4)
            {
                return string.Equals(((Failed)this).item, ((Failed)obj).item);
            }
            return true;
        }

        /// <summary>
        /// A null or non-FsiState argument yields false.
        /// </summary>
        public sealed override bool Equals(object obj)
        {
            FsiState other = obj as FsiState;
            if (other != null)
            {
                return Equals(other);
            }
            return false;
        }

        /// <summary>
        /// The only case with data; its constructor fixes tag 4, which lets the base-class methods
        /// cast to Failed when Tag is 4.
        /// </summary>
        [Serializable]
        [DebuggerTypeProxy(typeof(FailedDebugProxy))]
        [DebuggerDisplay("{__DebugDisplay(),nq}")]
        public class Failed : FsiState
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal readonly string item;

            [DebuggerNonUserCode]
            internal Failed(string item) : base(4)
            {
                this.item = item;
            }

            [CompilationMapping(SourceConstructFlags.Field, 4, 0)]
            public string Item
            {
                [DebuggerNonUserCode]
                get { return item; }
            }
        }

        /// <summary>
        /// Debugger view for Failed that exposes the hidden message field as Item.
        /// </summary>
        internal class FailedDebugProxy
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal Failed _obj;

            [DebuggerNonUserCode]
            public FailedDebugProxy(Failed obj)
            {
                _obj = obj;
            }

            public string Item
            {
                [DebuggerNonUserCode]
                get { return _obj.item; }
            }
        }
    }

    /// <summary>
    /// Exception carrying a run id. Message is produced by "%+A" formatting of the exception
    /// itself, and equality and hashing look only at runId.
    /// </summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.Exception)]
    public class BusyException : Exception, IStructuralEquatable
    {
        internal string runIdValue;

        public BusyException(string runId)
        {
            runIdValue = runId;
        }

        /// <summary>
        /// runId stays null with this constructor.
        /// </summary>
        public BusyException()
        {
        }

        [DebuggerNonUserCode]
        protected BusyException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {
        }

        [CompilationMapping(SourceConstructFlags.Field, 0)]
        public string runId
        {
            get { return runIdValue; }
        }

        public override string Message
        {
            get
            {
                return ExtraTopLevelOperators.PrintFormatToString(
                    new PrintfFormat<FSharpFunc<BusyException, string>, Unit, string, string, BusyException>("%+A")).Invoke(this);
            }
        }

        /// <summary>
        /// Depends only on runId; the comparer is unused. For a null id, the starting hash of 0
        /// gives -1640531527 + 0 + 0 + 0 = -1640531527.
        /// </summary>
        public int GetHashCode(IEqualityComparer comp)
        {
            string id = runId;
            int hash = 0;
            int idHash = id == null ? 0 : id.GetHashCode();
            hash = -1640531527 + (idHash + ((hash << 6) + (hash >> 2)));
            return hash;
        }

        public override int GetHashCode()
        {
            return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
        }

        public bool Equals(Exception obj, IEqualityComparer comp)
        {
            return Equals(obj);
        }

        public bool Equals(object obj, IEqualityComparer comp)
        {
            Exception other = obj as Exception;
            if (other != null)
            {
                return Equals(other, comp);
            }
            return false;
        }

        /// <summary>
        /// True only when the argument is a BusyException whose runId is ordinal-equal; the
        /// message, stack trace and inner exception are ignored.
        /// </summary>
        public bool Equals(Exception obj)
        {
            BusyException other = obj as BusyException;
            if (other != null)
            {
                return string.Equals(runId, other.runId);
            }
            return false;
        }

        public override bool Equals(object obj)
        {
            Exception other = obj as Exception;
            if (other != null)
            {
                return Equals(other);
            }
            return false;
        }
    }

    /// <summary>
    /// Immutable request for one evaluation. The constructor sets the fields once, and they are
    /// compared in declaration order.
    /// </summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.RecordType)]
    public sealed class EvalRequest : IEquatable<EvalRequest>, IStructuralEquatable, IComparable<EvalRequest>, IComparable, IStructuralComparable
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal string codeValue;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal string scriptPathValue;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal bool recordUndoValue;

        /// <summary>
        /// An F# option; FSharp.Core represents None as null.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal FSharpOption<TimeSpan> timeoutValue;

        /// Code to evaluate.
        [CompilationMapping(SourceConstructFlags.Field, 0)]
        public string code
        {
            [DebuggerNonUserCode]
            get { return codeValue; }
        }

        /// Path of the script.
        [CompilationMapping(SourceConstructFlags.Field, 1)]
        public string scriptPath
        {
            [DebuggerNonUserCode]
            get { return scriptPathValue; }
        }

        /// Whether to record undo information.
        [CompilationMapping(SourceConstructFlags.Field, 2)]
        public bool recordUndo
        {
            [DebuggerNonUserCode]
            get { return recordUndoValue; }
        }

        [CompilationMapping(SourceConstructFlags.Field, 3)]
        public FSharpOption<TimeSpan> timeout
        {
            [DebuggerNonUserCode]
            get { return timeoutValue; }
        }

        public EvalRequest(string code, string scriptPath, bool recordUndo, FSharpOption<TimeSpan> timeout)
        {
            codeValue = code;
            scriptPathValue = scriptPath;
            recordUndoValue = recordUndo;
            timeoutValue = timeout;
        }

        public override string ToString()
        {
            return ExtraTopLevelOperators.PrintFormatToString(
                new PrintfFormat<FSharpFunc<EvalRequest, string>, Unit, string, string, EvalRequest>("%+A")).Invoke(this);
        }

        public int CompareTo(EvalRequest obj)
        {
            return CompareTo(obj, LanguagePrimitives.GenericComparer);
        }

        public int CompareTo(object obj)
        {
            return CompareTo((EvalRequest)obj);
        }

        /// <summary>
        /// Compares lexicographically: code, then scriptPath (both ordinal), then recordUndo with
        /// false before true, then timeout by F# generic comparison using comp. For example, with
        /// the same code and path, a false recordUndo against a true one gives 0 - 1 = -1.
        /// </summary>
        public int CompareTo(object obj, IComparer comp)
        {
            EvalRequest other = (EvalRequest)obj;
            if (other == null)
            {
                return 1;
            }
            int result = string.CompareOrdinal(codeValue, other.codeValue);
            if (result != 0)
            {
                return result;
            }
            result = string.CompareOrdinal(scriptPathValue, other.scriptPathValue);
            if (result != 0)
            {
                return result;
            }
            result = (recordUndoValue ? 1 : 0) - (other.recordUndoValue ? 1 : 0);
            if (result != 0)
            {
                return result;
            }
            return LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic(comp, timeoutValue, other.timeoutValue);
        }

        /// <summary>
        /// Mixes the fields in reverse order (timeout, recordUndo, scriptPath, code), with each
        /// step computing constant + fieldHash + (hash&lt;&lt;6) + (hash&gt;&gt;2). The order
        /// matters, so swapping code and path changes the hash. Null strings contribute 0.
        /// </summary>
        public int GetHashCode(IEqualityComparer comp)
        {
            int hash = 0;
            hash = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, timeoutValue) + ((hash << 6) + (hash >> 2)));
            hash = -1640531527 + ((recordUndoValue ? 1 : 0) + ((hash << 6) + (hash >> 2)));
            int pathHash = scriptPathValue == null ? 0 : scriptPathValue.GetHashCode();
            hash = -1640531527 + (pathHash + ((hash << 6) + (hash >> 2)));
            int codeHash = codeValue == null ? 0 : codeValue.GetHashCode();
            hash = -1640531527 + (codeHash + ((hash << 6) + (hash >> 2)));
            return hash;
        }

        public override int GetHashCode()
        {
            return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
        }

        /// <summary>
        /// comp is used only for timeout; the strings use ordinal equality.
        /// </summary>
        public bool Equals(EvalRequest obj, IEqualityComparer comp)
        {
            if (obj == null)
            {
                return false;
            }
            return string.Equals(codeValue, obj.codeValue)
                && string.Equals(scriptPathValue, obj.scriptPathValue)
                && recordUndoValue == obj.recordUndoValue
                && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, timeoutValue, obj.timeoutValue);
        }

        public bool Equals(object obj, IEqualityComparer comp)
        {
            EvalRequest other = obj as EvalRequest;
            if (other != null)
            {
                return Equals(other, comp);
            }
            return false;
        }

        public bool Equals(EvalRequest obj)
        {
            if (obj == null)
            {
                return false;
            }
            // Same field checks as the comparer overload, but timeout uses F# ER equality with no
            // comparer.
            return string.Equals(codeValue, obj.codeValue)
                && string.Equals(scriptPathValue, obj.scriptPathValue)
                && recordUndoValue == obj.recordUndoValue
                && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(timeoutValue, obj.timeoutValue);
        }

        public override bool Equals(object obj)
        {
            EvalRequest other = obj as EvalRequest;
            if (other != null)
            {
                return Equals(other);
            }
            return false;
        }
    }

    /// <summary>
    /// Maps states to short display labels.
    /// </summary>
    public static class FsiStateModule
    {
        /// <summary>
        /// Any tag other than 0–3 is treated as Failed and cast. A null s throws on s.Tag. For
        /// example, NewFailed("boom") gives "failed: boom", and a null message gives "failed: ".
        /// </summary>
        public static string toString(FsiState s)
        {
            switch (s.Tag)
            {
                case 0: return "not loaded";
                case 1: return "initializing";
                case 2: return "ready";
                case 3: return "evaluating";
                default: return "failed: " + ((FsiState.Failed)s).item;
            }
        }
    }
}
