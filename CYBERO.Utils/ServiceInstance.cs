/*
 * Lets several running service instances find and connect to each other through a shared database
 * table, service_instance. ServiceInstanceLogger inserts this process's row, keeps its heartbeat
 * column current from a background thread and deletes the row on stop; GetServiceInstances returns
 * a service's rows whose heartbeat is under two minutes old. ServiceInstanceConnectThread runs
 * that lookup once a minute, opens TCP connections to the other live instances and adds them to a
 * connection pool, whose listener takes incoming ones. Its sil and connection_pool fields must be
 * assigned before StartServiceInstance, and the logger's own row is what lets it skip itself.
 */
using System.Collections.Generic;
using System.Data;
using System.Text;
using System.Net;
using System.Net.Sockets;
using System;
using System.Threading;
using System.Net.NetworkInformation;

namespace CYBERO.Utils
{
    /// <summary>
    /// T needs new() because Run builds one connection object per discovered instance.
    /// </summary>
    public class ServiceInstanceConnectThread<T> : BasisThread where T : Networking.BaseConnection, new()
    {
        /// <summary>
        /// Must be set before StartServiceInstance; the listener, the worker thread and Run all use
        /// this same pool.
        /// </summary>
        public Networking.ConnectionPool<T> connection_pool;
        /// <summary>
        /// Must be set before StartServiceInstance; it supplies the instance lookup, the default
        /// service name, and this process's own row ID and port for the self-check.
        /// </summary>
        public ServiceInstanceLogger sil;

        /// <summary>
        /// Backing field for both OnInitConnection and InstanceConnectionInit, so setting either
        /// replaces the other; it runs on each outgoing connection before the pool gets it.
        /// </summary>
        private InitConnectionDelegate fOnInitConnection;

        public InitConnectionDelegate OnInitConnection
        {
            get { return fOnInitConnection; }
            set { fOnInitConnection = value; }
        }

        /// <summary>
        /// Empty means StartServiceInstance takes the name from sil.ServiceName.
        /// </summary>
        private string fService = "";

        public BaseSettings? Settings { get; set; }
        public BaseObject? DbManager { get; set; }
        public DbPool? DbPool { get; set; }
        public int OwnServiceInstanceID { get; set; } = -1;

        /// <summary>
        /// Initialisierung der Verbindungen, die dieser Service zu den anderen Instanzen aufbaut
        /// </summary>
        public InitConnectionDelegate InstanceConnectionInit
        {
            get { return fOnInitConnection; }
            set { fOnInitConnection = value; }
        }

        /// <summary>
        /// Initialisierung der Verbindungen, die andere Instanzen zu diesem Service aufbauen
        /// </summary>
        public InitConnectionDelegate? PassiveConnectionInit { get; set; }

        public ServiceInstanceConnectThread() : base()
        {
        }

        public ServiceInstanceConnectThread(string aService) : base()
        {
            fService = aService;
        }

        public ServiceInstanceConnectThread(string aService, InitConnectionDelegate aInitDelegate) : this(aService)
        {
            fOnInitConnection = aInitDelegate;
        }

        /// <summary>
        /// Nimmt die Verbindungen der anderen Instanzen im Verbindungspool an, verarbeitet die Verbindungen
        /// und sucht regelmäßig nach neuen Instanzen
        /// </summary>
        public void StartServiceInstance()
        {
            if (fService == "")
            {
                fService = sil.ServiceName;
            }

            // The pool receives PassiveConnectionInit as its OnInitConnection, while outgoing
            // connections made in Run use fOnInitConnection instead.
            connection_pool.OnInitConnection = PassiveConnectionInit;
            connection_pool.StartListenerThread();

            // The worker thread gets the same pool and this object's logger; its name is the
            // service name plus "-Instances".
            var worker = new Networking.ConnectionThread<T>(fService + "-Instances", true);
            worker.connection_pool = connection_pool;
            worker.OnWriteLogV2 = OnWriteLogV2;
            worker.Start();

            // This thread starts last, so Run only begins adding connections once the listener and
            // worker are running.
            Start();
        }

