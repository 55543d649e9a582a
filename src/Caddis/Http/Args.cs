/*
 * Turns JSON request bodies into the argument records that CaddisService consumes. Absent
 * properties become null options, so defaults are applied downstream, apart from recordUndo, which
 * defaults here. Present but wrongly typed values, and ids the host rejects, raise
 * ArgumentException naming the offending property. Object ids are checked with the host's own
 * predicate from HostInfo, and the export target is chosen from either explicit ids or an
 * 'objects' keyword.
 */
using System;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;
using Microsoft.FSharp.Core;

namespace Caddis.Http
{
    public static class Args
    {
        /// <summary>
        /// Returns null only when the node isn't an object or lacks the property. A JSON null or
        /// non-array value throws, and ToArray forces the per-entry string check so a bad entry
        /// throws here rather than later.
        /// </summary>
        internal static FSharpOption<string[]> stringArray(string name, JsonNode n)
        {
            if (n is JsonObject o && o.ContainsKey(name))
            {
                if (o[name] is JsonArray arr)
                {
                    return FSharpOption<string[]>.Some(arr.Select(v =>
                    {
                        if (v == null || v.GetValueKind() != JsonValueKind.String)
                        {
                            throw new ArgumentException($"Every entry in '{name}' must be a string.", name);
                        }
                        return v.GetValue<string>();
                    }).ToArray());
                }
                throw new ArgumentException($"'{name}' must be an array of strings.", name);
            }
            return null;
        }

        public static EvalArgs eval(JsonNode n)
        {
            var code = Json.tryString("code", n);
            var path = Json.tryString("path", n);
            var timeoutMs = Json.tryInt("timeoutMs", n);
            var waitMs = Json.tryInt("waitMs", n);
            var recordUndo = Json.tryBool("recordUndo", n);
            // recordUndo is true unless the body sets it; a missing or non-positive timeoutMs
            // later means no timeout in StartEval.
            return new EvalArgs(code, path, timeoutMs, waitMs, recordUndo == null ? true : recordUndo.Value);
        }

        public static ThreadMode mode(JsonNode n)
        {
            var text = Json.tryString("mode", n);
            if (text == null)
            {
                throw new ArgumentException("Provide 'mode': 'ui' or 'background'.", "mode");
            }
            var m = ThreadModeModule.tryParse(text.Value);
            if (m != null)
            {
                return m.Value;
            }
            throw new ArgumentException($"Unknown mode '{text.Value}', use 'ui' or 'background'.", "mode");
        }

        /// <summary>
        /// Each id is trimmed, and a null entry becomes "" before the host check. The error message
        /// quotes the untrimmed original.
        /// </summary>
        internal static string[] objectIds(HostInfo info, string name, string[] ids)
        {
            if (ids == null)
            {
                throw new ArgumentNullException("array");
            }
            var result = new string[ids.Length];
            for (int index = 0; index < result.Length; index++)
            {
                string i = ids[index];
                string id = i == null ? "" : i.Trim();
                if (!info.isObjectIdFunc.Invoke(id))
                {
                    throw new ArgumentException($"'{i}' in '{name}' is not {info.objectIdKindValue}.", name);
                }
                result[index] = id;
            }
            return result;
        }

        public static CommandArgs commands(HostInfo info, JsonNode n)
        {
            string[] commands;
            var v = Json.tryProperty("commands", n);
            // A single string is accepted as a one-command list. For example, "commands": "_Line"
            // gives ["_Line"].
            if (v != null && v.Value.GetValueKind() == JsonValueKind.String)
            {
                commands = new[] { v.Value.GetValue<string>() };
            }
            else
            {
                var list = stringArray("commands", n);
                // Missing commands give an empty array here; StartCommands then rejects it after
                // dropping blank entries.
                commands = list == null ? Array.Empty<string>() : list.Value;
            }
            var selectIds = stringArray("select", n);
            var select = selectIds == null ? null : FSharpOption<string[]>.Some(objectIds(info, "select", selectIds.Value));
            return new CommandArgs(commands, select, Json.tryInt("inputTimeoutMs", n), Json.tryInt("waitMs", n));
        }

        public static ExportSelection exportSelection(HostInfo info, JsonNode n)
        {
            // Explicit objectIds take precedence over 'objects', and an empty list is an error
            // rather than meaning all objects.
            var ids = stringArray("objectIds", n);
            if (ids != null)
            {
                if (ids.Value.Length == 0)
                {
                    throw new ArgumentException("'objectIds' must contain at least one object id.", "objectIds");
                }
                return ExportSelection.NewObjectIds(objectIds(info, "objectIds", ids.Value));
            }
            var objects = Json.tryString("objects", n);
            if (objects == null)
            {
                return ExportSelection.AllObjects;
            }
            // Trimming and lower-casing make " Selected " match "selected", and a blank value
            // falls to the "" case, meaning all objects.
            var other = objects.Value.Trim().ToLowerInvariant();
            switch (other)
            {
                case "":
                case "all":
                    return ExportSelection.AllObjects;
                case "selected":
                    return ExportSelection.SelectedObjects;
                default:
                    throw new ArgumentException($"Unknown value '{other}' for 'objects', use 'all' or 'selected', or give 'objectIds'.", "objects");
            }
        }
    }
}
