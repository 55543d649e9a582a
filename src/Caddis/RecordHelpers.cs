/*
 * Hand-written comparison, hashing and equality for the McpTexts, Diagnostic, McpTool and Request
 * records, plus small FSharpFunc subclasses that let C# pass converters to F# collection
 * functions. Every hash here folds field hashes together with Mix. McpTexts and McpTool hash the
 * same fields their equality checks, and Diagnostic hashes the same eight fields its comparison
 * orders by, so values that match also hash alike. McpTexts exposes its sixteen strings through
 * TextsOf, whose order sets both comparison priority and the hash. Classes with a static Instance
 * hold no state and share it, while FileJsonMapper and DialogPromptFormatter carry fields set by
 * their constructors.
 */
using System;
using System.Collections;
using System.Text.Json.Nodes;
using Caddis;
using Caddis.Http;
using Microsoft.FSharp.Core;

namespace Caddis
{
    // Structural comparison, hashing and JSON of the record types.
    internal static class RecordHelpers
    {
        /// <summary>
        /// Folds value into hash: the hash shifted left 6, plus the hash shifted right 2, plus
        /// value, plus a fixed constant. For example, Mix(0, 5) is -1640531527 + 5 = -1640531522.
        /// Because the earlier hash is shifted each time, the order of Mix calls changes the
        /// result.
        /// </summary>
        internal static int Mix(int hash, int value) => -1640531527 + (value + ((hash << 6) + (hash >> 2)));

        /// <summary>
        /// Sixteen texts in a fixed order. Comparison, hashing and equality all walk this array, so
        /// a text left out of it is ignored by all three.
        /// </summary>
        internal static string[] TextsOf(McpTexts t) =>
            new[] { t.instructionsText, t.evalText, t.recordUndoText, t.describeText, t.describeNameText, t.statusText, t.cancelText, t.setModeText,
                    t.undoText, t.captureText, t.captureViewText, t.captureDisplayModeText, t.exportText, t.exportFormatText, t.exportObjectsText, t.exportObjectIdsText };

        internal static int CompareMcpTexts(McpTexts x, McpTexts y, Unit unitVar) => CompareMcpTextsWith(LanguagePrimitives.GenericComparer, x, y, y, unitVar);

        internal static int CompareMcpTextsWith(IComparer comp, McpTexts x, object obj, McpTexts y, Unit unitVar)
        {
            // A null right side makes x compare greater. x itself must be non-null, since TextsOf
            // reads its fields.
            if (y is null)
                return 1;
            string[] a = TextsOf(x);
            string[] b = TextsOf(y);
            for (int i = 0; i < a.Length; i++)
            {
                // Compares each text ordinally in TextsOf order, and the first difference decides,
                // so an earlier text outranks every later one.
                int c = string.CompareOrdinal(a[i], b[i]);
                if (c != 0)
                    return c;
            }
            // Only when all sixteen texts are equal do commandTexts, and then dialogText, decide
            // through the supplied F# comparer.
            int n = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic(comp, x.commandTexts, y.commandTexts);
            return n != 0 ? n : LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic(comp, x.dialogText, y.dialogText);
        }

