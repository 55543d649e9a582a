using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Core.CompilerServices;
using static Microsoft.FSharp.Core.ExtraTopLevelOperators;

namespace Caddis;

#nullable enable

internal static partial class ScriptHostHelpers
{
  internal static global::Caddis.RunOutcome WithDiagnostics(global::Caddis.Diagnostic[] diags, global::Caddis.RunOutcome o) { return new Caddis.RunOutcome(o.StatusValue, o.ValuePair, diags, o.FailureInfo, o.MessageText); }

  [global::System.Serializable]
  internal sealed class EchoOutputForwarder : global::Microsoft.FSharp.Core.OptimizedClosures.FSharpFunc<global::Caddis.OutputKind, string, global::Microsoft.FSharp.Core.Unit>
  {
    [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    public global::Caddis.FsiHost @this;

    public override global::Microsoft.FSharp.Core.Unit Invoke(global::Caddis.OutputKind kind, string text)
    {
      @this.echo(kind, text);
      return null;
    }
  }

  [global::System.Serializable]
  internal sealed partial class CancelSourceFunc : global::Microsoft.FSharp.Core.FSharpFunc<global::Microsoft.FSharp.Core.Unit, global::Microsoft.FSharp.Core.Unit>
  {
    public global::System.Threading.CancellationTokenSource Source;

    [global::System.Diagnostics.DebuggerNonUserCode()]
    internal CancelSourceFunc(global::System.Threading.CancellationTokenSource source) { this.Source = source; }
  }

  [global::System.Serializable]
  [global::System.Runtime.InteropServices.StructLayout(global::System.Runtime.InteropServices.LayoutKind.Auto, CharSet = global::System.Runtime.InteropServices.CharSet.Auto)]
  [global::System.Runtime.CompilerServices.SpecialName]
  [CompilationMapping(SourceConstructFlags.Closure)]
  internal sealed class CancelOnceCallback
  {
    public global::System.Threading.CancellationToken token;

    public global::System.Threading.Tasks.TaskCompletionSource<object> completion;

    public global::Microsoft.FSharp.Core.FSharpRef<int> phase;
    public CancelOnceCallback(global::System.Threading.CancellationToken token, global::System.Threading.Tasks.TaskCompletionSource<object> completion, global::Microsoft.FSharp.Core.FSharpRef<int> phase) { this.token = token; this.completion = completion; this.phase = phase; }
    internal void Invoke()
    {
      int previousPhase;
      lock (phase)
      {
        previousPhase = phase.contents;
        if (previousPhase == 0)
          phase.contents = 2;
      }

      if (previousPhase == 0)
      {
        var _ = completion.TrySetCanceled(token);
      }
    }
  }

  [global::System.Serializable]
  internal sealed class UiCallbackRunner : global::Microsoft.FSharp.Core.FSharpFunc<global::Microsoft.FSharp.Core.Unit, global::Microsoft.FSharp.Core.Unit>
  {
    [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    public global::Caddis.FsiHost @this;

    public global::Caddis.Run run;

    public global::System.Func<object> Body;

    public global::System.Threading.CancellationToken token;

    public global::System.Threading.Tasks.TaskCompletionSource<object> completion;

    public global::Microsoft.FSharp.Core.FSharpRef<int> phase;

    public override global::Microsoft.FSharp.Core.Unit Invoke(global::Microsoft.FSharp.Core.Unit unitVar0)
    {
      int previousPhase;
      lock (phase)
      {
        previousPhase = phase.contents;
        if (previousPhase == 0)
          phase.contents = 1;
      }

      if (previousPhase == 0)
      {
        try
        {
          if (!run.TryBeginUiCallback())
          {
            token.ThrowIfCancellationRequested();
            var message = "Run '" + run.id + "' has already finished.";
            throw new global::System.InvalidOperationException(message);
          }

          object result;
          try
          {
            var ctx = new global::Caddis.ScriptState.Context(run, new global::Caddis.ScriptHostHelpers.RunUiInvoker(this.@this, run));
            result = global::Caddis.ScriptState.withContext<object>(ctx, new global::Caddis.ScriptHostHelpers.FunctionWrapper(Body));
          }
          finally
          {
            run.EndUiCallback();
          }

          _ = completion.TrySetResult(result);
        }
        catch (global::System.Exception ex)
        {
          var error = (global::System.Exception)(ex is global::System.Runtime.CompilerServices.RuntimeWrappedException re ? re.WrappedException : ex);
          _ = completion.TrySetException(error);
        }

        return null;
      }

      return null;
    }
  }

