using Eto.Forms;
using Microsoft.FSharp.Core;

namespace Caddis.Rhino;

internal static partial class PanelServices
{
    /// <summary>Asks where to save a script, with a save-file dialog.</summary>
    internal static FSharpOption<string> pickScriptPath(string title, string fileName)
    {
        SaveFileDialog dialog = new SaveFileDialog { Title = title, FileName = fileName };
        // Cancelling the dialog gives null, the F# None.
        return dialog.ShowDialog(null) == DialogResult.Ok ? FSharpOption<string>.Some(dialog.FileName) : null;
    }
}
