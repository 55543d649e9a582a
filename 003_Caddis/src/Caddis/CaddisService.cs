using Microsoft.FSharp.Core;

namespace ApiDocsHelpers
{
    internal static class HelperFunctions
    {
        internal static FSharpOption<string> NonBlankOption(FSharpOption<string> option)
        {
            if (option == null)
            {
                return null;
            }
            string value = option.Value;
            if (string.IsNullOrWhiteSpace(value))
            {
                return null;
            }
            return FSharpOption<string>.Some(value);
        }
    }
}
