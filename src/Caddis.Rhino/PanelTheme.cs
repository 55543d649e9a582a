/*
 * Reads Rhino's current theme for the Avalonia panel. Eto colors are converted to Avalonia colors,
 * the content background decides dark versus light, and theme changes reach a callback until the
 * returned subscription is disposed.
 */
using System;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using Rhino.UI;
using Caddis.UI;

namespace Caddis.Rhino
{
  // Rhino's own theme values, read from its theme system rather than assumed.
  internal static partial class PanelTheme
  {
    /// <summary>
    /// Copies the 0–255 byte channels across unchanged, alpha included.
    /// </summary>
    internal static Avalonia.Media.Color toAvalonia(Eto.Drawing.Color c) =>
      Avalonia.Media.Color.FromArgb((byte)c.Ab, (byte)c.Rb, (byte)c.Gb, (byte)c.Bb);

    // Standard luma of Rhino's content-zone background
    internal static bool isDark()
    {
      Eto.Drawing.Color c = ThemeSettings.Content.Background;
      // Luma weights sum to 1, so mid-grey (128,128,128) gives 128.0, which is not below 128 and
      // counts as light.
      return 0.2126 * c.Rb + 0.7152 * c.Gb + 0.0722 * c.Bb < 128.0;
    }

    /// <summary>
    /// Re-reads the theme on every call; names are kept and each color goes through toAvalonia.
    /// </summary>
    internal static PanelPalette palette() =>
      new PanelPalette(
        isDark(),
        ListModule.Map(
          FSharpFunc<Tuple<string, Eto.Drawing.Color>, Tuple<string, Avalonia.Media.Color>>.FromConverter(
            entry => new Tuple<string, Avalonia.Media.Color>(entry.Item1, toAvalonia(entry.Item2))),
          colors()));

    internal static IDisposable subscribe(FSharpFunc<Unit, Unit> onChange)
    {
      // F# Unit is passed as null.
      EventHandler handler = (_, _) => onChange.Invoke(null);
      ThemeSettings.ThemeChanged += handler;
      // Holding this exact delegate lets Dispose remove it from ThemeChanged.
      return new ThemeChangeSubscription(handler);
    }

    internal sealed class ThemeChangeSubscription : IDisposable
    {
      public EventHandler handler;

      internal ThemeChangeSubscription(EventHandler handler)
      {
        this.handler = handler;
      }

      void IDisposable.Dispose() =>
        ThemeSettings.ThemeChanged -= handler;
    }
  }
}
