/*
 * Defines two immutable F# record types. Diagnostic holds a severity, a message, an error number,
 * a file name and a start and end line/column span. ExceptionInfo holds an exception's type name,
 * message, full text and an optional script line. Each constructor stores its arguments in
 * readonly fields, and getter properties expose them. Both types implement value equality, hashing
 * and ordering over their fields. Diagnostic hands comparison and hashing to RecordHelpers but
 * tests equality inline, while ExceptionInfo does all three inline, taking fields in declaration
 * order. No field can be reassigned after construction, so an instance's hash stays stable while
 * it is used as a dictionary key.
 */
namespace Caddis
{
    using System;
    using System.Diagnostics;
    using System.Diagnostics.CodeAnalysis;
    using System.Collections;
    using Microsoft.FSharp.Core;

    /// <summary>
    /// Two Diagnostic objects count as equal when all eight fields match, even if they are distinct
    /// instances, so duplicates can be found by value rather than by reference.
    /// </summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.RecordType)]
    public sealed class Diagnostic : IEquatable<Diagnostic>, IStructuralEquatable, IComparable<Diagnostic>, IComparable, IStructuralComparable {
      /// <summary>
      /// Backing fields are hidden from the debugger so it shows only the public properties. They
      /// are internal so other code in the assembly can read them without going through the
      /// getters.
      /// </summary>
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal readonly string severityText;

      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal readonly string messageText;

      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal readonly int errorCode;

      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal readonly string fileName;

      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal readonly int startLineNumber;

      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal readonly int startColumnNumber;

      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal readonly int endLineNumber;

      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal readonly int endColumnNumber;

      /// <summary>
      /// The index in each CompilationMapping attribute gives the field's position for F#
      /// reflection and printing. Indexes 0 to 7 follow the constructor's parameter order.
      /// </summary>
      [CompilationMapping(SourceConstructFlags.Field, 0)]
      public string severity {
        [DebuggerNonUserCode]
        get { return this.severityText; }
      }

      [CompilationMapping(SourceConstructFlags.Field, 1)]
      public string message {
        [DebuggerNonUserCode]
        get { return this.messageText; }
      }

      [CompilationMapping(SourceConstructFlags.Field, 2)]
      public int errorNumber {
        [DebuggerNonUserCode]
        get { return this.errorCode; }
      }

      [CompilationMapping(SourceConstructFlags.Field, 3)]
      public string file {
        [DebuggerNonUserCode]
        get { return this.fileName; }
      }

      /// <summary>
      /// The constructor accepts any integers for the span. Nothing checks that values are positive
      /// or that the end comes after the start.
      /// </summary>
      [CompilationMapping(SourceConstructFlags.Field, 4)]
      public int startLine {
        [DebuggerNonUserCode]
        get { return this.startLineNumber; }
      }

      [CompilationMapping(SourceConstructFlags.Field, 5)]
      public int startColumn {
        [DebuggerNonUserCode]
        get { return this.startColumnNumber; }
      }

      [CompilationMapping(SourceConstructFlags.Field, 6)]
      public int endLine {
        [DebuggerNonUserCode]
        get { return this.endLineNumber; }
      }

      [CompilationMapping(SourceConstructFlags.Field, 7)]
      public int endColumn {
        [DebuggerNonUserCode]
        get { return this.endColumnNumber; }
      }

      /// <summary>
      /// Tells the trimmer to keep this type's fields and properties, since F# structured printing
      /// finds them through reflection.
      /// </summary>
      [DynamicDependency(DynamicallyAccessedMemberTypes.PublicFields | DynamicallyAccessedMemberTypes.NonPublicFields | DynamicallyAccessedMemberTypes.PublicProperties | DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(global::Caddis.Diagnostic))]
      public Diagnostic(string severity, string message, int errorNumber, string file, int startLine, int startColumn, int endLine, int endColumn) {
        // Arguments are stored as given without validation, so null strings are kept. Equality
        // then treats two null strings as equal.
        this.severityText = severity;
        this.messageText = message;
        this.errorCode = errorNumber;
        this.fileName = file;
        this.startLineNumber = startLine;
        this.startColumnNumber = startColumn;
        this.endLineNumber = endLine;
        this.endColumnNumber = endColumn;
      }

      /// <summary>
      /// Uses F# "%+A" structured formatting, which prints the record with its field names and
      /// values. The output is meant for display, not parsing.
      /// </summary>
      public override string ToString() {
        return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<global::Caddis.Diagnostic,string>>(new PrintfFormat<FSharpFunc<global::Caddis.Diagnostic,string>,Unit,string,string,global::Caddis.Diagnostic>("%+A")).Invoke(this);
      }

