/*
 * Holds the eighteen MCP server texts as an immutable F# record. The constructor stores each
 * argument in a readonly field, and each property returns one field unchanged, with no defaults or
 * validation applied. Sixteen entries are plain strings, while command and dialog are F# options,
 * so an absent value is None. Equals(McpTexts) compares the first eight fields itself and hands
 * the rest to RecordHelpers.McpTextsEqualNoComparer. The comparer-taking overloads, hashing and
 * ordering delegate to other RecordHelpers methods.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;

#nullable enable

namespace Caddis
{
  /// <summary>Neutral MCP server texts with no default values. Host metadata packages them into <see cref="HostInfo"/>.</summary>
  [global::System.Serializable]
  [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.RecordType)]
  public sealed class McpTexts : global::System.IEquatable<McpTexts>, global::System.Collections.IStructuralEquatable, global::System.IComparable<McpTexts>, global::System.IComparable, global::System.Collections.IStructuralComparable
  {
    /// <summary>
    /// Backing fields are hidden from the debugger's variable view, so a debugger shows the
    /// matching public properties instead of both.
    /// </summary>
    [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    internal readonly string instructionsText;

    [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    internal readonly string evalText;

    [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    internal readonly string recordUndoText;

    /// <summary>
    /// An F# option, where None means no command tool texts were given; None is represented as null
    /// at run time.
    /// </summary>
    [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    internal readonly global::Microsoft.FSharp.Core.FSharpOption<global::Caddis.CommandToolTexts> commandTexts;

    [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    internal readonly string describeText;

    [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    internal readonly string describeNameText;

    [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    internal readonly string statusText;

    [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    internal readonly string cancelText;

    [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    internal readonly string setModeText;

    [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    internal readonly string undoText;

    [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    internal readonly string captureText;

    [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    internal readonly string captureViewText;

    [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    internal readonly string captureDisplayModeText;

    [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    internal readonly string exportText;

    [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    internal readonly string exportFormatText;

    [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    internal readonly string exportObjectsText;

    [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    internal readonly string exportObjectIdsText;

    /// <summary>
    /// Optional like command: None stands for no dialog text, which is different from a present
    /// empty string.
    /// </summary>
    [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    internal readonly global::Microsoft.FSharp.Core.FSharpOption<global::System.String> dialogText;

    /// <summary>
    /// Tells the IL trimmer to keep all public and non-public fields and properties of McpTexts
    /// whenever this constructor is kept. Without it, reflection-based readers such as the %+A
    /// printer in ToString could find them removed.
    /// </summary>
    [global::System.Diagnostics.CodeAnalysis.DynamicDependency(global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.PublicProperties | global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.PublicFields | global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.NonPublicProperties | global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.NonPublicFields, typeof(global::Caddis.McpTexts))]
    public McpTexts(string instructions, string eval, string recordUndo, global::Microsoft.FSharp.Core.FSharpOption<global::Caddis.CommandToolTexts> command, string describe, string describeName, string status, string cancel, string setMode, string undo, string capture, string captureView, string captureDisplayMode, string export, string exportFormat, string exportObjects, string exportObjectIds, global::Microsoft.FSharp.Core.FSharpOption<global::System.String> dialog)
    {
      // Arguments are stored exactly as given, with no null check, trimming or copying, so a null
      // or empty text passes straight into the record.
      this.instructionsText = instructions;
      this.evalText = eval;
      this.recordUndoText = recordUndo;
      this.commandTexts = command;
      this.describeText = describe;
      this.describeNameText = describeName;
      this.statusText = status;
      this.cancelText = cancel;
      this.setModeText = setMode;
      this.undoText = undo;
      this.captureText = capture;
      this.captureViewText = captureView;
      this.captureDisplayModeText = captureDisplayMode;
      this.exportText = export;
      this.exportFormatText = exportFormat;
      this.exportObjectsText = exportObjects;
      this.exportObjectIdsText = exportObjectIds;
      this.dialogText = dialog;
    }

    /// <summary>
    /// The CompilationMapping index gives this property's position in the record's field order, 0
    /// through 17. F# reflection and the %A printer list the fields in that order.
    /// </summary>
    [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 0)]
    public string instructions
    {
      [global::System.Diagnostics.DebuggerNonUserCode]
      get
      {
        // Each getter returns its field directly, with no computation or fallback.
        return this.instructionsText;
      }
    }

    [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 1)]
    public string eval
    {
      [global::System.Diagnostics.DebuggerNonUserCode]
      get
      {
        return this.evalText;
      }
    }

    [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 2)]
    public string recordUndo
    {
      [global::System.Diagnostics.DebuggerNonUserCode]
      get
      {
        return this.recordUndoText;
      }
    }

    /// <summary>
    /// Returns the option itself, so callers must handle None rather than receive an empty
    /// CommandToolTexts.
    /// </summary>
    [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 3)]
    public global::Microsoft.FSharp.Core.FSharpOption<global::Caddis.CommandToolTexts> command
    {
      [global::System.Diagnostics.DebuggerNonUserCode]
      get
      {
        return this.commandTexts;
      }
    }

    [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 4)]
    public string describe
    {
      [global::System.Diagnostics.DebuggerNonUserCode]
      get
      {
        return this.describeText;
      }
    }

    [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 5)]
    public string describeName
    {
      [global::System.Diagnostics.DebuggerNonUserCode]
      get
      {
        return this.describeNameText;
      }
    }

    [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 6)]
    public string status
    {
      [global::System.Diagnostics.DebuggerNonUserCode]
      get
      {
        return this.statusText;
      }
    }

    [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 7)]
    public string cancel
    {
      [global::System.Diagnostics.DebuggerNonUserCode]
      get
      {
        return this.cancelText;
      }
    }

    [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 8)]
    public string setMode
    {
      [global::System.Diagnostics.DebuggerNonUserCode]
      get
      {
        return this.setModeText;
      }
    }

    [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 9)]
    public string undo
    {
      [global::System.Diagnostics.DebuggerNonUserCode]
      get
      {
        return this.undoText;
      }
    }

    [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 10)]
    public string capture
    {
      [global::System.Diagnostics.DebuggerNonUserCode]
      get
      {
        return this.captureText;
      }
    }

    [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 11)]
    public string captureView
    {
      [global::System.Diagnostics.DebuggerNonUserCode]
      get
      {
        return this.captureViewText;
      }
    }

    [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 12)]
    public string captureDisplayMode
    {
      [global::System.Diagnostics.DebuggerNonUserCode]
      get
      {
        return this.captureDisplayModeText;
      }
    }

    [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 13)]
    public string export
    {
      [global::System.Diagnostics.DebuggerNonUserCode]
      get
      {
        return this.exportText;
      }
    }

    [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 14)]
    public string exportFormat
    {
      [global::System.Diagnostics.DebuggerNonUserCode]
      get
      {
        return this.exportFormatText;
      }
    }

    [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 15)]
    public string exportObjects
    {
      [global::System.Diagnostics.DebuggerNonUserCode]
      get
      {
        return this.exportObjectsText;
      }
    }

    [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 16)]
    public string exportObjectIds
    {
      [global::System.Diagnostics.DebuggerNonUserCode]
      get
      {
        return this.exportObjectIdsText;
      }
    }

    /// <summary>
    /// Last field, index 17. An absent dialog text is None, not an empty string.
    /// </summary>
    [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 17)]
    public global::Microsoft.FSharp.Core.FSharpOption<global::System.String> dialog
    {
      [global::System.Diagnostics.DebuggerNonUserCode]
      get
      {
        return this.dialogText;
      }
    }

    public override string ToString()
    {
      // Formats with F#'s %+A structured printer, which lists the record's fields by name,
      // including the contents of the two options.
      return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<McpTexts, string>>(new PrintfFormat<FSharpFunc<McpTexts, string>, Unit, string, string, McpTexts>("%+A")).Invoke(this);
    }

    public int CompareTo(McpTexts obj)
    {
      // A null receiver sorts before a non-null argument and ties with a null one. Otherwise the
      // ordering comes from RecordHelpers.CompareMcpTexts.
      if (this != null)
      {
        return global::Caddis.RecordHelpers.CompareMcpTexts(this, obj, null);
      }
      else
      {
        if (obj != null)
        {
          return -1;
        }
        else
        {
          return 0;
        }
      }
    }

    public int CompareTo(object obj)
    {
      // A cast rather than 'as': an argument of another type throws InvalidCastException, while
      // null casts to null and goes on to the typed overload.
      return this.CompareTo((McpTexts)obj);
    }

    public int CompareTo(object obj, global::System.Collections.IComparer comp)
    {
      // The cast runs before any comparison, so a non-McpTexts argument throws
      // InvalidCastException here. Both the raw object and its cast are then passed to the helper.
      McpTexts a = (McpTexts)obj;
      if (this != null)
      {
        return global::Caddis.RecordHelpers.CompareMcpTextsWith(comp, this, obj, a, null);
      }
      else
      {
        if (obj != null)
        {
          return -1;
        }
        else
        {
          return 0;
        }
      }
    }

    public int GetHashCode(global::System.Collections.IEqualityComparer comp)
    {
      if (this != null)
      {
        // Hashing under the given comparer is delegated to RecordHelpers.HashMcpTexts, and the
        // null branch gives 0.
        return global::Caddis.RecordHelpers.HashMcpTexts(comp, this, null);
      }
      else
      {
        return 0;
      }
    }

    public sealed override int GetHashCode()
    {
      // Uses LanguagePrimitives.GenericEqualityComparer, so a plain GetHashCode and the comparer
      // overload called with that comparer give the same number.
      return this.GetHashCode(LanguagePrimitives.GenericEqualityComparer);
    }

    public bool Equals(McpTexts obj, global::System.Collections.IEqualityComparer comp)
    {
      if (this != null)
      {
        if (obj != null)
        {
          // Both sides are non-null, so the field comparison under comp is delegated to
          // RecordHelpers.McpTextsEqual.
          return global::Caddis.RecordHelpers.McpTextsEqual(this, obj, comp, null);
        }
        else
        {
          // A non-null record never equals null.
          return false;
        }
      }
      else
      {
        if (obj != null)
        {
          return false;
        }
        else
        {
          return true;
        }
      }
    }

    public bool Equals(object obj, global::System.Collections.IEqualityComparer comp)
    {
      // 'as' yields null for a null argument or any other type, so such arguments give false
      // instead of throwing.
      McpTexts a = obj as McpTexts;
      if (a != null)
      {
        return this.Equals(a, comp);
      }
      else
      {
        return false;
      }
    }

    public bool Equals(McpTexts obj)
    {
      if (this != null)
      {
        if (obj != null)
        {
          // Compares fields in declaration order and stops at the first mismatch. For example, two
          // records that differ only in cancel return false at the cancel check, without calling
          // RecordHelpers. string.Equals is ordinal and treats two null strings as equal.
          if (string.Equals(this.instructionsText, obj.instructionsText))
          {
            if (string.Equals(this.evalText, obj.evalText))
            {
              if (string.Equals(this.recordUndoText, obj.recordUndoText))
              {
                // The command option uses F#'s generic equality: None equals None, Some never
                // equals None, and two Some values compare their CommandToolTexts.
                if (global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<global::Microsoft.FSharp.Core.FSharpOption<global::Caddis.CommandToolTexts>>(this.commandTexts, obj.commandTexts))
                {
                  if (string.Equals(this.describeText, obj.describeText))
                  {
                    if (string.Equals(this.describeNameText, obj.describeNameText))
                    {
                      if (string.Equals(this.statusText, obj.statusText))
                      {
                        if (string.Equals(this.cancelText, obj.cancelText))
                        {
                          // The first eight fields all match. Fields from setMode onward are not
                          // checked here, and the result of RecordHelpers.McpTextsEqualNoComparer
                          // is returned as it is.
                          return global::Caddis.RecordHelpers.McpTextsEqualNoComparer(this, obj, null);
                        }
                        else
                        {
                          return false;
                        }
                      }
                      else
                      {
                        return false;
                      }
                    }
                    else
                    {
                      return false;
                    }
                  }
                  else
                  {
                    return false;
                  }
                }
                else
                {
                  return false;
                }
              }
              else
              {
                return false;
              }
            }
            else
            {
              return false;
            }
          }
          else
          {
            return false;
          }
        }
        else
        {
          return false;
        }
      }
      else
      {
        if (obj != null)
        {
          return false;
        }
        else
        {
          // Two nulls count as equal, mirroring the tie that CompareTo returns for them.
          return true;
        }
      }
    }

    public sealed override bool Equals(object obj)
    {
      // As in the comparer overload, a null or non-McpTexts argument gives false. A match goes to
      // the typed Equals above, so object equality and typed equality agree.
      McpTexts a = obj as McpTexts;
      if (a != null)
      {
        return this.Equals(a);
      }
      else
      {
        return false;
      }
    }
  }
}
