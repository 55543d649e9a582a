/*
 * Runs an F# unit-to-value function and settles a TaskCompletionSource with its result or
 * exception, so callers can await it as a Task. CompletionAction holds a function and its
 * completion source and, when invoked, passes both to RunAndComplete. WorkerThreadRunner is a
 * separate closure that calls run on a captured WorkerThread.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Runtime;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Runtime.Loader;
using System.Runtime.Versioning;
using System.Security.Cryptography;
using System.Text.Encodings;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading.Tasks;
using Caddis;
using FSharp.Compiler.Interactive;
using FSharp.Compiler.Syntax;
using FSharp.Compiler.Text;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;

namespace Caddis {
	internal static class TaskBridge {
		internal static void RunAndComplete<T>(FSharpFunc<Unit, T> f, TaskCompletionSource<T> tcs, Unit unitVar0) {
			try {
				// F# represents unit as null, so passing null invokes f with its unit argument.
				tcs.SetResult(f.Invoke(null));
			}
			catch (Exception ex) {
				// A thrown non-Exception object arrives wrapped in RuntimeWrappedException; unwrap
				// it when the inner object is an Exception, otherwise keep the wrapper.
				Exception ex2 = ((ex is RuntimeWrappedException) ? ((RuntimeWrappedException)ex).WrappedException as Exception ?? ex : ex);
				tcs.SetException(ex2);
			}
		}

		[CompilationMapping(SourceConstructFlags.Closure)]
		[Serializable]
		[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
		[SpecialName]
		internal sealed class WorkerThreadRunner {
			[DebuggerBrowsable(DebuggerBrowsableState.Never)]
			public WorkerThread @this;

			internal void Invoke() {
				this.@this.run();
			}
		}
		[Serializable]
		internal sealed class CompletionAction<T> : FSharpFunc<Unit, Unit> {
			public FSharpFunc<Unit, T> Computation;

			public TaskCompletionSource<T> Completion;

			[DebuggerNonUserCode]
			internal CompletionAction(FSharpFunc<Unit, T> f, TaskCompletionSource<T> tcs) {
				this.Computation = f;
				this.Completion = tcs;
			}

			public override Unit Invoke(Unit unitVar0) {
				TaskBridge.RunAndComplete(Computation, Completion, unitVar0);
				// Null is the F# unit return value.
				return null;
			}
		}
	}
}
