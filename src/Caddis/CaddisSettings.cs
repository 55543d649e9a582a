/*
 * Holds the eight persisted Caddis settings as one immutable value and converts them to and from
 * JSON nodes. Each field is set once in the constructor and read back through a get-only property.
 * Equality, hashing and ordering all walk the same fields, and extraFsiArgs is compared by its
 * contents rather than by its reference. CaddisSettingsModule.defaults supplies the starting
 * values. ofJson lays whatever keys a parsed settings file holds over a given base record, and
 * toJson writes every field back under the key names that ofJson reads.
 */
using Microsoft.FSharp.Core;

namespace Caddis {
  /// <summary>The settings Caddis persists: a serialisable record.</summary>
  [System.Serializable()]
  [Microsoft.FSharp.Core.CompilationMapping(Microsoft.FSharp.Core.SourceConstructFlags.RecordType)]
  public sealed class CaddisSettings : System.IEquatable<CaddisSettings>, System.Collections.IStructuralEquatable, System.IComparable<CaddisSettings>, System.IComparable, System.Collections.IStructuralComparable {
    /// <summary>
    /// Backing field for port. It is assigned only in the constructor and nothing changes it
    /// afterwards, so changing a setting means building a new record, as ofJson does.
    /// </summary>
    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    internal int portNumber;
    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    internal bool listenOnLanEnabled;
    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    internal bool autoStartEnabled;
    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    internal global::Caddis.ThreadMode threadModeSetting;
    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    internal bool echoOutputEnabled;
    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    internal bool cancelWaitingCommandsEnabled;
    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    internal int maxOutputCharCount;
    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    internal string[] extraFsiArgumentList;
    [Microsoft.FSharp.Core.CompilationMapping(Microsoft.FSharp.Core.SourceConstructFlags.Field, 0)]
    public int port {
      [System.Diagnostics.DebuggerNonUserCode]
      get { return this.portNumber; }
    }
    [Microsoft.FSharp.Core.CompilationMapping(Microsoft.FSharp.Core.SourceConstructFlags.Field, 1)]
    public bool listenOnLan {
      [System.Diagnostics.DebuggerNonUserCode]
      get { return this.listenOnLanEnabled; }
    }
    [Microsoft.FSharp.Core.CompilationMapping(Microsoft.FSharp.Core.SourceConstructFlags.Field, 2)]
    public bool autoStart {
      [System.Diagnostics.DebuggerNonUserCode]
      get { return this.autoStartEnabled; }
    }
    [Microsoft.FSharp.Core.CompilationMapping(Microsoft.FSharp.Core.SourceConstructFlags.Field, 3)]
    public global::Caddis.ThreadMode threadMode {
      [System.Diagnostics.DebuggerNonUserCode]
      get { return this.threadModeSetting; }
    }
    [Microsoft.FSharp.Core.CompilationMapping(Microsoft.FSharp.Core.SourceConstructFlags.Field, 4)]
    public bool echoOutput {
      [System.Diagnostics.DebuggerNonUserCode]
      get { return this.echoOutputEnabled; }
    }
    [Microsoft.FSharp.Core.CompilationMapping(Microsoft.FSharp.Core.SourceConstructFlags.Field, 5)]
    public bool cancelWaitingCommands {
      [System.Diagnostics.DebuggerNonUserCode]
      get { return this.cancelWaitingCommandsEnabled; }
    }
    [Microsoft.FSharp.Core.CompilationMapping(Microsoft.FSharp.Core.SourceConstructFlags.Field, 6)]
    public int maxOutputChars {
      [System.Diagnostics.DebuggerNonUserCode]
      get { return this.maxOutputCharCount; }
    }
    [Microsoft.FSharp.Core.CompilationMapping(Microsoft.FSharp.Core.SourceConstructFlags.Field, 7)]
    public string[] extraFsiArgs {
      [System.Diagnostics.DebuggerNonUserCode]
      get { return this.extraFsiArgumentList; }
    }
    /// <summary>
    /// Parameters come in the same order that CompareTo and Equals check the fields. The
    /// DynamicDependency attribute keeps this type's fields and properties when the app is trimmed,
    /// so reflection-based printing such as ToString can still find them.
    /// </summary>
    [System.Diagnostics.CodeAnalysis.DynamicDependency(System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.PublicFields | System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.NonPublicFields | System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.PublicProperties | System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(global::Caddis.CaddisSettings))]
    public CaddisSettings(int port, bool listenOnLan, bool autoStart, global::Caddis.ThreadMode threadMode, bool echoOutput, bool cancelWaitingCommands, int maxOutputChars, string[] extraFsiArgs) {
      this.portNumber = port;
      this.listenOnLanEnabled = listenOnLan;
      this.autoStartEnabled = autoStart;
      this.threadModeSetting = threadMode;
      this.echoOutputEnabled = echoOutput;
      this.cancelWaitingCommandsEnabled = cancelWaitingCommands;
      this.maxOutputCharCount = maxOutputChars;
      this.extraFsiArgumentList = extraFsiArgs;
    }

