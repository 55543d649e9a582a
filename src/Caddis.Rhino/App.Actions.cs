/*
 * Runs App's actions for Rhino's command line: withServer calls synchronously with the loaded
 * server, runAction reports when an asynchronous action ends, and both turn exceptions into one
 * line through errorText.
 */
using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Microsoft.FSharp.Core;

namespace Caddis.Rhino;

public static partial class App
{
    /// <summary>Calls f with the server; what fails is written to the command line.</summary>
    internal static void withServer(FSharpFunc<CaddisServer, Unit> f)
    {
        // Without a loaded server nothing is called, and the person sees a note instead of an
        // exception.
        if (server is null)
        {
            RhinoLog.writeLine("Caddis is not loaded.");
            return;
        }
        try
        {
            f.Invoke(server.Value);
        }
        catch (Exception e)
        {
            RhinoLog.writeLine("Caddis: " + errorText(e));
        }
    }

    internal static string errorText(Exception e)
    {
        // Unwraps a non-Exception throw, then descends nested AggregateExceptions:
        // AggregateException(AggregateException(BusyException)) yields the BusyException, reported
        // with its run id.
        Exception error = e is RuntimeWrappedException { WrappedException: Exception wrapped } ? wrapped : e;
        while (error is AggregateException { InnerException: not null } a)
            error = a.InnerException;
        return error is BusyException busy
            ? "run '" + busy.runId + "' is in progress, wait for it or cancel it first."
            : error.Message;
    }

    /// <summary>Starts an action that takes a while and writes when it is done, or why it failed.</summary>
    internal static void runAction(string doneMessage, FSharpFunc<Unit, Task> action)
    {
        Task task;
        try
        {
            // A synchronous throw becomes a faulted task, so it reaches the same report as a
            // failure that happens later.
            task = action.Invoke(null);
        }
        catch (Exception e)
        {
            task = Task.FromException(e);
        }
        task.ContinueWith(t => RhinoLog.writeLine("Caddis: " + (t.IsFaulted ? errorText(t.Exception) : doneMessage)));
    }

    internal static void copyToClipboard(string text) =>
        Eto.Forms.Clipboard.Instance.Text = text;
}
