/*
 * Accepts TCP clients into a generic pool and drives their processing from worker threads.
 * ConnectionPool<T> runs a listener thread that wraps each accepted socket in a new T, configures
 * it and adds it to a list guarded by locking on the list itself. ConnectionThread<T> workers
 * repeatedly claim a free connection, call Process and hand it back. Each connection object
 * doubles as its own lock: getters that enter it require the same thread to call ReleaseConnection
 * afterwards. NetworkUtils holds static socket read and write helpers that log through a shared
 * OnLog callback.
 */
using System.Data;
using System.Net.Sockets;
using System.Text;
using CYBERO.Utils.Networking;

namespace CYBERO.Utils
{
    /// <summary>
    /// Called by the listener for each new connection after the pool's certificate and logging
    /// settings are copied onto it and before it is added to the pool.
    /// </summary>
    public delegate void InitConnectionDelegate(CYBERO.Utils.Networking.BaseConnection aConnection);
}

namespace CYBERO.Utils.Networking
{
    public static class ConnectionTypes
    {
        /// <summary>
        /// Takes its value from DbUtils.ctPostgres at compile time.
        /// </summary>
        public const int CONN_T_POSTGRES = DbUtils.ctPostgres;
    }

    /// <summary>
    /// T needs a public parameterless constructor because the listener creates each connection with
    /// new T().
    /// </summary>
    public class ConnectionPool<T> : BaseObject where T : BaseConnection, new()
    {
        // ========================================================================================
        public int Port { get; set; }
        /// <summary>
        /// Null or empty makes the listener bind to every local interface; otherwise the value is
        /// parsed with IPAddress.Parse and must be an IP address literal.
        /// </summary>
        public string? Address { get; set; } = "";
        public string? SslCertificate { get; set; } = "";
        public string? SslCertificatePwd { get; set; } = "<certificate-password>";
        public InitConnectionDelegate? OnInitConnection { get; set; }
        // ========================================================================================

        protected List<T> pool;
        /// <summary>
        /// Index where the next GetNextConnection scan begins, so claims rotate through the pool
        /// instead of always favouring the first entries.
        /// </summary>
        private int next_con;
        /// <summary>
        /// Counts every connection ever added and is never decremented on removal; it also supplies
        /// IDs, so the first added connection without an ID gets 0, the next 1.
        /// </summary>
        public long count_total;
        string name = "";

        /// <summary>
        /// 100 is only the list's initial capacity, not a limit; the list grows beyond it.
        /// </summary>
        public ConnectionPool() : this(100) { }

        public ConnectionPool(string aName) : this(100, aName) { }

        public ConnectionPool(int aSize)
        {
            SslCertificate = "";
            pool = new List<T>(aSize);
        }

        public ConnectionPool(int aSize, string aName) : this(aSize)
        {
            name = aName;
        }
        // ====================================================================
        // pool actions

        public void AddConnection(T aConnection)
        {
            lock (pool)
            {
                pool.Add(aConnection);
                WriteLog("Info", "ConnectionPool.AddConnection", "Connections ->: " + pool.Count, LogLevels.StatusMsg2);

                // when connection ID is -1 -> not yet set
                if (aConnection.ConnectionID == -1)
                {
                    // IDs already set, meaning anything other than -1, are kept, yet count_total
                    // still advances, so it counts additions rather than tracking the highest ID.
                    aConnection.ConnectionID = count_total;
                }
                count_total++;
            }
        }

        public void RemoveConnection(T aConnection)
        {
            WriteLog("Info", "ConnectionPool.RemoveConnection", aConnection.Name, LogLevels.StatusMsg2);
            lock (pool)
            {
                // Removal does not enter the connection's monitor, so a worker may still be
                // processing a connection that has just left the pool.
                pool.Remove(aConnection);
                WriteLog("Info", "ConnectionPool.RemoveConnection", "Connections <-: " + pool.Count, LogLevels.StatusMsg2);
            }
        }

