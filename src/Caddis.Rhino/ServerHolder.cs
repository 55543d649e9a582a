using Microsoft.FSharp.Core;

namespace Caddis.Events;

internal static class ServerHolder
{
    internal static FSharpOption<CaddisServer> Server = null;

    internal static int StateVersion;
}
