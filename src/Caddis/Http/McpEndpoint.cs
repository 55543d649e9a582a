/*
 * Answers MCP JSON-RPC messages posted over HTTP. Handle parses the body, rejects anything that is
 * not a single object, answers notifications with an empty 202, and dispatches initialize, ping,
 * tools/list and tools/call. Tool calls go through callTool, which maps each tool name to a
 * service operation and turns thrown exceptions into tool error results rather than JSON-RPC
 * errors. Run-starting tools go through startOnce, which keys runs by session, request id and body
 * in the shared runsByRequest map so a re-sent call reuses its run, then wait a bounded time
 * before reporting.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;

namespace Caddis.Http;

public partial class McpEndpoint
{
    /// <summary>
    /// Protocol version strings, listed newest first.
    /// </summary>
    static readonly string[] supportedVersions = ["2025-11-25", "2025-06-18", "2025-03-26", "2024-11-05"];

    /// <summary>
    /// Wait used when a caller gives no waitMs: 50000 ms, so a run still going after 50 seconds is
    /// reported as in progress.
    /// </summary>
    static int defaultWaitMs => 50000;

    // The properties both eval and check take.
    static readonly FSharpList<Tuple<string, JsonNode>> codeAndPath =
        FSharpList<Tuple<string, JsonNode>>.Cons(new("code", strProp("F# script code, like in an .fsx file.")),
                                                 FSharpList<Tuple<string, JsonNode>>.Cons(new("path", strProp("Full path of an .fsx file. If 'code' is given too, the code is evaluated as if it were in that file, so __SOURCE_DIRECTORY__ and relative #load and #r paths work.")),
                                                                                          FSharpList<Tuple<string, JsonNode>>.Empty));

    /// <summary>
    /// The closing hint depends on the host: with a dialogText configured it points to the
    /// caddis_dialog tool, otherwise it only says to ask the person.
    /// </summary>
    internal string dialogPrompt(HostDialog d)
    {
        var action = info.mcpTexts.dialogText != null
            ? "Press a button with caddis_dialog, or ask the person"
            : "Ask the person";
        return $"{info.appNameValue} shows a dialog, which blocks it until it is closed: {HostDialogModule.describe(d)} {action} to close it in {info.appNameValue}.";
    }

    // The server's part of caddis_status.
    internal FSharpFunc<Unit, FSharpList<Tuple<string, JsonNode>>> serverInfo;

    /// <summary>
    /// The tool list is built once from the host's MCP texts, and the map of repeated requests
    /// starts empty.
    /// </summary>
    public McpEndpoint(CaddisService service, FSharpFunc<Unit, FSharpList<Tuple<string, JsonNode>>> serverInfo)
    {
        Service = service;
        info = service.host.Info;
        tools = toolsOf(info.mcpTexts);
        runsByRequest = new ConcurrentDictionary<string, string>();
        this.serverInfo = serverInfo;
    }

    static Tuple<string, JsonNode> prop(string name, JsonNode value) => new Tuple<string, JsonNode>(name, value);

    static FSharpList<JsonNode> one(JsonNode n) => FSharpList<JsonNode>.Cons(n, FSharpList<JsonNode>.Empty);

    /// Answers a JSON-RPC message posted to /mcp.
    public async Task<Response> Handle(Request req)
    {
        JsonNode msg;
        try
        {
            // A parse failure has no readable id, so the error goes out with a null id and code
            // -32700.
            msg = Json.parse(req.bodyText);
        }
        catch (JsonException e)
        {
            return Response.NewJsonResponse(400, errorResponse(null, -32700, "Parse error: " + e.Message));
        }
        // Arrays (batches) and scalars are refused with -32600.
        if (msg is not JsonObject)
            return Response.NewJsonResponse(400, errorResponse(null, -32600, "Invalid request: send one JSON-RPC message, an object."));
        JsonNode id = Json.tryProperty("id", msg)?.Value;
        JsonNode method = Json.tryProperty("method", msg)?.Value;
        // A message without a string method and without an id is treated like a notification and
        // gets an empty 202 instead of an error.
        if (method == null || method.GetValueKind() != JsonValueKind.String)
            return id == null ? Response.NewEmptyResponse(202) : Response.NewJsonResponse(400, errorResponse(id, -32600, "Invalid request: 'method' is missing."));
        // A notification gets no answer.
        if (id == null)
            return Response.NewEmptyResponse(202);
        // Missing params become an empty object, so later property lookups need no null checks.
        JsonNode p = Json.tryProperty("params", msg)?.Value ?? new JsonObject();
        switch (method.GetValue<string>())
        {
            // Each initialize hands out a fresh session id header; startOnce only deduplicates
            // calls that send this header back.
            case "initialize":
                return Response.NewWithHeaders(Response.NewJsonResponse(200, response(id, initialize(p))),
                    ListModule.OfArray(new[] { new Tuple<string, string>("Mcp-Session-Id", newSessionId()) }));
            case "ping":
                return Response.NewJsonResponse(200, response(id, new JsonObject()));
            case "tools/list":
                return Response.NewJsonResponse(200, response(id, Json.obj(ListModule.OfArray(new[] {
                    prop("tools", Json.arr(ListModule.Map(FSharpFunc<McpTool, JsonNode>.FromConverter(toolJson), tools))) }))));
            case "tools/call":
                // A missing or non-string name becomes "", which matches no tool and gets -32602.
                string name = Json.tryProperty("name", p)?.Value is JsonValue n && n.GetValueKind() == JsonValueKind.String ? n.GetValue<string>() : "";
                if (!tools.Any(t => t.ToolName == name))
                    return Response.NewJsonResponse(200, errorResponse(id, -32602, $"Unknown tool '{name}'."));
                JsonNode args = Json.tryProperty("arguments", p)?.Value ?? new JsonObject();
                // Tool failures come back inside a normal result from callTool, never as a
                // JSON-RPC error.
                return Response.NewJsonResponse(200, response(id, await callTool(req, id, name, args)));
            default:
                return Response.NewJsonResponse(200, errorResponse(id, -32601, $"Method not found: '{method.GetValue<string>()}'."));
        }
    }

    /// Calls a tool; what fails is a tool error with its message.
    internal async Task<JsonNode> callTool(Request req, JsonNode requestId, string name, JsonNode a)
    {
        // ArgumentExceptions thrown for missing or bad arguments end up as tool error text through
        // the general catch below.
        try
        {
            switch (name)
            {
                case "caddis_eval":
                {
                    EvalArgs e = Args.eval(a);
                    // Eval starts asynchronously, while commands and export start synchronously
                    // and are wrapped in Task.FromResult, so startOnce takes one delegate shape
                    // for all three.
                    Run run = await startOnce(req, requestId, () => Service.StartEval(e));
                    return await finished(req, run, e.waitMsValue);
                }
                case "caddis_command":
                {
                    CommandArgs c = Args.commands(info, a);
                    Run run = await startOnce(req, requestId, () => Task.FromResult(Service.StartCommands(c)));
                    return await finished(req, run, c.waitOpt);
                }
                case "caddis_get_run":
                {
                    // A missing option is null here, so ?? throw turns an absent runId into an
                    // argument error.
                    FSharpOption<string> id = Json.tryString("runId", a) ?? throw new ArgumentException("Provide 'runId', e.g. 'r12'.", "runId");
                    // The id is trimmed before lookup, so " r12 " finds run r12, while the error
                    // message shows the id as sent.
                    FSharpOption<Run> run = Service.runs.TryGet(id.Value.Trim()) ?? throw new ArgumentException($"Run '{id.Value}' not found.", "runId");
                    // The output offset goes to runResult as the start position; without it the
                    // output is reported from 0.
                    FSharpOption<int> from = Json.tryInt("stdoutOffset", a);
                    // Returns when the run completes or the wait elapses, whichever comes first.
                    await wait(run.Value, Json.tryInt("waitMs", a));
                    return runResult(req, FSharpList<string>.Empty, from == null ? 0L : from.Value, run.Value);
                }
                case "caddis_check":
                {
                    // A blank path counts as no path.
                    FSharpOption<string> path = HelperFunctions.NonBlankOption(Json.tryString("path", a));
                    Diagnostic[] shown = McpView.relevant(await Service.Check(Json.tryString("code", a), path));
                    // With a path given, diagnostic lines are written against its full path.
                    return toolResult(false, one(text(shown.Length == 0 ? "No errors or warnings."
                        : string.Join("\n", McpView.diagnosticLines(path == null ? null : Path.GetFullPath(path.Value), shown)))));
                }
                case "caddis_describe":
                    return toolResult(false, one(text(Service.Describe(Json.tryString("name", a), Json.tryString("search", a), Json.tryString("filter", a)))));
                case "caddis_status":
                    return toolResult(false, one(text(Json.toText(status()))));
                case "caddis_cancel":
                    return messageResult(Service.fsi.Cancel(HelperFunctions.NonBlankOption(Json.tryString("runId", a))));
                case "caddis_reset":
                    await Service.fsi.Reset();
                    return toolResult(false, one(text("A new F# Interactive session was started. The values, functions and types defined before are gone.")));
                case "caddis_set_mode":
                {
                    ThreadMode m = Args.mode(a);
                    await Service.SetMode(m);
                    return toolResult(false, one(text($"Code runs on the {(m.IsUiThread ? "UI" : "background")} thread now, in a new F# Interactive session.")));
                }
                case "caddis_undo":
                    return messageResult(await Service.Undo(HelperFunctions.NonBlankOption(Json.tryString("runId", a))));
                case "caddis_capture_viewport":
                    return await capture(req, a);
                case "caddis_export":
                {
                    FSharpOption<string> format = Json.tryString("format", a) ?? throw new ArgumentException("Provide 'format', a file extension like 'stl'.", "format");
                    ExportSelection selection = Args.exportSelection(info, a);
                    Run run = await startOnce(req, requestId, () => Task.FromResult(Service.StartExport(format.Value, Json.tryString("name", a), selection)));
                    return await finished(req, run, Json.tryInt("waitMs", a));
                }
                default:
                {
                    // Tool names that reach here have already passed Handle's tool check; a button
                    // argument presses that dialog button, otherwise the open dialogs are listed.
                    FSharpOption<string> button = Json.tryString("button", a);
                    if (button != null)
                        return messageResult(Service.PressDialogButton(Json.tryString("dialog", a), button.Value));
                    FSharpList<HostDialog> dialogs = Service.Dialogs();
                    return toolResult(false, one(text(dialogs.IsEmpty ? "No dialog is open." : string.Join("\n", dialogs.Select(HostDialogModule.describe)))));
                }
            }
        }
        catch (BusyException e)
        {
            // Caught before the general handler so the busy case names the run and the tools that
            // resolve it.
            return toolResult(true, one(text($"Run '{e.runId}' is in progress. Wait for it with caddis_get_run, or cancel it with caddis_cancel.")));
        }
        catch (Exception e)
        {
            return toolResult(true, one(text(e.Message)));
        }
    }

    // A call sent again (same session, request id and arguments) gets the run the first one started;
    // calls without a session (e.g. curl) are each a new call.
    internal async Task<Run> startOnce(Request req, JsonNode requestId, Func<Task<Run>> start)
    {
        // Without a session header every call starts its own run.
        if (string.IsNullOrEmpty(req.headerCollection["Mcp-Session-Id"]))
            return await start();
        // The body hash is part of the key, so the same request id sent again with different
        // arguments starts a new run.
        string key = requestKey(req, requestId) + " " + req.bodyText.GetHashCode();
        // A remembered id is reused only while Service.runs still knows that run; otherwise a new
        // run is started and recorded.
        if (runsByRequest.TryGetValue(key, out string known) && Service.runs.TryGet(known) is { } earlier)
            return earlier.Value;
        Run run = await start();
        runsByRequest[key] = run.id;
        return run;
    }

    /// <summary>
    /// Negative waits are clamped to 0, e.g. waitMs -5 returns at once with the run's current
    /// state; WhenAny does not rethrow when the run fails.
    /// </summary>
    internal static Task wait(Run run, FSharpOption<int> waitMs) =>
        Task.WhenAny(run.Completion, Task.Delay(waitMs == null ? defaultWaitMs : Math.Max(0, waitMs.Value)));

    /// <summary>
    /// Always reports output from offset 0, unlike caddis_get_run.
    /// </summary>
    internal async Task<JsonNode> finished(Request req, Run run, FSharpOption<int> waitMs)
    {
        await wait(run, waitMs);
        return runResult(req, FSharpList<string>.Empty, 0L, run);
    }

    /// <summary>
    /// Fails first if a run is busy, before any file or UI work.
    /// </summary>
    internal async Task<JsonNode> capture(Request req, JsonNode a)
    {
        Service.failIfBusy(true);
        FSharpOption<string> view = Json.tryString("view", a);
        FSharpOption<int> width = Json.tryInt("width", a);
        FSharpOption<int> height = Json.tryInt("height", a);
        FSharpOption<string> displayMode = Json.tryString("displayMode", a);
        // Captures are stored under the runs root, in a captures folder that is created if absent.
        string dir = Path.Combine(Service.runs.rootDir, "captures");
        Directory.CreateDirectory(dir);
        // Names carry local time down to milliseconds, so captures made in different milliseconds
        // get separate files.
        string path = Path.Combine(dir, $"view-{DateTime.Now:yyyyMMdd-HHmmss-fff}.png");
        // The host capture runs on the UI thread; missing width or height is passed as 0.
        await Service.host.InvokeOnUi(FSharpFunc<Unit, Unit>.FromConverter(_ =>
        {
            Service.host.CaptureView(view?.Value, width == null ? 0 : width.Value, height == null ? 0 : height.Value, displayMode?.Value, path);
            return null;
        }));
        FileItem f = FileItemModule.ofPath(dir, path);
        // The result holds a text part linking the file under the base address, then the image
        // itself.
        return toolResult(false, FSharpList<JsonNode>.Cons(text(McpView.files(req.baseAddress, "captures", "The captured view:", new[] { f })), one(McpView.image(f))));
    }

    /// <summary>
    /// Drops build metadata after '+', e.g. "1.2.3+abc" becomes "1.2.3"; a missing attribute gives
    /// "".
    /// </summary>
    static string versionOf(Type t) =>
        (t.Assembly.GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion ?? "").Split('+')[0];

    // The session, the current run, versions, the host and the server.
    internal JsonNode status()
    {
        FsiHost fsi = Service.fsi;
        FSharpOption<Run> current = fsi.Current;
        // currentRun is null when no run is active, and the server's own entries from serverInfo
        // are appended after the host entry.
        return Json.obj(ListModule.OfSeq(new[] {
            prop("state", Json.ofString(FsiStateModule.toString(fsi.State))),
            prop("mode", Json.ofString(ThreadModeModule.toString(fsi.Mode))),
            prop("currentRun", current == null ? null : Service.RunSummary(current.Value)),
            prop("versions", Json.obj(ListModule.OfArray(new[] {
                prop("caddis", Json.ofString(Service.version)),
                prop("fsharpCore", Json.ofString(versionOf(typeof(FSharpList<>)))),
                prop("fsharpCompilerService", Json.ofString(versionOf(typeof(FSharp.Compiler.Interactive.Shell)))),
                prop("dotnet", Json.ofString(RuntimeInformation.FrameworkDescription)) }))),
            prop("host", Json.obj(FSharpList<Tuple<string, JsonNode>>.Cons(prop("description", Json.ofString(Service.host.Description)), Service.host.Status())))
        }.Concat(serverInfo.Invoke(null))));
    }
}
