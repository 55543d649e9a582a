using System;
using Microsoft.FSharp.Core;

namespace Caddis.Rhino {
    internal static partial class RhinoDocHelpers
    {
        internal sealed partial class GuidTextConverter {
            public override string Invoke(global::System.Guid id) {
                return id.ToString();
            }
        }

        internal sealed partial class GuidLabelConverter {
            public override string Invoke(global::System.Guid id) {
                return id.ToString();
            }
        }

        internal sealed partial class ChangeFilter {
            internal ChangeFilter(global::Rhino.RhinoDoc doc, bool wasAdded, bool stillExists, global::Caddis.Rhino.RhinoHost @this) {
                this.doc = doc;
                this.wasAdded = wasAdded;
                this.stillExists = stillExists;
                this.@this = @this;
            }
        }

        /// Notes the name and result of each command that ends while commands of a run are running.
        [global::System.Serializable]
        internal sealed class EndedCommandRecorder : FSharpFunc<global::Rhino.Commands.CommandEventArgs, Unit> {
            public global::Caddis.Rhino.RhinoHost @this;
            public override Unit Invoke(global::Rhino.Commands.CommandEventArgs e) {
                if (this.@this.commandRunActive) {
                    this.@this.endedCommands.Add(new Tuple<string, string>(e.CommandEnglishName, e.CommandResult.ToString()));
                }
                return null;
            }
        }
    }
}
