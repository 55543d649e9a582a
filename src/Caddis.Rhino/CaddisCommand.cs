/*
 * A Rhino command named Caddis that passes the running server to `CommandActions.RunCaddis`. When
 * the plug-in has not set `App.server`, it prints a message and fails instead.
 */
using System;
using Rhino;
using Rhino.Commands;

namespace Caddis.Rhino
{
    [Serializable]
    public class CaddisCommand : global::Rhino.Commands.Command
    {
        public override string EnglishName => "Caddis";

        protected override global::Rhino.Commands.Result RunCommand(global::Rhino.RhinoDoc _doc, global::Rhino.Commands.RunMode _mode)
        {
            if (App.server is not { } server)
            {
                global::Rhino.RhinoApp.WriteLine("Caddis is not loaded.");
                return Result.Failure;
            }
            return CommandActions.RunCaddis(server, null);
        }
    }
}