  [global::System.Serializable]
  internal sealed partial class RunUiInvoker : global::Microsoft.FSharp.Core.FSharpFunc<global::System.Func<object>, object>
  {
    [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    public global::Caddis.FsiHost @this;

    public global::Caddis.Run run;

    public override object Invoke(global::System.Func<object> f)
    {
      return @this.invokeForRun(run, f);
    }
  }

  [global::System.Serializable]
  internal sealed class FunctionWrapper : global::Microsoft.FSharp.Core.FSharpFunc<global::Microsoft.FSharp.Core.Unit, object>
  {
    public global::System.Func<object> Function;

    [global::System.Diagnostics.DebuggerNonUserCode()]
    internal FunctionWrapper(global::System.Func<object> function) { this.Function = function; }

    public override object Invoke(global::Microsoft.FSharp.Core.Unit unitVar)
    {
      return Function();
    }
  }

  [global::System.Serializable]
  [global::System.Runtime.InteropServices.StructLayout(global::System.Runtime.InteropServices.LayoutKind.Auto, CharSet = global::System.Runtime.InteropServices.CharSet.Auto)]
  [global::System.Runtime.CompilerServices.SpecialName]
  [CompilationMapping(SourceConstructFlags.Closure)]
  internal sealed class TaskCompletionBridge
  {
    public global::System.Threading.Tasks.TaskCompletionSource<object> completion;
    public TaskCompletionBridge(global::System.Threading.Tasks.TaskCompletionSource<object> completion) { this.completion = completion; }
    internal void Invoke(global::System.Threading.Tasks.Task<global::Microsoft.FSharp.Core.Unit> t)
    {
      if (t.IsFaulted)
      {
        var _ = completion.TrySetException(t.Exception!.InnerExceptions);
      }
      else
      {
        if (t.IsCanceled)
        {
          var _1 = completion.TrySetCanceled();
        }
      }
    }
  }

  [global::System.Serializable]
  internal sealed class EvaluateOnThreadClosure : global::Microsoft.FSharp.Core.FSharpFunc<global::Microsoft.FSharp.Core.Unit, global::Microsoft.FSharp.Core.Unit>
  {
    public global::Caddis.FsiHost @this;
    public global::FSharp.Compiler.Interactive.Shell.FsiEvaluationSession Session;

    public global::Caddis.Run run;

    public override global::Microsoft.FSharp.Core.Unit Invoke(global::Microsoft.FSharp.Core.Unit unitVar0)
    {
      @this.evaluateOnThisThread(Session, run);
      return null;
    }
  }

  [global::System.Serializable]
  [global::System.Runtime.InteropServices.StructLayout(global::System.Runtime.InteropServices.LayoutKind.Auto, CharSet = global::System.Runtime.InteropServices.CharSet.Auto)]
  [global::System.Runtime.CompilerServices.SpecialName]
  [CompilationMapping(SourceConstructFlags.Closure)]
  internal sealed class StripAndFailHandler
  {
    public global::Caddis.FsiHost @this;
    public global::Caddis.Run run;
    internal void Invoke(global::System.Threading.Tasks.Task<global::Microsoft.FSharp.Core.Unit> t)
    {
      if (t.IsFaulted)
      {
        var e = @this.stripInvocation(t.Exception);
        var exn = global::Caddis.ExceptionInfoModule.ofExn(run.scriptPath, e);
        var failed = global::Caddis.RunOutcomeModule.ofStatus(global::Caddis.RunStatus.RuntimeError);
        var info = new global::Caddis.RunOutcome(failed.StatusValue, failed.ValuePair, failed.DiagnosticsValue, global::Microsoft.FSharp.Core.FSharpOption<global::Caddis.ExceptionInfo>.Some(exn), failed.MessageText);
        @this.finishRun(run, info);
      }
    }
  }