        /// <summary>
        /// Returns a connection whose monitor this thread has entered, or null if none could be
        /// entered; the caller must pass it to ReleaseConnection. The scan runs from next_con to
        /// the end, then wraps to the start. Example: four connections, next_con 2, entries 2 and 3
        /// busy: the first loop fails at 2 and 3, the second claims entry 0, and next_con becomes
        /// 1.
        /// </summary>
        public T? GetNextConnection()
        {
            T? res = null;
            lock (pool)
            {
                int i = 0;
                i = next_con;
                // search for connections with no lock
                for (; i < pool.Count; i++)
                {
                    // TryEnter returns at once instead of waiting; since monitors are reentrant, a
                    // thread that already holds a connection can claim it again.
                    if (Monitor.TryEnter(pool[i]))
                    {
                        res = pool[i];
                        break;
                    }
                }

                if (res == null)
                {
                    i = 0;
                    for (; i < next_con && i < pool.Count; i++)
                    {
                        if (Monitor.TryEnter(pool[i]))
                        {
                            res = pool[i];
                            break;
                        }
                    }
                }
                // When nothing was found, i stops at next_con or at the count, whichever is
                // smaller, so the next search still starts one position further on.
                next_con = i + 1;

            }
            return res;
        }
        /// <summary>
        /// Enters the connection's monitor after leaving the pool lock, so waiting on a busy
        /// connection does not stall other pool operations; the caller must release it afterwards.
        /// </summary>
        public T? GetConnection(long aConnectionID)
        {
            T? res = null;
            lock (pool)
            {
                foreach (T con in pool)
                {
                    if (con.ConnectionID == aConnectionID)
                    {
                        res = con;
                        break;
                    }
                }
            }
            if (res != null) Monitor.Enter((object)res);
            return res;
        }
        /// <summary>
        /// Returns the match without entering its monitor, so no ReleaseConnection is needed and
        /// the caller gets no exclusive access.
        /// </summary>
        public T? GetConnectionWithoutLock(long aConnectionID)
        {
            T? res = null;
            lock (pool)
            {
                foreach (T con in pool)
                {
                    if (con.ConnectionID == aConnectionID)
                    {
                        res = con;
                        break;
                    }
                }
            }
            return res;
        }

        /// <summary>
        /// Out-of-range indexes return null; a valid index blocks until the connection's monitor is
        /// free and must later be released.
        /// </summary>
        public T? GetConnectionByIndex(int aIdx)
        {
            T? res = null;

            lock (pool)
            {
                if (aIdx >= 0 && aIdx < pool.Count)
                {
                    res = pool[aIdx];
                }
            }
            if (res != null) Monitor.Enter((object)res);
            return res;
        }

        public T? GetConnectionByIndexWithoutLock(int aIdx)
        {
            T? res = null;
            try
            {
                // The upper bound admits aIdx equal to Count; that index makes the indexer throw
                // and the catch turns it into null. The pool lock is not taken here.
                if (aIdx >= 0 && aIdx <= pool.Count)
                {
                    res = pool[aIdx];
                }
            }
            catch (Exception)
            {
                res = null;
            }
            return res;
        }

        /// <summary>
        /// Despite its name, this enters the returned connection's monitor, so callers must pass it
        /// to ReleaseConnection, as Send does. Names compare with ==, and the first match wins.
        /// </summary>
        public T? GetConnectionByNameWithoutLock(string aName)
        {
            T? res = null;
            lock (pool)
            {
                res = pool.FirstOrDefault(x => x.Name == aName);
            }
            if (res != null) Monitor.Enter((object)res);
            return res;
        }

