using System;
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using CYBERO.Utils;
using CYBERO.Utils.Networking;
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

        private class BlockingThread : BasisRunThread
        {
            public readonly ManualResetEvent Started = new ManualResetEvent(false);

            protected override void Run()
            {
                Started.Set();
                Thread.Sleep(60000);
            }
        }

        private class Verbindung : BaseConnection
        {
            public Verbindung() { }

            public Verbindung(TcpClient aClient) : base(aClient, 1) { }

            public override void Process() { }
#if NET
            public override Task ProcessAsync(CancellationToken ct = default) => Task.CompletedTask;
#endif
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

            // gleich nach dem Start beendet
            for (int i = 0; i < 100; i++)
            {
                var kurz = new CountingThread();
                kurz.Start();
                Assert.True(Task.Run(() => kurz.Abort(false)).Wait(5000), "Abort(false) direkt nach Start hängt");
            }

            // sofort beendet, während Run wartet
            var wartend = new BlockingThread();
            wartend.Start();
            Assert.True(wartend.Started.WaitOne(5000));
            Assert.True(Task.Run(() => wartend.Abort(true)).Wait(5000));
            Assert.False(wartend.thread.IsAlive);
        }

        [Fact]
        public void ConnectionPool_AbortConnections_ClosesTheConnectionsOfTheName()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            var pool = new ConnectionPool<Verbindung>("Test");
            var a = new Verbindung(new TcpClient("127.0.0.1", port)) { Name = "A" };
            Socket gegenstelle = listener.AcceptSocket();
            pool.AddConnection(a);

            pool.AbortConnections("A", null);

            Assert.Equal(0, pool.GetConnectionCount());
            Assert.True(gegenstelle.Poll(5000000, SelectMode.SelectRead));
            int gelesen;
            try { gelesen = gegenstelle.Receive(new byte[1]); } catch (SocketException) { gelesen = 0; }
            Assert.Equal(0, gelesen);
            listener.Stop();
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