        protected override void Run()
        {
            // Runs for the life of the process with no stop flag; a failed lookup is logged and
            // retried after the next one-minute pause.
            while (true)
            {
                int connection_added = 0;
                WriteLog("Info", "ServiceInstanceConnectThread.Run", "Checking for service instances (" + fService + ")", Utils.LogLevels.StatusMsg2);
                try
                {
                    ServiceInstance[] instances = sil.GetServiceInstances(fService);

                    WriteLog("Debug", "ServiceInstanceConnectThread.Run", instances.Length + " service instances found", 
                              Utils.LogLevels.DebugInfo2);

                    foreach (ServiceInstance serv_inst in instances)
                    {
                        WriteLog("Debug", "ServiceInstanceConnectThread.Run", "Service instance: " + serv_inst.ID.ToString() + 
                                 " Address: " + serv_inst.HostAddress + ":" + serv_inst.IntPort.ToString(), Utils.LogLevels.DebugInfo3);

                        List<string> hosts = getIPAddresses();
                        // An instance is skipped when it is this process's own row, or when its
                        // address is one of the local IPv4 addresses and its internal port equals
                        // ours; another instance on the same host with a different port is still
                        // connected. If the logger has no row yet, ServiceLogID is -1 and only the
                        // address and port test applies.
                        if ((sil.ServiceLogID != serv_inst.ID) 
                            && (!hosts.Contains(serv_inst.HostAddress) || (sil.InternalPort != serv_inst.IntPort)))
                        {
                            // Pool entries are keyed by the instance's row ID, so an instance
                            // already in the pool is not dialled again.
                            if (!connection_pool.ConnectionExists(serv_inst.ID))
                            {
                                
                                try
                                {
                                    TcpClient client = new TcpClient();
                                    // Connect blocks until the peer answers or fails; a failure
                                    // lands in the inner catch, so one unreachable instance does
                                    // not stop the others.
                                    client.Connect(serv_inst.HostAddress, serv_inst.IntPort);

                                    T connection = new T();
                                    connection.Client = client;
                                    connection.ConnectionID = serv_inst.ID;

                                    // The pool's certificate settings are copied to every outgoing
                                    // connection.
                                    connection.SslCertificateFile = connection_pool.SslCertificate;
                                    connection.SslCertificatePwd = connection_pool.SslCertificatePwd;

                                    connection.OnLogExV2 = this.WriteLog;
                                    connection.StdLogId = StdLogID;

                                    if (fOnInitConnection != null)
                                    {
                                        // Runs before AddConnection, so the callback sets up the
                                        // connection before the pool holds it.
                                        fOnInitConnection.Invoke(connection);
                                    }

                                    connection_pool.AddConnection(connection);
                                    connection_added++;

                                    WriteLog("Debug", "ServiceInstanceConnectThread.Run", "New service instance connection added: " + 
                                        serv_inst.HostAddress + ":" + serv_inst.IntPort.ToString(), Utils.LogLevels.DebugInfo1);
                                }
                                catch (Exception ex)
                                {
                                    WriteLog("Error", "ServiceInstanceConnectThread.Run", "Connection error: " + ex.Message + "\r\n" + ex.StackTrace, Utils.LogLevels.ERROR);
                                }
                            }
                            else
                            {
                                WriteLog("Debug", "ServiceInstanceConnectThread.Run", "Already connected", Utils.LogLevels.DebugInfo3);
                            }
                        }
                        else
                        {
                            WriteLog("Debug", "ServiceInstanceConnectThread.Run", "Skipped", Utils.LogLevels.DebugInfo3);
                        }
                    }

                    StringBuilder sb = new StringBuilder();
                    sb.Append("Statistic: New connections: ").Append(connection_added).Append(", Total connections: ").Append(
                        connection_pool.GetConnectionCount());
                    WriteLog("Debug", "ServiceInstanceConnectThread.Run", sb.ToString(), Utils.LogLevels.StatusMsg3);
                }
                catch (Exception ex) 
                {
                    WriteLog("Error", "ServiceInstanceConnectThread.Run", ex.Message + Environment.NewLine + ex.StackTrace, Utils.LogLevels.ERROR); 
                }
                // One minute between scans, the same period as the logger's heartbeat Interval.
                Thread.Sleep(60000);
            }
        }

