/*
 * Builds System.Text.Json nodes from F# lists, options and sequences, reads typed optional
 * properties out of JSON objects, and parses or prints JSON text. Every try reader goes through
 * tryProperty. A missing property and an explicit null both give None, while a present value of
 * the wrong kind throws an ArgumentException naming the property.
 */
using System;
using System.Collections.Generic;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;

namespace Caddis
{
  /// <summary>Small helpers over System.Text.Json.Nodes.</summary>
  [CompilationMapping(SourceConstructFlags.Module)]
  public static class Json
  {
    internal static readonly JsonSerializerOptions options =
      new JsonSerializerOptions { WriteIndented = true, Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

    /// <summary>An object of the given properties, in their order.</summary>
    public static JsonObject obj(FSharpList<Tuple<string, JsonNode>> props)
    {
      var o = new JsonObject();
      // Assigning through the indexer means a later duplicate name replaces the earlier value. A
      // node that already has a parent cannot be added to a second object, so callers must pass
      // fresh or cloned nodes.
      foreach (var p in props)
        o[p.Item1] = p.Item2;
      return o;
    }

    /// <summary>
    /// A null string becomes a JSON null, not an empty string.
    /// </summary>
    public static JsonNode ofString(string s) => s == null ? null : JsonValue.Create(s);

    public static JsonArray ofStrings(IEnumerable<string> xs) => arr(SeqModule.Map(FSharpFunc<string, JsonNode>.FromConverter(ofString), xs));

    public static JsonNode ofOption<T>(FSharpFunc<T, JsonNode> f, FSharpOption<T> x) => x == null ? null : f.Invoke(x.Value);

    public static JsonArray arr(IEnumerable<JsonNode> xs)
    {
      var a = new JsonArray();
      foreach (var x in xs)
        a.Add(x);
      return a;
    }

    /// <summary>The property <paramref name="name"/> of an object, if it is there and not null.</summary>
    public static FSharpOption<JsonNode> tryProperty(string name, JsonNode n) =>
      n is JsonObject o && o.TryGetPropertyValue(name, out var v) && v != null ? FSharpOption<JsonNode>.Some(v) : null;

    public static FSharpOption<string> tryString(string name, JsonNode n)
    {
      var v = tryProperty(name, n);
      if (v == null) return null;
      if (v.Value.GetValueKind() != JsonValueKind.String)
        throw new ArgumentException($"'{name}' must be a string.", name);
      return FSharpOption<string>.Some(v.Value.GetValue<string>());
    }

    public static FSharpOption<int> tryInt(string name, JsonNode n)
    {
      var v = tryProperty(name, n);
      if (v == null) return null;
      // An int is taken directly when it fits. Otherwise a whole-valued double within int range is
      // accepted: 3.0 gives 3, while 2.5 or 1e10 fall through to the exception.
      if (v.Value is JsonValue j && j.GetValueKind() == JsonValueKind.Number && j.TryGetValue(out int i))
        return FSharpOption<int>.Some(i);
      if (v.Value is JsonValue d && d.GetValueKind() == JsonValueKind.Number && d.TryGetValue(out double x) && x == Math.Floor(x) && Math.Abs(x) <= int.MaxValue)
        return FSharpOption<int>.Some((int)x);
      throw new ArgumentException($"'{name}' must be an integer.", name);
    }

    public static FSharpOption<bool> tryBool(string name, JsonNode n)
    {
      var v = tryProperty(name, n);
      if (v == null) return null;
      var kind = v.Value.GetValueKind();
      if (kind != JsonValueKind.True && kind != JsonValueKind.False)
        throw new ArgumentException($"'{name}' must be true or false.", name);
      return FSharpOption<bool>.Some(kind == JsonValueKind.True);
    }

    public static JsonNode parse(string text) => JsonNode.Parse(text);

    /// <summary>
    /// A null node prints as the literal null, matching the nulls that ofString and ofOption put
    /// into objects.
    /// </summary>
    public static string toText(JsonNode n) => n == null ? "null" : n.ToJsonString(options);
  }
}