      /// <summary>
      /// A null instance sorts before any non-null one, and two nulls compare equal. When both
      /// sides are non-null, RecordHelpers.CompareDiagnostics decides the order and receives null
      /// as its comparer.
      /// </summary>
      public int CompareTo(global::Caddis.Diagnostic obj) {
        if (this != null) {
          if (obj != null) {
            return global::Caddis.RecordHelpers.CompareDiagnostics(this, obj, null);
          } else {
            return 1;
          }
        } else {
          if (obj != null) {
            return -1;
          } else {
            return 0;
          }
        }
      }
      /// <summary>
      /// The cast throws InvalidCastException when obj is not a Diagnostic. A null obj passes the
      /// cast and yields 1.
      /// </summary>
      public int CompareTo(object obj) {
        return this.CompareTo((global::Caddis.Diagnostic)obj);
      }
      /// <summary>
      /// Keeps the same null ordering as the typed overload. The supplied comparer is not passed
      /// on: RecordHelpers receives the typed and untyped argument together with null.
      /// </summary>
      public int CompareTo(object obj, IComparer comp) {
        global::Caddis.Diagnostic a = (global::Caddis.Diagnostic)obj;
        global::Caddis.Diagnostic b = this;
        if (b != null) {
          if (a != null) {
            return global::Caddis.RecordHelpers.CompareDiagnosticObjects(b, obj, a, null);
          } else {
            return 1;
          }
        } else {
          if (a != null) {
            return -1;
          } else {
            return 0;
          }
        }
      }
      /// <summary>
      /// RecordHelpers.HashDiagnostic is given null rather than comp, so every comparer yields the
      /// same hash for a given instance.
      /// </summary>
      public int GetHashCode(IEqualityComparer comp) {
        if (this != null) {
          return global::Caddis.RecordHelpers.HashDiagnostic(this, null);
        } else {
          return 0;
        }
      }
      /// <summary>
      /// Routes through the structural overload so both hashing entry points return the same value.
      /// </summary>
      public sealed override int GetHashCode() {
        return this.GetHashCode(LanguagePrimitives.GenericEqualityComparer);
      }
      /// <summary>
      /// comp is not used here. Fields are checked in declaration order with ordinal string.Equals
      /// and integer ==, stopping at the first mismatch. For example, two diagnostics that differ
      /// only in endColumn (12 vs 13) pass all seven earlier tests and fail on the last one.
      /// </summary>
      public bool Equals(global::Caddis.Diagnostic obj, IEqualityComparer comp) {
        bool result;
        if (this != null) {
          if (obj != null) {
            result = string.Equals(this.severityText, obj.severityText) && (string.Equals(this.messageText, obj.messageText) && (this.errorCode == obj.errorCode && (string.Equals(this.fileName, obj.fileName) && (this.startLineNumber == obj.startLineNumber && (this.startColumnNumber == obj.startColumnNumber && (this.endLineNumber == obj.endLineNumber && this.endColumnNumber == obj.endColumnNumber))))));
          } else {
            result = false;
          }
        } else {
          result = ((global::Caddis.Diagnostic)null == obj);
        }
        return result;
      }
      /// <summary>
      /// Returns false when obj is null or not a Diagnostic, before any field is read.
      /// </summary>
      public bool Equals(object obj, IEqualityComparer comp) {
        global::Caddis.Diagnostic a = obj as global::Caddis.Diagnostic;
        global::Caddis.Diagnostic b = this;
        return a == null ? false : b.Equals(a, comp);
      }
      /// <summary>
      /// Uses the same field-by-field test as the structural overload, so both equality paths agree
      /// for every pair.
      /// </summary>
      public bool Equals(global::Caddis.Diagnostic obj) {
        bool result;
        if (this != null) {
          if (obj != null) {
            result = string.Equals(this.severityText, obj.severityText) && (string.Equals(this.messageText, obj.messageText) && (this.errorCode == obj.errorCode && (string.Equals(this.fileName, obj.fileName) && (this.startLineNumber == obj.startLineNumber && (this.startColumnNumber == obj.startColumnNumber && (this.endLineNumber == obj.endLineNumber && this.endColumnNumber == obj.endColumnNumber))))));
          } else {
            result = false;
          }
        } else {
          result = ((global::Caddis.Diagnostic)null == obj);
        }
        return result;
      }
      /// <summary>
      /// Returns false for non-Diagnostic arguments instead of throwing, as object.Equals is
      /// expected to.
      /// </summary>
      public sealed override bool Equals(object obj) {
        global::Caddis.Diagnostic a = obj as global::Caddis.Diagnostic;
        return a == null ? false : this.Equals(a);
      }
    }

