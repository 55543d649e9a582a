using System;
using Microsoft.FSharp.Core;
using Rhino;

namespace Caddis.Rhino;

/// <summary>
/// Routes log output to the Rhino Command History and keeps that output clear of the
/// captured command line.
/// </summary>
public static class RhinoLog
{
  /// <summary>
  /// While command window capture is enabled, output lands behind whatever the user has typed
  /// on the command line. <see cref="uncaptured"/> flushes and turns off capture while the
  /// output is written, then turns it back on.
  /// </summary>
  internal static void uncaptured(FSharpFunc<Unit, Unit> f)
  {
    if (RhinoApp.CommandWindowCaptureEnabled)
    {
      RhinoApp.Write("");
      RhinoApp.CommandWindowCaptureEnabled = false;
      // The finally restores capture even when the write throws, so a failed log call never leaves
      // capture turned off.
      try { f.Invoke(null); } finally { RhinoApp.CommandWindowCaptureEnabled = true; }
    }
    else
    {
      f.Invoke(null);
    }
  }

  /// <summary>
  /// Rhino's command window is written from the UI thread; calls from another thread are
  /// marshalled there.
  /// </summary>
  internal static void onUi(FSharpFunc<Unit, Unit> f)
  {
    if (RhinoApp.InvokeRequired)
      RhinoApp.InvokeOnUiThread(new Action(() => f.Invoke(null)));
    else
      f.Invoke(null);
  }

  /// <summary>
  /// Marshalling wraps the capture toggle, so the flag is read, cleared and restored on the UI
  /// thread together with the write. F# unit is passed and returned as null.
  /// </summary>
  public static void write(string s) => onUi(FSharpFunc<Unit, Unit>.FromConverter(_ => { uncaptured(FSharpFunc<Unit, Unit>.FromConverter(__ => { RhinoApp.Write(s); return null; })); return null; }));

  public static void writeLine(string s) => onUi(FSharpFunc<Unit, Unit>.FromConverter(_ => { uncaptured(FSharpFunc<Unit, Unit>.FromConverter(__ => { RhinoApp.WriteLine(s); return null; })); return null; }));
}
