/*
 * Runs the HTTP side of Caddis: an HttpListener bound either to loopback or to all interfaces,
 * with requests checked against a bearer token from the settings store. tryListen picks the first
 * port that opens, url() and serverInfo() report the address, isAuthorized checks a request's
 * token, and writeDiscoveryFile publishes the address in a per-process JSON file. The listener,
 * port and LAN flag are the state these members share. The token is fetched through
 * store.ReadToken on every use, so NewToken affects the next check.
 */
using System;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using Caddis.Http;

namespace Caddis;

// The HTTP server and its lifecycle.

public partial class CaddisServer : IDisposable {

  // Injection:
  internal SettingsStore store;
  internal ICaddisHost host;
  internal CaddisService svc;
  internal McpEndpoint mcp;

  // State:
  internal object sync = new object();
  /// <summary>
  /// Null while stopped, because the F# None value is represented as null; IsRunning and the
  /// running flag in serverInfo test exactly that.
  /// </summary>
  internal FSharpOption<HttpListener> listener;
  internal int port;
  internal bool listenOnLan;
  internal long maxBodyBytes;

  // The response for an oversized body.
  internal Response tooLarge;

  public CaddisService Service => svc;
  public bool IsRunning => listener != null;
  public int Port => port;
  public string Url => url();
  public string McpUrl => url() + "/mcp";
  public string Token => store.ReadToken();
  public string TokenPath => store.tokenPath;

  /// <summary>
  /// Registers this server under the host's MCP server name with the current URL and the current
  /// token in an Authorization header, so a printed command goes stale after NewToken.
  /// </summary>
  public string ClaudeMcpCommand =>
    $"claude mcp add --transport http --scope user {host.Info.mcpServerNameValue} {url() + "/mcp"} --header \"Authorization: Bearer {store.ReadToken()}\"";

  // Replaces the token with a fresh one. Connected agents need the new token.
  public string NewToken() => store.writeToken(true);

  void IDisposable.Dispose() {
    Stop();
  }

  // One file per running server, named by the process id.
  internal string discoveryPath() =>
    Path.Combine(store.instancesFolder, $"{Environment.ProcessId}.json");

  internal string url() {
    if (listenOnLan) return $"http://{Dns.GetHostName()}:{port}";
    return $"http://127.0.0.1:{port}";
  }

  /// <summary>
  /// A single "server" entry whose value holds the running flag, both URLs, the LAN flag and the
  /// token file path, but not the token itself.
  /// </summary>
  internal FSharpList<Tuple<string, JsonNode>> serverInfo() =>
    ListModule.OfArray(new[] {
      new Tuple<string, JsonNode>("server", Json.obj(ListModule.OfArray(new[] {
        new Tuple<string, JsonNode>("running", JsonValue.Create(listener != null)),
        new Tuple<string, JsonNode>("url", Json.ofString(url())),
        new Tuple<string, JsonNode>("mcpUrl", Json.ofString(url() + "/mcp")),
        new Tuple<string, JsonNode>("listenOnLan", JsonValue.Create(listenOnLan)),
        new Tuple<string, JsonNode>("tokenFile", Json.ofString(store.tokenPath))
      })))
    });

  // Checks the bearer token of a request with a constant time compare.
  internal bool isAuthorized(HttpListenerRequest r) {
    string auth = r.Headers["Authorization"];
    // A missing header or any scheme other than Bearer, compared without case, is rejected before
    // the stored token is read.
    if (auth == null || !auth.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase)) return false;
    // Skips the seven characters of "Bearer " and trims, so "Bearer  abc " yields abc.
    byte[] given = Encoding.UTF8.GetBytes(auth.Substring(7).Trim());
    try {
      byte[] expected = Encoding.UTF8.GetBytes(store.ReadToken());
      return CryptographicOperations.FixedTimeEquals(new ReadOnlySpan<byte>(given), new ReadOnlySpan<byte>(expected));
    } catch (Exception) {
      // If reading the stored token throws, the request counts as unauthorized instead of failing.
      return false;
    }
  }

  // Writes the discovery file. One file per process, named by the process id;
  // files of processes that have exited are removed.
  internal void writeDiscoveryFile() {
    try {
      Directory.CreateDirectory(store.instancesFolder);
      // Removes stale files first, but only those whose name parses as an integer pid that is not
      // this process and for which Proc.isRunning is false; files with other names are kept.
      foreach (string file in Directory.GetFiles(store.instancesFolder, "*.json")) {
        if (int.TryParse(Path.GetFileNameWithoutExtension(file), out int pid)
            && pid != Environment.ProcessId && !Proc.isRunning(pid)) {
          File.Delete(file);
        }
      }
      JsonObject info = Json.obj(ListModule.OfArray(new[] {
        new Tuple<string, JsonNode>("pid", JsonValue.Create(Environment.ProcessId)),
        new Tuple<string, JsonNode>("port", JsonValue.Create(port)),
        new Tuple<string, JsonNode>("url", Json.ofString(url())),
        new Tuple<string, JsonNode>("mcpUrl", Json.ofString(url() + "/mcp")),
        new Tuple<string, JsonNode>("listenOnLan", JsonValue.Create(listenOnLan)),
        new Tuple<string, JsonNode>("app", Json.ofString(host.Info.appNameValue)),
        new Tuple<string, JsonNode>("mcpServerName", Json.ofString(host.Info.mcpServerNameValue)),
        new Tuple<string, JsonNode>("host", Json.ofString(host.Description)),
        new Tuple<string, JsonNode>("startedAt", Json.ofString(DateTime.UtcNow.ToString("o"))),
        new Tuple<string, JsonNode>("tokenFile", Json.ofString(store.tokenPath))
      }));
      File.WriteAllText(discoveryPath(), Json.toText(info));
    } catch (Exception ex) {
      // Errors are only logged, so this method does not throw on file system failures.
      host.Log("Caddis: writing the discovery file failed: " + ex.Message);
    }
  }

  // Tries to listen on port p; on failure it tries the next port while attempts are left.
  internal FSharpResult<Tuple<HttpListener, int>, string> tryListen(bool lan, int firstPort, int p, int attemptsLeft) {
    var l = new HttpListener();
    if (lan) {
      l.Prefixes.Add($"http://+:{p}/");
    } else {
      l.Prefixes.Add($"http://127.0.0.1:{p}/");
      l.Prefixes.Add($"http://localhost:{p}/");
    }
    try {
      l.Start();
      return FSharpResult<Tuple<HttpListener, int>, string>.NewOk(new Tuple<HttpListener, int>(l, p));
    } catch (HttpListenerException e) when (lan && e.ErrorCode == 5) {
      l.Close();
      return FSharpResult<Tuple<HttpListener, int>, string>.NewError(string.Join("\n", new[] {
        "Listening on the network needs a one-time permission from an administrator.",
        "Run this in a terminal as administrator, then start Caddis again:",
        $"netsh http add urlacl url=http://+:{p}/ user=\"{Environment.UserDomainName}\\{Environment.UserName}\""
      }));
    } catch (Exception ex) {
      l.Close();
      // Any other start failure closes this listener and recurses to the next port, e.g. firstPort
      // 8000 with 3 attempts tries 8000, 8001 and 8002, and if all fail the error says "from 8000
      // to 8002".
      if (attemptsLeft > 1) return tryListen(lan, firstPort, p + 1, attemptsLeft - 1);
      return FSharpResult<Tuple<HttpListener, int>, string>.NewError($"Could not listen on any port from {firstPort} to {p}: {ex.Message}");
    }
  }
}
