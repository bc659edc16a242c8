/*
 * Keeps a growable set of database connections that threads borrow and return. Three parallel
 * lists hold the connection, its in-use flag and the time it was last handed out, and all three
 * are guarded by locking LockArray. A borrowing thread also holds the connection's Monitor, so the
 * reset pass can tell busy connections apart with Monitor.TryEnter. An optional background thread
 * reopens recently used connections and drops stale ones. DbPoolList caches one DbPool per
 * connection string and type and closes pools that have not been asked for within its timeout.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Text;
using System.Threading;

namespace CYBERO.Utils
{
    public class DbPool : BaseObject                    
    {
        /// <summary>
        /// First connection of the pool, also the prototype that every further connection is cloned
        /// from.
        /// </summary>
        private IDbConnection template = null;
        private String CnStr = "";
        /// <summary>
        /// Seconds between reset passes; zero or less starts no reset thread.
        /// </summary>
        private int ResetInterval = -1;
        /// <summary>
        /// Seconds after the last hand-out during which ResetDbPool reopens a connection instead of
        /// removing it; zero or less keeps every connection.
        /// </summary>
        public int CnTimeout = 600;
        /// <summary>
        /// Index i here matches LockArray[i] and tsArray[i], so all three lists must be added to or
        /// removed from together while LockArray is locked.
        /// </summary>
        private List<IDbConnection> pool = null;

        private List<bool> LockArray = null;
        // Zeitpunkt, seit wann die Connection auf locked ist
        private List<DateTime> tsArray = null;
        
        private Thread ResetThread = null;
        /// <summary>
        /// Erzeugt einen DbPool mit der PostgreSQL-Konfiguration aus appsettings
        /// </summary>
        /// <param name="Count">Anzahl Verbindungen im Pool</param>
        public DbPool(int Count)
            : base()
        {
            StdLogId = "DbPool";
            AllowDuplicatedLogs = false;
            // The connection string read back from the default connection is the one every clone
            // and reopen uses.
            template = DbUtils.GetDefaultDbConnection();
            CnStr = template.ConnectionString;
            ResetInterval = -1;

            InitPool(Count, template);
        }

        /// <summary>
        /// Erzeugt einen DbPool mit der PostgreSQL-Konfiguration aus appsettings
        /// </summary>
        /// <param name="Count">Anzahl Verbindungen im Pool</param>
        /// <param name="aResetInterval">Interval fuer die Ausfuehrung des Reset-Threads in s</param>
        public DbPool(int Count, int aResetInterval)
            : base()
        {
            StdLogId = "DbPool";
            AllowDuplicatedLogs = false;
            template = DbUtils.GetDefaultDbConnection();
            CnStr = template.ConnectionString;
            ResetInterval = aResetInterval;

            InitPool(Count, template);
        }

        /// <summary>
        /// Erzeugt einen DbPool mit der uebergebener Konfiguration
        /// </summary>
        /// <param name="Count">Anzahl Verbindungen im Pool</param>
        /// <param name="CnType">DbUtils.DB_POSTGRESQL (=0): PostgreSQL; DB_SQLITE(=1): SQLite; DB_FIREBIRD (=2): Firebird; DB_Npgsql (=3): Npgsql</param>
        /// <param name="CnStr">Connectionstring</param>        
        public DbPool(int Count, int CnType, string CnStr)
            : base()
        {
            StdLogId = "DbPool";
            AllowDuplicatedLogs = false;
            // This overload leaves ResetInterval at its initial -1, so no reset thread is started.
            template = DbUtils.GetDbConnection(CnType, CnStr);
            this.CnStr = CnStr;
            InitPool(Count, template);
        }

        /// <summary>
        /// Erzeugt einen DbPool mit der uebergebener Konfiguration
        /// </summary>
        /// <param name="Count">Anzahl Verbindungen im Pool</param>
        /// <param name="CnType">DbUtils.DB_POSTGRESQL (=0): PostgreSQL; DB_SQLITE(=1): SQLite; DB_FIREBIRD (=2): Firebird; DB_Npgsql (=3): Npgsql</param>
        /// <param name="CnStr">Connectionstring</param>        
        /// <param name="aResetInterval">Interval fuer die Ausfuehrung des Reset-Threads in s</param>        
        public DbPool(int Count, int CnType, string CnStr, int aResetInterval)
            : base()
        {
            StdLogId = "DbPool";
            AllowDuplicatedLogs = false;
            template = DbUtils.GetDbConnection(CnType, CnStr);
            // Unlike the three-argument overload, this one stores the string as the created
            // connection reports it.
            this.CnStr = template.ConnectionString;
            ResetInterval = aResetInterval;
            InitPool(Count, template);
        }

        /// <summary>
        /// Replaces password and pwd values with asterisks for logging; DbConnectionStringBuilder
        /// matches keys case-insensitively, so "Password=" is caught too. If the string cannot be
        /// parsed, an empty string is returned so the raw text is not echoed.
        /// </summary>
        internal static string MaskConnectionString(string aCnStr)
        {
            try
            {
                DbConnectionStringBuilder builder = new DbConnectionStringBuilder();
                builder.ConnectionString = aCnStr;
                foreach (string key in new string[] { "password", "pwd" })
                {
                    if (builder.ContainsKey(key))
                        builder[key] = "*****";
                }
                return builder.ConnectionString;
            }
            catch
            {
                return "";
            }
        }

        /// <summary>
        /// Opens each connection in index order, closing and reopening any that are already open.
        /// Processing stops at the first failure, leaving later connections untouched, and false is
        /// returned. No lock is taken here.
        /// </summary>
        public bool OpenConnections()
        {
            bool result = true;
            for (var i = 0; i < pool.Count; i++)
            {
                IDbConnection tmp = pool[i];
                try
                {
                    if (tmp.State == ConnectionState.Open)
                    {
                        tmp.Close();
                        WriteLog("Verbose", "DbPool.OpenConnections", "Re-open connection " + i.ToString(), LogLevels.Verbose1);
                    }
                    else
                        WriteLog("Verbose", "DbPool.OpenConnections", "Open connection " + i.ToString(), LogLevels.Verbose1);

                    tmp.ConnectionString = CnStr;
                    tmp.Open();
                }
                catch (Exception e)
                {
                    result = false;
                    WriteLog("Error", "DbPool.OpenConnections", e.Message + Environment.NewLine + e.StackTrace, LogLevels.ERROR);
                    break;
                }
            }

            return result;
        }

        /// <summary>
        /// Enters each connection's Monitor before closing, so this blocks until a borrower on
        /// another thread releases that connection.
        /// </summary>
        public void CloseConnections()
        {
            for (var i = 0; i < pool.Count; i++)
            {
                IDbConnection tmp = pool[i];
                Monitor.Enter(pool[i]);
                try
                {
                    tmp.Close();
                }
                finally
                {
                    Monitor.Exit(pool[i]);
                }
            }
        }
        /// <summary>
        /// A count of 0 becomes 1, while a negative count makes the List constructors throw. The
        /// passed connection becomes slot 0 and the others are clones; none are opened here, they
        /// are opened by OpenConnections or when first handed out.
        /// </summary>
        private void InitPool(int Count, IDbConnection Connection)
        {
            if (Count == 0)
                Count = 1;

            LockArray = new List<bool>(Count);
            pool = new List<IDbConnection>(Count);
            tsArray = new List<DateTime>(Count);
            pool.Add(Connection);
            LockArray.Add(false);
            tsArray.Add(DateTime.Now);

            for (int i = 0; i < Count - 1; i++)
            {
                IDbConnection tmp = DbUtils.CloneConnection(Connection);
                tmp.ConnectionString = CnStr;
                pool.Add(tmp);
                LockArray.Add(false);
                tsArray.Add(DateTime.Now);
            }

            if (ResetInterval > 0)
            {
                // The thread is a background thread, so it does not keep the process alive.
                ResetThread = new Thread(new ThreadStart(ResetThreadFu));
                ResetThread.Name = "DB Resetter";
                ResetThread.IsBackground = true;
                ResetThread.Start();
            }
        }
        /// <summary>
        /// Den Pool nach einer freien Verbindung durchsuchen
        /// </summary>
        /// <returns>Connection oder Null</returns>
        public IDbConnection GetDbConnection()
        {
            // Takes the first slot whose flag is free, marks it busy and stamps the time. If that
            // slot's Monitor cannot be taken, the slot is still marked busy, the scan stops, and a
            // new connection is created below instead. Example: with two slots both busy, a third
            // connection is cloned, opened and appended at index 2. The shown code sets no upper
            // limit on the pool size.
            IDbConnection tmp = null;
            int idx = -1;			
			lock (LockArray)
	        {	
                for (int i = 0; i < LockArray.Count; i++)
                {
                    if (LockArray[i] == false)
                    {
                        if (Monitor.TryEnter(pool[i]))
                        {
                            tmp = pool[i];
                            idx = i;
                        }

                        LockArray[i] = true;
                        tsArray[i] = DateTime.Now;

                        break;
                    }
                }
            }

            if (tmp == null)
            {
                // The new connection is opened outside the lock so a slow open does not hold up
                // other borrowers; an exception from Open reaches the caller.
                tmp = DbUtils.CloneConnection(template);
                tmp.ConnectionString = CnStr;
                tmp.Open();
                lock (LockArray)
                {
                    // The calling thread takes the Monitor, matching the Monitor.Exit in
                    // ReleaseConnection.
                    Monitor.Enter(tmp);
                    pool.Add(tmp);
                    LockArray.Add(true);
                    tsArray.Add(DateTime.Now);
                    idx = pool.Count - 1;
                    WriteLog("Verbose", "DbPool.GetDbConnection", "New db connection created ... (Count: " + pool.Count.ToString() + ")", LogLevels.Verbose1);
                }
            }
            
            WriteLog("Verbose", "DbPool.GetDbConnection", "Db connection " + idx.ToString() + " acquired", LogLevels.Verbose1);

            // A closed connection is reopened here; if that fails, the error is logged and the
            // connection is still returned, so callers must check its State.
            if ((tmp != null) && (tmp.State != ConnectionState.Open))
            {
                WriteLog("Verbose", "DbPool.GetDbConnection", "Connection closed -> open", LogLevels.Verbose1);
                try
                {
                    tmp.ConnectionString = CnStr;
                    tmp.Open();
                }
                catch (Exception e)
                {
                    WriteLog("Error", "DbPool.GetDbConnection", e.Message + Environment.NewLine + e.StackTrace, LogLevels.ERROR);
                }
            }

            return tmp;
        }

        /// <summary>
        /// Must run on the thread that called GetDbConnection, because Monitor.Exit throws
        /// SynchronizationLockException on any other thread. Connections not in the pool are
        /// ignored, and the hand-out timestamp is left unchanged.
        /// </summary>
        public void ReleaseConnection(IDbConnection con)
        {
            lock (LockArray)
            {                
                int idx = pool.IndexOf(con);
                if (idx >= 0)
                {
                    WriteLog("Debug", "DbPool.ReleaseConnection", "Release db connection " + idx.ToString(), LogLevels.DebugInfo3);
                    Monitor.Exit(con);
                    LockArray[idx] = false;
                    WriteLog("Debug", "DbPool.ReleaseConnection", "DB connection " + idx.ToString() + " released", LogLevels.DebugInfo3);
                }
            }
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            // Passwords in each connection string are masked before they appear in the text.
            lock (LockArray)
            {
                sb.Append("Verbindungen: ");
                sb.Append(pool.Count);
                sb.AppendLine();
                for (int i = 0; i < pool.Count; i++)
                {
                    sb.Append("CnStr:\t");
                    sb.Append(MaskConnectionString(pool[i].ConnectionString));
                    sb.Append("\tStatus:\t");
                    sb.Append(pool[i].State.ToString());
                    sb.AppendLine();
                }
            }

            return sb.ToString();
        }

        /// <summary>
        /// Walks the pool by index and locks LockArray only for each short step, so borrowers are
        /// not blocked for the whole pass. Each connection's Monitor is awaited for up to 1 s, and
        /// connections still held by a borrower are skipped.
        /// </summary>
        public void ResetDbPool()
        {            
            if (template != null)
            {
                WriteLog("Info", "DbPool.ResetDbPool", "Resetting DbPool " + MaskConnectionString(template.ConnectionString), LogLevels.StatusMsg3);
            }                
            else
                WriteLog("Info", "DbPool.ResetDbPool", "Resetting DbPool", LogLevels.StatusMsg3);


            try
            {
                int i = 0;
                while (i < pool.Count)
                {
                    IDbConnection dbcon;
                    DateTime ts;
                    lock (LockArray)
                    {
                        dbcon = pool[i];
                        ts = tsArray[i];
                    }
                    
                    try
                    {
                        WriteLog("Debug", "DbPool.ResetDbPool", "Reset connection " + i.ToString(), LogLevels.DebugInfo1);
                        if (Monitor.TryEnter(dbcon, 1000))                        
                        {
                            // Example with CnTimeout 600: a connection last handed out 100 s ago
                            // is closed and reopened, while one handed out 700 s ago is closed and
                            // removed.
                            if ((ts.AddSeconds(CnTimeout) > DateTime.Now) || (CnTimeout <= 0))
                            {
                                try
                                {
                                    lock (LockArray) LockArray[i] = true;
                                    dbcon.Close();
                                    dbcon.ConnectionString = CnStr;
                                    dbcon.Open();
                                }
                                finally
                                {
                                    Monitor.Exit(dbcon);
                                    lock (LockArray) LockArray[i] = false;
                                }
                                WriteLog("Debug", "DbPool.ResetDbPool", "Connection " + i.ToString() + " resetted", LogLevels.DebugInfo2);
                                i++;
                            }
                            else
                            {
                                lock (LockArray)
                                {
                                    dbcon.Close();
                                    // After removal the next connection moves down to index i, so
                                    // i is not incremented. The pool can become empty this way,
                                    // and GetDbConnection then creates a new connection.
                                    LockArray.RemoveAt(i);
                                    pool.RemoveAt(i);
                                    tsArray.RemoveAt(i);
                                }
                                WriteLog("Debug", "DbPool.ResetDbPool", "Connection " + i.ToString() + " closed", LogLevels.DebugInfo2);
                            }
                        }
                        else
                        {
                            WriteLog("Debug", "DbPool.ResetDbPool", "Connection " + i.ToString() + " skipped", LogLevels.DebugInfo2);
                            i++;
                        }
                    }
                    catch (Exception e)
                    {
                        WriteLog("Error", "DbPool.ResetDbPool", e.Message + Environment.NewLine + e.StackTrace, LogLevels.ERROR);
                        i++;
                    }
                }
            }
            catch (Exception e)
            {
                WriteLog("Error", "DbPool.ResetDbPool", e.Message + Environment.NewLine + e.StackTrace, LogLevels.ERROR);
            }
        }

        /// <summary>
        /// Sleeps in 1 s steps ResetInterval times, then runs a reset pass, repeating for the life
        /// of the process.
        /// </summary>
        private void ResetThreadFu()
        {
            while (true)
            {
                for (int i = 0; i < ResetInterval; i++)
                    Thread.Sleep(1000);
                ResetDbPool();
            }
        }

        public int GetConnectionCount()
        {
            lock (LockArray)
            {
                if (pool != null)
                    return pool.Count;
                return 0;
            }
        }
    }

    /// <summary>
    /// Holds pools keyed by an exact match of connection string and type; fReleaseTimeout is also
    /// passed to each new pool as its CnTimeout.
    /// </summary>
    public class DbPoolList: BaseObject
    {
        private List<DbPoolListItem> PoolList = new List<DbPoolListItem>(10);
        private int fReleaseTimeout = 600;

        public DbPoolList(int aReleaseTimeout) : base()
        {
            StdLogId = "DbPool";
            AllowDuplicatedLogs = false;
            fReleaseTimeout = aReleaseTimeout;   
        }

        /// <summary>
        /// A hit refreshes LastUse, which keeps the pool alive through RefreshAll. A miss builds a
        /// pool with one opened connection outside the lock, hands it this list's log handlers,
        /// then appends it.
        /// </summary>
        public DbPool GetPool(string aCnStr, int aCnType)
        {
            DbPool tmp = null;
            WriteLog("Verbose", "DbPool.GetPool", "Get pool for " + DbPool.MaskConnectionString(aCnStr), LogLevels.Verbose1);

            lock (PoolList)
            {
                foreach (DbPoolListItem p in PoolList)
                    if ((p.CnStr == aCnStr) && (p.CnType == aCnType))
                    {
                        tmp = p.dbpool;
                        p.LastUse = DateTime.Now;
                        break;
                    }
            }

            if (tmp == null)
            {
                DbPoolListItem tmpitem = new DbPoolListItem(aCnStr, aCnType);
                tmpitem.dbpool.OnLogV2 = OnLogV2;
                tmpitem.dbpool.OnLogExV2 = OnLogExV2;
                tmpitem.dbpool.CnTimeout = fReleaseTimeout;
                lock (PoolList)
                {
                    PoolList.Add(tmpitem);
                }
                tmp = tmpitem.dbpool;
                WriteLog("Verbose", "DbPool.GetPool", "New pool for " + DbPool.MaskConnectionString(aCnStr) + " created", LogLevels.Verbose1);
            }
            return tmp;
        }

        /// <summary>
        /// Holds the list lock for the whole pass, so GetPool waits meanwhile. Example with timeout
        /// 600: a pool last requested 700 s ago has its connections closed and is removed, while
        /// one requested 100 s ago is reset. After a removal, i stays put.
        /// </summary>
        public void RefreshAll()
        {
            int i = 0;
            lock (PoolList)
            {
                while (i < PoolList.Count)
                {
                    WriteLog("Verbose", "DbPool.RefreshAll", "Refresh pool " + i.ToString(), LogLevels.Verbose1);
                
                    DbPoolListItem p = PoolList[i];
                    if (p != null)
                    {
                        if (p.LastUse.AddSeconds(fReleaseTimeout) < DateTime.Now)
                        {
                            p.dbpool.CloseConnections();
                            PoolList.Remove(p);
                            WriteLog("Verbose", "DbPool.RefreshAll", "DB pool released", LogLevels.Verbose1);
                        }
                        else
                        {
                            p.dbpool.ResetDbPool();
                            WriteLog("Verbose", "DbPool.RefreshAll", "DB pool resetted", LogLevels.Verbose1);
                            i++;
                        }
                    }
                    else
                        i++;
                }
            }
        }

        public void CloseAll()
        {
            lock (PoolList)
            {
                // Runs backwards so RemoveAt does not shift entries that have not been visited
                // yet.
                for (int i = PoolList.Count - 1; i >= 0; i--)
                {                    
                    PoolList[i].dbpool.CloseConnections();
                    PoolList.RemoveAt(i);
                }
            }
        }

        public int GetConnectionCount()
        {
            int tmp = 0;
            int lp = 0;
            // Counts over a snapshot so each pool's own lock is taken without holding the list
            // lock.
            List<DbPoolListItem> tmpPoolList = new List<DbPoolListItem>();
            lock (PoolList)
            {
                tmpPoolList.AddRange(PoolList);
            }

            while (lp < tmpPoolList.Count)
            {
                DbPoolListItem p = tmpPoolList[lp];
                if (p != null)
                {
                    tmp += p.dbpool.GetConnectionCount();
                }
                lp++;
            }
            return tmp;
        }
    }

    /// <summary>
    /// Pairs a pool with its lookup key and last request time.
    /// </summary>
    public class DbPoolListItem
    {
        private DbPool fdbpool = null;        
        public DbPool dbpool { get { return fdbpool;} }
        public string CnStr { get { return fCnStr;} }
        public int CnType { get { return fCnType;} }

        private String fCnStr = "";
        private int fCnType = 3;

        public DateTime LastUse = DateTime.Now;
        public DbPoolListItem(String aCnStr, int aCnType)
        {
            fCnStr = aCnStr;
            fCnType = aCnType;
            // A one-connection pool without a reset thread that is opened at once; a failed open
            // is only logged by the pool, and the item is still created.
            fdbpool = new DbPool(1, aCnType, aCnStr);
            fdbpool.OpenConnections();
        }
    }    
}
