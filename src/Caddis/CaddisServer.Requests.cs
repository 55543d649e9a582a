/*
 * Puts an HTTP listener in front of the service and the MCP endpoint. The constructor loads the
 * settings once and builds the F# Interactive host, the service and the endpoint from them. Start
 * claims a port and starts a background thread that accepts connections, and Stop closes the
 * listener and deletes the discovery file; both guard the listener field with sync. Each accepted
 * context goes through handle, where respond checks the token, limits the body size and routes the
 * request to a Response value, and write then sends that value.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using Caddis.Http;

namespace Caddis;

// Start, stop and the requests of the HTTP server.

public partial class CaddisServer {

  public CaddisServer(ICaddisHost host, SettingsStore store) {
    this.host = host;
    this.store = store;
    CaddisSettings settings = store.Load();
    var runs = new RunRegistry();
    // The host gets a function object, not the loaded settings, so each call reads svc.Settings as
    // it is at that moment.
    var fsi = new FsiHost(host, runs, settings.threadMode, new SettingsOfService(this));
    // ToString(3) keeps three version components, e.g. "1.2.3".
    svc = new CaddisService(store, runs, host, settings, fsi, new ApiDocs(host), typeof(CaddisServer).Assembly.GetName().Version.ToString(3));
    mcp = new McpEndpoint(svc, new ServerInfoOfServer(this));
    port = settings.port;
    listenOnLan = settings.listenOnLan;
    // 16 × 1024 × 1024 = 16,777,216 bytes; the 413 response for larger bodies is built once and
    // returned for every such request.
    maxBodyBytes = 16L * 1024L * 1024L;
    tooLarge = Response.NewJsonResponse(413, error("The request body is larger than 16 MB."));
  }

  // Listens from settings.port on; returns the URL, or why the server could not listen.
  public FSharpResult<string, string> Start() {
    lock (sync) {
      // A second Start while listening changes nothing and returns the current URL.
      if (listener != null) return FSharpResult<string, string>.NewOk(url());
      CaddisSettings s = svc.Settings;
      FSharpResult<Tuple<HttpListener, int>, string> listening = tryListen(s.listenOnLan, s.port, s.port, 20);
      if (listening.IsError) return FSharpResult<string, string>.NewError(listening.ErrorValue);
      HttpListener l = listening.ResultValue.Item1;
      listener = FSharpOption<HttpListener>.Some(l);
      // The port that was actually bound is stored, so url() reports it rather than the configured
      // one.
      port = listening.ResultValue.Item2;
      listenOnLan = s.listenOnLan;
      store.ReadToken();
      writeDiscoveryFile();
      // The thread gets l rather than the field, so after Stop clears the field it still holds the
      // listener it serves; as a background thread it does not keep the process alive.
      new Thread(() => serve(l)) { IsBackground = true, Name = "Caddis HTTP" }.Start();
      return FSharpResult<string, string>.NewOk(url());
    }
  }

  public void Stop() {
    HttpListener l;
    // The listener is taken and cleared under the lock but closed outside it; from here on a Start
    // opens a new listener.
    lock (sync) {
      if (listener == null) return;
      l = listener.Value;
      listener = null;
    }
    // Close and Delete share one try, so an exception from Close also skips deleting the discovery
    // file.
    try {
      l.Close();
      File.Delete(discoveryPath());
    } catch (Exception) {
    }
  }

  /// <summary>
  /// Builds the body {"error": message} used by every error response.
  /// </summary>
  internal static JsonNode error(string message) =>
    Json.obj(ListModule.OfArray(new[] { new Tuple<string, JsonNode>("error", Json.ofString(message)) }));

  internal void serve(HttpListener l) {
    while (true) {
      HttpListenerContext ctx;
      try {
        // GetContext blocks until a request arrives; once Stop closes the listener it throws, and
        // the loop and its thread end.
        ctx = l.GetContext();
      } catch (Exception) {
        return;
      }
      // handle is not awaited, so the next request is accepted while this one is still being
      // answered.
      _ = handle(ctx);
    }
  }

  internal async Task handle(HttpListenerContext ctx) {
    Response response;
    try {
      response = await respond(ctx.Request);
    } catch (Exception e) {
      // Any exception from respond becomes a 500 whose JSON error is the exception's message.
      response = Response.NewJsonResponse(500, error(e.Message));
    }
    try {
      await write(ctx.Response, response);
    } catch (Exception) {
    } finally {
      // The response is closed whether or not writing it succeeded.
      try { ctx.Response.Close(); } catch (Exception) { }
    }
  }

  // Every request needs the token; POST /mcp is the MCP endpoint, GET /files/{runId}/{name} a file of a run.
  internal async Task<Response> respond(HttpListenerRequest r) {
    // The token is checked before any of the body is read.
    if (!isAuthorized(r))
      return Response.NewWithHeaders(Response.NewJsonResponse(401, error("Send the token of the token file as 'Authorization: Bearer <token>'.")),
        ListModule.OfArray(new[] { new Tuple<string, string>("WWW-Authenticate", "Bearer") }));
    // ContentLength64 is -1 when the client sends no length, so the bytes are also counted while
    // reading.
    if (r.ContentLength64 > maxBodyBytes) return tooLarge;
    string body = "";
    if (r.HasEntityBody) {
      var buffer = new MemoryStream();
      byte[] chunk = new byte[81920];
      int n;
      while ((n = await r.InputStream.ReadAsync(chunk, 0, chunk.Length)) > 0) {
        // With 16,777,000 bytes buffered, a further 81,920-byte chunk passes the limit and the
        // reading stops with a 413.
        if (buffer.Length + n > maxBodyBytes) return tooLarge;
        buffer.Write(chunk, 0, n);
      }
      // GetBuffer returns the backing array without copying, which can be longer than the data,
      // hence the explicit length.
      body = Encoding.UTF8.GetString(buffer.GetBuffer(), 0, (int)buffer.Length);
    }
    var req = new Request(r.HttpMethod, r.Url.AbsolutePath, r.QueryString, r.Headers, body, url());
    // Trailing slashes are dropped, so "/mcp/" is routed like "/mcp".
    string path = req.urlPath.TrimEnd('/');
    if (path == "/mcp")
      return req.httpMethod == "POST" ? await mcp.Handle(req) : Response.NewEmptyResponse(405);
    if (req.httpMethod == "GET" && path.StartsWith("/files/")) {
      // Splitting into at most two parts keeps slashes in the name: "/files/r3/out/plot.png" gives
      // "r3" and "out/plot.png".
      string[] parts = path.Substring("/files/".Length).Split('/', 2);
      FSharpOption<string> file = parts.Length == 2 ? svc.runs.TryGetFile(Uri.UnescapeDataString(parts[0]), Uri.UnescapeDataString(parts[1])) : null;
      if (file != null) return Response.NewFileResponse(file.Value, FileItemModule.mimeOf(file.Value));
    }
    // Anything not routed above gets a 404, including file requests for an unknown run or name.
    return Response.NewJsonResponse(404, error("Not found."));
  }

  internal static async Task write(HttpListenerResponse resp, Response r) {
    switch (r) {
      case Response.WithHeaders w:
        // Headers are added before the wrapped response is written, so nested wrappers all
        // contribute theirs.
        foreach (Tuple<string, string> h in w._headers) resp.AddHeader(h.Item1, h.Item2);
        await write(resp, w.item1);
        break;
      case Response.JsonResponse j:
        byte[] bytes = Encoding.UTF8.GetBytes(j._body.ToJsonString());
        resp.StatusCode = j._status;
        resp.ContentType = "application/json; charset=utf-8";
        // The length is that of the UTF-8 bytes, not of the JSON string's characters.
        resp.ContentLength64 = bytes.Length;
        await resp.OutputStream.WriteAsync(bytes, 0, bytes.Length);
        break;
      case Response.FileResponse f:
        using (FileStream stream = File.OpenRead(f._path)) {
          resp.StatusCode = 200;
          resp.ContentType = f._mime;
          resp.ContentLength64 = stream.Length;
          await stream.CopyToAsync(resp.OutputStream);
        }
        break;
      case Response.EmptyResponse e:
        // An empty response sets only the status and sends no body.
        resp.StatusCode = e._status;
        break;
    }
  }

  // The settings of the service, which the F# host reads during runs.
  [Serializable]
  internal sealed class SettingsOfService : FSharpFunc<Unit, CaddisSettings> {
    public CaddisServer server;

    internal SettingsOfService(CaddisServer server) {
      this.server = server;
    }

    /// <summary>
    /// Read on every call, so the F# host sees settings changed after construction.
    /// </summary>
    public override CaddisSettings Invoke(Unit unitVar0) => server.svc.Settings;
  }

  /// <summary>
  /// The function the MCP endpoint calls for the server's information; each call returns a fresh
  /// serverInfo() of this server.
  /// </summary>
  [Serializable]
  internal sealed class ServerInfoOfServer : FSharpFunc<Unit, FSharpList<Tuple<string, JsonNode>>> {
    public CaddisServer server;

    internal ServerInfoOfServer(CaddisServer server) {
      this.server = server;
    }

    public override FSharpList<Tuple<string, JsonNode>> Invoke(Unit unitVar0) => server.serverInfo();
  }
}
