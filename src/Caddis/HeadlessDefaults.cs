using System;
using Microsoft.FSharp.Core;

namespace Caddis;

// Functions used by the headless host.
internal static class HeadlessDefaults {

  // Tells whether a string is an object id, that is a GUID.
  [Serializable]
  internal sealed class GuidValidator : FSharpFunc<string, bool> {
    /// <summary>
    /// Stateless, so the one shared Instance serves every HostInfo that uses it.
    /// </summary>
    internal static readonly GuidValidator Instance = new GuidValidator();

    internal GuidValidator() {
    }

    public override bool Invoke(string s) => Guid.TryParse(s, out _);
  }

  // Writes a log line to the standard error stream.
  [Serializable]
  internal sealed class ErrorLogger : FSharpFunc<string, Unit> {
    internal static readonly ErrorLogger Instance = new ErrorLogger();

    internal ErrorLogger() {
    }

    public override Unit Invoke(string s) {
      Console.Error.WriteLine(s);
      // F# represents unit as null, so null is the unit value returned here.
      return null;
    }
  }
}