    /// <summary>
    /// F#'s %+A format prints the record with each field name beside its value.
    /// </summary>
    public override string ToString() => ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<global::Caddis.CaddisSettings, string>>(new PrintfFormat<FSharpFunc<global::Caddis.CaddisSettings, string>, Microsoft.FSharp.Core.Unit, string, string, global::Caddis.CaddisSettings>("%+A")).Invoke(this);
    /// <summary>
    /// Orders records field by field in declaration order: port, listenOnLan, autoStart,
    /// threadMode, echoOutput, cancelWaitingCommands, maxOutputChars, then extraFsiArgs. The first
    /// field that differs decides the result. For example, port 8765 against port 9000 gives a
    /// negative result whatever the other fields hold.
    /// </summary>
    public int CompareTo(global::Caddis.CaddisSettings obj) {
      // A null record sorts before any non-null one. Null against null gives 0, null against a
      // record gives -1, and a record against null gives 1 below.
      if ((object)this == null) {
        return ((object)obj == null)?0:(-1);
      }
      else {
        if ((object)obj != null) {
          // This generic comparer is passed on to ThreadMode's structural CompareTo for the
          // threadMode field.
          System.Collections.IComparer c = LanguagePrimitives.GenericComparer;
          {
            int i1 = ((System.IComparable)this.portNumber).CompareTo(obj.portNumber);
            if (i1 != 0) {
              return i1;
            }
          }
          {
            // Booleans compare through their own IComparable, so false sorts before true. With
            // equal ports, listenOnLan false against true returns a negative value.
            int i2 = ((System.IComparable)this.listenOnLanEnabled).CompareTo(obj.listenOnLanEnabled);
            if (i2 != 0) {
              return i2;
            }
          }
          {
            int i3 = ((System.IComparable)this.autoStartEnabled).CompareTo(obj.autoStartEnabled);
            if (i3 != 0) {
              return i3;
            }
          }
          {
            // ThreadMode compares by tag, so UiThread sorts before Background.
            int i4 = this.threadModeSetting.CompareTo(obj.threadModeSetting, c);
            if (i4 != 0) {
              return i4;
            }
          }
          {
            int i5 = ((System.IComparable)this.echoOutputEnabled).CompareTo(obj.echoOutputEnabled);
            if (i5 != 0) {
              return i5;
            }
          }
          {
            int i6 = ((System.IComparable)this.cancelWaitingCommandsEnabled).CompareTo(obj.cancelWaitingCommandsEnabled);
            if (i6 != 0) {
              return i6;
            }
          }
          {
            int i7 = ((System.IComparable)this.maxOutputCharCount).CompareTo(obj.maxOutputCharCount);
            if (i7 != 0) {
              return i7;
            }
          }
          // The argument arrays are compared last, structurally and element by element, through
          // F#'s generic comparer.
          return LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<string[]>(LanguagePrimitives.GenericComparer, this.extraFsiArgumentList, obj.extraFsiArgumentList);
        }
        return 1;
      }
    }

