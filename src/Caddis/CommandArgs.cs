using Microsoft.FSharp.Core;

namespace Caddis
{
    /// <summary>
    /// Arguments for running scripting commands: the commands to run, an optional
    /// output selection, an optional input timeout and an optional post-command wait.
    /// </summary>
    public sealed class CommandArgs
    {
        internal string[] commandLines;
        internal FSharpOption<string[]> selectList;
        internal FSharpOption<int> inputTimeoutOpt;
        internal FSharpOption<int> waitOpt;

        public CommandArgs(string[] commands, FSharpOption<string[]> select, FSharpOption<int> inputTimeoutMs, FSharpOption<int> waitMs)
        {
            commandLines = commands;
            selectList = select;
            inputTimeoutOpt = inputTimeoutMs;
            waitOpt = waitMs;
        }

        public string[] commands => commandLines;

        public FSharpOption<string[]> select => selectList;

        public FSharpOption<int> inputTimeoutMs => inputTimeoutOpt;

        public FSharpOption<int> waitMs => waitOpt;
    }
}
