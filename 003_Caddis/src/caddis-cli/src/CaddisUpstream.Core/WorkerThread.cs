using System;
using System.Collections.Concurrent;
using System.Threading;
using Microsoft.FSharp.Core;

namespace Caddis
{
    /// A single worker thread fed by a work queue.
    [Serializable]
    public class WorkerThread : IDisposable
    {
        internal string name;
        internal BlockingCollection<FSharpFunc<Unit, Unit>> queue;
        internal Thread thread;

        public bool IsCurrent
        {
            get { return Thread.CurrentThread.ManagedThreadId == thread.ManagedThreadId; }
        }

        public void Stop()
        {
            try
            {
                queue.CompleteAdding();
            }
            catch (Exception)
            {
            }
        }

        void IDisposable.Dispose()
        {
            try
            {
                queue.CompleteAdding();
            }
            catch (Exception)
            {
            }
        }
    }
}
