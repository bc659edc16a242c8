/*
 * Keeps the list of live connections of type T and hands them to worker threads under
 * per-connection monitors. A background listener accepts TCP clients, gives each new T the pool's
 * certificate file and log callbacks, lets OnInitConnection adjust it, and adds it to the list.
 * Workers call GetNextConnection, which walks the list round-robin and returns a connection whose
 * monitor it has already entered; the caller must return it with ReleaseConnection. The pool lock
 * guards the list, and each connection's own monitor guards its processing. Abort methods take
 * connections out of the list before locking them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Net;
using System.Net.Sockets;

namespace CYBERO.Utils.Networking
{
    #region delegates

    /// <summary>
    /// Called by the listener for each accepted connection before it joins the pool.
    /// </summary>
    public delegate void InitConnectionDelegate(BaseConnection aConnection);

    #endregion


    public class ConnectionPool<T> : BaseObject where T : BaseConnection, new()
    {
        #region properties

        public int Port { get; set; }
        /// <summary>
        /// File name copied into every accepted connection. It is empty by default, so accepted
        /// connections use plain TCP.
        /// </summary>
        public string SslCertificate { get; set; }
        public InitConnectionDelegate OnInitConnection { get; set; }

        #endregion


        #region field


        private Thread listenerThread;
        protected List<T> pool = null;
        /// <summary>
        /// Index where the next GetNextConnection scan starts.
        /// </summary>
        private int next_con = 0;
        /// <summary>
        /// Number of connections ever added. It is also the source of default IDs, so connections
        /// without a preset ID get 0, 1, 2 and so on in the order they are added.
        /// </summary>
        public long count_total = 0;
        private string name = "";

        #endregion


        #region ctor

        /// <summary>
        /// 100 is only the list's initial capacity, not a limit on connections.
        /// </summary>
        public ConnectionPool(): this(100)
        { }

        public ConnectionPool(string aName): this(100, aName)
        {
        }

        public ConnectionPool(int aSize)
        {
            SslCertificate = "";
            pool = new List<T>(aSize);
        }

        public ConnectionPool(int aSize, string aName) : this(aSize)
        {
            name = aName;
        }

        #endregion



        #region methods

        public void AddConnection(T aConnection)
        {
            lock (pool)
            {
                pool.Add(aConnection);
                WriteLog("Info", "ConnectionPool.AddConnection", "Connections ->: " + pool.Count.ToString(), LogLevels.StatusMsg2);

                // Only the unassigned ID -1 is replaced. A preset ID is kept as it is, even if
                // another connection already uses it.
                if (aConnection.ConnectionID == -1)
                    aConnection.ConnectionID = count_total;

                count_total++;
            }
        }

        public void RemoveConnection(T aConnection)
        {
            WriteLog("Info", "ConnectionPool.RemoveConnection", aConnection.Name, LogLevels.StatusMsg2);

            lock (pool)
            {
                pool.Remove(aConnection);
                WriteLog("Info", "ConnectionPool.RemoveConnection", "Connections <-: " + pool.Count.ToString(), LogLevels.StatusMsg2);
            }
        }

        /// <summary>
        /// Scans from next_con to the end, then wraps around over 0 to next_con-1, and takes the
        /// first connection whose monitor it can enter without waiting. Connections busy on other
        /// threads are skipped. Returns null when all are busy or the pool is empty. Example: with
        /// 4 connections, next_con 2, entry 2 busy and entry 3 free, it returns entry 3 and sets
        /// next_con to 4, so the next call's wrap-around scan starts at 0.
        /// </summary>
        public T GetNextConnection()
        {
            T NextCon;

            lock (pool)
            {
                NextCon = default(T);

                int i = 0;

                i = next_con;
                for (; i < pool.Count; i++)
                {
                    if (Monitor.TryEnter(pool[i]))
                    {
                        NextCon = pool[i];
                        break;
                    }
                }

                if (NextCon == null)
                {
                    i = 0;
                    for (; i < next_con && i < pool.Count; i++)
                    {
                        if (Monitor.TryEnter(pool[i]))
                        {
                            NextCon = pool[i];
                            break;
                        }
                    }
                }

                next_con = i + 1;
            }

            return NextCon;
        }

        /// <summary>
        /// Finds the connection under the pool lock but waits for its monitor only after releasing
        /// that lock, so waiting on a busy connection does not block the pool. The caller must pass
        /// a non-null result to ReleaseConnection.
        /// </summary>
        public T GetConnection(long aConnectionID)
        {
            T con = default(T);

            lock (pool)
            {
                foreach (T c in pool)
                {
                    if (c.ConnectionID == aConnectionID)
                    {
                        con = c;
                        break;
                    }
                }
            }

            if (con != null)
            {
                Monitor.Enter(con);
            }

            return con;
        }

        /// <summary>
        /// Does not enter the connection's monitor, so the result must not be passed to
        /// ReleaseConnection.
        /// </summary>
        public T GetConnectionWithoutLock(long aConnectionID)
        {
            T con = default(T);

            lock (pool)
            {
                foreach (T c in pool)
                {
                    if (c.ConnectionID == aConnectionID)
                    {
                        con = c;
                        break;
                    }
                }
            }

            return con;
        }

        /// <summary>
        /// Like GetConnection but by list position. An index out of range returns null, and a found
        /// connection comes back locked.
        /// </summary>
        public T GetConnectionByIndex(int aIdx)
        {
            T con = default(T);

            lock (pool)
            {
                if (aIdx >= 0 && aIdx < pool.Count)
                {
                    con = pool[aIdx];
                }
            }

            if (con != null) Monitor.Enter(con);
            return con;
        }

        /// <summary>
        /// Reads the list without the pool lock. An exception from a concurrent change is caught
        /// and yields null.
        /// </summary>
        public T GetConnectionByIndexWithoutLock(int aIdx)
        {
            T con = default(T);

            try
            {
                if (aIdx >= 0 && aIdx <= pool.Count)
                {
                    con = pool[aIdx];
                }
            }
            catch (Exception)
            {
                // index was changed while processing
                con = default(T);
            }

            return con;
        }

        public int GetConnectionCount()
        {
            return pool.Count;
        }

        public bool ConnectionExists(int aConnectionID)
        {
            lock (pool)
            {
                foreach (T c in pool)
                {
                    if (c.ConnectionID == aConnectionID)
                        return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Must run on the thread that entered the monitor. Otherwise Monitor.Exit throws
        /// SynchronizationLockException.
        /// </summary>
        public void ReleaseConnection(T aConnection)
        {
            Monitor.Exit(aConnection);
        }

        /// <summary>
        /// Under the pool lock, removes every connection with the given Name except aExcept. It
        /// then aborts each one outside the pool lock while holding that connection's monitor, so
        /// it waits until any worker processing it has released it. Walking the list backwards
        /// keeps the remaining indices valid while removing.
        /// </summary>
        public void AbortConnections(string aName, T aExcept)
        {
            List<T> abort_cons = new List<T>(1);

            bool b_conn_closed = false;
            WriteLog("Info", "ConnectionPool.AbortConnections", "Release connection (" + name + ") " + aName, LogLevels.StatusMsg1);
            lock (pool)
            {
                for (int i = pool.Count - 1; i >= 0; i--)
                {
                    T c = pool[i];
                    if (c.Name == aName && c != aExcept)
                    {
                        pool.Remove(c);
                        abort_cons.Add(c);
                        b_conn_closed = true;
                    }
                }
            }

            foreach (T c in abort_cons)
            {
                Monitor.Enter(c);
                try
                {
                    WriteLog("Info", "ConnectionPool.AbortConnections", "Abort connection (" + name + ") " + c.ConnectionID.ToString() + " - " + c.Name, LogLevels.StatusMsg2);
                    c.AbortConnection();
                }
                finally
                {
                    Monitor.Exit(c);
                }
            }

            if (b_conn_closed) 
                WriteLog("Info", "ConnectionPool.AbortConnections", "Connections <- (" + name + "): " + pool.Count.ToString(), LogLevels.StatusMsg2);
            else
                WriteLog("Debug", "ConnectionPool.AbortConnections", "Connection already released", LogLevels.DebugInfo3);
        }

        /// <summary>
        /// Same two-phase pattern as AbortConnections, but for every connection and through
        /// CloseConnection.
        /// </summary>
        public void CloseAllConnections()
        {
            List<T> abort_cons = new List<T>(pool.Count);

            bool b_conn_closed = false;

            lock (pool)
            {
                for (int i = pool.Count - 1; i >= 0; i--)
                {
                    T c = pool[i];
                    abort_cons.Add(c);
                    pool.Remove(c);

                    b_conn_closed = true;
                }
            }

            foreach (T c in abort_cons)
            {
                Monitor.Enter(c);
                try
                {
                    WriteLog("Info", "ConnectionPool.CloseAllConnections", "Release connection " + c.ConnectionID.ToString() + " - " + c.Name, LogLevels.StatusMsg2);
                    c.CloseConnection();
                }
                finally
                {
                    Monitor.Exit(c);
                }
            }

            if (b_conn_closed) WriteLog("Info", "ConnectionPool.CloseAllConnections", "Connections <-: " + pool.Count.ToString(), LogLevels.StatusMsg2);
        }


        #endregion


        #region Broadcast

        /// <summary>
        /// A background thread does not keep the process alive, and its name is taken from the
        /// connection type for logging.
        /// </summary>
        public Thread StartListenerThread()
        {
            this.listenerThread = new Thread(new ThreadStart(ListenerThreadFu));

            this.listenerThread.IsBackground = true;
            this.listenerThread.Name = typeof(T).Name + "-Listener";
            this.listenerThread.Start();

            return this.listenerThread;
        }

        /// <summary>
        /// The inner loop blocks in AcceptTcpClient and adds connections indefinitely. Any error
        /// stops the listener, and the outer loop recreates it after 10 s. On thread abort, the
        /// inner catch logs the ThreadAbortException, the runtime rethrows it at the end of that
        /// catch, and the outer handler ends the thread.
        /// </summary>
        private void ListenerThreadFu()
        {
            try
            {
                while (true)
                {
                    TcpListener tcpListener = new TcpListener(IPAddress.Any, Port);

                    try
                    {
                        tcpListener.Start();
                        
                        WriteLog("Info", "ConnectionPool.ListenerThreadFu", "Listener started", LogLevels.StatusMsg1);

                        while (true)
                        {
                            System.Net.Sockets.TcpClient client = tcpListener.AcceptTcpClient();
                            IPEndPoint remIpep = (IPEndPoint)client.Client.RemoteEndPoint;

                            WriteLog("Debug", "ConnectionPool.ListenerThreadFu", "New connection from " + remIpep.Address.ToString(), LogLevels.StatusMsg1);

                            // create new connection
                            T newCon = new T();
                            // ConnectionID stays -1 so that AddConnection assigns one, and
                            // IsServer keeps its default of true.
                            newCon.Client = client;
                            newCon.SslCertificateFile = SslCertificate;
                            newCon.OnLog = WriteLog;
                            newCon.OnLogEx = WriteLog;
                            newCon.OnLogV2 = WriteLog;
                            newCon.OnLogExV2 = WriteLog;
                            newCon.StdLogId = StdLogId;

                            // Runs before AddConnection, so workers cannot pick up the connection
                            // while it is being set up.
                            if (OnInitConnection != null) OnInitConnection(newCon);

                            AddConnection(newCon);
                        }
                    }
                    catch (Exception ex)
                    {
                        WriteLog("Error", "ConnectionPool.ListenerThreadFu", ex.Message + Environment.NewLine + ex.StackTrace, LogLevels.ERROR);
                    }
                    finally
                    {
                        tcpListener.Stop();
                    }

                    Thread.Sleep(10000);
                }
            }
            catch (ThreadAbortException)
            {
                WriteLog("Info", "ConnectionPool.ListenerThreadFu", "Listener stopped", LogLevels.SystemMsg);
            }
        }

        /// <summary>
        /// Queues the same packet instance on every connection under the pool lock and returns how
        /// many were queued. The actual sending happens later in each connection's Process. A T
        /// that keeps BaseConnection's EnqueuePacket throws on the first connection, and the
        /// exception leaves this method.
        /// </summary>
        public int Broadcast(BasePacket aPacket)
        {
            int res = 0;

            lock (pool)
            {
                pool.ForEach(delegate (T x)
                {
                    x.EnqueuePacket(aPacket);
                    res++;
                });         
            }

            return res;
        }

        #endregion

        #region override methods

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();

            sb.AppendLine("Active connections:\t" + pool.Count.ToString());
            sb.AppendLine("Total connections:\t" + count_total.ToString());

            return sb.ToString();
        }

        /// <summary>
        /// Each connection's ToString already ends with a newline, so AppendLine puts an empty line
        /// after every entry.
        /// </summary>
        public string ListConnections()
        {
            StringBuilder sb = new StringBuilder();

            lock (pool)
            {
                for (int i = 0; i < pool.Count; i++)
                    sb.AppendLine( pool[i].ToString());
            }

            return sb.ToString();
        }

        #endregion
    }
}
