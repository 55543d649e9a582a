using System;
using System.IO;
using Avalonia;
using Microsoft.FSharp.Core;
using Caddis.UI;

namespace Caddis.Rhino
{
  // Avalonia setup for the Rhino plugin.
  //
  // On macOS Avalonia uses the Avalonia Native backend with software rendering,
  // loading the native library from the native directory.
  //
  // On Windows Avalonia uses the Win32 backend with software rendering.
  public static class RhinoAvaloniaSetup
  {
    /// <summary>
    /// AvaloniaSetup.ensure takes an F# function, so the lambda is wrapped with FromConverter.
    /// </summary>
    public static void ensure() =>
      AvaloniaSetup.ensure(FSharpFunc<AppBuilder, AppBuilder>.FromConverter(builder =>
      {
        if (OperatingSystem.IsMacOS())
        {
          // The dylib must be present in AvaloniaSetup.nativeDir, because the native backend loads
          // it from there.
          return builder
            .UseAvaloniaNative()
            .With(new AvaloniaNativePlatformOptions
            {
              RenderingMode = new[] { AvaloniaNativeRenderingMode.Software },
              AvaloniaNativeLibraryPath = Path.Combine(AvaloniaSetup.nativeDir, "libAvaloniaNative.dylib")
            })
            .With(new MacOSPlatformOptions
            {
              DisableAvaloniaAppDelegate = true,
              DisableNativeMenus = true,
              DisableDefaultApplicationMenuItems = true,
              DisableSetProcessName = true
            });
        }
        // Every platform other than macOS falls through to the Win32 backend, since only macOS is
        // tested.
        return builder
          .UseWin32()
          .With(new Win32PlatformOptions { RenderingMode = new[] { Win32RenderingMode.Software } });
      }));
  }
}