    /// <summary>
    /// Ordering and equality cover typeName, message, text and scriptLine, in that order. Two
    /// records for the same exception at the same line are therefore interchangeable.
    /// </summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.RecordType)]
    public sealed class ExceptionInfo : IEquatable<ExceptionInfo>, IStructuralEquatable, IComparable<ExceptionInfo>, IComparable, IStructuralComparable {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal readonly string exceptionTypeName;

      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal readonly string exceptionMessage;

      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal readonly string exceptionText;

      /// <summary>
      /// Holds the optional script line. F# represents None as null at runtime and Some n as an
      /// object holding n.
      /// </summary>
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal readonly FSharpOption<int> scriptLineNumber;

      [CompilationMapping(SourceConstructFlags.Field, 0)]
      public string typeName {
        [DebuggerNonUserCode]
        get { return this.exceptionTypeName; }
      }

      [CompilationMapping(SourceConstructFlags.Field, 1)]
      public string message {
        [DebuggerNonUserCode]
        get { return this.exceptionMessage; }
      }

      [CompilationMapping(SourceConstructFlags.Field, 2)]
      public string text {
        [DebuggerNonUserCode]
        get { return this.exceptionText; }
      }

      [CompilationMapping(SourceConstructFlags.Field, 3)]
      public FSharpOption<int> scriptLine {
        [DebuggerNonUserCode]
        get { return this.scriptLineNumber; }
      }

      /// <summary>
      /// Keeps fields and properties of this type for reflection-based printing when the assembly
      /// is trimmed.
      /// </summary>
      [DynamicDependency(DynamicallyAccessedMemberTypes.PublicFields | DynamicallyAccessedMemberTypes.NonPublicFields | DynamicallyAccessedMemberTypes.PublicProperties | DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(global::Caddis.ExceptionInfo))]
      public ExceptionInfo(string typeName, string message, string text, FSharpOption<int> scriptLine) {
        // Stores arguments without checks, so a null string or None line is kept unchanged.
        this.exceptionTypeName = typeName;
        this.exceptionMessage = message;
        this.exceptionText = text;
        this.scriptLineNumber = scriptLine;
      }

      /// <summary>
      /// Prints the record with F# "%+A" structured formatting, including a None or Some
      /// scriptLine.
      /// </summary>
      public override string ToString() {
        return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<global::Caddis.ExceptionInfo,string>>(new PrintfFormat<FSharpFunc<global::Caddis.ExceptionInfo,string>,Unit,string,string,global::Caddis.ExceptionInfo>("%+A")).Invoke(this);
      }

