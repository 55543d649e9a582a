using System;
using System.Collections.Concurrent;
using System.IO;
using Microsoft.FSharp.Core;

namespace Caddis;

// The registry of runs, so a finished run can be read back.
//
// Runs are kept up to maxKept; once there are more, the oldest are dropped first.
public class RunRegistry {
    internal string rootDir;

    // The runs of this process live under the temp folder's Caddis/{process id}.
    public RunRegistry() {
        // Stale folders are cleared before this process creates its own; the current process id is
        // skipped anyway.
        DeleteStaleFolders();
        rootDir = Path.Combine(Path.GetTempPath(), "Caddis", Environment.ProcessId.ToString());
        Directory.CreateDirectory(rootDir);
        runs = new ConcurrentDictionary<string, Run>();
        order = new ConcurrentQueue<Run>();
        maxKept = 100;
    }

    // Remove stale Caddis scratch directories.
    public static void DeleteStaleFolders() {
        string root = Path.Combine(Path.GetTempPath(), "Caddis");
        
        if (Directory.Exists(root)) {
            foreach (
                string dir in Directory.GetDirectories(root)) {
                    
                    int pid = 0;
                    // Only directories whose names parse as integers are considered; any other
                    // directory under the root is left alone.
                    if (Int32.TryParse(Path.GetFileName(dir), out pid)) {
                        
                        // A folder whose number matches any live process is kept, even if that
                        // process is not Caddis.
                        if (pid != Environment.ProcessId && !Proc.isRunning(pid)) {
                            // Delete failures, such as files still in use, are swallowed so
                            // cleanup never stops the registry from being built.
                            try { 
                                Directory.Delete(dir, true);                     
                            }
                            catch (Exception) { 
                            }
                        }
                    }
                }
        }
    }

    internal ConcurrentDictionary<string, Run> runs;
    internal ConcurrentQueue<Run> order;
    internal int maxKept;
    internal int counter;


    // Write captured console output to a file under the registry's log directory, and
    // describe it as a FileItem for the reply.
    public FileItem SaveLog(string runId, string stream, string text) {
        string dir = Path.Combine(rootDir, "logs");
        Directory.CreateDirectory(dir);
   
        // The name is "{runId}-{stream}.txt", for example "r1-stdout.txt"; saving the same run and
        // stream again overwrites it.
        string path = Path.Combine(dir, runId + "-" + stream + ".txt");
        File.WriteAllText(path, text);
        return FileItemModule.ofPath(dir,  path);
    }

    // Register a run, dropping the oldest runs while more than maxKept are held.
    public void Add(Run run) {
        runs[run.id] = run;
        order.Enqueue(run);
        // With maxKept at 100, the 101st Add dequeues the earliest run and removes it from the
        // dictionary.
        while (order.Count > maxKept) {
            Run dropped = null;
            if (order.TryDequeue(out dropped)) {
                runs.TryRemove(dropped.id, out _);
            }
        }
    }

    public FSharpOption<Run> TryGet(string id) {
        Run r;
        // An unknown id returns null, which F# reads as None.
        return runs.TryGetValue(id, out r)
            ? FSharpOption<Run>.Some(r)
            : null;
    }

    // Resolve a file under the registry's root directory for HTTP serving.  The id is a
    // plain path component - no separators, no "." - and the resolved file must lie inside
    // that run's directory, so this cannot be steered outside it.  Returns None if there
    // is no such file.
    public FSharpOption<string> TryGetFile(string id, string name) {
        // Rejecting '/', '\' and '.' in the id stops it from naming a parent or nested directory.
        if (String.IsNullOrWhiteSpace(id) || String.IsNullOrWhiteSpace(name) || id.IndexOfAny(new char[] { '/', '\\', '.' }) >= 0) {
            return null;
        }
        // The trailing separator stops run "ab" from matching a sibling directory such as "abc".
        string dir = Path.GetFullPath(Path.Combine(rootDir, id)) + Path.DirectorySeparatorChar;
        string candidate = Path.GetFullPath(Path.Combine(dir, name));
        // The prefix match ignores case, and the file must already exist.
        return candidate.StartsWith(dir, StringComparison.OrdinalIgnoreCase) && File.Exists(candidate)
            ? FSharpOption<string>.Some(candidate)
            : null;
    }
}