        public int GetConnectionCount()
        {
            // Read without the pool lock, so the value can already be stale when used.
            return pool.Count;
        }
        public bool ConnectionExists(int aConnectionID)
        {
            lock (pool)
            {
                foreach (T con in pool)
                {
                    if (con.ConnectionID == aConnectionID)
                    {
                        return true;
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// Must run on the thread that entered the monitor, once for each enter; otherwise
        /// Monitor.Exit throws SynchronizationLockException.
        /// </summary>
        public void ReleaseConnection(T aConnection)
        {
            Monitor.Exit(aConnection);
        }

        /// <summary>
        /// Removes every connection with the given name except aExcept, then aborts each one.
        /// Removal happens under the pool lock; the abort waits for each connection's own monitor,
        /// so a worker inside Process finishes first, and the pool stays usable meanwhile.
        /// </summary>
        public void AbortConnections(string aName, T aExcept)
        {
            List<T> remove_list = new(1);
            bool do_broad = false;

            WriteLog("Info", "ConnectionPool.AbortConnections", "Release connection (" + name + ") " + aName, LogLevels.StatusMsg1);
            lock (pool)
            {
                // Iterating backwards keeps the indexes still to be visited valid while entries
                // are removed.
                for (int i = pool.Count - 1; i >= 0; i--)
                {
                    T cur = pool[i];

                    if (cur.Name == aName && cur != aExcept)
                    {
                        pool.Remove(cur);
                        remove_list.Add(cur);
                        do_broad = true;
                    }
                }
            }

            foreach (T con in remove_list)
            {
                Monitor.Enter(con);
                try
                {
                    WriteLog("Info", "ConnectionPool.AbortConnections", "Abort connection (" + name + ") " + con.ConnectionID + " - " + con.Name, LogLevels.StatusMsg2);
                    // disconnect safely
                    con.AbortConnection();
                }
                finally
                {
                    Monitor.Exit(con);
                }
            }

            // do_broad records whether anything was removed and picks the log message.
            if (do_broad) WriteLog("Info", "ConnectionPool.AbortConnections", "Connections <- (" + name + "): " + pool.Count, LogLevels.StatusMsg2);
            else WriteLog("Debug", "ConnectionPool.AbortConnections", "Connection already released", LogLevels.DebugInfo3);
        }
        /// <summary>
        /// Empties the pool in one locked step, then closes each connection under its own monitor,
        /// waiting for any worker still processing it.
        /// </summary>
        public void CloseAllConnections()
        {
            List<T> remove_list = new(pool.Count);
            bool do_broad = false;
            lock (pool)
            {
                for (int i = pool.Count - 1; i >= 0; i--)
                {
                    T cur = pool[i];

                    remove_list.Add(cur);
                    pool.Remove(cur);
                    do_broad = true;
                }
            }

            foreach (T con in remove_list)
            {
                Monitor.Enter(con);
                try
                {
                    WriteLog("Info", "ConnectionPool.CloseAllConnections", "Release connection " + con.ConnectionID + " - " + con.Name, LogLevels.StatusMsg2);
                    con.CloseConnection();
                }
                finally
                {
                    Monitor.Exit(con);
                }
            }

            if (do_broad) WriteLog("Info", "ConnectionPool.CloseAllConnections", "Connections <-: " + pool.Count, LogLevels.StatusMsg2);
        }
        // ========================================================================================
        // Listener
        Thread? listenerThread;

        /// <summary>
        /// Each call creates and starts a new listener thread and overwrites listenerThread; as a
        /// background thread it does not keep the process alive.
        /// </summary>
        public Thread? StartListenerThread()
        {
            listenerThread = new Thread(ListenerThreadFu);
            listenerThread.IsBackground = true;
            listenerThread.Name = typeof(T).Name + "-Listener";
            listenerThread.Start();
            return listenerThread;
        }

        private void ListenerThreadFu()
        {
            try
            {
                // The outer loop rebuilds the listener whenever accepting fails: the error is
                // logged, the socket stopped, and a new bind is tried ten seconds later.
                while (true)
                {
                    TcpListener serverSocket = new TcpListener(string.IsNullOrEmpty(Address) ? System.Net.IPAddress.Any : System.Net.IPAddress.Parse(Address), Port);
                    try
                    {
                        serverSocket.Start();
                        WriteLog("Info", "ConnectionPool.ListenerThreadFu", "Listener started", LogLevels.StatusMsg1);

                        while (true)
                        {
                            // Blocks until a client connects.
                            TcpClient clientSocket = serverSocket.AcceptTcpClient();

                            var ipEndPoint = (System.Net.IPEndPoint)clientSocket.Client.RemoteEndPoint!;
                            WriteLog("Debug", "ConnectionPool.ListenerThreadFu", "New connection from " + ipEndPoint.Address.ToString(), LogLevels.StatusMsg1);

                            // Each accepted socket becomes a new T that takes the pool's
                            // certificate settings, logging delegate and StdLogId;
                            // OnInitConnection runs after these, before the connection becomes
                            // visible to workers.
                            T con = new();
                            con.Client = clientSocket;
                            con.SslCertificateFile = SslCertificate;
                            con.SslCertificatePwd = SslCertificatePwd;
                            con.OnLogExV2 = WriteLog;
                            con.StdLogId = StdLogId; // assign standard logid
                            if (OnInitConnection != null) OnInitConnection(con);
                            AddConnection(con);
                        }
                    }
                    catch (Exception ex)
                    {
                        WriteLog("Error", "ConnectionPool.ListenerThreadFu", ex.Message + Environment.NewLine + ex.StackTrace, LogLevels.ERROR);
                    }
                    finally
                    {
                        serverSocket.Stop();
                    }
                    Thread.Sleep(10000);
                }
            }
            catch (ThreadAbortException)
            {
                WriteLog("Info", "ConnectionPool.ListenerThreadFu", "Listener stopped", LogLevels.SystemMsg);
            }
        }

        // ========================================================================================
        // helper functions

        /// <summary>
        /// sends a packet to all connected sockets
        /// </summary>
        /// <param name="aPacket"></param>
        /// <returns>number of send packets</returns>
        public int Broadcast(BasePacket aPacket)
        {
            int res = 0;
            lock (pool)
            {
                // Packets are only queued on each connection, whose monitor is not entered, so the
                // result equals the pool size at that moment.
                pool.ForEach(x =>
                {
                    x.EnqueuePacket(aPacket);
                    res++;
                });
            }
            return res;
        }
        /// <summary>
        /// sends a packet to a specific socket
        /// </summary>
        /// <param name="aident">identifier of the connected client via its socet connection</param>
        /// <param name="aPacket"></param>
        public void Send(string aident, BasePacket aPacket)
        {
            // The pool lock is taken again inside GetConnectionByNameWithoutLock, which works
            // because monitors are reentrant. That call waits for the connection's monitor while
            // this outer pool lock is still held, so other pool operations block while a worker
            // processes that connection.
            lock (pool)
            {
                var client = GetConnectionByNameWithoutLock(aident);
                if (client != null)
                {
                    client.EnqueuePacket(aPacket);
                    ReleaseConnection(client);
                }
            }
        }

        public override string ToString()
        {
            StringBuilder res = new StringBuilder();
            res.AppendLine("Active connections:\t" + pool.Count);
            res.AppendLine("Total connections:\t" + count_total);
            return res.ToString();
        }

        public string ListConnections()
        {
            StringBuilder res = new StringBuilder();
            lock (pool)
            {
                for (int i = 0; i < pool.Count; i++)
                {
                    res.AppendLine("" + pool[i]);
                }
            }
            return res.ToString();
        }
    }

    /// <summary>
    /// Worker that repeatedly claims one pool connection, runs its Process and releases it, logging
    /// timing statistics once a minute. Several workers can share a pool because claiming uses
    /// TryEnter and skips busy connections.
    /// </summary>
    public class ConnectionThread<T> : BasisThread where T : BaseConnection, new()
    {
        public ConnectionThread(string aName, bool aBackground) : base(aName, aBackground) { }

        /// <summary>
        /// Must be set before the thread runs; while it is null no connection is ever found and
        /// each pass sleeps one second.
        /// </summary>
        public ConnectionPool<T>? connection_pool = null;

        public bool Verbose = false;

        #region telemtrie

        /// <summary>
        /// Counters for the current 60-second window, reset after each report; aquTime is time
        /// spent claiming connections, procTime time spent inside Process.
        /// </summary>
        long loops = 0;
        long loops_process = 0;
        DateTime statStart = DateTime.Now;
        TimeSpan procTime = TimeSpan.FromMilliseconds(0);
        TimeSpan maxProctime = TimeSpan.FromMilliseconds(0);
        TimeSpan aquTime = TimeSpan.FromMilliseconds(0);

        #endregion

        override protected void Run()
        {
            try
            {
                WriteLog("Info", "ConnectionThread.Run", "Thread started", LogLevels.StatusMsg1);
                statStart = DateTime.Now;
                while (true)
                {
                    try
                    {
                        if (statStart.AddSeconds(60) < DateTime.Now)
                        {
                            TimeSpan durtime = DateTime.Now - statStart;
                            StringBuilder sb = new StringBuilder();
                            sb.AppendLine("Worker telemetry data:");
                            sb.Append("STAT: dur: ").Append(durtime).Append(" loops: ").Append(loops).Append(" ploops: ").Append(loops_process).Append(" ptime: ")
                                    .Append(procTime).Append(" max ptime: ").Append(maxProctime);
                            if (loops_process > 0)
                                sb.Append(" avg ptime: ").Append(TimeSpan.FromMilliseconds(procTime.TotalMilliseconds / loops_process));
                            else
                                sb.Append(" avg ptime: ").Append(TimeSpan.FromMilliseconds(0));
                            // Idle time is what remains of the window after claiming and
                            // processing: a 60 s window with 12 s processing and 3 s claiming
                            // reports 45 s idle. The average divides procTime by processed loops,
                            // so 12000 ms over 600 loops gives 20 ms.
                            sb.Append(" aqu time: ").Append(aquTime).Append(" idle time: ").Append(durtime - procTime - aquTime);

                            WriteLog("Debug", "ConnectionThread.Run", sb.ToString(), LogLevels.DebugInfo1);

                            statStart = DateTime.Now;
                            loops = 0;
                            loops_process = 0;
                            procTime = TimeSpan.FromMilliseconds(0);
                            maxProctime = TimeSpan.FromMilliseconds(0);
                            aquTime = TimeSpan.FromMilliseconds(0);
                        }

                        loops++;
                        T? con;
                        DateTime start = DateTime.Now;

                        if (Verbose) WriteLog("Debug", "ConnectionThread.Run", "Get connection", LogLevels.DebugInfo3);
                        if (connection_pool != null) con = connection_pool.GetNextConnection();
                        else con = null;
                        // Claiming time includes the whole pool scan, even when no connection is
                        // returned.
                        aquTime = aquTime + (DateTime.Now - start);
                        if (con != null)
                        {
                            loops_process++;
                            DateTime start_proc = DateTime.Now;
                            if (Verbose) WriteLog("Debug", "ConnectionThread.Run", "Connection: " + con, LogLevels.DebugInfo3);
                            try
                            {
                                DateTime start_con = DateTime.Now;
                                con.Process();
                                TimeSpan conTime = DateTime.Now - start_con;
                                if (conTime > maxProctime) maxProctime = conTime;
                                procTime += conTime;
                            }
                            finally
                            {
                                if (Verbose) WriteLog("Debug", "ConnectionThread.Run", "Release Connection: " + con + " after: " + (DateTime.Now - start_proc), LogLevels.DebugInfo3);
                                if ((DateTime.Now - start_proc) > TimeSpan.FromMilliseconds(1000)) WriteLog("Debug", "ConnectionThread.Run", "Unexpected long processing time for connection: '" + con + "' delay: " + (DateTime.Now - start_proc), LogLevels.DebugInfo1);
                                // Runs even when Process throws, so the connection can be claimed
                                // again; con is non-null only when connection_pool was set.
                                connection_pool!.ReleaseConnection(con);
                            }
                            // A short pause after work and a one-second pause when nothing was
                            // free keep idle workers from spinning.
                            Thread.Sleep(2);
                        }
                        else
                        {
                            Thread.Sleep(1000);
                        }
                    }
                    catch (ThreadAbortException)
                    {
                        // do thread abort 
                    }
                    catch (Exception ex)
                    {
                        // Any other failure is logged and the loop carries on with the next pass.
                        WriteLog("Error", "ConnectionThread.Run", ex.Message + Environment.NewLine + ex.StackTrace, LogLevels.ERROR);
                    }
                }
            }
            catch (ThreadAbortException)
            {
                WriteLog("Info", "ConnectionThread.Run", "Thread aborted", LogLevels.StatusMsg1);
            }
        }
    }

    public class NetworkUtils
    {
        public static Delegates.LoggingDelegate? OnLog;

        /// <summary>
        /// Non-blocking: Poll with a zero timeout checks readability, then data is read in
        /// 1024-byte chunks while DataAvailable holds, each chunk decoded as UTF-8 and appended.
        /// Returns true if anything was read; a peer that closed makes Poll true but DataAvailable
        /// false, so the result is false.
        /// </summary>
        public static bool ReadInput(TcpClient aClient, StringBuilder aInput)
        {
            bool res = false;

            if (aClient.Client.Poll(0, SelectMode.SelectRead))
            {
                NetworkStream stream = aClient.GetStream();
                byte[] bytes = new byte[1024];
                int len = 0;

                if (stream.DataAvailable)
                {
                    while (stream.DataAvailable)
                    {
                        len = stream.Read(bytes, 0, bytes.Length);
                        aInput.Append(Encoding.UTF8.GetString(bytes, 0, len));
                        res = true;
                    }
                }
            }
            return res;
        }

        public static bool WriteOutput(TcpClient aClient, string aOutput)
        {
            // Encoded as ASCII, so characters outside that range are sent as '?'.
            byte[] bytes = System.Text.Encoding.ASCII.GetBytes(aOutput);

            return WriteOutput(aClient, bytes);
        }

        public static bool WriteOutput(TcpClient aClient, byte[] aOutput)
        {
            try
            {
                // The bytes are logged as hyphen-separated hex before writing.
                WriteLog("Output -> " + BitConverter.ToString(aOutput), LogLevels.DebugInfo3);
                aClient.GetStream().Write(aOutput, 0, aOutput.Length);
                return true;
            }
            catch (System.IO.IOException)
            {
                WriteLog("Connection to CompanyCardServer broken -> Close socket", LogLevels.DebugInfo1);
                // Linger enabled with a zero timeout makes Close reset the connection at once
                // instead of waiting on unsent data. Only IOException is caught; other exceptions
                // reach the caller.
                aClient.Client.LingerState = new LingerOption(true, 0);
                aClient.Close();
            }
            return false;
        }

        public static void WriteLog(string aMsg, int aLogLevel)
        {
            // Messages are dropped while OnLog is unset.
            if (OnLog != null) OnLog(aMsg, aLogLevel);
        }
    }
}
