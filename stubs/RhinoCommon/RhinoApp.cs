// A stand-in for RhinoCommon's Rhino.RhinoApp, written for Caddis: not Rhino's code. Rhino is a CAD
// program that can't run here; this plain stand-in lets the Caddis plug-in's own code run. It has a
// UI thread (a queue of calls that RunUiThread works off, raising Idle when it is empty), a command
// line (the process's standard output, with capture) and scripts of the stand-in's commands.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Rhino.Commands;

namespace Rhino
{
    public static class RhinoApp
    {
        static readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
        static int uiThread = -1;
        static readonly TextWriter history = new StreamWriter(Console.OpenStandardOutput()) { AutoFlush = true };
        static readonly List<string> captured = new List<string>();
        static readonly Queue<string> typed = new Queue<string>();
        static readonly StringBuilder typing = new StringBuilder();
        // The words of the running script that its commands have not read yet.
        static Queue<string> words = new Queue<string>();
        static bool waiting;
        static volatile bool cancelPosted;

        public static Version Version => typeof(RhinoApp).Assembly.GetName().Version;

        public static bool InvokeRequired => Environment.CurrentManagedThreadId != uiThread;

        public static void InvokeOnUiThread(Delegate method, params object[] args) =>
            queue.Add(() => method.DynamicInvoke(args));

        public static event EventHandler Idle;

        public static event EventHandler Closing;

        /// Makes the calling thread Rhino's UI thread and runs it until the token is cancelled.
        public static void RunUiThread(CancellationToken token)
        {
            uiThread = Environment.CurrentManagedThreadId;
            while (!token.IsCancellationRequested)
                DoEvents();
            Closing?.Invoke(null, EventArgs.Empty);
        }

        static void DoEvents()
        {
            if (queue.TryTake(out Action call, 20))
            {
                try
                {
                    call();
                }
                catch (Exception e)
                {
                    WriteLine("Exception on the UI thread: " + (e.InnerException ?? e).Message);
                }
            }
            else
            {
                Idle?.Invoke(null, EventArgs.Empty);
            }
        }

        public static bool CommandWindowCaptureEnabled { get; set; }

        public static string CommandPrompt { get; private set; } = "";

        public static string[] CapturedCommandWindowStrings(bool clearBuffer)
        {
            lock (captured)
            {
                string[] all = captured.ToArray();
                if (clearBuffer)
                    captured.Clear();
                return all;
            }
        }

        public static void Write(string message)
        {
            lock (captured)
            {
                if (CommandWindowCaptureEnabled && !string.IsNullOrEmpty(message))
                    captured.Add(message);
                history.Write(message);
            }
        }

        public static void WriteLine(string message) => Write(message + Environment.NewLine);

        /// Types characters on the command line, as a person does: with Enter they end the input of
        /// a command that waits at a prompt, or else run as a script. Esc cancels a waiting command.
        public static void SendKeystrokes(string characters, bool appendReturn) =>
            InvokeOnUiThread(new Action(() =>
            {
                if (characters.Contains('\u001b'))
                {
                    typing.Clear();
                    cancelPosted = waiting;
                    return;
                }
                typing.Append(characters);
                if (!appendReturn)
                    return;
                string line = typing.ToString();
                typing.Clear();
                if (waiting)
                    typed.Enqueue(line);
                else
                    RunScript(line, true);
            }));

        /// Runs the commands a script names, each with the words after it as its input. False when
        /// a word names no command or a command did not succeed.
        public static bool RunScript(string script, bool echo)
        {
            if (InvokeRequired)
            {
                var done = new TaskCompletionSource<bool>();
                InvokeOnUiThread(new Action(() =>
                {
                    try { done.SetResult(RunScript(script, echo)); }
                    catch (Exception e) { done.SetException(e); }
                }));
                return done.Task.GetAwaiter().GetResult();
            }
            Queue<string> outer = words;
            words = new Queue<string>(Split(script));
            bool ok = true;
            try
            {
                while (words.Count > 0)
                {
                    string word = words.Dequeue();
                    if (word.Length == 0 || IsEnter(word))
                        continue;
                    Command command = Command.Find(word);
                    if (command == null)
                    {
                        WriteLine("Unknown command: " + word);
                        ok = false;
                        continue;
                    }
                    if (echo)
                        WriteLine("Command: " + word);
                    ok &= Command.Execute(command, word.StartsWith("-") ? RunMode.Scripted : RunMode.Interactive) == Result.Success;
                }
            }
            finally
            {
                words = outer;
            }
            return ok;
        }

        /// Cancels the command that waits for input, as Esc does.
        public static void PostCancelEvent(uint runtimeDocSerialNumber)
        {
            if (waiting)
                cancelPosted = true;
        }

        internal static bool IsEnter(string word) => string.Equals(word.TrimStart('_'), "Enter", StringComparison.OrdinalIgnoreCase);

        /// The next input word of the running command: from its script, else typed while it waits
        /// at the prompt; "" for Enter, null when it is cancelled.
        internal static string NextInput(string prompt)
        {
            if (words.Count > 0)
                return words.Dequeue();
            CommandPrompt = prompt;
            history.Write(prompt + ": ");
            waiting = true;
            cancelPosted = false;
            try
            {
                while (!cancelPosted && typed.Count == 0)
                    DoEvents();
            }
            finally
            {
                waiting = false;
                CommandPrompt = "";
            }
            if (cancelPosted)
            {
                cancelPosted = false;
                WriteLine("Command canceled");
                return null;
            }
            foreach (string w in Split(typed.Dequeue()))
                words.Enqueue(w);
            return words.Count > 0 ? words.Dequeue() : "";
        }

        /// The words of a script: separated by white space, "quoted" words may hold spaces.
        internal static List<string> Split(string script)
        {
            var result = new List<string>();
            var word = new StringBuilder();
            bool quoted = false;
            foreach (char c in script ?? "")
            {
                if (c == '"')
                    quoted = !quoted;
                else if (char.IsWhiteSpace(c) && !quoted)
                {
                    if (word.Length > 0)
                        result.Add(word.ToString());
                    word.Clear();
                }
                else
                    word.Append(c);
            }
            if (word.Length > 0)
                result.Add(word.ToString());
            return result;
        }
    }
}