  [global::System.Serializable]
  [global::System.Runtime.InteropServices.StructLayout(global::System.Runtime.InteropServices.LayoutKind.Auto, CharSet = global::System.Runtime.InteropServices.CharSet.Auto)]
  [global::System.Runtime.CompilerServices.SpecialName]
  [CompilationMapping(SourceConstructFlags.Closure)]
  internal sealed class TimeoutHandler
  {
    public global::Caddis.FsiHost @this;
    public global::Caddis.Run run;
    internal void Invoke(global::System.Threading.Tasks.Task _arg1)
    {
      if (run.IsFinished)
        return;
      run.timeoutRequested = true;
      var _ = @this.CancelRun(run);
    }
  }

  [global::System.Serializable]
  internal sealed class RunWorkItem : global::Microsoft.FSharp.Core.FSharpFunc<global::Microsoft.FSharp.Core.Unit, global::Microsoft.FSharp.Core.Unit>
  {
    public global::Caddis.FsiHost Host;

    public global::Microsoft.FSharp.Core.FSharpFunc<global::Caddis.Run, global::Caddis.RunOutcome> work;

    public global::Caddis.Run run;

    [global::System.Diagnostics.DebuggerNonUserCode()]
    internal RunWorkItem(global::Caddis.FsiHost host, global::Microsoft.FSharp.Core.FSharpFunc<global::Caddis.Run, global::Caddis.RunOutcome> work, global::Caddis.Run run) { this.Host = host; this.work = work; this.run = run; }
    public override global::Microsoft.FSharp.Core.Unit Invoke(global::Microsoft.FSharp.Core.Unit unitVar0)
    {
      run.isStarted = true;
      global::Microsoft.FSharp.Core.FSharpOption<string> reason;
      try
      {
        reason = Host.host.CannotRunReason();
      }
      catch (global::System.Exception ex)
      {
        var error = (global::System.Exception)(ex is global::System.Runtime.CompilerServices.RuntimeWrappedException re ? re.WrappedException : ex);
        reason = global::Microsoft.FSharp.Core.FSharpOption<string>.Some(error.Message);
      }

      global::Caddis.RunOutcome info;
      if (reason != null)
        info = global::Caddis.RunOutcomeModule.withMessage(global::Caddis.RunStatus.Rejected, reason.Value);
      else
      {
        try
        {
          info = work.Invoke(run);
        }
        catch (global::System.Exception ex)
        {
          var error1 = (global::System.Exception)(ex is global::System.Runtime.CompilerServices.RuntimeWrappedException re ? re.WrappedException : ex);
          info = global::Caddis.RunOutcomeModule.withMessage(global::Caddis.RunStatus.RuntimeError, error1.Message);
        }
      }

      Host.finishRun(run, info);
      return null;
    }
  }

  [global::System.Serializable]
  [global::System.Runtime.InteropServices.StructLayout(global::System.Runtime.InteropServices.LayoutKind.Auto, CharSet = global::System.Runtime.InteropServices.CharSet.Auto)]
  [global::System.Runtime.CompilerServices.SpecialName]
  [CompilationMapping(SourceConstructFlags.Closure)]
  internal sealed class RunFailureHandler
  {
    public global::Caddis.FsiHost Host;

    public global::Caddis.Run run;
    public RunFailureHandler(global::Caddis.FsiHost host, global::Caddis.Run run) { this.Host = host; this.run = run; }
    internal void Invoke(global::System.Threading.Tasks.Task<global::Microsoft.FSharp.Core.Unit> t)
    {
      if (t.IsFaulted)
      {
        var exn = global::Caddis.ExceptionInfoModule.ofExn("", Host.stripInvocation(t.Exception));
        var failed = global::Caddis.RunOutcomeModule.ofStatus(global::Caddis.RunStatus.RuntimeError);
        var info = new global::Caddis.RunOutcome(failed.StatusValue, failed.ValuePair, failed.DiagnosticsValue, global::Microsoft.FSharp.Core.FSharpOption<global::Caddis.ExceptionInfo>.Some(exn), failed.MessageText);
        Host.finishRun(run, info);
      }
    }
  }

