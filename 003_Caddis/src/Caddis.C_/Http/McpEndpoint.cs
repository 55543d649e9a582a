using System;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using FSharp.Compiler.Interactive.Shell;
using Microsoft.FSharp.Collections;

namespace Caddis.Http;

internal partial class McpEndpoint
{
    static readonly string[] supportedVersions = ["2025-11-25", "2025-06-18", "2025-03-26", "2024-11-05"];

    static int defaultWaitMs => 50000;

    static readonly FSharpList<Tuple<string, JsonNode>> codeAndPath =
        FSharpList<Tuple<string, JsonNode>>.Cons(new("code", strProp("F# script code, like in an .fsx file.")),
                                                 FSharpList<Tuple<string, JsonNode>>.Cons(new("path", strProp("Full path of an .fsx file. If 'code' is given too, the code is evaluated as if it were in that file, so __SOURCE_DIRECTORY__ and relative #load and #r paths work.")),
                                                                                          FSharpList<Tuple<string, JsonNode>>.Empty));

    string dialogPrompt(HostDialog d)
    {
        var action = info.Tools.DialogTool != null
            ? "Press a button with caddis_dialog, or ask the person"
            : "Ask the person";
        return $"{info.AppName} shows a dialog, which blocks it until it is closed: {HostDialogModule.describe(d)} {action} to close it in {info.AppName}.";
    }
}