        /// <summary>
        /// Returns every IPv4 address DNS resolves for this host's name, as strings, for comparison
        /// with stored host addresses.
        /// </summary>
        public List<string> getIPAddresses()
        {
            List<string> ret = new List<string>();
            // Update IP
            var netIPs = Dns.GetHostEntry(Dns.GetHostName());
            foreach (var ip in netIPs.AddressList)
            {
                if (ip.AddressFamily == AddressFamily.InterNetwork)
                {
                    // IPv4
                    ret.Add(ip.ToString());
                }
            }

            return ret;
        }
    }

    /// <summary>
    /// One row of service_instance as read by GetServiceInstances; nullable columns that are NULL
    /// leave these defaults.
    /// </summary>
    public class ServiceInstance
    {
        public int ID = 0;
        public string Name = "";
        public string HostAddress = "";
        public int IntPort = 0;
        public int InfoPort = 0;
        public string ExtPorts = "";
        public DateTime start_time = DateTime.MinValue;
        public DateTime heartbeat = DateTime.MinValue;
    }

    /// <summary>
    /// Diese Klasse dient dem inzserieren von Services damit andere anderer Services diese "finden" können, auch und gerade wenn die Software mehrstufig ist
    /// bzw auf verschiedenen Servern läuft. 
    /// Basisidee: Jeder Service kann Instanzen besitzen wenn er z.B. in einer Loadbalancing Umgebung (mehrere Instanzen) laufen soll. Man könnte auch sagen
    /// das die Klasse dient dem Clustern von Services und der gegenseitigen "Bekanntmachung" analog Bonjour etc.
    /// Der Heartbeat-Thread in Lock-Readers diente bisher zur Displayaussteuerung des selben Lock-Readers. Es muss also neben dem Starten eines neuen Heartbeat-
    /// Threads auch sichergestellt werden das dieser entsprechend genutzt wird.
    /// </summary>
    public class ServiceInstanceLogger : BaseObject
    {
        /// <summary>
        /// Stays -1 until InsertLog has stored a row and received its ID.
        /// </summary>
        public int ServiceLogID
        {
            get { return fServiceLogID; }
        }

        public string ServiceName = "";
        /// <summary>
        /// Filled by the constructor and stored with the row; other instances connect to this
        /// address.
        /// </summary>
        public string HostAddress = "";
        public string ExternalPorts = "";
        public DbPool DbPool = null;
        /// <summary>
        /// Heartbeat period in milliseconds; lookups accept heartbeats up to two minutes old, so
        /// one missed beat still leaves an instance listed.
        /// </summary>
        public const int Interval = 60 * 1000;
        public int InternalPort = 0;
        public int InfoPort = 0;

        private int fServiceLogID = -1;
        private Thread HeartbeatThread;
        /// <summary>
        /// Volatile so the heartbeat thread sees the stop request written by StopLogging on another
        /// thread.
        /// </summary>
        private volatile bool fStopHeartbeat = false;

        public ServiceInstanceLogger() : base()
        {
            // Try to get the IP address (if there is any!)
            var netIPs = Dns.GetHostEntry(Dns.GetHostName());
            // Keeps the last IPv4 address in the DNS list, overwriting earlier ones; with none,
            // HostAddress stays empty.
            foreach (var ip in netIPs.AddressList)
            {
                if (ip.AddressFamily == AddressFamily.InterNetwork)
                {
                    // IPv4
                    HostAddress = ip.ToString();
                }
            }
        }

