/*
 * Builds the MCP tool catalogue and the JSON-RPC replies that the endpoint sends. Small schema
 * helpers produce JSON Schema fragments, and toolsOf assembles them into McpTool descriptors.
 * toolJson renders one descriptor for a tools listing. The response and errorResponse helpers wrap
 * results in JSON-RPC 2.0 envelopes, and initialize negotiates the protocol version. toolResult,
 * runResult and messageResult turn service outcomes into MCP tool results. The instance members
 * share Service, info and runsByRequest, and requestKey builds the session-scoped key under which
 * handled calls are remembered.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes; // JsonArray, JsonNode, JsonObject, JsonValue
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Core.CompilerServices;

using Json = Caddis.Json;

namespace Caddis.Http
{
    // The MCP endpoint: the tools it publishes and the JSON-RPC messages it answers with.
    [Serializable]
    public partial class McpEndpoint
    {
        // ---- service.

        internal CaddisService Service;
        /// <summary>
        /// Host description read by initialize (server name, instructions text) and by runResult
        /// (application name passed to the run view).
        /// </summary>
        internal HostInfo info;
        /// <summary>
        /// Published tool descriptors of the shape toolsOf returns; toolJson renders one of them
        /// for a client.
        /// </summary>
        internal FSharpList<McpTool> tools;

        // ---- JSON helpers.

        internal static JsonNode strProp(string description) =>
            Json.obj(FSharpList<Tuple<string, JsonNode>>.Cons(
                new Tuple<string, JsonNode>("type", Json.ofString("string")),
                FSharpList<Tuple<string, JsonNode>>.Cons(
                    new Tuple<string, JsonNode>("description", Json.ofString(description)),
                    FSharpList<Tuple<string, JsonNode>>.Empty)));

        /// <summary>
        /// Same shape as strProp with schema type "integer", e.g.
        /// {"type":"integer","description":"..."}; the schema sets no minimum, so negative numbers
        /// are not rejected by it.
        /// </summary>
        internal static JsonNode intProp(string description) =>
            Json.obj(FSharpList<Tuple<string, JsonNode>>.Cons(
                new Tuple<string, JsonNode>("type", Json.ofString("integer")),
                FSharpList<Tuple<string, JsonNode>>.Cons(
                    new Tuple<string, JsonNode>("description", Json.ofString(description)),
                    FSharpList<Tuple<string, JsonNode>>.Empty)));

        /// <summary>
        /// Boolean counterpart of strProp, giving {"type":"boolean","description":"..."}.
        /// </summary>
        internal static JsonNode boolProp(string description) =>
            Json.obj(FSharpList<Tuple<string, JsonNode>>.Cons(
                new Tuple<string, JsonNode>("type", Json.ofString("boolean")),
                FSharpList<Tuple<string, JsonNode>>.Cons(
                    new Tuple<string, JsonNode>("description", Json.ofString(description)),
                    FSharpList<Tuple<string, JsonNode>>.Empty)));

        /// <summary>
        /// String schema limited to the given values, each turned into a JSON string node through
        /// StringJsonConverter; ["ui","background"] gives
        /// {"type":"string","enum":["ui","background"],"description":"..."}, with keys in that
        /// order.
        /// </summary>
        internal static JsonNode enumOf(FSharpList<string> values, string description) =>
            Json.obj(FSharpList<Tuple<string, JsonNode>>.Cons(
                new Tuple<string, JsonNode>("type", Json.ofString("string")),
                FSharpList<Tuple<string, JsonNode>>.Cons(
                    new Tuple<string, JsonNode>("enum", Json.arr(Microsoft.FSharp.Collections.SeqModule.Map<string, JsonNode>(
                        RecordHelpers.StringJsonConverter.Instance, values))),
                    FSharpList<Tuple<string, JsonNode>>.Cons(
                        new Tuple<string, JsonNode>("description", Json.ofString(description)),
                        FSharpList<Tuple<string, JsonNode>>.Empty))));

        /// <summary>
        /// Schema for an array of strings; the items schema carries only its type, and the
        /// description sits on the array itself.
        /// </summary>
        internal static JsonNode idArray(string description) =>
            Json.obj(FSharpList<Tuple<string, JsonNode>>.Cons(
                new Tuple<string, JsonNode>("type", Json.ofString("array")),
                FSharpList<Tuple<string, JsonNode>>.Cons(
                    new Tuple<string, JsonNode>("items", Json.obj(FSharpList<Tuple<string, JsonNode>>.Cons(
                        new Tuple<string, JsonNode>("type", Json.ofString("string")),
                        FSharpList<Tuple<string, JsonNode>>.Empty))),
                    FSharpList<Tuple<string, JsonNode>>.Cons(
                        new Tuple<string, JsonNode>("description", Json.ofString(description)),
                        FSharpList<Tuple<string, JsonNode>>.Empty))));

        // The tools. caddis_command and caddis_dialog only if the host has texts for them.
        internal static FSharpList<McpTool> toolsOf(McpTexts t)
        {
            // The collector keeps insertion order, so the order of the Add calls below is the
            // order in which the tools are listed; the optional tools take their fixed places when
            // present.
            var ts = new ListCollector<McpTool>();
            // Properties are codeAndPath followed by waitMs, timeoutMs and recordUndo, with Append
            // keeping codeAndPath first; nothing is required. The defaultWaitMs value is
            // interpolated into the text when toolsOf runs.
            ts.Add(new McpTool(
                "caddis_eval", "Evaluate F#", t.evalText,
                Microsoft.FSharp.Collections.ListModule.Append(codeAndPath,
                    FSharpList<Tuple<string, JsonNode>>.Cons(
                        new Tuple<string, JsonNode>("waitMs", intProp(
                            $"Return after this time with status 'running' if the run has not finished. It keeps running, get the result with caddis_get_run. 0 returns at once. Default: {defaultWaitMs}.")),
                        FSharpList<Tuple<string, JsonNode>>.Cons(
                            new Tuple<string, JsonNode>("timeoutMs", intProp(
                                "Background mode only: cancel the run after this time. Runs on the UI thread can't be cancelled.")),
                            FSharpList<Tuple<string, JsonNode>>.Cons(
                                new Tuple<string, JsonNode>("recordUndo", boolProp(t.recordUndoText)),
                                FSharpList<Tuple<string, JsonNode>>.Empty)))),
                FSharpList<string>.Empty, false, true, false));
            // commandTexts is an F# option, where null stands for None, so caddis_command is only
            // published when the host supplies its texts; .Value is read only after this test.
            if (t.commandTexts != null)
            {
                var c = t.commandTexts.Value;
                // The only required property is "commands"; the host texts describe commands,
                // select and inputTimeoutMs, while the waitMs text is fixed here.
                ts.Add(new McpTool(
                    "caddis_command", "Run commands", c.DescriptionValue,
                    FSharpList<Tuple<string, JsonNode>>.Cons(
                        new Tuple<string, JsonNode>("commands", idArray(c.CommandsValue)),
                        FSharpList<Tuple<string, JsonNode>>.Cons(
                            new Tuple<string, JsonNode>("select", idArray(c.SelectValue)),
                            FSharpList<Tuple<string, JsonNode>>.Cons(
                                new Tuple<string, JsonNode>("inputTimeoutMs", intProp(c.InputTimeoutValue)),
                                FSharpList<Tuple<string, JsonNode>>.Cons(
                                    new Tuple<string, JsonNode>("waitMs", intProp(
                                        $"Return after this time with status 'running' if the commands have not finished. They keep running, get the result with caddis_get_run. Default: {defaultWaitMs}.")),
                                    FSharpList<Tuple<string, JsonNode>>.Empty)))),
                    FSharpList<string>.Cons("commands", FSharpList<string>.Empty), false, true, false));
            }
            // runId is required. stdoutOffset lets a poller ask only for output past what it has
            // already seen: passing the previous stdoutLength of, say, 500 returns stdout from
            // character 500 on.
            ts.Add(new McpTool(
                "caddis_get_run", "Get a run",
                "Returns a run, waiting up to waitMs for it to finish. Use it for a run that was still running when caddis_eval or caddis_command returned.",
                FSharpList<Tuple<string, JsonNode>>.Cons(
                    new Tuple<string, JsonNode>("runId", strProp("The id of the run, e.g. 'r12'.")),
                    FSharpList<Tuple<string, JsonNode>>.Cons(
                        new Tuple<string, JsonNode>("waitMs", intProp(
                            $"Wait at most this long for the run to finish. 0 returns at once. Default: {defaultWaitMs}.")),
                        FSharpList<Tuple<string, JsonNode>>.Cons(
                            new Tuple<string, JsonNode>("stdoutOffset", intProp(
                                "Only return stdout from this character offset on, e.g. the stdoutLength of the previous call, to get only new output of a running run.")),
                            FSharpList<Tuple<string, JsonNode>>.Empty))),
                FSharpList<string>.Cons("runId", FSharpList<string>.Empty), true, false, true));
            // Reuses codeAndPath, so its input matches caddis_eval without the waiting, timeout
            // and undo options, and it has no required properties.
            ts.Add(new McpTool(
                "caddis_check", "Type-check F#",
                "Parses and type-checks F# code against the current session without running it, so definitions from earlier caddis_eval calls are known. Returns the compiler errors and warnings. Lines and columns are 1-based. Not possible while a run is in progress.",
                codeAndPath, FSharpList<string>.Empty, true, false, true));
            // name, filter and search are all optional, so a call with no arguments at all is
            // valid against this schema.
            ts.Add(new McpTool("caddis_describe", "Describe API", t.describeText,
                FSharpList<Tuple<string, JsonNode>>.Cons(
                    new Tuple<string, JsonNode>("name", strProp(t.describeNameText)),
                    FSharpList<Tuple<string, JsonNode>>.Cons(
                        new Tuple<string, JsonNode>("filter", strProp(
                            "For a type: only the members whose name contains this text, e.g. 'Offset'.")),
                        FSharpList<Tuple<string, JsonNode>>.Cons(
                            new Tuple<string, JsonNode>("search", strProp(
                                "If no name is given: find types and members whose name contains this text, e.g. 'fillet'.")),
                            FSharpList<Tuple<string, JsonNode>>.Empty))),
                FSharpList<string>.Empty, true, false, true));
            // No arguments: the rendered schema has an empty "properties" object and an empty
            // "required" array.
            ts.Add(new McpTool("caddis_status", "Status", t.statusText,
                FSharpList<Tuple<string, JsonNode>>.Empty, FSharpList<string>.Empty, true, false, true));
            // runId is optional here; when given, it limits the cancel to that run being the
            // current one.
            ts.Add(new McpTool("caddis_cancel", "Cancel run", t.cancelText,
                FSharpList<Tuple<string, JsonNode>>.Cons(
                    new Tuple<string, JsonNode>("runId", strProp("Only cancel if this run is the current one.")),
                    FSharpList<Tuple<string, JsonNode>>.Empty),
                FSharpList<string>.Empty, false, true, true));
            // Takes no arguments; its description tells clients that every definition in the
            // session is dropped.
            ts.Add(new McpTool(
                "caddis_reset", "Reset FSI session",
                "Starts a new F# Interactive session. All values, functions and types defined so far are lost. Use it if the session is in a bad state.",
                FSharpList<Tuple<string, JsonNode>>.Empty, FSharpList<string>.Empty, false, true, false));
            // mode is required and restricted by enumOf to exactly "ui" or "background".
            ts.Add(new McpTool("caddis_set_mode", "Set thread mode", t.setModeText,
                FSharpList<Tuple<string, JsonNode>>.Cons(
                    new Tuple<string, JsonNode>("mode",
                        enumOf(
                            FSharpList<string>.Cons("ui", FSharpList<string>.Cons("background", FSharpList<string>.Empty)),
                            "The thread mode.")),
                    FSharpList<Tuple<string, JsonNode>>.Empty),
                FSharpList<string>.Cons("mode", FSharpList<string>.Empty), false, true, true));
            // runId is optional; its description gives the latest run that made changes as the
            // default.
            ts.Add(new McpTool(
                "caddis_undo", "Undo run", t.undoText,
                FSharpList<Tuple<string, JsonNode>>.Cons(
                    new Tuple<string, JsonNode>("runId", strProp("The run to undo. Default: the latest run that made changes.")),
                    FSharpList<Tuple<string, JsonNode>>.Empty),
                FSharpList<string>.Empty, false, true, false));
            // All four properties are optional; the width and height texts describe the defaults,
            // but no sizing is done here.
            ts.Add(new McpTool("caddis_capture_viewport", "Capture viewport", t.captureText,
                FSharpList<Tuple<string, JsonNode>>.Cons(
                    new Tuple<string, JsonNode>("view", strProp(t.captureViewText)),
                    FSharpList<Tuple<string, JsonNode>>.Cons(
                        new Tuple<string, JsonNode>("width", intProp(
                            $"Width in pixels. Default: follows the aspect ratio of the view if 'height' is given, otherwise the size of the view, scaled down to at most 1280 pixels on the long edge.")),
                        FSharpList<Tuple<string, JsonNode>>.Cons(
                            new Tuple<string, JsonNode>("height", intProp(
                                "Height in pixels. Default: follows the aspect ratio of the view if 'width' is given, otherwise like 'width'.")),
                            FSharpList<Tuple<string, JsonNode>>.Cons(
                                new Tuple<string, JsonNode>("displayMode", strProp(t.captureDisplayModeText)),
                                FSharpList<Tuple<string, JsonNode>>.Empty)))),
                FSharpList<string>.Empty, true, false, true));
            // format is required; objects is limited to "all" or "selected", and objectIds takes a
            // list of string ids.
            ts.Add(new McpTool(
                "caddis_export", "Export", t.exportText,
                FSharpList<Tuple<string, JsonNode>>.Cons(
                    new Tuple<string, JsonNode>("format", strProp(t.exportFormatText)),
                    FSharpList<Tuple<string, JsonNode>>.Cons(
                        new Tuple<string, JsonNode>("name", strProp("File name without extension. Default: 'export'.")),
                        FSharpList<Tuple<string, JsonNode>>.Cons(
                            new Tuple<string, JsonNode>("objects", enumOf(
                                FSharpList<string>.Cons("all", FSharpList<string>.Cons("selected", FSharpList<string>.Empty)),
                                t.exportObjectsText)),
                            FSharpList<Tuple<string, JsonNode>>.Cons(
                                new Tuple<string, JsonNode>("objectIds", idArray(t.exportObjectIdsText)),
                                FSharpList<Tuple<string, JsonNode>>.Cons(
                                    new Tuple<string, JsonNode>("waitMs", intProp(
                                        $"Return after this time with status 'running' if the export has not finished. It keeps running, get the files with caddis_get_run. Default: {defaultWaitMs}.")),
                                    FSharpList<Tuple<string, JsonNode>>.Empty))))),
                FSharpList<string>.Cons("format", FSharpList<string>.Empty), false, false, true));
            // Also an F# option; when present, caddis_dialog is added last and so ends the list.
            // Neither of its properties is required.
            if (t.dialogText != null)
                ts.Add(new McpTool(
                    "caddis_dialog", "Dialogs", t.dialogText.Value,
                    FSharpList<Tuple<string, JsonNode>>.Cons(
                        new Tuple<string, JsonNode>("button", strProp(
                            "The name of the button to press, as listed. Without it the open dialogs are returned.")),
                        FSharpList<Tuple<string, JsonNode>>.Cons(
                            new Tuple<string, JsonNode>("dialog", strProp(
                                "The id of the dialog, as listed. Default: the only open dialog.")),
                            FSharpList<Tuple<string, JsonNode>>.Empty)),
                    FSharpList<string>.Empty, false, true, false));
            // Turns the collected items into the immutable F# list that the endpoint keeps.
            return ts.Close();
        }

        /// <summary>
        /// Renders one descriptor as a tools-list entry: name, title, description, an object
        /// inputSchema with properties and required, and annotations. The annotations repeat the
        /// title, carry the tool's three hint flags and always set openWorldHint to false.
        /// </summary>
        internal static JsonNode toolJson(McpTool t)
        {
            // A System.Text.Json node can have only one parent, and the descriptor's schema nodes
            // are kept across calls, so the pairs are mapped through ClonePropertyFunction rather
            // than attached directly. The required names are likewise turned into new string nodes
            // on each call.
            var props = Microsoft.FSharp.Collections.ListModule.Map<Tuple<string, JsonNode>, Tuple<string, JsonNode>>(
                McpHelpers.ClonePropertyFunction.Instance, t.PropertyPairs);
            // A short, human title next to the name.
            return Json.obj(FSharpList<Tuple<string, JsonNode>>.Cons(
                new Tuple<string, JsonNode>("name", Json.ofString(t.ToolName)),
                FSharpList<Tuple<string, JsonNode>>.Cons(
                    new Tuple<string, JsonNode>("title", Json.ofString(t.DisplayTitle)),
                    FSharpList<Tuple<string, JsonNode>>.Cons(
                        new Tuple<string, JsonNode>("description", Json.ofString(t.HelpText)),
                        FSharpList<Tuple<string, JsonNode>>.Cons(
                            new Tuple<string, JsonNode>("inputSchema", Json.obj(FSharpList<Tuple<string, JsonNode>>.Cons(
                                new Tuple<string, JsonNode>("type", Json.ofString("object")),
                                FSharpList<Tuple<string, JsonNode>>.Cons(
                                    new Tuple<string, JsonNode>("properties", Json.obj(props)),
                                    FSharpList<Tuple<string, JsonNode>>.Cons(
                                        new Tuple<string, JsonNode>("required", Json.arr(
                                            Microsoft.FSharp.Collections.SeqModule.Map<string, JsonNode>(
                                                RecordHelpers.StringJsonConverter.Instance, t.RequiredNames))),
                                        FSharpList<Tuple<string, JsonNode>>.Empty))))),
                            FSharpList<Tuple<string, JsonNode>>.Cons(
                                new Tuple<string, JsonNode>("annotations", Json.obj(FSharpList<Tuple<string, JsonNode>>.Cons(
                                    new Tuple<string, JsonNode>("title", Json.ofString(t.DisplayTitle)),
                                    FSharpList<Tuple<string, JsonNode>>.Cons(
                                        new Tuple<string, JsonNode>("readOnlyHint", JsonValue.Create(t.IsReadOnlyHint)),
                                        FSharpList<Tuple<string, JsonNode>>.Cons(
                                            new Tuple<string, JsonNode>("destructiveHint", JsonValue.Create(t.IsDestructiveHint)),
                                            FSharpList<Tuple<string, JsonNode>>.Cons(
                                                new Tuple<string, JsonNode>("idempotentHint", JsonValue.Create(t.IsIdempotentHint)),
                                                FSharpList<Tuple<string, JsonNode>>.Cons(
                                                    new Tuple<string, JsonNode>("openWorldHint", JsonValue.Create(false)),
                                                    FSharpList<Tuple<string, JsonNode>>.Empty))))))),
                                FSharpList<Tuple<string, JsonNode>>.Empty))))));
        }

        // ---- JSON-RPC.

        internal static JsonNode response(JsonNode id, JsonNode result) =>
            Json.obj(FSharpList<Tuple<string, JsonNode>>.Cons(
                new Tuple<string, JsonNode>("jsonrpc", Json.ofString("2.0")),
                FSharpList<Tuple<string, JsonNode>>.Cons(
                    id == null
                        ? new Tuple<string, JsonNode>("id", null)
                        : new Tuple<string, JsonNode>("id", id.DeepClone()),
                    FSharpList<Tuple<string, JsonNode>>.Cons(
                        new Tuple<string, JsonNode>("result", result),
                        FSharpList<Tuple<string, JsonNode>>.Empty))));

        /// <summary>
        /// Same envelope as response, but with an error object holding the numeric code and the
        /// message instead of a result. The id is deep-cloned because it still belongs to the
        /// request's tree; a null id is passed on as the id value.
        /// </summary>
        internal static JsonNode errorResponse(JsonNode id, int code, string message) =>
            Json.obj(FSharpList<Tuple<string, JsonNode>>.Cons(
                new Tuple<string, JsonNode>("jsonrpc", Json.ofString("2.0")),
                FSharpList<Tuple<string, JsonNode>>.Cons(
                    id == null
                        ? new Tuple<string, JsonNode>("id", null)
                        : new Tuple<string, JsonNode>("id", id.DeepClone()),
                    FSharpList<Tuple<string, JsonNode>>.Cons(
                        new Tuple<string, JsonNode>("error", Json.obj(FSharpList<Tuple<string, JsonNode>>.Cons(
                            new Tuple<string, JsonNode>("code", JsonValue.Create(code)),
                            FSharpList<Tuple<string, JsonNode>>.Cons(
                                new Tuple<string, JsonNode>("message", Json.ofString(message)),
                                FSharpList<Tuple<string, JsonNode>>.Empty)))),
                        FSharpList<Tuple<string, JsonNode>>.Empty))));

        /// <summary>
        /// One MCP text content item, {"type":"text","text":s}, used in the content arrays of tool
        /// results.
        /// </summary>
        internal static JsonNode text(string s) =>
            Json.obj(FSharpList<Tuple<string, JsonNode>>.Cons(
                new Tuple<string, JsonNode>("type", Json.ofString("text")),
                FSharpList<Tuple<string, JsonNode>>.Cons(
                    new Tuple<string, JsonNode>("text", Json.ofString(s)),
                    FSharpList<Tuple<string, JsonNode>>.Empty)));

        /// <summary>
        /// Takes 16 bytes from the cryptographic random generator and turns them into 32 lowercase
        /// hex characters.
        /// </summary>
        internal static string newSessionId() =>
            Convert.ToHexString(System.Security.Cryptography.RandomNumberGenerator.GetBytes(16))
                .ToLowerInvariant();

        // Requests with the same session id and request id are the same request.
        internal string requestKey(Request req, JsonNode requestId)
        {
            // A missing Mcp-Session-Id header counts as empty, so every request without a session
            // shares the same key prefix.
            var session = req.headerCollection["Mcp-Session-Id"] ?? "";
            // The id is written in its JSON form, so for session "ab12" a numeric id 7 gives "ab12
            // 7" while a string id "7" gives "ab12 \"7\"", and the two do not collide. With no id
            // the key is "ab12 " followed by nothing.
            return session + " " + (requestId == null ? "" : requestId.ToJsonString());
        }

        /// <summary>
        /// Builds the result of the initialize handshake from the client's params p.
        /// </summary>
        internal JsonNode initialize(JsonNode p)
        {
            // tryString yields an F# option, and null (None) is treated like a missing
            // protocolVersion.
            var requested = Json.tryString("protocolVersion", p);
            // Array.IndexOf compares strings exactly, so the client's version is echoed only when
            // it is listed in supportedVersions. Any other or missing version gets the first entry
            // of the array.
            string version = requested != null && Array.IndexOf(supportedVersions, requested.Value) >= 0
                ? requested.Value
                : supportedVersions[0];
            // Declares only the tools capability, with listChanged set to false, so clients are
            // told not to expect notifications about changes to the tool list. The server name and
            // instructions come from the host, the title is fixed and the version comes from the
            // service.
            return Json.obj(FSharpList<Tuple<string, JsonNode>>.Cons(
                new Tuple<string, JsonNode>("protocolVersion", Json.ofString(version)),
                FSharpList<Tuple<string, JsonNode>>.Cons(
                    new Tuple<string, JsonNode>("capabilities", Json.obj(FSharpList<Tuple<string, JsonNode>>.Cons(
                        new Tuple<string, JsonNode>("tools", Json.obj(FSharpList<Tuple<string, JsonNode>>.Cons(
                            new Tuple<string, JsonNode>("listChanged", JsonValue.Create(false)),
                            FSharpList<Tuple<string, JsonNode>>.Empty))),
                        FSharpList<Tuple<string, JsonNode>>.Empty))),
                    FSharpList<Tuple<string, JsonNode>>.Cons(
                        new Tuple<string, JsonNode>("serverInfo", Json.obj(FSharpList<Tuple<string, JsonNode>>.Cons(
                            new Tuple<string, JsonNode>("name", Json.ofString(info.mcpServerNameValue)),
                            FSharpList<Tuple<string, JsonNode>>.Cons(
                                new Tuple<string, JsonNode>("title", Json.ofString("Caddis")),
                                FSharpList<Tuple<string, JsonNode>>.Cons(
                                    new Tuple<string, JsonNode>("version", Json.ofString(Service.version)),
                                    FSharpList<Tuple<string, JsonNode>>.Empty))))),
                        FSharpList<Tuple<string, JsonNode>>.Cons(
                            new Tuple<string, JsonNode>("instructions", Json.ofString(info.mcpTexts.instructionsText)),
                            FSharpList<Tuple<string, JsonNode>>.Empty)))));
        }

        /// <summary>
        /// Tool outcomes are reported inside the result with an isError flag rather than as
        /// JSON-RPC errors; content is written as an array in the order given.
        /// </summary>
        internal static JsonNode toolResult(bool isError, FSharpList<JsonNode> content) =>
            Json.obj(FSharpList<Tuple<string, JsonNode>>.Cons(
                new Tuple<string, JsonNode>("content", Json.arr(content)),
                FSharpList<Tuple<string, JsonNode>>.Cons(
                    new Tuple<string, JsonNode>("isError", JsonValue.Create(isError)),
                    FSharpList<Tuple<string, JsonNode>>.Empty)));

        /// <summary>
        /// Formats a run as a tool result. notes come first, stdoutFrom is the character offset
        /// from which stdout is included, and the list of open dialogs is added while the run is
        /// unfinished.
        /// </summary>
        internal JsonNode runResult(Request req, FSharpList<string> notes, long stdoutFrom, Run run)
        {
            // A run that is still running is not an error, so a waitMs timeout returns a normal
            // result; any status other than Ok or Running sets isError.
            bool isError = !(run.outcome.StatusValue.IsOk || run.outcome.StatusValue.IsRunning);
            // A dialog is blocking whatever is running, so report the ones that are not
            // there because of this run only. One blocking a run that is already finished
            // is simply the application's dirty state, not something this run did.
            var dialogs = run.IsFinished
                ? FSharpList<string>.Empty
                : Microsoft.FSharp.Collections.ListModule.Map<HostDialog, string>(
                    new McpHelpers.DialogPromptFormatter(this), Service.Dialogs());
            // Notes are placed before the dialog prompts. McpView.run returns a pair: the text
            // summary and further content nodes, which this method forwards without looking at
            // them.
            var r = McpView.run(info.appNameValue, Service.runs, req.baseAddress,
                Microsoft.FSharp.Collections.ListModule.Append(notes, dialogs), stdoutFrom, run);
            // The summary text always comes first in the content array, followed by the view's
            // other items.
            return toolResult(isError, FSharpList<JsonNode>.Cons(text(r.Item1), r.Item2));
        }

        /// <summary>
        /// Wraps a plain success or failure message as a single text item; the only difference
        /// between the two cases is the isError flag.
        /// </summary>
        internal static JsonNode messageResult(FSharpResult<string, string> result) =>
            result.IsOk
                ? toolResult(false, FSharpList<JsonNode>.Cons(text(result.ResultValue), FSharpList<JsonNode>.Empty))
                : toolResult(true, FSharpList<JsonNode>.Cons(text(result.ErrorValue), FSharpList<JsonNode>.Empty));

        // A handled call is remembered by request key, so a re-sent call gets the run it
        // started instead of a second run of the same code.
        internal ConcurrentDictionary<string, string> runsByRequest;
    }
}
