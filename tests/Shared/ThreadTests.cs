using System;
using System.Collections.Concurrent;
using System.Threading;
using CYBERO.Utils;
using Xunit;

namespace CYBERO.Tests
{
    /// <summary>
    /// Thread- und Job-Basisklassen von CYBERO.Utils (beide Ausprägungen)
    /// </summary>
    public class ThreadTests
    {
        private class CountingThread : BasisRunThread
        {
            public int Runs;

            protected override void Run()
            {
                Interlocked.Increment(ref Runs);
                Thread.Sleep(10);
            }
        }

        private class Job : BasisJob
        {
            public readonly ManualResetEvent Done = new ManualResetEvent(false);

            public override void Process()
            {
                Done.Set();
            }
        }

        [Fact]
        public void RunThread_RunsUntilAborted()
        {
            var thread = new CountingThread();

            thread.Start();
            for (int i = 0; i < 100 && thread.Runs < 3; i++) Thread.Sleep(20);
            thread.Abort(false);

            Assert.True(thread.Runs >= 3);
            Assert.False(thread.Running);
            Assert.False(thread.thread.IsAlive);
        }

        [Fact]
        public void WorkerThread_ProcessesTheJobsItGets()
        {
            var queue = new ConcurrentQueue<BasisJob>();
            var jobs = new[] { new Job(), new Job() };
            foreach (var j in jobs) queue.Enqueue(j);
            var worker = new WorkerThread();
            worker.OnGetJob = () => queue.TryDequeue(out BasisJob job) ? job : null;

            worker.Start();

            Assert.True(WaitHandle.WaitAll(new WaitHandle[] { jobs[0].Done, jobs[1].Done }, 5000));
        }
    }
}
