using System;
using Microsoft.FSharp.Collections;
using Rhino.UI;

namespace Caddis.Rhino
{
  internal static partial class PanelTheme
  {
    // The named colours of Rhino's content zone that the panel takes on.
    internal static FSharpList<Tuple<string, Eto.Drawing.Color>> colors() =>
      ListModule.OfArray(new[]
      {
        new Tuple<string, Eto.Drawing.Color>("Background", ThemeSettings.Content.Background),
        new Tuple<string, Eto.Drawing.Color>("Foreground", ThemeSettings.Content.Foreground)
      });
  }
}
