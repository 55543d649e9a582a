/*
 * Holds one run row as an immutable record of four strings (Id, Status, Time, Code), which the
 * constructor sets once and read-only properties expose. Equality, hashing and ordering all work
 * on those four fields: two rows are equal when every field matches by ordinal string equality,
 * the hash mixes all four, and comparison goes field by field in declaration order. The comparer
 * arguments of the structural interfaces are accepted but never consulted, and every path uses
 * ordinal string operations. ToString renders the record through F# structured formatting.
 */
using System;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Collections;

namespace Caddis.UI
{
  [global::System.Serializable]
  [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.RecordType)]
  public sealed class RunRow : global::System.IEquatable<RunRow>, global::System.Collections.IStructuralEquatable, global::System.IComparable<RunRow>, global::System.IComparable, global::System.Collections.IStructuralComparable
  {
    [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    internal string rowId;
    [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    internal string rowStatus;
    [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    internal string rowTime;
    [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    internal string rowCode;
    [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 0)]
    public string Id
    {
      [global::System.Diagnostics.DebuggerNonUserCode]
      get
      {
        return rowId;
      }
    }
    [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 1)]
    public string Status
    {
      [global::System.Diagnostics.DebuggerNonUserCode]
      get
      {
        return rowStatus;
      }
    }
    [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 2)]
    public string Time
    {
      [global::System.Diagnostics.DebuggerNonUserCode]
      get
      {
        return rowTime;
      }
    }
    [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 3)]
    public string Code
    {
      [global::System.Diagnostics.DebuggerNonUserCode]
      get
      {
        return rowCode;
      }
    }
    [global::System.Diagnostics.CodeAnalysis.DynamicDependencyAttribute(global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.PublicFields | global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.NonPublicFields | global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.PublicProperties | global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(global::Caddis.UI.RunRow))]
    public RunRow(string id, string status, string time, string code)
    {
      this.rowId = id;
      this.rowStatus = status;
      this.rowTime = time;
      this.rowCode = code;
    }

    public override string ToString()
    {
      // The %+A format prints the record's fields by name using F# structured formatting.
      return global::Microsoft.FSharp.Core.ExtraTopLevelOperators.PrintFormatToString<global::Microsoft.FSharp.Core.FSharpFunc<global::Caddis.UI.RunRow, string>>(new global::Microsoft.FSharp.Core.PrintfFormat<global::Microsoft.FSharp.Core.FSharpFunc<global::Caddis.UI.RunRow, string>, global::Microsoft.FSharp.Core.Unit, string, string, global::Caddis.UI.RunRow>("%+A")).Invoke(this);
    }
    /// <summary>
    /// Orders rows lexicographically: Id first, then Status, Time and Code, stopping at the first
    /// field that differs. CompareOrdinal compares character codes, so an Id of "B" (66) sorts
    /// before "a" (97), and a null field sorts before any non-null string. A null argument returns
    /// 1, which places null rows first.
    /// </summary>
    public int CompareTo(global::Caddis.UI.RunRow obj)
    {
      if (this == null)
        return (obj == null)
            ? 0
            : -1;
      else if (obj == null)
        return 1;
      else
      {
        int num = System.String.CompareOrdinal(this.rowId, obj.rowId);
        if (num < 0)
          return num;
        else if (num > 0)
          return num;
        else
        {
          num = System.String.CompareOrdinal(this.rowStatus, obj.rowStatus);
          if (num < 0)
            return num;
          else if (num > 0)
            return num;
          else
          {
            num = System.String.CompareOrdinal(this.rowTime, obj.rowTime);
            if (num < 0)
              return num;
            else if (num > 0)
              return num;
            else
            {
              return System.String.CompareOrdinal(this.rowCode, obj.rowCode);
            }
          }
        }
      }
    }
    public int CompareTo(object obj)
    {
      // The cast throws InvalidCastException for an argument that is not a RunRow; a null argument
      // casts to null and yields 1.
      return this.CompareTo((global::Caddis.UI.RunRow)obj);
    }
    /// <summary>
    /// Uses the same field order and ordinal comparison as the typed CompareTo; comp is not used,
    /// so a custom comparer cannot change the ordering.
    /// </summary>
    public int CompareTo(object obj, global::System.Collections.IComparer comp)
    {
      global::Caddis.UI.RunRow runRow = (global::Caddis.UI.RunRow)obj;
      if (this == null)
        return (runRow == null)
            ? 0
            : -1;
      else if (runRow == null)
        return 1;
      else
      {
        int num = System.String.CompareOrdinal(this.rowId, runRow.rowId);
        if (num < 0)
          return num;
        else if (num > 0)
          return num;
        else
        {
          int num1 = System.String.CompareOrdinal(this.rowStatus, runRow.rowStatus);
          if (num1 < 0)
            return num1;
          else if (num1 > 0)
            return num1;
          else
          {
            int num2 = System.String.CompareOrdinal(this.rowTime, runRow.rowTime);
            if (num2 < 0)
              return num2;
            else if (num2 > 0)
              return num2;
            else
              return System.String.CompareOrdinal(this.rowCode, runRow.rowCode);
          }
        }
      }
    }
    /// <summary>
    /// Folds the fields in reverse order, Code first and Id last; each step adds a fixed constant
    /// to the field's hash plus the running value shifted left 6 and right 2, so field order
    /// affects the result. A null field contributes 0. Additions wrap on overflow in the default
    /// unchecked context. comp is ignored.
    /// </summary>
    public int GetHashCode(global::System.Collections.IEqualityComparer comp)
    {
      if (this == null)
        return 0;
      else
      {
        // For example, when every field is null the first step yields the constant itself, and
        // each later step feeds that value through the shifts.
        int num = 0;
        num = -1640531527 + ((this.rowCode == null
            ? 0
            : this.rowCode.GetHashCode()) + ((num << 6) + (num >> 2)));
        num = -1640531527 + ((this.rowTime == null
            ? 0
            : this.rowTime.GetHashCode()) + ((num << 6) + (num >> 2)));
        num = -1640531527 + ((this.rowStatus == null
            ? 0
            : this.rowStatus.GetHashCode()) + ((num << 6) + (num >> 2)));
        num = -1640531527 + ((this.rowId == null
            ? 0
            : this.rowId.GetHashCode()) + ((num << 6) + (num >> 2)));
        return num;
      }
    }
    public sealed override int GetHashCode()
    {
      // Delegates to the comparer overload so both hash methods agree; equal rows get equal hashes
      // because Equals and the hash read the same four fields with ordinal string semantics.
      return this.GetHashCode(LanguagePrimitives.GenericEqualityComparer);
    }
    /// <summary>
    /// Checks fields one by one with ordinal equality, in the same order as CompareTo; comp is
    /// ignored. A row is equal here exactly when CompareTo returns 0.
    /// </summary>
    public bool Equals(global::Caddis.UI.RunRow obj, global::System.Collections.IEqualityComparer comp)
    {
      if (this == null)
        return obj == null;
      else if (obj == null)
        return false;
      else if (global::System.String.Equals(this.rowId, obj.rowId))
        if (global::System.String.Equals(this.rowStatus, obj.rowStatus))
          if (global::System.String.Equals(this.rowTime, obj.rowTime))
            return global::System.String.Equals(this.rowCode, obj.rowCode);
          else
            return false;
        else
          return false;
      else
        return false;
    }
    public bool Equals(object obj, global::System.Collections.IEqualityComparer comp)
    {
      // Any object that is not a RunRow, including null, returns false instead of throwing.
      global::Caddis.UI.RunRow row = obj as global::Caddis.UI.RunRow;
      if (row != null)
        return this.Equals(row, comp);
      else
        return false;
    }
    /// <summary>
    /// Performs the same check as the comparer overload; the IEquatable path and Equals(object)
    /// both reach it.
    /// </summary>
    public bool Equals(global::Caddis.UI.RunRow obj)
    {
      if (this == null)
        return obj == null;
      else if (obj == null)
        return false;
      else if (global::System.String.Equals(this.rowId, obj.rowId))
        if (global::System.String.Equals(this.rowStatus, obj.rowStatus))
          if (global::System.String.Equals(this.rowTime, obj.rowTime))
            return global::System.String.Equals(this.rowCode, obj.rowCode);
          else
            return false;
        else
          return false;
      else
        return false;
    }
    public sealed override bool Equals(object obj)
    {
      // The as-cast turns a foreign type into null, so mixed-type comparisons return false.
      global::Caddis.UI.RunRow row = obj as global::Caddis.UI.RunRow;
      if (row != null)
        return this.Equals(row);
      else
        return false;
    }
  }
}