    public int CompareTo(object obj) {
      // A null argument casts to null and so yields 1. An object of any other type makes the cast
      // throw InvalidCastException.
      return this.CompareTo((global::Caddis.CaddisSettings)obj);
    }

    /// <summary>
    /// Follows the same field order as CompareTo(CaddisSettings). The difference is that the
    /// supplied comparer is used for threadMode and for the argument array.
    /// </summary>
    public int CompareTo(object obj, System.Collections.IComparer comp) {
      global::Caddis.CaddisSettings y = (global::Caddis.CaddisSettings)obj;
      if ((object)this == null) {
        return ((object)((global::Caddis.CaddisSettings)obj) == null)?0:(-1);
      }
      else {
        if ((object)((global::Caddis.CaddisSettings)obj) != null) {
          {
            int i1 = ((System.IComparable)this.portNumber).CompareTo(y.portNumber);
            if (i1 != 0) {
              return i1;
            }
          }
          {
            int i2 = ((System.IComparable)this.listenOnLanEnabled).CompareTo(y.listenOnLanEnabled);
            if (i2 != 0) {
              return i2;
            }
          }
          {
            int i3 = ((System.IComparable)this.autoStartEnabled).CompareTo(y.autoStartEnabled);
            if (i3 != 0) {
              return i3;
            }
          }
          {
            int i4 = this.threadModeSetting.CompareTo(y.threadModeSetting, comp);
            if (i4 != 0) {
              return i4;
            }
          }
          {
            int i5 = ((System.IComparable)this.echoOutputEnabled).CompareTo(y.echoOutputEnabled);
            if (i5 != 0) {
              return i5;
            }
          }
          {
            int i6 = ((System.IComparable)this.cancelWaitingCommandsEnabled).CompareTo(y.cancelWaitingCommandsEnabled);
            if (i6 != 0) {
              return i6;
            }
          }
          {
            int i7 = ((System.IComparable)this.maxOutputCharCount).CompareTo(y.maxOutputCharCount);
            if (i7 != 0) {
              return i7;
            }
          }
          return LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<string[]>(comp, this.extraFsiArgumentList, y.extraFsiArgumentList);
        }
        return 1;
      }
    }
    /// <summary>
    /// Mixes the fields from last to first, so port is folded in last. Each step computes tmp = C +
    /// (fieldHash + (tmp &lt;&lt; 6) + (tmp &gt;&gt; 2)), where C is the fixed constant
    /// -1640531527. Booleans count as 1 or 0, ints count as themselves, and the sums wrap on
    /// overflow in C#'s default unchecked context. For example, with tmp at 16 and a true flag, a
    /// step adds 1 + 256 + 4 = 261 to C.
    /// </summary>
    public int GetHashCode(System.Collections.IEqualityComparer comp) {
      if ((object)this != null) {
        int tmp = 0;
        // The array hash comes from its contents through comp, so arrays holding the same strings
        // hash alike.
        tmp = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<string[]>(comp, this.extraFsiArgumentList) + ((tmp << 6) + (tmp >> 2)));
        tmp = -1640531527 + (this.maxOutputCharCount + ((tmp << 6) + (tmp >> 2)));
        tmp = -1640531527 + ((this.cancelWaitingCommandsEnabled ? 1 : 0) + ((tmp << 6) + (tmp >> 2)));
        tmp = -1640531527 + ((this.echoOutputEnabled ? 1 : 0) + ((tmp << 6) + (tmp >> 2)));
        tmp = -1640531527 + (this.threadModeSetting.GetHashCode(comp) + ((tmp << 6) + (tmp >> 2)));
        tmp = -1640531527 + ((this.autoStartEnabled ? 1 : 0) + ((tmp << 6) + (tmp >> 2)));
        tmp = -1640531527 + ((this.listenOnLanEnabled ? 1 : 0) + ((tmp << 6) + (tmp >> 2)));
        tmp = -1640531527 + (this.portNumber + ((tmp << 6) + (tmp >> 2)));
        return tmp;
      }
      return 0;
    }
    /// <summary>
    /// Uses F#'s generic equality comparer, so two records whose argument arrays hold the same
    /// strings get the same hash.
    /// </summary>
    public sealed override int GetHashCode() {
      return this.GetHashCode(LanguagePrimitives.GenericEqualityComparer);
    }

