/*
 * Reads a query parameter as an int, giving 0 when its text doesn't parse.
 */
namespace Caddis.Http
{
    public static class Rest
    {
        internal static int queryInt(Request req, string name)
        {
            if (int.TryParse(req.queryParameters[name], out var x))
            {
                return x;
            }
            return 0;
        }
    }
}
