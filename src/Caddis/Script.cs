/*
 * Gives F# Interactive scripts access to the active run context held in ScriptState.current: the
 * output directory, the run identifier, and a way to execute code on the host UI. When no context
 * is set, the two properties return empty strings and OnUi throws InvalidOperationException.
 */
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
        // No context means no run is active. The value is first lifted into an option and then
        // unwrapped, so the outside-run case yields "" rather than null.
        FSharpOption<ScriptState.Context> current = ScriptState.current.Value;
        FSharpOption<string> outDir;
        if (current != null)
        {
          ScriptState.Context context = current.Value;
          outDir = FSharpOption<string>.Some(context.RunValue.outDir);
        }
        else
        {
          outDir = null;
        }
        if (outDir != null)
        {
          return outDir.Value;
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
        // Same pattern as OutDir, reading the run's id instead of its output directory.
        FSharpOption<ScriptState.Context> current = ScriptState.current.Value;
        FSharpOption<string> runId;
        if (current != null)
        {
          ScriptState.Context context = current.Value;
          runId = FSharpOption<string>.Some(context.RunValue.id);
        }
        else
        {
          runId = null;
        }
        if (runId != null)
        {
          return runId.Value;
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
        // f is wrapped in a UiCallback and handed to the context's UiInvoker as a Func<object>.
        // The invoker's object result is unboxed back to T, so a result of another type fails the
        // unbox.
        return global::Microsoft.FSharp.Core.LanguagePrimitives.IntrinsicFunctions.UnboxGeneric<T>(context.Value.UiInvoker.Invoke(new global::System.Func<object>(new global::Caddis.OnUiCallbacks.UiCallback<T>(f).Invoke)));
      }
      else
      {
        // Outside a run there is no UI invoker, so the call fails rather than running f on the
        // calling thread.
        throw new global::System.InvalidOperationException("Caddis.Script.OnUi can only be used during a Caddis run.");
      }
    }
  }
}