      /// <summary>
      /// Compares lexicographically: typeName first, then message, then text, then scriptLine, each
      /// tie falling through to the next field. For example, "ArgumentException" against
      /// "IOException" is decided on the first character, since 'A' sorts before 'I'. Only the sign
      /// of the result is meaningful.
      /// </summary>
      public int CompareTo(global::Caddis.ExceptionInfo obj) {
        if (this != null) {
          if (obj != null) {
            int num;
            string strA = this.exceptionTypeName;
            string strB = obj.exceptionTypeName;
            // CompareOrdinal returns a character-code difference rather than just -1/0/1, and it
            // places null before any non-null string.
            num = string.CompareOrdinal(strA, strB);
            int num2;
            if (num < 0) {
              num2 = num;
            } else {
              if (num > 0) {
                num2 = num;
              } else {
                string strA2 = this.exceptionMessage;
                string strB2 = obj.exceptionMessage;
                num = string.CompareOrdinal(strA2, strB2);
                if (num < 0) {
                  num2 = num;
                } else {
                  if (num > 0) {
                    num2 = num;
                  } else {
                    string strA3 = this.exceptionText;
                    string strB3 = obj.exceptionText;
                    num = string.CompareOrdinal(strA3, strB3);
                    if (num < 0) {
                      num2 = num;
                    } else {
                      if (num > 0) {
                        num2 = num;
                      } else {
                        // F# generic comparison on the option sorts None before any Some and
                        // orders Some values numerically. For example, Some 3 sorts before Some 7.
                        num2 = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<FSharpOption<int>>(LanguagePrimitives.GenericComparer, this.scriptLineNumber, obj.scriptLineNumber);
                      }
                    }
                  }
                }
              }
            }
            return num2;
          } else {
            return 1;
          }
        } else {
          if (obj != null) {
            return -1;
          } else {
            return 0;
          }
        }
      }
      /// <summary>
      /// Throws InvalidCastException for a non-ExceptionInfo argument. A null argument yields 1.
      /// </summary>
      public int CompareTo(object obj) {
        return this.CompareTo((global::Caddis.ExceptionInfo)obj);
      }
      /// <summary>
      /// Uses the same ordering as the typed overload, but compares scriptLine with the supplied
      /// comparer instead of the default F# generic comparer.
      /// </summary>
      public int CompareTo(object obj, IComparer comp) {
        global::Caddis.ExceptionInfo a = (global::Caddis.ExceptionInfo)obj;
        global::Caddis.ExceptionInfo b = this;
        if (b != null) {
          if ((global::Caddis.ExceptionInfo)obj != null) {
            int num;
            string strA = this.exceptionTypeName;
            string strB = a.exceptionTypeName;
            num = string.CompareOrdinal(strA, strB);
            int num2;
            if (num < 0) {
              num2 = num;
            } else {
              if (num > 0) {
                num2 = num;
              } else {
                string strA2 = this.exceptionMessage;
                string strB2 = a.exceptionMessage;
                num = string.CompareOrdinal(strA2, strB2);
                if (num < 0) {
                  num2 = num;
                } else {
                  if (num > 0) {
                    num2 = num;
                  } else {
                    string strA3 = this.exceptionText;
                    string strB3 = a.exceptionText;
                    num = string.CompareOrdinal(strA3, strB3);
                    if (num < 0) {
                      num2 = num;
                    } else {
                      if (num > 0) {
                        num2 = num;
                      } else {
                        num2 = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<FSharpOption<int>>(comp, this.scriptLineNumber, a.scriptLineNumber);
                      }
                    }
                  }
                }
              }
            }
            return num2;
          } else {
            return 1;
          }
        } else {
          if ((global::Caddis.ExceptionInfo)obj != null) {
            return -1;
          } else {
            return 0;
          }
        }
      }
      /// <summary>
      /// Folds the field hashes in reverse declaration order (scriptLine, text, message, typeName).
      /// Each step adds the field hash, the running value shifted left 6 and the running value
      /// shifted right 2, plus a fixed constant. Null strings contribute 0, and int arithmetic
      /// wraps silently on overflow.
      /// </summary>
      public int GetHashCode(IEqualityComparer comp) {
        if (this != null) {
          int num = 0;
          // Since num starts at 0, both shift terms are 0 here. The first value is just the
          // constant plus the option's hash taken with comp.
          num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<FSharpOption<int>>(comp, this.scriptLineNumber) + ((num << 6) + (num >> 2)));
          num = -1640531527 + ((this.exceptionText?.GetHashCode() ?? 0) + ((num << 6) + (num >> 2)));
          num = -1640531527 + ((this.exceptionMessage?.GetHashCode() ?? 0) + ((num << 6) + (num >> 2)));
          num = -1640531527 + ((this.exceptionTypeName?.GetHashCode() ?? 0) + ((num << 6) + (num >> 2)));
          return num;
        } else {
          return 0;
        }
      }
      public sealed override int GetHashCode() {
        return this.GetHashCode(LanguagePrimitives.GenericEqualityComparer);
      }
      /// <summary>
      /// The strings use ordinal equality, and only scriptLine is compared with comp, so a custom
      /// comparer can affect only that field.
      /// </summary>
      public bool Equals(global::Caddis.ExceptionInfo obj, IEqualityComparer comp) {
        bool result;
        if (this != null) {
          if (obj != null) {
            result = string.Equals(this.exceptionTypeName, obj.exceptionTypeName) && (string.Equals(this.exceptionMessage, obj.exceptionMessage) && (string.Equals(this.exceptionText, obj.exceptionText) && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<FSharpOption<int>>(comp, this.scriptLineNumber, obj.scriptLineNumber)));
          } else {
            result = false;
          }
        } else {
          result = ((global::Caddis.ExceptionInfo)null == obj);
        }
        return result;
      }
      public bool Equals(object obj, IEqualityComparer comp) {
        global::Caddis.ExceptionInfo a = obj as global::Caddis.ExceptionInfo;
        global::Caddis.ExceptionInfo b = this;
        return a == null ? false : b.Equals(a, comp);
      }
      /// <summary>
      /// Compares the option with F# generic equality, using equivalence-relation semantics,
      /// instead of a supplied comparer.
      /// </summary>
      public bool Equals(global::Caddis.ExceptionInfo obj) {
        bool result;
        if (this != null) {
          if (obj != null) {
            result = string.Equals(this.exceptionTypeName, obj.exceptionTypeName) && (string.Equals(this.exceptionMessage, obj.exceptionMessage) && (string.Equals(this.exceptionText, obj.exceptionText) && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<FSharpOption<int>>(this.scriptLineNumber, obj.scriptLineNumber)));
          } else {
            result = false;
          }
        } else {
          result = ((global::Caddis.ExceptionInfo)null == obj);
        }
        return result;
      }
      /// <summary>
      /// Returns false for null or foreign types before comparing fields.
      /// </summary>
      public sealed override bool Equals(object obj) {
        global::Caddis.ExceptionInfo a = obj as global::Caddis.ExceptionInfo;
        return a == null ? false : this.Equals(a);
      }
    }
}
