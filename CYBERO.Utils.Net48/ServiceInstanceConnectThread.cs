using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using CYBERO.Delegates;
using CYBERO.Utils.Networking;

namespace CYBERO.Utils
{
    /// <summary>
    /// This thread will regularly check for new service instances by using the ServiceInstanceLogger component
    /// and add them to the connection pool to enable IPC
    /// </summary>
    public class ServiceInstanceConnectThread<T> : BasisThread where T : BaseConnection, new()
    {
        /// <summary>
        /// A reference to the connection pool, where all IPC connections are held
        /// </summary>
        public ConnectionPool<T> connection_pool;

        /// <summary>
        /// A reference to a iniztialized service instance logging object, which is used to read info
        /// about available services
        /// </summary>
        public ServiceInstanceLogger sil;

        /// <summary>
        /// Define callback delegate called after creation of a service instance connection. Used to initialize 
        /// a connection object with custom/program specific settings
        /// </summary>
        public InitConnectionDelegate OnInitConnection
        {
            get
            {
                return fOnInitConnection;
            }
            set
            {
                fOnInitConnection = value;
            }
        }

        //Private variables
        private String fService = "";
        private InitConnectionDelegate fOnInitConnection = null;

        public ServiceInstanceConnectThread(String aService)
        {
            fService = aService;
        }

        public ServiceInstanceConnectThread(String aService, InitConnectionDelegate aInitDelegate) : this(aService)
        {
            fOnInitConnection = aInitDelegate;
        }

        /// <summary>
        /// Main loop, regularly checks for new instances
        /// </summary>
        protected override void Run()
        {
            // Runs for the thread's lifetime. Each pass has its own catch, so a failed lookup only
            // loses that pass, and the next check still follows after the sleep at the end.
            while (true)
            {
                int new_counter = 0;

                //Create Connection to service instances
                WriteLog("Info", "ServiceInstanceConnectThread.Run", "Checking for service instances (" + fService + ")", LogLevels.StatusMsg2);
                try
                {
                    // sil and connection_pool are public fields with no default and must be
                    // assigned before the thread starts. A null here lands in the outer catch and
                    // repeats on every pass.
                    ServiceInstance[] instances = sil.GetServiceInstances(fService);
                    WriteLog("Debug", "ServiceInstanceConnectThread.Run", 
                                instances.Length.ToString() + " service instances found", LogLevels.DebugInfo2);

                    foreach (ServiceInstance inst in instances)
                    {
                        WriteLog("Debug", "ServiceInstanceConnectThread.Run", 
                                "Service instance: " + inst.ID.ToString() + " Address: " + inst.HostAddress
                                + ":" + inst.IntPort.ToString(), LogLevels.DebugInfo3);

                        // The instance is skipped as "yourself" when its ID equals this process's
                        // log ID, or when one of this host's IPv4 addresses and the internal port
                        // both match; either test alone is enough. A DNS failure here leaves the
                        // pass through the outer catch.
                        List<String> own_ips = getIPAddresses();

                        //Check, if the found instance is yourself (by servicelog_id or combination ip/port)
                        if (sil.ServiceLogID != inst.ID
                            && !(own_ips.Contains(inst.HostAddress) && sil.InternalPort == inst.IntPort))
                        {  
                            //Not yourself -> check if currently connected to this instance
                            if (!connection_pool.ConnectionExists(inst.ID))
                            {
                                //Try to connect to service instance
                                try
                                {
                                    // Connect blocks until the peer answers or fails. On failure
                                    // nothing is added to the pool, so the instance is tried again
                                    // on the next pass.
                                    TcpClient client1 = new TcpClient();
                                    client1.Connect(inst.HostAddress, inst.IntPort);

                                    // The new() constraint lets T be created here. All fields are
                                    // set before the callback, so the callback can override any of
                                    // them.
                                    T ipc_con = new T(); //Create new connection object
                                    ipc_con.Client = client1; //Inject TcpClient
                                    ipc_con.ConnectionID = inst.ID;
                                    ipc_con.SslCertificateFile = connection_pool.SslCertificate; //Get SSL Service Certificate
                                    ipc_con.OnLog = WriteLog;
                                    ipc_con.OnLogEx = WriteLogEx;
                                    ipc_con.OnLogV2 = WriteLog;
                                    ipc_con.OnLogExV2 = WriteLog;
                                    ipc_con.StdLogId = StdLogID;

                                    // Runs before AddConnection, so the connection is not yet in
                                    // the pool while the callback configures it.
                                    if (fOnInitConnection != null) fOnInitConnection(ipc_con);

                                    //Add new connection to pool
                                    connection_pool.AddConnection(ipc_con);
                                    // Counts only connections added in this pass; the statistic
                                    // below reports it next to the pool total.
                                    new_counter++;
                                    WriteLog("Debug", "ServiceInstanceConnectThread.Run", 
                                                    "New service instance connection added: " + inst.HostAddress + ":"
                                                    + inst.IntPort.ToString() + "",
                                                    LogLevels.DebugInfo1);
                                }
                                catch (Exception exception)
                                {
                                    WriteLog("Error", "ServiceInstanceConnectThread.Run", 
                                                        "Connection error: " + exception.Message + "\r\n" + exception.StackTrace,
                                                        LogLevels.ERROR);
                                }
                            }
                            else WriteLog("Debug", "ServiceInstanceConnectThread.Run", 
                                    "Already connected", LogLevels.DebugInfo3);
                        }
                        else WriteLog("Debug", "ServiceInstanceConnectThread.Run", "Skipped", LogLevels.DebugInfo3);
                    }

                    StringBuilder sb = new StringBuilder();
                    sb.Append("Statistic: New connections: ").Append(new_counter)
                        .Append(", Total connections: ").Append(connection_pool.GetConnectionCount());

                    WriteLog("Debug", "ServiceInstanceConnectThread.Run", sb.ToString(),
                                        LogLevels.StatusMsg3);
                }
                catch (Exception e)
                {
                    WriteLog("Error", "ServiceInstanceConnectThread.Run", e.Message + Environment.NewLine 
                            + e.StackTrace, LogLevels.ERROR);
                }

                // 60000 ms, the same as ServiceInstanceLogger.Interval. An instance that has
                // appeared in the query is picked up by the next pass at the latest.
                Thread.Sleep(60000);
            }
        }

        /// <summary>
        /// Provide a list of own hosts IPs
        /// </summary>
        /// <returns>List of IPs assigned to this host</returns>
        public List<String> getIPAddresses()
        {
            List<String> result = new List<String>();
            // Only IPv4 addresses are kept, so an IPv6 HostAddress never counts as one of this
            // host's addresses.
            var host = Dns.GetHostEntry(Dns.GetHostName());
            foreach (IPAddress each in host.AddressList)
                if (each.AddressFamily == AddressFamily.InterNetwork) result.Add(each.ToString());
            return result;
        }
    }
}
