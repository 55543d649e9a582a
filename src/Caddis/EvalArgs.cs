using Microsoft.FSharp.Core;

namespace Caddis
{
    /// <summary>
    /// Arguments of caddis_eval: the code or the path of a script, an optional timeout,
    /// how long to wait for the result and whether to record an undo step.
    /// </summary>
    public sealed class EvalArgs
    {
        internal FSharpOption<string> codeValue;
        internal FSharpOption<string> pathValue;
        internal FSharpOption<int> timeoutMsValue;
        internal FSharpOption<int> waitMsValue;
        internal bool recordUndoValue;

        /// <summary>
        /// None means a value was not given. The constructor stores each argument as passed and
        /// does not check that code or path is set or that the times are positive.
        /// </summary>
        public EvalArgs(FSharpOption<string> code, FSharpOption<string> path, FSharpOption<int> timeoutMs, FSharpOption<int> waitMs, bool recordUndo)
        {
            codeValue = code;
            pathValue = path;
            timeoutMsValue = timeoutMs;
            waitMsValue = waitMs;
            recordUndoValue = recordUndo;
        }

        public FSharpOption<string> code => codeValue;

        public FSharpOption<string> path => pathValue;

        public FSharpOption<int> timeoutMs => timeoutMsValue;

        public FSharpOption<int> waitMs => waitMsValue;

        public bool recordUndo => recordUndoValue;
    }
}
