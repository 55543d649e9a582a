using System;
using System.Runtime.InteropServices;
using System.Threading;
using Microsoft.FSharp.Core;

namespace Caddis.Headless;

// The headless Caddis server: the MCP server and its F# Interactive session without a host app.
public static class Program {
  public static int Main(string[] args) {
    var server = new CaddisServer(new HeadlessHost(), new SettingsStore());
    FSharpResult<string, string> started = server.Start();
    if (started.IsError) {
      Console.Error.WriteLine("Caddis could not start: " + started.ErrorValue);
      return 1;
    }
    Console.WriteLine("Caddis is listening on " + started.ResultValue);
    Console.WriteLine("MCP endpoint: " + server.McpUrl);
    Console.WriteLine("Token file: " + server.TokenPath);
    Console.WriteLine("Stop it with Ctrl+C.");
    var stopped = new ManualResetEventSlim();
    Console.CancelKeyPress += (sender, e) => {
      // Cancelling keeps the process alive after Ctrl+C, so Main goes on to stop the server and
      // return 0.
      e.Cancel = true;
      stopped.Set();
    };
    // A termination request stops the server as Ctrl+C does: the process exits once Main has stopped it.
    using var terminate = PosixSignalRegistration.Create(PosixSignal.SIGTERM, context => {
      context.Cancel = true;
      stopped.Set();
    });
    // Any other exit of the process also releases the wait.
    AppDomain.CurrentDomain.ProcessExit += (sender, e) => stopped.Set();
    stopped.Wait();
    server.Stop();
    return 0;
  }
}