  [global::System.Serializable]
  internal sealed class RunCommandsClosure : global::Microsoft.FSharp.Core.FSharpFunc<global::Caddis.Run, global::Caddis.RunOutcome>
  {
    public global::Caddis.FsiHost @this;
    public global::Caddis.CommandRequest req;
    public override global::Caddis.RunOutcome Invoke(global::Caddis.Run run)
    {
      return @this.host.RunCommands(run, req);
    }
  }

  [global::System.Serializable]
  internal sealed class ExportRunClosure : global::Microsoft.FSharp.Core.FSharpFunc<global::Caddis.Run, global::Caddis.RunOutcome>
  {
    public global::Caddis.FsiHost @this;

    public global::Caddis.ExportSelection selection;

    public string Extension;

    public string baseName;

    public override global::Caddis.RunOutcome Invoke(global::Caddis.Run run)
    {
      @this.host.Export(selection, global::System.IO.Path.Combine(run.outDir, baseName + "." + Extension));
      var isEmpty = global::Microsoft.FSharp.Collections.ArrayModule.IsEmpty<global::Caddis.FileItem>(global::Caddis.FileItemModule.listFolder(run.outDir));
      if (isEmpty)
      {
        var message = "Nothing was exported to '." + Extension + "'.";
        return global::Caddis.RunOutcomeModule.withMessage(global::Caddis.RunStatus.RuntimeError, message);
      }
      else
      {
        return global::Caddis.RunOutcomeModule.ofStatus(global::Caddis.RunStatus.Ok);
      }
    }
  }

  [global::System.Serializable]
  internal sealed class ParseAndCheckDiagnosticsFunc : global::Microsoft.FSharp.Core.FSharpFunc<global::Microsoft.FSharp.Core.Unit, global::Caddis.Diagnostic[]>
  {
    public global::Caddis.FsiHost @this;

    public string code;

    public string scriptPath;

    public global::FSharp.Compiler.Interactive.Shell.FsiEvaluationSession Session;

    public override global::Caddis.Diagnostic[] Invoke(global::Microsoft.FSharp.Core.Unit unitVar0)
    {
      if (!string.IsNullOrEmpty(scriptPath) && global::System.IO.File.Exists(scriptPath))
      {
        @this.includeScriptFolder(Session, scriptPath);
      }

      var result = @this.withCheckFolder<global::System.Tuple<global::FSharp.Compiler.CodeAnalysis.FSharpParseFileResults, global::FSharp.Compiler.CodeAnalysis.FSharpCheckFileResults, global::FSharp.Compiler.CodeAnalysis.FSharpCheckProjectResults>>(Session, scriptPath, new global::Caddis.ScriptHostHelpers.ParseAndCheckInteractionFunc(code, Session));
      var parsed = result.Item1;
      var checkedFile = result.Item2;
      var fcsDiagnostics = global::Microsoft.FSharp.Collections.ArrayModule.Append<global::FSharp.Compiler.Diagnostics.FSharpDiagnostic>(parsed.Diagnostics, checkedFile.Diagnostics);
      return global::Caddis.FsiHost.diagnostics(fcsDiagnostics);
    }
  }

  [global::System.Serializable]
  internal sealed class ParseAndCheckInteractionFunc : global::Microsoft.FSharp.Core.FSharpFunc<global::Microsoft.FSharp.Core.Unit, global::System.Tuple<global::FSharp.Compiler.CodeAnalysis.FSharpParseFileResults, global::FSharp.Compiler.CodeAnalysis.FSharpCheckFileResults, global::FSharp.Compiler.CodeAnalysis.FSharpCheckProjectResults>>
  {
    public string code;
    public global::FSharp.Compiler.Interactive.Shell.FsiEvaluationSession Session;
    [global::System.Diagnostics.DebuggerNonUserCode()]
    internal ParseAndCheckInteractionFunc(string code, global::FSharp.Compiler.Interactive.Shell.FsiEvaluationSession session) { this.code = code; this.Session = session; }
    public override global::System.Tuple<global::FSharp.Compiler.CodeAnalysis.FSharpParseFileResults, global::FSharp.Compiler.CodeAnalysis.FSharpCheckFileResults, global::FSharp.Compiler.CodeAnalysis.FSharpCheckProjectResults> Invoke(global::Microsoft.FSharp.Core.Unit unitVar0)
    {
      return Session.ParseAndCheckInteraction(code);
    }
  }

