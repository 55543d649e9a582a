using System;
using Microsoft.FSharp.Core;

#nullable enable

namespace Caddis
{
  /// <summary>Public F# Interactive bootstrap API.</summary>
  [global::System.Serializable]
  [global::Microsoft.FSharp.Core.AbstractClassAttribute]
  [global::Microsoft.FSharp.Core.SealedAttribute]
  [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.ObjectType)]
  public static class Script
  {
    /// <summary>Output directory for the current transaction. Empty outside a run.</summary>
    public static string OutDir
    {
      get
      {
        FSharpOption<ScriptState.Context> value = ScriptState.current.Value;
        FSharpOption<string> value2;
        if (value != null)
        {
          FSharpOption<ScriptState.Context> context = value;
          ScriptState.Context value_1 = context.Value;
          value2 = FSharpOption<string>.Some(value_1.RunValue.outDir);
        }
        else
        {
          value2 = null;
        }
        FSharpOption<string> option = value2;
        FSharpOption<string> option_1 = option;
        if (option_1 != null)
        {
          return option_1.Value;
        }
        else
        {
          return "";
        }
      }
    }

    /// <summary>Identifier of the current transaction. Empty outside a run.</summary>
    public static string RunId
    {
      get
      {
        FSharpOption<ScriptState.Context> value = ScriptState.current.Value;
        FSharpOption<string> value2;
        if (value != null)
        {
          FSharpOption<ScriptState.Context> context = value;
          ScriptState.Context value_1 = context.Value;
          value2 = FSharpOption<string>.Some(value_1.RunValue.id);
        }
        else
        {
          value2 = null;
        }
        FSharpOption<string> option = value2;
        FSharpOption<string> option_1 = option;
        if (option_1 != null)
        {
          return option_1.Value;
        }
        else
        {
          return "";
        }
      }
    }

    /// <summary>Runs an action on the host UI during a run and returns its value.</summary>
    public static T OnUi<T>(FSharpFunc<Unit, T> f)
    {
      FSharpOption<ScriptState.Context> context = ScriptState.current.Value;
      if (context != null)
      {
        FSharpOption<ScriptState.Context> value = context;
        ScriptState.Context value_1 = value.Value;
        return global::Microsoft.FSharp.Core.LanguagePrimitives.IntrinsicFunctions.UnboxGeneric<T>(value_1.UiInvoker.Invoke(new global::System.Func<object>(new global::Caddis.OnUiCallbacks.UiCallback<T>(f).Invoke)));
      }
      else
      {
        throw new global::System.InvalidOperationException("Caddis.Script.OnUi can only be used during a Caddis run.");
      }
    }
  }
}
