/*
 * Small helpers for CaddisService: option cleanup and FSharpFunc subclasses that serve as
 * predicates for ArrayModule.Filter and TryFind. There is also a callback that CaddisService.Undo
 * hands to host.InvokeOnUi. Each predicate exposes one shared static Instance.
 */
using System;
using System.Threading.Tasks;
using Caddis;
using Microsoft.FSharp.Core;

namespace Caddis
{
    internal static class HelperFunctions
    {
        /// <summary>
        /// Treats a missing option and a whitespace-only value alike as no value. For example, Some
        /// "  " returns null. A non-blank value is rewrapped untrimmed.
        /// </summary>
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

        [Serializable]
        internal sealed class IsNonBlankFunc : FSharpFunc<string, bool>
        {
            public override bool Invoke(string s) => !string.IsNullOrWhiteSpace(s);

            internal static readonly IsNonBlankFunc Instance = new IsNonBlankFunc();
        }

        // A line of code that is not blank and not a comment.
        [Serializable]
        internal sealed class IsNonCommentLine : FSharpFunc<string, bool>
        {
            /// <summary>
            /// Expects lines that are already trimmed, as RunSummary does, so an indented "//"
            /// comment is still skipped.
            /// </summary>
            public override bool Invoke(string s) => s.Length > 0 && !s.StartsWith("//");

            internal static readonly IsNonCommentLine Instance = new IsNonCommentLine();
        }

        // A run that made changes that can be undone.
        [Serializable]
        internal sealed class IsUndoableRun : FSharpFunc<Run, bool>
        {
            /// <summary>
            /// A null undoSerial means the run has no undo record. Undo searches the reversed run
            /// order with this, so it finds the latest match.
            /// </summary>
            public override bool Invoke(Run r) => r.IsFinished && r.undoSerial != null;

            internal static readonly IsUndoableRun Instance = new IsUndoableRun();
        }

        [Serializable]
        internal sealed class UndoRunFunc : FSharpFunc<Unit, FSharpResult<string, string>>
        {
            public CaddisService service;
            public Run run;

            internal UndoRunFunc(CaddisService service, Run run)
            {
                this.service = service;
                this.run = run;
            }

            /// <summary>
            /// Only forwards to the host's Undo; CaddisService.Undo checks beforehand that the run
            /// is finished.
            /// </summary>
            public override FSharpResult<string, string> Invoke(Unit unitVar0) => service.host.Undo(run);
        }
    }
}
