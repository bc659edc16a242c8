/*
 * Worker loop that repeatedly takes one connection from a ConnectionPool, runs its Process step
 * while holding that connection's monitor, and gives it back. Several such threads can share one
 * pool, because GetNextConnection returns only connections no other thread holds. About once a
 * minute, the loop also logs timing figures: time spent acquiring, time inside Process with its
 * maximum and average, and the remaining idle time.
 */
using System;
using System.Linq;
using System.Text;
using System.Threading;

namespace CYBERO.Utils.Networking
{
    public class ConnectionThread<T> : BasisThread where T : BaseConnection, new()
    {
        #region fields

        /// <summary>
        /// While this is null, the loop finds no connection and only sleeps.
        /// </summary>
        public ConnectionPool<T> connection_pool;
        public bool Verbose = false;

        // statistics
        private long loops = 0;
        /// <summary>
        /// loops counts every iteration. loops_process counts only those that obtained a connection
        /// and is the divisor for the average processing time.
        /// </summary>
        private long loops_process = 0;

        private DateTime statStart = DateTime.Now;
        private TimeSpan procTime = TimeSpan.FromMilliseconds(0);
        private TimeSpan maxProctime = TimeSpan.FromMilliseconds(0);
        /// <summary>
        /// Total time spent inside GetNextConnection, including waiting for the pool lock.
        /// </summary>
        private TimeSpan aquTime = TimeSpan.FromMilliseconds(0);

        #endregion


        #region ctor

        public ConnectionThread(string aName, bool aBackground) : base(aName, aBackground)
        {
        }

        #endregion


        #region override methods

        protected override void Run()
        {
            T conn = default(T);

            WriteLog("Info", "ConnectionThread.Run", "Thread started", LogLevels.StatusMsg1);
            try
            {
                statStart = DateTime.Now;
                while (true)
                {
                    try
                    {
                        // Example: a 60 s window with 12 s in Process over 600 processed loops and
                        // 1 s acquiring logs an average of 20 ms and an idle time of 47 s. The
                        // average falls back to zero when nothing was processed.
                        if (statStart.AddSeconds(60) < DateTime.Now)
                        {
                            TimeSpan dur = DateTime.Now - statStart;
                            StringBuilder sb = new StringBuilder();

                            sb.AppendLine("Worker telemetry data:")
                                .Append("STAT: dur: ").Append(dur).Append(" loops: ").Append(loops).Append(" ploops: ").Append(loops_process).Append(" ptime: ").Append(procTime).Append(" max ptime: ").Append(maxProctime);

                            if (loops_process > 0)
                                sb.Append(" avg ptime: ").Append(TimeSpan.FromMilliseconds(procTime.TotalMilliseconds / loops_process));
                            else
                                sb.Append(" avg ptime: ").Append(TimeSpan.FromMilliseconds(0));

                            sb.Append(" aqu time: ").Append(aquTime).Append(" idle time: ").Append(dur - procTime - aquTime);

                            WriteLog("Debug", "ConnectionThread.Run", sb.ToString(), LogLevels.DebugInfo1);

                            // All counters restart together, so each log line covers one window
                            // only.
                            statStart = DateTime.Now;
                            loops = 0;
                            loops_process = 0;
                            procTime = TimeSpan.FromMilliseconds(0);
                            maxProctime = TimeSpan.FromMilliseconds(0);
                            aquTime = TimeSpan.FromMilliseconds(0);
                        }

                        loops++;
                        DateTime aquStart = DateTime.Now;
                        if (Verbose) WriteLog("Debug", "ConnectionThread.Run", "Get connection", LogLevels.DebugInfo3);
                        if (connection_pool != null)
                            conn = connection_pool.GetNextConnection();
                        else
                            conn = default(T);

                        aquTime += DateTime.Now - aquStart;

                        if (conn != null)
                        {
                            loops_process++;
                            DateTime accTime = DateTime.Now;
                            if (Verbose) WriteLog("Debug", "ConnectionThread.Run", "Connection: " + conn.ToString(), LogLevels.DebugInfo3);
                            try
                            {
                                DateTime pstart = DateTime.Now;
                                // An exception from Process runs the finally block first and then
                                // reaches the generic catch below, which logs it, and the loop
                                // continues.
                                conn.Process();
                                TimeSpan ptime = DateTime.Now - pstart;
                                if(ptime > maxProctime)
                                {
                                    maxProctime = ptime;
                                }
                                procTime += ptime;
                            }
                            finally
                            {
                                if (Verbose) WriteLog("Debug", "ConnectionThread.Run", "Release Connection: " + conn.ToString() + " after: " + (DateTime.Now - accTime).ToString(), LogLevels.DebugInfo3);
                                if (DateTime.Now - accTime > TimeSpan.FromMilliseconds(1000))
                                    WriteLog("Debug", "ConnectionThread.Run", "Unexpected long processing time for connection: '" + conn.ToString() + "' delay: " + (DateTime.Now - accTime).ToString(), LogLevels.DebugInfo1);

                                // Released in finally so that a failing Process does not leave the
                                // monitor held, which would hide this connection from every other
                                // worker.
                                connection_pool.ReleaseConnection(conn);
                            }

                            // A short pause after each processed connection and a one-second pause
                            // when none was free or the pool was empty.
                            Thread.Sleep(2);
                        }
                        else
                            Thread.Sleep(1000);
                    }
                    catch (ThreadAbortException)
                    {
                    }
                    catch (Exception ex)
                    {
                        WriteLog("Error", "ConnectionThread.Run", ex.Message + Environment.NewLine + ex.StackTrace, LogLevels.ERROR);
                    }

                }
            }
            catch (ThreadAbortException)
            {
                // Reached on thread abort. The inner ThreadAbortException handler cannot stop the
                // abort, because the runtime rethrows that exception at the end of every catch.
                WriteLog("Info", "ConnectionThread.Run", "Thread aborted", LogLevels.StatusMsg1);
            }
        }
        #endregion
    }
}
