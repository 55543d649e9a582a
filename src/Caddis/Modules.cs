/*
 * Turns the outcome of running a script into plain values and JSON objects. An exception is
 * unwrapped from its task and reflection wrappers, and its text is searched for the line of the
 * script it came from. A compiler diagnostic gets a severity word and columns shifted by one. A
 * run status maps to a word. A process id can be checked for liveness.
 */
using System;
using System.IO;
using System.Reflection;
using System.Text.Json.Nodes;
using FSharp.Compiler.Diagnostics;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;

namespace Caddis
{
  public static class ExceptionInfoModule
  {
    /// <summary>
    /// Peels nested reflection wrappers one layer at a time until reaching one that is not a
    /// wrapper or has no inner exception, so the caller sees the exception the script itself threw.
    /// </summary>
    internal static Exception strip(Exception e)
    {
      while (true)
      {
        TargetInvocationException invocation = e as TargetInvocationException;
        if (invocation == null || invocation.InnerException == null)
        {
          break;
        }
        e = invocation.InnerException;
      }
      return e;
    }

    internal static FSharpOption<int> findScriptLine(string scriptPath, string text)
    {
      string fileName = Path.GetFileName(scriptPath);
      if (string.IsNullOrEmpty(fileName))
      {
        return null;
      }
      string marker = fileName + ":line ";
      return ArrayModule.TryPick<string, int>(new LineNumberFinder(marker), text.Split('\n'));
    }

    /// <summary>The exception a run ended with, and the line of the script it was thrown at.</summary>
    public static ExceptionInfo ofExn(string scriptPath, Exception e)
    {
      // An aggregate with exactly one inner exception is replaced by that inner exception before
      // stripping. An aggregate holding several is kept whole.
      Exception x = strip(e is AggregateException a && a.InnerExceptions.Count == 1 ? a.InnerException : e);
      string text = x.ToString();
      // With no script path, frames are matched against "stdin.fsx" instead.
      return new ExceptionInfo(x.GetType().FullName, x.Message, text, findScriptLine(string.IsNullOrEmpty(scriptPath) ? "stdin.fsx" : scriptPath, text));
    }

    public static JsonNode toJson(ExceptionInfo x)
    {
      return Json.obj(ListModule.OfArray(new[]
      {
        new Tuple<string, JsonNode>("type", Json.ofString(x.exceptionTypeName)),
        new Tuple<string, JsonNode>("message", Json.ofString(x.exceptionMessage)),
        new Tuple<string, JsonNode>("scriptLine", Json.ofOption<int>(IntJsonConverter.Instance, x.scriptLineNumber)),
        new Tuple<string, JsonNode>("text", Json.ofString(x.exceptionText))
      }));
    }

    [Serializable]
    internal sealed class LineNumberFinder : FSharpFunc<string, FSharpOption<int>>
    {
      public string marker;

      [System.Diagnostics.DebuggerNonUserCode]
      internal LineNumberFinder(string marker)
      {
        this.marker = marker;
      }

      /// <summary>
      /// Returns None when the marker is missing or no digits follow it, because parsing an empty
      /// string fails.
      /// </summary>
      public override FSharpOption<int> Invoke(string ln)
      {
        int index = ln.IndexOf(marker, StringComparison.OrdinalIgnoreCase);
        if (index < 0)
        {
          return null;
        }
        char[] digits = ArrayModule.TakeWhile<char>(DigitPredicate.Instance, ln.Substring(index + marker.Length).ToCharArray());
        int line;
        if (int.TryParse(new string(digits), out line))
        {
          return FSharpOption<int>.Some(line);
        }
        return null;
      }
    }

    [Serializable]
    internal sealed class DigitPredicate : FSharpFunc<char, bool>
    {
      [System.Diagnostics.DebuggerNonUserCode]
      internal DigitPredicate()
      {
      }

      public override bool Invoke(char c)
      {
        return char.IsDigit(c);
      }

      /// <summary>
      /// Holds no state, so one shared instance serves every lookup.
      /// </summary>
      internal static readonly DigitPredicate Instance = new DigitPredicate();
    }

    [Serializable]
    internal sealed class IntJsonConverter : FSharpFunc<int, JsonNode>
    {
      [System.Diagnostics.DebuggerNonUserCode]
      internal IntJsonConverter()
      {
      }

      public override JsonNode Invoke(int i)
      {
        return JsonValue.Create(i);
      }

      internal static readonly IntJsonConverter Instance = new IntJsonConverter();
    }
  }

  public static class DiagnosticModule
  {
    public static Diagnostic ofFcs(FSharpDiagnostic d)
    {
      string severity;
      // Any severity that is not hidden, info or warning falls through to "error".
      if (d.Severity.IsHidden)
      {
        severity = "hidden";
      }
      else if (d.Severity.IsInfo)
      {
        severity = "info";
      }
      else if (d.Severity.IsWarning)
      {
        severity = "warning";
      }
      else
      {
        severity = "error";
      }
      // Columns are raised by one and lines are kept as they are, so a StartColumn of 0 is
      // reported as column 1.
      return new Diagnostic(severity, d.Message, d.ErrorNumber, d.FileName, d.StartLine, d.StartColumn + 1, d.EndLine, d.EndColumn + 1);
    }

    public static JsonNode toJson(Diagnostic d)
    {
      return Json.obj(ListModule.OfArray(new[]
      {
        new Tuple<string, JsonNode>("severity", Json.ofString(d.severityText)),
        new Tuple<string, JsonNode>("message", Json.ofString(d.messageText)),
        new Tuple<string, JsonNode>("errorNumber", JsonValue.Create(d.errorCode)),
        new Tuple<string, JsonNode>("file", Json.ofString(d.fileName)),
        new Tuple<string, JsonNode>("startLine", JsonValue.Create(d.startLineNumber)),
        new Tuple<string, JsonNode>("startColumn", JsonValue.Create(d.startColumnNumber)),
        new Tuple<string, JsonNode>("endLine", JsonValue.Create(d.endLineNumber)),
        new Tuple<string, JsonNode>("endColumn", JsonValue.Create(d.endColumnNumber))
      }));
    }
  }

  public static class Proc
  {
    /// <summary>Whether a process with this id runs.</summary>
    public static bool isRunning(int pid)
    {
      try
      {
        // An unknown or ended id makes the lookup throw, and the catch turns that into false. The
        // process handle is disposed after HasExited is read.
        using (System.Diagnostics.Process p = System.Diagnostics.Process.GetProcessById(pid))
        {
          return !p.HasExited;
        }
      }
      catch (Exception)
      {
        return false;
      }
    }
  }

  public static class RunStatusModule
  {
    public static string toString(RunStatus s)
    {
      if (s.IsOk)
      {
        return "ok";
      }
      if (s.IsCompileError)
      {
        return "compileError";
      }
      if (s.IsRuntimeError)
      {
        return "runtimeError";
      }
      if (s.IsCancelled)
      {
        return "cancelled";
      }
      if (s.IsTimeout)
      {
        return "timeout";
      }
      if (s.IsRejected)
      {
        return "rejected";
      }
      // A status that matches none of the cases above is reported as "running".
      return "running";
    }
  }
}
