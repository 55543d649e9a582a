/*
 * Models the two thread modes, UiThread and Background, as objects told apart only by an integer
 * tag: 0 for UiThread and 1 for Background. The static properties hand out two shared instances,
 * each created once in a static field. Equality, hashing and ordering look at the tag alone, so
 * UiThread sorts before Background. ThreadModeModule maps the modes to and from the lowercase
 * words "ui" and "background".
 */
using Microsoft.FSharp.Core;

namespace Caddis {
  /// <summary>This value determines which threads the host's events are executed on.</summary>
  [System.Serializable()]
  [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
  [System.Diagnostics.DebuggerDisplay("{__DebugDisplay(),nq}")]
  [Microsoft.FSharp.Core.CompilationMapping(Microsoft.FSharp.Core.SourceConstructFlags.SumType)]
  public sealed class ThreadMode : System.IEquatable<ThreadMode>, System.Collections.IStructuralEquatable, System.IComparable<ThreadMode>, System.IComparable, System.Collections.IStructuralComparable {
    /// <summary>
    /// Set once by the constructor. Tag, IsUiThread, IsBackground, equality, hashing and ordering
    /// all read it.
    /// </summary>
    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    internal readonly int _tag;

    /// <summary>
    /// The constructor is internal, so code outside this assembly gets a mode only through UiThread
    /// or Background.
    /// </summary>
    [System.Diagnostics.CodeAnalysis.DynamicDependency(System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.PublicFields | System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.NonPublicFields | System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.PublicNestedTypes | System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.NonPublicNestedTypes | System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.PublicProperties | System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(global::Caddis.ThreadMode))]
    [System.Diagnostics.DebuggerNonUserCode]
    internal ThreadMode(int _tag) { this._tag = _tag; }


    /// <summary>
    /// Returns the same shared instance on every call, so repeated reads are reference-equal.
    /// </summary>
    [System.Diagnostics.DebuggerNonUserCode]
    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    public static global::Caddis.ThreadMode UiThread {
      [Microsoft.FSharp.Core.CompilationMapping(Microsoft.FSharp.Core.SourceConstructFlags.UnionCase, 0)]
      [System.Diagnostics.DebuggerNonUserCode]
      get {
        return _unique_UiThread;
      }
    }

    [System.Diagnostics.DebuggerNonUserCode]
    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    public bool IsUiThread {
      [System.Diagnostics.DebuggerNonUserCode]
      get {
        return this.Tag == 0;
      }
    }

    /// <summary>
    /// Like UiThread, returns one shared instance, this one with tag 1.
    /// </summary>
    [System.Diagnostics.DebuggerNonUserCode]
    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    public static global::Caddis.ThreadMode Background {
      [Microsoft.FSharp.Core.CompilationMapping(Microsoft.FSharp.Core.SourceConstructFlags.UnionCase, 1)]
      [System.Diagnostics.DebuggerNonUserCode]
      get {
        return _unique_Background;
      }
    }

    [System.Diagnostics.DebuggerNonUserCode]
    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    public bool IsBackground {
      [System.Diagnostics.DebuggerNonUserCode]
      get {
        return this.Tag == 1;
      }
    }

    /// <summary>
    /// Exposes the raw tag: 0 for UiThread, 1 for Background.
    /// </summary>
    [System.Diagnostics.DebuggerNonUserCode]
    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    public int Tag {
      [System.Diagnostics.DebuggerNonUserCode]
      get {
        return this._tag;
      }
    }
    /// <summary>
    /// Supplies the text the debugger shows for a mode, as named by the DebuggerDisplay attribute
    /// on the class.
    /// </summary>
    [System.Runtime.CompilerServices.SpecialName]
    [System.Diagnostics.DebuggerNonUserCode]
    internal object __DebugDisplay() {
      return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<global::Caddis.ThreadMode, string>>(new PrintfFormat<FSharpFunc<global::Caddis.ThreadMode, string>, Microsoft.FSharp.Core.Unit, string, string, string>("%+0.8A")).Invoke(this);
    }

    /// <summary>
    /// F#'s %+A format prints the case name, such as UiThread.
    /// </summary>
    public override string ToString() => ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<global::Caddis.ThreadMode, string>>(new PrintfFormat<FSharpFunc<global::Caddis.ThreadMode, string>, Microsoft.FSharp.Core.Unit, string, string, global::Caddis.ThreadMode>("%+A")).Invoke(this);
    /// <summary>
    /// Orders by tag, with null before any mode. UiThread.CompareTo(Background) compares 0 with 1
    /// and returns -1.
    /// </summary>
    public int CompareTo(global::Caddis.ThreadMode obj) {
      if ((object)this == null) {
        return ((object)obj == null)?0:(-1);
      }
      else {
        if ((object)obj != null) {
          int tag1 = this._tag;
          int tag2 = obj._tag;
          return ((tag1 == tag2)?0:((tag1 < tag2)?(-1):1));
        }
        return 1;
      }
    }

    public int CompareTo(object obj) {
      // A null argument casts to null and yields 1. Any other type makes the cast throw
      // InvalidCastException.
      return this.CompareTo((global::Caddis.ThreadMode)obj);
    }

    public int CompareTo(object obj, System.Collections.IComparer comp) {
      global::Caddis.ThreadMode y = (global::Caddis.ThreadMode)obj;
      if ((object)this == null) {
        return ((object)((global::Caddis.ThreadMode)obj) == null)?0:(-1);
      }
      else {
        if ((object)((global::Caddis.ThreadMode)obj) != null) {
          int tag1 = this._tag;
          int tag2 = y._tag;
          return ((tag1 == tag2)?0:((tag1 < tag2)?(-1):1));
        }
        return 1;
      }
    }
    /// <summary>
    /// The hash is the tag itself: 0 for UiThread and 1 for Background.
    /// </summary>
    public int GetHashCode(System.Collections.IEqualityComparer comp) {
      int x = this._tag;
      if ((object)this != null) {
        return x;
      }
      return 0;
    }
    public sealed override int GetHashCode() {
      return this.GetHashCode(LanguagePrimitives.GenericEqualityComparer);
    }

    /// <summary>
    /// Two modes are equal exactly when their tags match. comp is not consulted.
    /// </summary>
    public bool Equals(global::Caddis.ThreadMode obj, System.Collections.IEqualityComparer comp) {
      if ((object)this == null) {
        return (object)obj == null;
      }
      else {
        if ((object)obj != null) {
          int tag1 = this._tag;
          int tag2 = obj._tag;
          return tag1 == tag2;
        }
        return false;
      }
    }
    public bool Equals(object obj, System.Collections.IEqualityComparer comp) {
      global::Caddis.ThreadMode a = this;
      global::Caddis.ThreadMode b = obj as global::Caddis.ThreadMode;
      if (b != null) {
        return a.Equals(b, comp);
      }
      return false;
    }
    public bool Equals(global::Caddis.ThreadMode obj) {
      if ((object)this == null) {
        return (object)obj == null;
      }
      else {
        if ((object)obj != null) {
          int tag1 = this._tag;
          int tag2 = obj._tag;
          return tag1 == tag2;
        }
        return false;
      }
    }
    /// <summary>
    /// Returns false for null or for objects that are not a ThreadMode.
    /// </summary>
    public sealed override bool Equals(object obj) {
      global::Caddis.ThreadMode a = this;
      global::Caddis.ThreadMode b = obj as global::Caddis.ThreadMode;
      if (b != null) {
        return a.Equals(b);
      }
      return false;
    }

    /// <summary>
    /// The single UiThread instance, with tag 0.
    /// </summary>
    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    internal static readonly ThreadMode _unique_UiThread = new ThreadMode(0);

    /// <summary>
    /// The single Background instance, with tag 1.
    /// </summary>
    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    internal static readonly ThreadMode _unique_Background = new ThreadMode(1);
  }

  /// <summary>
  /// toString maps Background to "background" and every other mode to "ui".
  /// </summary>
  public static class ThreadModeModule {
    /// <summary>'ui' or 'background', as the tools and the settings file spell it.</summary>
    public static string toString(global::Caddis.ThreadMode m) => m.IsBackground ? "background" : "ui";

    /// <summary>
    /// Trims the text and lowercases it with invariant culture before matching, and null is treated
    /// as an empty string, which yields null. "  UI " gives UiThread, while "uithread" matches
    /// neither word and yields null.
    /// </summary>
    public static FSharpOption<global::Caddis.ThreadMode> tryParse(string s) {
      switch ((s ?? "").Trim().ToLowerInvariant()) {
        case "ui": return FSharpOption<global::Caddis.ThreadMode>.Some(global::Caddis.ThreadMode.UiThread);
        case "background": return FSharpOption<global::Caddis.ThreadMode>.Some(global::Caddis.ThreadMode.Background);
        default: return null;
      }
    }
  }
}