        private IDbConnection GetDBConnection()
        {
            // Without a pool this returns null, and ReleaseDBConnection then fails on the null
            // DbPool, so DbPool must be set before any database method.
            if (DbPool != null)
                return DbPool.GetDbConnection();
            else
                return null;
        }

        private void ReleaseDBConnection(IDbConnection aConnection)
        {
            DbPool.ReleaseConnection(aConnection);
        }

        private static void AddParameter(IDbCommand aCommand, string aName, string aValue)
        {
            IDbDataParameter param = aCommand.CreateParameter();
            param.ParameterName = aName;
            // A null value is stored as an empty string.
            param.Value = aValue ?? "";
            aCommand.Parameters.Add(param);
        }

        public bool StartLogging()
        {
            // The heartbeat thread starts only after the row exists and its ID is known, since
            // every heartbeat updates that ID; as a background thread it does not keep the process
            // alive.
            if (InsertLog())
            {
                // Create and start the Heartbeat-Thread
                fStopHeartbeat = false;
                HeartbeatThread = new Thread(new ThreadStart(HeartbeatThreadFu));
                HeartbeatThread.Name = "ServiceInstanceLogger";
                HeartbeatThread.IsBackground = true;
                HeartbeatThread.Start();

                return true;
            }
            return false;
        }

        /// <summary>
        /// The row is deleted at once, but the heartbeat thread sees the flag only after its
        /// current sleep of up to one Interval; a late update then matches no row.
        /// </summary>
        public void StopLogging()
        {
            // Terminate the Heartbeat-Thread
            if (HeartbeatThread != null)
            {
                fStopHeartbeat = true;
            }
            // Deletes the log record if there is one
            DeleteLog();
        }

        /// <summary>
        /// Prüft ob es einen aktiven Service mit dem Namen (z.B. Lock-Reader:lrX, lrX ist die ID im Reader-Pool) gibt und liefert dieses zurück
        /// </summary>
        /// <param name="aServiceName">Der Name des Service: [Service-Type]:[ID]</param>
        /// <returns>Eine Liste von Einträgen der Tabelle service_instance</returns>
        public ServiceInstance[] GetServiceInstances(string aServiceName)
        {
            List<ServiceInstance> ret = new List<ServiceInstance>(5);
            IDbConnection conn = GetDBConnection();
            try
            {
                StringBuilder sb = new StringBuilder();
                sb.Append("select * from service_instance where ");
                sb.Append(" service=@service");
                // Only instances with a heartbeat in the last two minutes are returned, so an
                // instance that stopped beating drops out within that time.
                sb.Append(" and heartbeat > (CURRENT_TIMESTAMP - cast('");
                sb.Append("2 Minutes' as Interval))");
                // Sort by ID descending: The newest instances first!
                sb.Append(" order by id desc");
                WriteLog("Verbose", "ServiceInstanceLogger.GetServiceInstances", "SQL: " + sb.ToString(), Utils.LogLevels.SQL);

                var cmd = DbUtils.GetDbCommand(sb.ToString(), conn);
                AddParameter(cmd, "@service", aServiceName);
                IDataReader reader = cmd.ExecuteReader();
                try
                {
                    while (reader.Read())
                    {
                        ServiceInstance tmp = new ServiceInstance();
                        tmp.ID = Convert.ToInt32(reader["id"]);
                        tmp.Name = reader["service"].ToString();
                        if (!Convert.IsDBNull(reader["host_adr"]))
                            tmp.HostAddress = reader["host_adr"].ToString();
                        if (!Convert.IsDBNull(reader["int_port"]))
                            tmp.IntPort = Convert.ToInt32(reader["int_port"]);
                        if (!Convert.IsDBNull(reader["info_port"]))
                            tmp.InfoPort = Convert.ToInt32(reader["info_port"]);
                        if (!Convert.IsDBNull(reader["ext_port"]))
                            tmp.ExtPorts = reader["ext_port"].ToString();
                        tmp.start_time = Convert.ToDateTime(reader["start_time"]);
                        tmp.heartbeat = Convert.ToDateTime(reader["heartbeat"]);

                        // Rows arrive newest first, so of several rows with the same host and port
                        // only the highest ID is kept; rows 12 and 7 for one address and port
                        // return just 12.
                        if (ret.Find(x => x.HostAddress == tmp.HostAddress && x.IntPort == tmp.IntPort) == null)
                        {
                            ret.Add(tmp);
                        }
                    }
                }
                finally { reader.Close(); }
            }
            finally
            {
                ReleaseDBConnection(conn);
            }

            return ret.ToArray();
        }

