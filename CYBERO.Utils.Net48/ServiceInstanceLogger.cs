using System;
using System.Collections.Generic;
using System.Data;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace CYBERO.Utils
{
    /// <summary>
    /// A class holding info about service instances
    /// </summary>
    public class ServiceInstance
    {
        /// <summary>
        /// Unique ID of service instance generated while creation
        /// </summary>
        public int ID = 0;

        /// <summary>
        /// Name of the service
        /// </summary>
        public String Name = "";

        /// <summary>
        /// IP address to connect to
        /// </summary>
        public String HostAddress = "";

        /// <summary>
        /// Internal IPC port
        /// </summary>
        public int IntPort = 0;

        /// <summary>
        /// Service info port as defined in config
        /// </summary>
        public int InfoPort = 0;

        /// <summary>
        /// External ports separated by comma
        /// </summary>
        public String ExtPorts = "";

        /// <summary>
        /// Date/time of service creation
        /// </summary>
        public DateTime start_time = DateTime.MinValue;

        /// <summary>
        /// Date/time of last hearbeat
        /// </summary>
        public DateTime heartbeat = DateTime.MinValue;
    }

    /// <summary>
    /// Class is used for logging of service instances to DB. Instances send heartbeat every 60 seconds.
    /// It also provides possibility to retrieve service instances info about other services
    /// </summary>
    public class ServiceInstanceLogger : BaseObject
    {
        /// <summary>
        /// Pool of DB connections
        /// </summary>
        public DbPool DbPool;

        /// <summary>
        /// Heartbeat interval
        /// </summary>
        public const int Interval = 60000;

        /// <summary>
        /// Service Instance ID. Equals ID of DB record
        /// </summary>
        public int ServiceLogID { get { return fServiceLogID; } }

        /// <summary>
        /// Service name
        /// </summary>
        public String ServiceName = "";

        /// <summary>
        /// IP address assigned to service
        /// </summary>
        public String HostAddress = "";

        /// <summary>
        /// Internal IP-port (used for IPC)
        /// </summary>
        public int InternalPort = 0;

        /// <summary>
        /// Info port
        /// </summary>
        public int InfoPort = 0;

        /// <summary>
        /// External IP-ports
        /// </summary>
        public String ExternalPorts = "";

        //Privates
        private Thread HeartbeatThread;
        /// <summary>
        /// -1 means not registered. DeleteLog does nothing while this value holds, and InsertLog
        /// replaces it with the id returned by the insert.
        /// </summary>
        private int fServiceLogID = -1;

        /// <summary>
        /// Object constructor
        /// </summary>
        public ServiceInstanceLogger()
        {
            // When there are several IPv4 addresses the last one in AddressList wins, because each
            // match overwrites the one before. With none, HostAddress stays empty unless the
            // caller sets it.
            var host = Dns.GetHostEntry(Dns.GetHostName());
            foreach (IPAddress each in host.AddressList)
            {
                if (each.AddressFamily == AddressFamily.InterNetwork) HostAddress = each.ToString();
            }
        }

        /// <summary>
        /// Get DB connection
        /// </summary>
        /// <returns>DB connection object</returns>
        private IDbConnection GetDBConnection()
        {
            // DbPool must be assigned before any query method is used; without it this returns
            // null.
            if (DbPool != null) return DbPool.GetDbConnection();
            else return null;
        }

        /// <summary>
        /// Release DB connection
        /// </summary>
        /// <param name="aConnection">DB connection object</param>
        private void ReleaseDBConnection(IDbConnection aConnection)
        {
            DbPool.ReleaseConnection(aConnection);
        }

        /// <summary>
        /// Adds a string parameter to a DB command
        /// </summary>
        /// <param name="aCommand">DB command</param>
        /// <param name="aName">Parameter name</param>
        /// <param name="aValue">Parameter value</param>
        private void AddParameter(IDbCommand aCommand, String aName, String aValue)
        {
            IDbDataParameter param = aCommand.CreateParameter();
            param.ParameterName = aName;
            // A null value is stored as an empty string, so a null name or address is written and
            // matched as "" rather than as DB NULL.
            param.Value = aValue ?? "";
            aCommand.Parameters.Add(param);
        }

        /// <summary>
        /// Start logging
        /// </summary>
        /// <returns>True, if the instance was successfully logged</returns>
        public bool StartLogging()
        {
            // The heartbeat thread starts only after the record exists, so it always updates an id
            // returned by the insert.
            if (InsertLog())
            {
                //Start heartbeat thread
                HeartbeatThread = new Thread(new ThreadStart(HeartbeatThreadFu));
                HeartbeatThread.Name = "ServiceInstanceLogger";
                // As a background thread it does not keep the process alive at exit.
                HeartbeatThread.IsBackground = true;
                HeartbeatThread.Start();
                return true;
            }
            else return false;
        }

        /// <summary>
        /// Stop logging
        /// </summary>
        public void StopLogging()
        {
            //Stop heartbeat thread
            if (HeartbeatThread != null) HeartbeatThread.Abort();
            // Removing the record right away takes this instance out of other lookups without
            // waiting for the two-minute heartbeat window to expire.
            DeleteLog();
        }

        /// <summary>
        /// Retrieve info about service instances
        /// </summary>
        /// <param name="aServiceName">Name of service</param>
        /// <returns>Array of known service instances</returns>
        public ServiceInstance[] GetServiceInstances(String aServiceName)
        {
            List<ServiceInstance> result = new List<ServiceInstance>(5);
            IDbConnection conn = GetDBConnection();
            try
            {
                StringBuilder b = new StringBuilder();
                b.Append("select * from service_instance where  service=@service");
                // Two minutes is twice the 60 s heartbeat Interval, so an instance stays listed
                // after one missed heartbeat and drops out after a second one.
                b.Append(" and heartbeat > (CURRENT_TIMESTAMP - cast('2 Minutes' as Interval))"); //Only services updated in the last 2minutes
                b.Append(" order by id desc"); //Get always newest (necessary only for non-current updated services due to heartbeat filter)

                WriteLog("Verbose", "ServiceInstanceLogger.GetServiceInstances",
                                                            "SQL: " + b.ToString(), LogLevels.SQL);

                IDbCommand cmd = DbUtils.GetDbCommand(b.ToString(), conn);
                AddParameter(cmd, "@service", aServiceName);
                IDataReader reader = cmd.ExecuteReader();
                try
                {
                    while (reader.Read())
                    {
                        ServiceInstance tmp = new ServiceInstance();
                        // id, service, start_time and heartbeat are read without a NULL check and
                        // must be set. The other columns keep their defaults when NULL.
                        tmp.ID = Convert.ToInt32(reader["id"]);
                        tmp.Name = reader["service"].ToString();
                        if (!Convert.IsDBNull(reader["host_adr"])) tmp.HostAddress = reader["host_adr"].ToString();
                        if (!Convert.IsDBNull(reader["int_port"])) tmp.IntPort = Convert.ToInt32(reader["int_port"]);
                        if (!Convert.IsDBNull(reader["info_port"])) tmp.InfoPort = Convert.ToInt32(reader["info_port"]);
                        if (!Convert.IsDBNull(reader["ext_port"])) tmp.ExtPorts = reader["ext_port"].ToString();
                        tmp.start_time = Convert.ToDateTime(reader["start_time"]);
                        tmp.heartbeat = Convert.ToDateTime(reader["heartbeat"]);

                        // Because rows arrive newest first, this keeps only the highest id for
                        // each host address and internal port pair; older records for the same
                        // endpoint are dropped.
                        ServiceInstance exists = result.Find(x => x.HostAddress == tmp.HostAddress && x.IntPort == tmp.IntPort);
                        if (exists == null) result.Add(tmp);
                    }
                }
                finally
                {
                    // The reader is closed before the outer finally releases the connection.
                    reader.Close();
                }
            }
            finally
            {
                ReleaseDBConnection(conn);
            }
            ServiceInstance[] res = result.ToArray();
            return res;
        }

        /// <summary>
        /// Insert log record
        /// </summary>
        /// <returns>True on success</returns>
        public bool InsertLog()
        {
            bool result = false;
            IDbConnection conn = GetDBConnection();
            try
            {
                StringBuilder b = new StringBuilder();
                b.Append("insert into service_instance (service, host_adr, int_port, info_port, ext_port, start_time, heartbeat) values (");
                b.Append("@service");
                b.Append(", ");
                b.Append("@host_adr");
                b.Append(", ");
                // The ports are integers and are appended into the SQL text directly; only the
                // string values go in as parameters.
                b.Append(InternalPort);
                b.Append(", ");
                b.Append(InfoPort);
                b.Append(", ");
                b.Append("@ext_port");
                // "returning id" makes ExecuteScalar yield the new record id, which becomes
                // ServiceLogID.
                b.Append(", CURRENT_TIMESTAMP, CURRENT_TIMESTAMP) returning id");

                IDbCommand cmd = DbUtils.GetDbCommand(b.ToString(), conn);
                AddParameter(cmd, "@service", ServiceName);
                AddParameter(cmd, "@host_adr", HostAddress);
                AddParameter(cmd, "@ext_port", ExternalPorts);
                object res = cmd.ExecuteScalar();
                // If no id comes back the method returns false and ServiceLogID keeps its previous
                // value.
                if (res != null && !Convert.IsDBNull(res))
                {
                    fServiceLogID = Convert.ToInt32(res);
                    result = true;
                }
            }
            finally
            {
                ReleaseDBConnection(conn);
            }
            return result;
        }

        /// <summary>
        /// Delete service instance from DB
        /// </summary>
        public void DeleteLog()
        {
            // Nothing is deleted unless InsertLog has succeeded.
            if (fServiceLogID != -1)
            {
                IDbConnection conn = GetDBConnection();
                try
                {
                    StringBuilder b = new StringBuilder();
                    b.Append("delete from service_instance where id=");
                    b.Append(fServiceLogID);
                    IDbCommand cmd = DbUtils.GetDbCommand(b.ToString(), conn);
                    cmd.ExecuteNonQuery();
                }
                finally
                {
                    ReleaseDBConnection(conn);
                }
            }
        }

        /// <summary>
        /// Thread function which keeps service instance active by updating the DB record every Interval milliseconds
        /// </summary>
        public void HeartbeatThreadFu()
        {
            // Runs until StopLogging aborts it or the process ends. Errors are logged, and the
            // next update still follows after Interval.
            while (true) //Insert every 60 seconds or so
            {
                try
                {
                    IDbConnection conn = GetDBConnection();
                    try
                    {
                        WriteLog("Debug", "ServiceInstanceLogger.HeartbeatThreadFu", "Send ServiceInstance Heartbeat", 
                                LogLevels.DebugInfo3);
                        StringBuilder b = new StringBuilder();
                        b.Append("update service_instance set heartbeat=CURRENT_TIMESTAMP");
                        b.Append(" where id=");
                        b.Append(fServiceLogID);
                        IDbCommand cmd = DbUtils.GetDbCommand(b.ToString(), conn);
                        cmd.ExecuteNonQuery();
                    }
                    finally
                    {
                        ReleaseDBConnection(conn);
                    }
                }
                catch (Exception e)
                {
                    WriteLog("Error", "ServiceInstanceLogger.HeartbeatThreadFu", e.Message + Environment.NewLine + e.StackTrace,
                            LogLevels.ERROR);
                }
                // Sleeping after the update sends the first heartbeat as soon as the thread
                // starts; the insert has already set heartbeat as well.
                Thread.Sleep(Interval);
            }
        }
    }
}
