/*
 * Models two value types with structural equality, hashing and ordering built on the F# core
 * library: ExportSelection, a choice between all objects, the selected objects, or an explicit
 * array of object ids, and CommandRequest, a record of macro names, an optional selection array
 * and an optional input timeout. Each type routes its IEquatable, IComparable and structural
 * interfaces into one comparer-taking method, which hands array and option fields to the F#
 * generic helpers so arrays are compared by their elements. ExportSelection orders by case through
 * Tag before looking at ids, while CommandRequest orders field by field in declaration order. The
 * nested proxy classes only shape what a debugger displays.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using Microsoft.FSharp.Core;

namespace Caddis
{
  /// <summary>
  /// Closed union of three cases; the internal constructor keeps the case classes inside this
  /// assembly, so Tag, Equals and CompareTo only have to handle the three nested subclasses.
  /// </summary>
  [Serializable]
  [DebuggerDisplay("{__DebugDisplay(),nq}")]
  [CompilationMapping(SourceConstructFlags.SumType)]
  public abstract class ExportSelection : IEquatable<ExportSelection>, IStructuralEquatable, IComparable<ExportSelection>, IComparable, IStructuralComparable
  {
    /// <summary>
    /// Shared single instance returned by AllObjects, so that case never allocates and all
    /// AllObjects values are the same object.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal static readonly ExportSelection _unique_AllObjects = new ExportSelection._AllObjects();
    /// <summary>
    /// Shared single instance backing SelectedObjects, kept for the same reason as
    /// _unique_AllObjects.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal static readonly ExportSelection _unique_SelectedObjects = new ExportSelection._SelectedObjects();

    /// <summary>
    /// DynamicDependency tells the .NET trimmer to keep ExportSelection's fields, properties and
    /// nested types, which reflection-based formatting such as %A reads at run time.
    /// </summary>
    [DynamicDependency(DynamicallyAccessedMemberTypes.PublicFields | DynamicallyAccessedMemberTypes.NonPublicFields | DynamicallyAccessedMemberTypes.PublicNestedTypes | DynamicallyAccessedMemberTypes.NonPublicNestedTypes | DynamicallyAccessedMemberTypes.PublicProperties | DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(ExportSelection))]
    [DebuggerNonUserCode]
    internal ExportSelection() { }

    [DebuggerNonUserCode]
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public static ExportSelection AllObjects
    {
      [CompilationMapping(SourceConstructFlags.UnionCase, 0)]
      [DebuggerNonUserCode]
      get => ExportSelection._unique_AllObjects;
    }

    [DebuggerNonUserCode]
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public bool IsAllObjects => this is ExportSelection._AllObjects;

    [DebuggerNonUserCode]
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public static ExportSelection SelectedObjects
    {
      [CompilationMapping(SourceConstructFlags.UnionCase, 1)]
      [DebuggerNonUserCode]
      get => ExportSelection._unique_SelectedObjects;
    }

    [DebuggerNonUserCode]
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public bool IsSelectedObjects => this is ExportSelection._SelectedObjects;

    /// <summary>
    /// Wraps the caller's array without copying it, so later changes to its elements change this
    /// value's equality, hash and ordering.
    /// </summary>
    [CompilationMapping(SourceConstructFlags.UnionCase, 2)]
    [DebuggerNonUserCode]
    public static ExportSelection NewObjectIds(string[] item) => new ExportSelection.ObjectIds(item);

    [DebuggerNonUserCode]
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public bool IsObjectIds => this is ExportSelection.ObjectIds;

    /// <summary>
    /// Case number used for ordering and for the hash of the data-free cases: ObjectIds gives 2,
    /// SelectedObjects gives 1, and anything else, which can only be AllObjects, gives 0.
    /// </summary>
    [DebuggerNonUserCode]
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public int Tag => this is ExportSelection.ObjectIds ? 2 : this is ExportSelection._SelectedObjects ? 1 : 0;

    /// <summary>
    /// Debugger text, produced by the F# %A structured printer with a width option, which the
    /// class-level DebuggerDisplay attribute calls.
    /// </summary>
    [SpecialName]
    [DebuggerNonUserCode]
    internal object __DebugDisplay() => ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<ExportSelection, string>>(new PrintfFormat<FSharpFunc<ExportSelection, string>, Unit, string, string, string>("%+0.8A")).Invoke(this);
    public override string ToString() => ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<ExportSelection, string>>(new PrintfFormat<FSharpFunc<ExportSelection, string>, Unit, string, string, ExportSelection>("%+A")).Invoke(this);

    public int CompareTo(ExportSelection obj)
    {
      return CompareTo(obj, LanguagePrimitives.GenericComparer);
    }

    /// <summary>
    /// The cast throws InvalidCastException for an object that is not an ExportSelection; a null
    /// argument passes the cast and ends up returning 1 in the comparer overload.
    /// </summary>
    public int CompareTo(object obj)
    {
      return CompareTo((ExportSelection)obj);
    }
    public int CompareTo(object obj, IComparer comp)
    {
      var other = (ExportSelection)obj;
      // A non-null value sorts after null.
      if (other == null)
        return 1;
      int tag = Tag;
      int otherTag = other.Tag;
      // Different cases order by Tag alone, for example AllObjects against ObjectIds gives 0 - 2 =
      // -2, so every AllObjects sorts before every ObjectIds whatever its ids.
      if (tag != otherTag)
        return tag - otherTag;
      // Only ObjectIds carries data, so two values of the same case need a deeper comparison only
      // here; the id arrays are compared by the F# generic comparison, element by element.
      if (this is ExportSelection.ObjectIds ids && other is ExportSelection.ObjectIds otherIds)
        return LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic(comp, ids.item, otherIds.item);
      // Same data-free case, hence equal.
      return 0;
    }

    public int GetHashCode(IEqualityComparer comp)
    {
      if (this is ExportSelection.ObjectIds ids)
      {
        int hash = 2;
        // Mixes the ids hash into a seed of 2: (2 << 6) + (2 >> 2) = 128 + 0 = 128, so the result
        // is the fixed offset plus the array hash plus 128, using unchecked int overflow.
        hash = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, ids.item) + ((hash << 6) + (hash >> 2)));
        return hash;
      }
      // AllObjects hashes to 0 and SelectedObjects to 1, matching Equals, which treats all values
      // of these cases as equal.
      return Tag;
    }

    public sealed override int GetHashCode()
    {
      return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
    }

    /// <summary>
    /// A Tag mismatch returns false before any array work; within ObjectIds the arrays are compared
    /// under the supplied comparer.
    /// </summary>
    public bool Equals(ExportSelection obj, IEqualityComparer comp)
    {
      if (obj == null || Tag != obj.Tag)
        return false;
      if (this is ExportSelection.ObjectIds ids && obj is ExportSelection.ObjectIds otherIds)
        return LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, ids.item, otherIds.item);
      return true;
    }

    public bool Equals(object obj, IEqualityComparer comp)
    {
      // Any non-ExportSelection object, including null, yields false instead of throwing.
      return obj is ExportSelection && Equals((ExportSelection)obj, comp);
    }

    /// <summary>
    /// Same steps as the comparer overload but with the F# default equality, which this type's own
    /// GetHashCode agrees with.
    /// </summary>
    public bool Equals(ExportSelection obj)
    {
      if (obj == null || Tag != obj.Tag)
        return false;
      if (this is ExportSelection.ObjectIds ids && obj is ExportSelection.ObjectIds otherIds)
        return LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(ids.item, otherIds.item);
      return true;
    }

    public sealed override bool Equals(object obj)
    {
      return obj is ExportSelection && Equals((ExportSelection)obj);
    }

    [Serializable]
    [SpecialName]
    [DebuggerTypeProxy(typeof(ExportSelection.AllObjectsProxy))]
    [DebuggerDisplay("{__DebugDisplay(),nq}")]
    internal class _AllObjects : ExportSelection
    {
      [DynamicDependency(DynamicallyAccessedMemberTypes.PublicFields | DynamicallyAccessedMemberTypes.NonPublicFields | DynamicallyAccessedMemberTypes.PublicProperties | DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(ExportSelection))]
      [DebuggerNonUserCode]
      internal _AllObjects() { }
    }

    [Serializable]
    [SpecialName]
    [DebuggerTypeProxy(typeof(ExportSelection.SelectedObjectsProxy))]
    [DebuggerDisplay("{__DebugDisplay(),nq}")]
    internal class _SelectedObjects : ExportSelection
    {
      [DynamicDependency(DynamicallyAccessedMemberTypes.PublicFields | DynamicallyAccessedMemberTypes.NonPublicFields | DynamicallyAccessedMemberTypes.PublicProperties | DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(ExportSelection))]
      [DebuggerNonUserCode]
      internal _SelectedObjects() { }
    }

    /// <summary>
    /// The only case carrying data; its array is stored as given and exposed through Item.
    /// </summary>
    [Serializable]
    [SpecialName]
    [DebuggerTypeProxy(typeof(ExportSelection.ObjectIdsProxy))]
    [DebuggerDisplay("{__DebugDisplay(),nq}")]
    public class ObjectIds : ExportSelection
    {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal readonly string[] item;
      [DynamicDependency(DynamicallyAccessedMemberTypes.PublicFields | DynamicallyAccessedMemberTypes.NonPublicFields | DynamicallyAccessedMemberTypes.PublicProperties | DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(ExportSelection))]
      [DebuggerNonUserCode]
      internal ObjectIds(string[] item) : base()
      {
        this.item = item;
      }

      /// <summary>
      /// Returns the stored array itself, so callers that change its elements also change this
      /// value's equality, hash and ordering.
      /// </summary>
      [CompilationMapping(SourceConstructFlags.Field, 2, 0)]
      [DebuggerNonUserCode]
      public string[] Item => this.item;
    }

    /// <summary>
    /// Debugger type proxies replace the case object in the debugger's view; AllObjectsProxy and
    /// SelectedObjectsProxy expose nothing, ObjectIdsProxy exposes only Item.
    /// </summary>
    [SpecialName]
    internal class AllObjectsProxy
    {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal ExportSelection._AllObjects _obj;
      [DynamicDependency(DynamicallyAccessedMemberTypes.PublicFields | DynamicallyAccessedMemberTypes.NonPublicFields | DynamicallyAccessedMemberTypes.PublicProperties | DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(ExportSelection))]
      [DebuggerNonUserCode]
      public AllObjectsProxy(ExportSelection._AllObjects obj) : base()
      {
        _obj = obj;
      }
    }

    [SpecialName]
    internal class SelectedObjectsProxy
    {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal ExportSelection._SelectedObjects _obj;
      [DynamicDependency(DynamicallyAccessedMemberTypes.PublicFields | DynamicallyAccessedMemberTypes.NonPublicFields | DynamicallyAccessedMemberTypes.PublicProperties | DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(ExportSelection))]
      [DebuggerNonUserCode]
      public SelectedObjectsProxy(ExportSelection._SelectedObjects obj) : base()
      {
        _obj = obj;
      }
    }

    [SpecialName]
    internal class ObjectIdsProxy
    {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal ExportSelection.ObjectIds _obj;
      [DynamicDependency(DynamicallyAccessedMemberTypes.PublicFields | DynamicallyAccessedMemberTypes.NonPublicFields | DynamicallyAccessedMemberTypes.PublicProperties | DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(ExportSelection))]
      [DebuggerNonUserCode]
      public ObjectIdsProxy(ExportSelection.ObjectIds obj) : base()
      {
        _obj = obj;
      }
      [CompilationMapping(SourceConstructFlags.Field, 2, 0)]
      [DebuggerNonUserCode]
      public string[] Item => this._obj.item;
    }
  }

  /// <summary>
  /// Record of three fields whose equality, hash and ordering combine all three fields; macros and
  /// select are arrays stored by reference, so changing their elements changes these results.
  /// </summary>
  [Serializable]
  [CompilationMapping(SourceConstructFlags.RecordType)]
  public sealed class CommandRequest :
    IEquatable<CommandRequest>, IStructuralEquatable, IComparable<CommandRequest>, IComparable, IStructuralComparable
  {
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal string[] macrosValue;
    /// <summary>
    /// In F#, None is represented as null, so this field is null when no selection was given.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal FSharpOption<string[]> selectValue;
    /// <summary>
    /// Same F# option encoding as selectValue: null for None.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal FSharpOption<System.TimeSpan> inputTimeoutValue;

    [CompilationMapping(SourceConstructFlags.Field, 0)]
    [DebuggerNonUserCode]
    public string[] macros => macrosValue;
    [CompilationMapping(SourceConstructFlags.Field, 1)]
    [DebuggerNonUserCode]
    public FSharpOption<string[]> select => selectValue;
    [CompilationMapping(SourceConstructFlags.Field, 2)]
    [DebuggerNonUserCode]
    public FSharpOption<System.TimeSpan> inputTimeout => inputTimeoutValue;
    /// <summary>
    /// Stores the arguments directly, with no copying or checking.
    /// </summary>
    [DynamicDependency(DynamicallyAccessedMemberTypes.PublicFields | DynamicallyAccessedMemberTypes.NonPublicFields | DynamicallyAccessedMemberTypes.PublicProperties | DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(CommandRequest))]
    public CommandRequest(string[] macros, FSharpOption<string[]> select, FSharpOption<TimeSpan> inputTimeout)
    {
      this.macrosValue = macros;
      this.selectValue = select;
      this.inputTimeoutValue = inputTimeout;
    }
    /// <summary>
    /// Text comes from the F# %A structured printer, listing each field by name.
    /// </summary>
    public override string ToString() => ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<CommandRequest, string>>(new PrintfFormat<FSharpFunc<CommandRequest, string>, Unit, string, string, CommandRequest>("%+A")).Invoke(this);

    public int CompareTo(CommandRequest obj)
    {
      return CompareTo(obj, LanguagePrimitives.GenericComparer);
    }

    public int CompareTo(object obj)
    {
      return CompareTo((CommandRequest)obj);
    }
    /// <summary>
    /// Orders by macros, then select, then inputTimeout, and each later field matters only when all
    /// earlier ones compare equal; a non-CommandRequest argument makes the cast throw, and null
    /// gives 1.
    /// </summary>
    public int CompareTo(object obj, IComparer comp)
    {
      var other = (CommandRequest)obj;
      if (other == null)
        return 1;
      // The macros arrays are compared element by element under comp.
      int result = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic(comp, macrosValue, other.macrosValue);
      if (result != 0)
        return result;
      result = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic(comp, selectValue, other.selectValue);
      if (result != 0)
        return result;
      return LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic(comp, inputTimeoutValue, other.inputTimeoutValue);
    }

    /// <summary>
    /// Folds the three field hashes in reverse order, inputTimeout first, so changing the order
    /// here changes every hash but not equality.
    /// </summary>
    public int GetHashCode(IEqualityComparer comp)
    {
      int hash = 0;
      // With hash still 0, (0 << 6) + (0 >> 2) is 0, so this step yields the fixed offset plus the
      // inputTimeout hash; each later step shifts the running value and adds it in the same way,
      // wrapping on overflow.
      hash = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, inputTimeoutValue) + ((hash << 6) + (hash >> 2)));
      hash = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, selectValue) + ((hash << 6) + (hash >> 2)));
      hash = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, macrosValue) + ((hash << 6) + (hash >> 2)));
      return hash;
    }

    public sealed override int GetHashCode()
    {
      return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
    }

    /// <summary>
    /// The conditions short-circuit, so select and inputTimeout are compared only after the fields
    /// before them are equal.
    /// </summary>
    public bool Equals(CommandRequest obj, IEqualityComparer comp)
    {
      return obj != null
        && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, macrosValue, obj.macrosValue)
        && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, selectValue, obj.selectValue)
        && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, inputTimeoutValue, obj.inputTimeoutValue);
    }

    public bool Equals(object obj, IEqualityComparer comp)
    {
      return obj is CommandRequest && Equals((CommandRequest)obj, comp);
    }

    /// <summary>
    /// Same field order and short-circuit as the comparer overload but with the F# default
    /// equality, matching GetHashCode().
    /// </summary>
    public bool Equals(CommandRequest obj)
    {
      return obj != null
        && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(macrosValue, obj.macrosValue)
        && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(selectValue, obj.selectValue)
        && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(inputTimeoutValue, obj.inputTimeoutValue);
    }

    public sealed override bool Equals(object obj)
    {
      return obj is CommandRequest && Equals((CommandRequest)obj);
    }
  }
}