    /// <summary>
    /// Checks fields in the same order as CompareTo and returns false at the first mismatch.
    /// threadMode and the argument array are checked through comp.
    /// </summary>
    public bool Equals(global::Caddis.CaddisSettings obj, System.Collections.IEqualityComparer comp) {
      if ((object)this == null) {
        return (object)obj == null;
      }
      else {
        if ((object)obj != null) {
          if (this.portNumber == obj.portNumber) {
            if (this.listenOnLanEnabled == obj.listenOnLanEnabled) {
              if (this.autoStartEnabled == obj.autoStartEnabled) {
                if (this.threadModeSetting.Equals(obj.threadModeSetting, comp)) {
                  if (this.echoOutputEnabled == obj.echoOutputEnabled) {
                    if (this.cancelWaitingCommandsEnabled == obj.cancelWaitingCommandsEnabled) {
                      if (this.maxOutputCharCount == obj.maxOutputCharCount) {
                        return LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<string[]>(comp, this.extraFsiArgumentList, obj.extraFsiArgumentList);
                      }
                      else {
                        return false;
                      }
                    }
                    else {
                      return false;
                    }
                  }
                  else {
                    return false;
                  }
                }
                else {
                  return false;
                }
              }
              else {
                return false;
              }
            }
            else {
              return false;
            }
          }
          else {
            return false;
          }
        }
        return false;
      }
    }
    /// <summary>
    /// Returns false when obj is null or is not a CaddisSettings.
    /// </summary>
    public bool Equals(object obj, System.Collections.IEqualityComparer comp) {
      global::Caddis.CaddisSettings a = this;
      global::Caddis.CaddisSettings b = obj as global::Caddis.CaddisSettings;
      if (b != null) {
        return a.Equals(b, comp);
      }
      return false;
    }
    /// <summary>
    /// Arrays are compared by contents here too. Two records built from separate arrays holding the
    /// same strings are therefore equal.
    /// </summary>
    public bool Equals(global::Caddis.CaddisSettings obj) {
      if ((object)this == null) {
        return (object)obj == null;
      }
      else {
        if ((object)obj != null) {
          if (this.portNumber == obj.portNumber) {
            if (this.listenOnLanEnabled == obj.listenOnLanEnabled) {
              if (this.autoStartEnabled == obj.autoStartEnabled) {
                if (this.threadModeSetting.Equals(obj.threadModeSetting)) {
                  if (this.echoOutputEnabled == obj.echoOutputEnabled) {
                    if (this.cancelWaitingCommandsEnabled == obj.cancelWaitingCommandsEnabled) {
                      if (this.maxOutputCharCount == obj.maxOutputCharCount) {
                        return LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<string[]>(this.extraFsiArgumentList, obj.extraFsiArgumentList);
                      }
                      else {
                        return false;
                      }
                    }
                    else {
                      return false;
                    }
                  }
                  else {
                    return false;
                  }
                }
                else {
                  return false;
                }
              }
              else {
                return false;
              }
            }
            else {
              return false;
            }
          }
          else {
            return false;
          }
        }
        return false;
      }
    }
    /// <summary>
    /// This override is what dictionaries and other collections call. It gives false for null or
    /// for other types.
    /// </summary>
    public sealed override bool Equals(object obj) {
      global::Caddis.CaddisSettings a = this;
      global::Caddis.CaddisSettings b = obj as global::Caddis.CaddisSettings;
      if (b != null) {
        return a.Equals(b);
      }
      return false;
    }
  }

  /// <summary>
  /// Functions that build settings records and move them to and from JSON. None of them changes an
  /// existing record.
  /// </summary>
  [Microsoft.FSharp.Core.CompilationMapping(Microsoft.FSharp.Core.SourceConstructFlags.Module)]
  public static class CaddisSettingsModule {
    /// <summary>The settings of a new installation.</summary>
    public static global::Caddis.CaddisSettings defaults =>
      new global::Caddis.CaddisSettings(8765, false, false, global::Caddis.ThreadMode.UiThread, true, true, 200000, System.Array.Empty<string>());

    /// <summary>The settings in a settings file; a missing key keeps its value in <paramref name="d"/>.</summary>
    public static global::Caddis.CaddisSettings ofJson(global::Caddis.CaddisSettings d, System.Text.Json.Nodes.JsonNode j) {
      // Each try call gives an option that is null when it yields no value, and the constructor
      // call below then keeps d's field in that case.
      FSharpOption<int> port = Json.tryInt("port", j);
      FSharpOption<bool> lan = Json.tryBool("listenOnLan", j);
      FSharpOption<bool> autoStart = Json.tryBool("autoStart", j);
      FSharpOption<string> mode = Json.tryString("threadMode", j);
      // A mode string that tryParse does not recognise, such as "fast", leaves threadMode null, so
      // d's mode is kept rather than the load failing. A value of "  Background " is trimmed and
      // lowercased to "background" and becomes ThreadMode.Background.
      FSharpOption<global::Caddis.ThreadMode> threadMode = mode == null ? null : ThreadModeModule.tryParse(mode.Value);
      FSharpOption<bool> echo = Json.tryBool("echoOutput", j);
      FSharpOption<bool> cancelWaiting = Json.tryBool("cancelWaitingCommands", j);
      FSharpOption<int> maxChars = Json.tryInt("maxOutputChars", j);
      // When this yields no value, the new record takes d's array reference itself, so both
      // records share the same array.
      FSharpOption<string[]> extra = global::Caddis.Http.Args.stringArray("extraFsiArgs", j);
      // For example, the node {"port": 9000} laid over defaults gives port 9000 with every other
      // field taken from defaults.
      return new global::Caddis.CaddisSettings(
        port == null ? d.port : port.Value,
        lan == null ? d.listenOnLan : lan.Value,
        autoStart == null ? d.autoStart : autoStart.Value,
        threadMode == null ? d.threadMode : threadMode.Value,
        echo == null ? d.echoOutput : echo.Value,
        cancelWaiting == null ? d.cancelWaitingCommands : cancelWaiting.Value,
        maxChars == null ? d.maxOutputChars : maxChars.Value,
        extra == null ? d.extraFsiArgs : extra.Value);
    }

    /// <summary>
    /// Writes all eight keys. threadMode is written as "ui" or "background" through
    /// ThreadModeModule.toString, and tryParse accepts both words back.
    /// </summary>
    public static System.Text.Json.Nodes.JsonNode toJson(global::Caddis.CaddisSettings s) =>
      Json.obj(Microsoft.FSharp.Collections.ListModule.OfArray(new[] {
        new System.Tuple<string, System.Text.Json.Nodes.JsonNode>("port", System.Text.Json.Nodes.JsonValue.Create(s.port)),
        new System.Tuple<string, System.Text.Json.Nodes.JsonNode>("listenOnLan", System.Text.Json.Nodes.JsonValue.Create(s.listenOnLan)),
        new System.Tuple<string, System.Text.Json.Nodes.JsonNode>("autoStart", System.Text.Json.Nodes.JsonValue.Create(s.autoStart)),
        new System.Tuple<string, System.Text.Json.Nodes.JsonNode>("threadMode", Json.ofString(ThreadModeModule.toString(s.threadMode))),
        new System.Tuple<string, System.Text.Json.Nodes.JsonNode>("echoOutput", System.Text.Json.Nodes.JsonValue.Create(s.echoOutput)),
        new System.Tuple<string, System.Text.Json.Nodes.JsonNode>("cancelWaitingCommands", System.Text.Json.Nodes.JsonValue.Create(s.cancelWaitingCommands)),
        new System.Tuple<string, System.Text.Json.Nodes.JsonNode>("maxOutputChars", System.Text.Json.Nodes.JsonValue.Create(s.maxOutputChars)),
        new System.Tuple<string, System.Text.Json.Nodes.JsonNode>("extraFsiArgs", Json.ofStrings(s.extraFsiArgs))
      }));
  }
}