        internal static int HashMcpTexts(IEqualityComparer comp, McpTexts x, Unit unitVar)
        {
            // dialogText seeds the hash, then commandTexts and each text are mixed in turn, and a
            // null text adds 0.
            int hash = LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, x.dialogText);
            hash = Mix(hash, LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, x.commandTexts));
            foreach (string s in TextsOf(x))
                hash = Mix(hash, s?.GetHashCode() ?? 0);
            return hash;
        }

        /// <summary>
        /// Short-circuits: the plain text check runs first, and the comparer-based checks of
        /// commandTexts and dialogText run only when it holds.
        /// </summary>
        internal static bool McpTextsEqual(McpTexts x, McpTexts y, IEqualityComparer comp, Unit unitVar) =>
            McpTextsEqualNoComparer(x, y, unitVar)
            && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, x.commandTexts, y.commandTexts)
            && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, x.dialogText, y.dialogText);

        // The texts, without the options, are equal.
        internal static bool McpTextsEqualNoComparer(McpTexts x, McpTexts y, Unit unitVar) =>
            ((IStructuralEquatable)TextsOf(x)).Equals(TextsOf(y), StructuralComparisons.StructuralEqualityComparer)
            && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(x.dialogText, y.dialogText);

        internal static int CompareDiagnostics(Diagnostic x, Diagnostic y, Unit unitVar) => CompareDiagnosticObjects(x, y, y, unitVar);

        internal static int CompareDiagnosticObjects(Diagnostic x, object obj, Diagnostic y, Unit unitVar)
        {
            // Orders by severity, message, error code, file, then start and end positions. Texts
            // compare ordinally, so letter case matters.
            int c = string.CompareOrdinal(x.severityText, y.severityText);
            if (c == 0) c = string.CompareOrdinal(x.messageText, y.messageText);
            if (c == 0) c = x.errorCode.CompareTo(y.errorCode);
            if (c == 0) c = string.CompareOrdinal(x.fileName, y.fileName);
            if (c == 0) c = x.startLineNumber.CompareTo(y.startLineNumber);
            if (c == 0) c = x.startColumnNumber.CompareTo(y.startColumnNumber);
            if (c == 0) c = x.endLineNumber.CompareTo(y.endLineNumber);
            if (c == 0) c = x.endColumnNumber.CompareTo(y.endColumnNumber);
            return c;
        }

        internal static int HashDiagnostic(Diagnostic d, Unit unitVar)
        {
            // Mixes the same eight fields that CompareDiagnosticObjects orders by, in reverse,
            // starting from the end column, and a null text adds 0.
            int hash = Mix(0, d.endColumnNumber);
            hash = Mix(hash, d.endLineNumber);
            hash = Mix(hash, d.startColumnNumber);
            hash = Mix(hash, d.startLineNumber);
            hash = Mix(hash, d.fileName?.GetHashCode() ?? 0);
            hash = Mix(hash, d.errorCode);
            hash = Mix(hash, d.messageText?.GetHashCode() ?? 0);
            return Mix(hash, d.severityText?.GetHashCode() ?? 0);
        }

        [Serializable]
        internal sealed class StringJsonConverter : FSharpFunc<string, JsonNode>
        {
            /// <summary>
            /// Holds no state, so the one Instance is shared. Run.ToJson uses it to map the message
            /// option and the notes.
            /// </summary>
            public override JsonNode Invoke(string s) => Json.ofString(s);

            internal static readonly StringJsonConverter Instance = new StringJsonConverter();
        }

        [Serializable]
        internal sealed class DiagnosticJsonConverter : FSharpFunc<Diagnostic, JsonNode>
        {
            public override JsonNode Invoke(Diagnostic d) => DiagnosticModule.toJson(d);

            internal static readonly DiagnosticJsonConverter Instance = new DiagnosticJsonConverter();
        }

        [Serializable]
        internal sealed class ExceptionInfoJsonConverter : FSharpFunc<ExceptionInfo, JsonNode>
        {
            public override JsonNode Invoke(ExceptionInfo x) => ExceptionInfoModule.toJson(x);

            internal static readonly ExceptionInfoJsonConverter Instance = new ExceptionInfoJsonConverter();
        }

        [Serializable]
        internal sealed class CommandReportJsonConverter : FSharpFunc<CommandReport, JsonNode>
        {
            public override JsonNode Invoke(CommandReport r) => CommandReportModule.toJson(r);

            internal static readonly CommandReportJsonConverter Instance = new CommandReportJsonConverter();
        }

        [Serializable]
        internal sealed class FileJsonMapper : FSharpFunc<FileItem, JsonNode>
        {
            /// <summary>
            /// Kept so each file's JSON can carry a URL built from the base URL and the run id.
            /// Run.ToJson makes a new mapper on each call.
            /// </summary>
            public string baseUrl;
            public string id;

            internal FileJsonMapper(string baseUrl, string id)
            {
                this.baseUrl = baseUrl;
                this.id = id;
            }

            public override JsonNode Invoke(FileItem f) => FileItemModule.toJson(baseUrl, id, f);
        }
    }

    internal static class McpHelpers
    {
        internal static int GetToolHashCode(IEqualityComparer comp, McpTool t, Unit unitVar)
        {
            // Mixes the three hint flags as 0 or 1, then required names, properties and the three
            // texts, the same fields ToolsEqual compares.
            int hash = RecordHelpers.Mix(0, t.IsIdempotentHint ? 1 : 0);
            hash = RecordHelpers.Mix(hash, t.IsDestructiveHint ? 1 : 0);
            hash = RecordHelpers.Mix(hash, t.IsReadOnlyHint ? 1 : 0);
            hash = RecordHelpers.Mix(hash, LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, t.RequiredNames));
            hash = RecordHelpers.Mix(hash, LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, t.PropertyPairs));
            hash = RecordHelpers.Mix(hash, t.HelpText?.GetHashCode() ?? 0);
            hash = RecordHelpers.Mix(hash, t.DisplayTitle?.GetHashCode() ?? 0);
            return RecordHelpers.Mix(hash, t.ToolName?.GetHashCode() ?? 0);
        }

        /// <summary>
        /// Names and texts compare ordinally with string.Equals, while property pairs and required
        /// names compare structurally through the supplied comparer.
        /// </summary>
        internal static bool ToolsEqual(McpTool x, McpTool y, IEqualityComparer comp, Unit unitVar) =>
            string.Equals(x.ToolName, y.ToolName) && string.Equals(x.DisplayTitle, y.DisplayTitle) && string.Equals(x.HelpText, y.HelpText)
            && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, x.PropertyPairs, y.PropertyPairs)
            && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, x.RequiredNames, y.RequiredNames)
            && x.IsReadOnlyHint == y.IsReadOnlyHint && x.IsDestructiveHint == y.IsDestructiveHint && x.IsIdempotentHint == y.IsIdempotentHint;

        // A copy of a schema property, since a JSON node has one parent only.
        [Serializable]
        internal sealed class ClonePropertyFunction : FSharpFunc<Tuple<string, JsonNode>, Tuple<string, JsonNode>>
        {
            /// <summary>
            /// The name is reused and the node deep-cloned, so the copy can be placed in a new
            /// schema object. A null node stays null.
            /// </summary>
            public override Tuple<string, JsonNode> Invoke(Tuple<string, JsonNode> p) => new Tuple<string, JsonNode>(p.Item1, p.Item2?.DeepClone());

            internal static readonly ClonePropertyFunction Instance = new ClonePropertyFunction();
        }

        [Serializable]
        internal sealed class DialogPromptFormatter : FSharpFunc<HostDialog, string>
        {
            public McpEndpoint endpoint;

            internal DialogPromptFormatter(McpEndpoint endpoint)
            {
                this.endpoint = endpoint;
            }

            /// <summary>
            /// Defers to the endpoint given at construction, turning each HostDialog into its
            /// prompt text.
            /// </summary>
            public override string Invoke(HostDialog d) => endpoint.dialogPrompt(d);
        }
    }

    internal static class RequestHashing
    {
        /// <summary>
        /// Mixes base address, body, headers, query parameters, path and method, and a null string
        /// adds 0.
        /// </summary>
        internal static int ComputeRequestHash(IEqualityComparer comp, Request r, Unit unitVar)
        {
            int hash = RecordHelpers.Mix(0, r.baseAddress?.GetHashCode() ?? 0);
            hash = RecordHelpers.Mix(hash, r.bodyText?.GetHashCode() ?? 0);
            hash = RecordHelpers.Mix(hash, LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, r.headerCollection));
            hash = RecordHelpers.Mix(hash, LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, r.queryParameters));
            hash = RecordHelpers.Mix(hash, r.urlPath?.GetHashCode() ?? 0);
            return RecordHelpers.Mix(hash, r.httpMethod?.GetHashCode() ?? 0);
        }
    }
}