  [global::System.Serializable]
  internal sealed partial class EvaluationFunc : global::Microsoft.FSharp.Core.FSharpFunc<global::Microsoft.FSharp.Core.Unit, global::Caddis.RunOutcome>
  {
    [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    public global::Caddis.FsiHost @this;

    public global::FSharp.Compiler.Interactive.Shell.FsiEvaluationSession Session;

    public global::Caddis.Run run;
  }

#if CADDIS_TASK_STATE_MACHINES
  // Compiler leftovers of the F# task builder: FsiHost's async members are plain async code now.
  [global::System.Runtime.InteropServices.StructLayout(global::System.Runtime.InteropServices.LayoutKind.Auto, CharSet = global::System.Runtime.InteropServices.CharSet.Auto)]
  [global::System.Runtime.CompilerServices.SpecialName]
  [CompilationMapping(SourceConstructFlags.Closure)]
  internal partial struct EvaluateRequestStateMachine : global::System.Runtime.CompilerServices.IAsyncStateMachine, global::Microsoft.FSharp.Core.CompilerServices.IResumableStateMachine<global::Microsoft.FSharp.Control.TaskStateMachineData<global::Caddis.Run>>
  {
    public TaskStateMachineData<global::Caddis.Run> Data;

    public int ResumptionPoint;

    public global::Caddis.FsiHost @this;
    public global::Caddis.EvalRequest req;
    public global::System.Runtime.CompilerServices.TaskAwaiter awaiter;
    int IResumableStateMachine<TaskStateMachineData<global::Caddis.Run>>.ResumptionPoint => ResumptionPoint;
    TaskStateMachineData<global::Caddis.Run> IResumableStateMachine<TaskStateMachineData<global::Caddis.Run>>.Data { get => Data; set => Data = value; }
  }

  [global::System.Runtime.InteropServices.StructLayout(global::System.Runtime.InteropServices.LayoutKind.Auto, CharSet = global::System.Runtime.InteropServices.CharSet.Auto)]
  [global::System.Runtime.CompilerServices.SpecialName]
  [CompilationMapping(SourceConstructFlags.Closure)]
  internal partial struct ParseAndCheckStateMachine : global::System.Runtime.CompilerServices.IAsyncStateMachine, global::Microsoft.FSharp.Core.CompilerServices.IResumableStateMachine<global::Microsoft.FSharp.Control.TaskStateMachineData<global::Caddis.Diagnostic[]>>
  {
    public TaskStateMachineData<global::Caddis.Diagnostic[]> Data;

    public int ResumptionPoint;

    public global::Caddis.FsiHost @this;

    public string code;

    public string scriptPath;

    public global::System.Runtime.CompilerServices.TaskAwaiter<global::Caddis.Diagnostic[]> awaiter;

    public global::System.Runtime.CompilerServices.TaskAwaiter<global::Caddis.Diagnostic[]> awaiter0;

    public global::System.Runtime.CompilerServices.TaskAwaiter awaiter1;
    int IResumableStateMachine<TaskStateMachineData<global::Caddis.Diagnostic[]>>.ResumptionPoint => ResumptionPoint;
    TaskStateMachineData<global::Caddis.Diagnostic[]> IResumableStateMachine<TaskStateMachineData<global::Caddis.Diagnostic[]>>.Data { get => Data; set => Data = value; }
  }

  [global::System.Runtime.InteropServices.StructLayout(global::System.Runtime.InteropServices.LayoutKind.Auto, CharSet = global::System.Runtime.InteropServices.CharSet.Auto)]
  [global::System.Runtime.CompilerServices.SpecialName]
  [CompilationMapping(SourceConstructFlags.Closure)]
  internal partial struct DeadlineStateMachine : global::System.Runtime.CompilerServices.IAsyncStateMachine, global::Microsoft.FSharp.Core.CompilerServices.IResumableStateMachine<global::Microsoft.FSharp.Control.TaskStateMachineData<global::Microsoft.FSharp.Core.Unit>>
  {
    public TaskStateMachineData<Unit> Data;

