/*
 * Holds the shared server option; null means no server.
 */
using Microsoft.FSharp.Core;

namespace Caddis.Rhino;

internal static class ServerHolder
{
    internal static FSharpOption<CaddisServer> Server = null;
}