        /// <summary>
        /// Exceptions from the insert propagate once the connection is released; false means the
        /// insert gave back no ID.
        /// </summary>
        public bool InsertLog()
        {
            bool ret = false;
            IDbConnection conn = GetDBConnection();
            try
            {
                StringBuilder sb = new StringBuilder();
                // The two port numbers go into the statement text, the strings go in as
                // parameters, and "returning id" makes ExecuteScalar yield the new row's ID.
                sb.Append("insert into service_instance (service, host_adr, int_port, info_port, ext_port, start_time, heartbeat) ")
                  .Append("values (@service")
                  .Append(", @host_adr")
                  // Prepare the port specification (JSON: { in_port: 13000 }
                  .Append(", ").Append(InternalPort).Append(", ").Append(InfoPort).Append(", @ext_port")
                  .Append(", CURRENT_TIMESTAMP, CURRENT_TIMESTAMP)")
                  // Wir hätten gerne die ID
                  .Append(" returning id");

                var cmd = DbUtils.GetDbCommand(sb.ToString(), conn);
                AddParameter(cmd, "@service", ServiceName);
                AddParameter(cmd, "@host_adr", HostAddress);
                AddParameter(cmd, "@ext_port", ExternalPorts);
                object service_log_id = cmd.ExecuteScalar();
                if ((service_log_id != null) && (!Convert.IsDBNull(service_log_id)))
                {
                    fServiceLogID = Convert.ToInt32(service_log_id);
                    ret = true;
                }
            }
            finally
            {
                ReleaseDBConnection(conn);
            }

            return ret;
        }

        public void DeleteLog()
        {
            // Does nothing if no row was inserted; fServiceLogID keeps its value after the delete.
            if (fServiceLogID != -1)
            {
                IDbConnection conn = GetDBConnection();
                try
                {
                    StringBuilder sb = new StringBuilder();
                    sb.Append("delete from service_instance where id=");
                    sb.Append(fServiceLogID);

                    DbUtils.GetDbCommand(sb.ToString(), conn).ExecuteNonQuery();
                }
                finally
                {
                    ReleaseDBConnection(conn);
                }
            }
        }

        /// <summary>
        /// Refreshes this instance's heartbeat every Interval until StopLogging sets the flag;
        /// errors are logged and the loop carries on, so a short database outage only skips beats.
        /// </summary>
        public void HeartbeatThreadFu()
        {
            while (!fStopHeartbeat)
            {	
                try
                {
                    IDbConnection conn = GetDBConnection();
                    try
                    {
                        // Update the time-stamp in service_log
                        WriteLog("Debug", "ServiceInstanceLogger.HeartbeatThreadFu", "Send ServiceInstance Heartbeat", Utils.LogLevels.DebugInfo3);
                        StringBuilder sb = new StringBuilder();
                        sb.Append("update service_instance set heartbeat=CURRENT_TIMESTAMP");
                        sb.Append(" where id=");
                        sb.Append(fServiceLogID);
                        DbUtils.GetDbCommand(sb.ToString(), conn).ExecuteNonQuery();
                    }
                    finally
                    {
                        ReleaseDBConnection(conn);
                    }
                }
                catch (Exception ex) 
                {
                    WriteLog("Error", "ServiceInstanceLogger.HeartbeatThreadFu", ex.Message + Environment.NewLine + ex.StackTrace, Utils.LogLevels.ERROR); 
                }

                Thread.Sleep(ServiceInstanceLogger.Interval);
            }
        }
    }

}