    public int ResumptionPoint;

    public global::Caddis.FsiHost @this;

    public global::Caddis.Run run;

    public global::Microsoft.FSharp.Core.FSharpRef<global::System.DateTime> deadline;

    public global::System.Runtime.CompilerServices.TaskAwaiter<global::System.Threading.Tasks.Task> awaiter;
    int IResumableStateMachine<TaskStateMachineData<Unit>>.ResumptionPoint => ResumptionPoint;
    TaskStateMachineData<Unit> IResumableStateMachine<TaskStateMachineData<Unit>>.Data { get => Data; set => Data = value; }
  }

  [global::System.Serializable]
  [global::System.Runtime.InteropServices.StructLayout(global::System.Runtime.InteropServices.LayoutKind.Auto, CharSet = global::System.Runtime.InteropServices.CharSet.Auto)]
  [global::System.Runtime.CompilerServices.SpecialName]
  [CompilationMapping(SourceConstructFlags.Closure)]
  internal sealed class DeadlineStateMachineHolder
  {
    [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    public global::Caddis.ScriptHostHelpers.DeadlineStateMachine StateMachine;
    public DeadlineStateMachineHolder(global::Caddis.ScriptHostHelpers.DeadlineStateMachine stateMachine) { this.StateMachine = stateMachine; }
  }

  [global::System.Runtime.InteropServices.StructLayout(global::System.Runtime.InteropServices.LayoutKind.Auto, CharSet = global::System.Runtime.InteropServices.CharSet.Auto)]
  [global::System.Runtime.CompilerServices.SpecialName]
  [CompilationMapping(SourceConstructFlags.Closure)]
  internal partial struct ShutdownStateMachine : global::System.Runtime.CompilerServices.IAsyncStateMachine, global::Microsoft.FSharp.Core.CompilerServices.IResumableStateMachine<global::Microsoft.FSharp.Control.TaskStateMachineData<global::Microsoft.FSharp.Core.Unit>>
  {
    public TaskStateMachineData<Unit> Data;

    public int ResumptionPoint;

    public global::Caddis.FsiHost @this;
    public global::System.Runtime.CompilerServices.TaskAwaiter<global::System.Threading.Tasks.Task> awaiter;

    public global::System.Runtime.CompilerServices.TaskAwaiter awaiter0;

    public global::System.Runtime.CompilerServices.TaskAwaiter awaiter1;
    int IResumableStateMachine<TaskStateMachineData<Unit>>.ResumptionPoint => ResumptionPoint;
    TaskStateMachineData<Unit> IResumableStateMachine<TaskStateMachineData<Unit>>.Data { get => Data; set => Data = value; }
  }

  [global::System.Runtime.InteropServices.StructLayout(global::System.Runtime.InteropServices.LayoutKind.Auto, CharSet = global::System.Runtime.InteropServices.CharSet.Auto)]
  [global::System.Runtime.CompilerServices.SpecialName]
  [CompilationMapping(SourceConstructFlags.Closure)]
  internal partial struct ThreadModeStateMachine : global::System.Runtime.CompilerServices.IAsyncStateMachine, global::Microsoft.FSharp.Core.CompilerServices.IResumableStateMachine<global::Microsoft.FSharp.Control.TaskStateMachineData<global::Microsoft.FSharp.Core.Unit>>
  {
    public TaskStateMachineData<Unit> Data;

    public int ResumptionPoint;

    public global::Caddis.FsiHost Host;

    public global::Caddis.ThreadMode Mode;

    public global::System.Runtime.CompilerServices.TaskAwaiter awaiter;

    public global::System.Runtime.CompilerServices.TaskAwaiter awaiter0;
    int IResumableStateMachine<TaskStateMachineData<Unit>>.ResumptionPoint => ResumptionPoint;
    TaskStateMachineData<Unit> IResumableStateMachine<TaskStateMachineData<Unit>>.Data { get => Data; set => Data = value; }
  }
#endif
}
