/*
 * Runs the cloud messaging service: the constructor loads settings and creates the log, database
 * pool and connection pools, and ExecuteAsync starts everything through InitService and then idles
 * until shutdown. InitService wires a shared ClientRegister and DbManager into the client
 * listeners, optional links to other service instances, an optional hub link to a default gateway,
 * a queue delivery timer and the REST server. Connections get their collaborators through init
 * callbacks and leave their pools through abort callbacks; when a client connection drops, its
 * queued data and result packets are written to the database. The setup order matters because sil,
 * db_manager and client_register are read by objects created after them.
 */
using System.Net.Http.Headers;
using System.Net.Security;
using System.Threading.Tasks;

using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

using CYBERO.ComCloud;
using CYBERO.ComCloud.Push;
using CYBERO.Utils;
using CYBERO.Utils.Networking;


namespace ComCloudService
{
    public class Worker : BackgroundService
    {
        private readonly ILogger<Worker> _logger;

        /// <summary>
        /// Loaded once in the constructor and handed to each component that InitService creates.
        /// </summary>
        private ComCloudServiceSettings Settings;

        Logging main_log;
        DbPool db_pool;

        /// <summary>
        /// Plain and TLS client connections are kept in separate pools, but the threads of both
        /// listeners share ClientThreads; the abort callbacks decide which pool a connection
        /// leaves.
        /// </summary>
        private ConnectionPool<ClientConnection> ClientConnections;
        private List<ConnectionThread<ClientConnection>> ClientThreads;
        
        private ConnectionPool<ClientConnection> ClientSslConnections;

        private List<ConnectionThread<CrossConnection>> CrossThreads;
        private ConnectionPool<CrossConnection> CrossConnections;

        private List<ConnectionThread<GatewayConnection>> GatewayThreads;
        private ConnectionPool<GatewayConnection> GatewayConnections;
        /// <summary>
        /// Created only in hub mode; it keeps reconnecting to the default gateway.
        /// </summary>
        private System.Threading.Thread GatewayMonitorThread;

        ServiceInstanceLogger sil;
        ServiceInstanceConnectThread<CrossConnection>? c_thread;
        /// <summary>
        /// Keeps the delivery timer referenced so that it is not garbage-collected while it is
        /// running.
        /// </summary>
        Timer? queueTimer;

        protected ClientRegister? client_register;
        protected DbManager? db_manager;
        protected RestServer? restServ;
        protected CloudPushSender? push_sender;

        public Worker(ILogger<Worker> logger)
        {
            _logger = logger;

            Settings = new ComCloudServiceSettings();
            // LoadAppConfig must run before the rest of the constructor, which reads the log,
            // database and port values from it.
            Settings.LoadAppConfig();

            main_log = new Logging(Settings.LogPath, Settings.LogLevel, "ComCloudService", true, Settings.LogSize);
            db_pool = new DbPool(Settings.CnPool, Settings.CnType, Settings.CnStr);
            db_pool.OnLogV2 = main_log.WriteLog;

            ClientConnections = new ConnectionPool<ClientConnection>("Client") { OnLogV2 = main_log.WriteLog };
            ClientSslConnections = new ConnectionPool<ClientConnection>("ClientSsl") { OnLogV2 = main_log.WriteLog };
            ClientThreads = new List<ConnectionThread<ClientConnection>>();
            // Only the cross pool gets a port here; CrossPort is also the InternalPort given to
            // the instance logger.
            CrossConnections = new ConnectionPool<CrossConnection>("Cross") { Port = Settings.CrossPort, OnLogV2 = main_log.WriteLog };
            CrossThreads = new List<ConnectionThread<CrossConnection>>();
            GatewayConnections = new ConnectionPool<GatewayConnection>("Gateway") { OnLogV2 = main_log.WriteLog };
            GatewayThreads = new List<ConnectionThread<GatewayConnection>>();
        }

        protected override async Task ExecuteAsync(CancellationToken stoppingToken)
        {
            main_log.WriteLog("Info", "Worker.ExecuteAsync", Settings.ToString(), 0);
            main_log.WriteLog("Info", "Worker.ExecuteAsync", "ComService started", 0);

            // InitService is async void: it runs synchronously up to its first await, the REST
            // server start, and then returns here, so the loop below starts while the web host
            // keeps running.
            InitService();

            while (!stoppingToken.IsCancellationRequested)
            {
                main_log.WriteLog("Debug", "Worker.ExecuteAsync", "Stil alive ", 1);
                // Heartbeat that logs once a minute; the delay ends early when stoppingToken is
                // cancelled.
                await Task.Delay(60 * 1000, stoppingToken);
            }

            main_log.WriteLog("Info", "Worker.ExecuteAsync", "ComService shut down", 0);
        }

        private async void InitService()
        {
            ConnectThreadStarter<ClientConnection>? starter;

            // The instance logger is created first because the cross thread, the client register
            // and the listeners below read its ServiceLogID.
            sil = new ServiceInstanceLogger();
            sil.OnLogV2 = main_log.WriteLog;
            sil.DbPool = db_pool;
            sil.ServiceName = "ComCloudService";
            sil.InternalPort = Settings.CrossPort;
            sil.StartLogging();

            #region Data Base Manager

            db_manager = new DbManager();
            db_manager.OnLogV2 = main_log.WriteLog;
            db_manager.Pool = db_pool;
            db_manager.Settings = Settings;
            // When DatabaseManager is null, the local database setup is skipped.
            db_manager.DatabaseManager?.Initialize("ComCloudDBManager.db", Settings.AttachmentDir);
            db_manager.DatabaseManager?.Open();

            #endregion

            #region Rest Server

            // The server is only constructed here; its collaborators are assigned just before
            // RunAsync at the end of this method.
            restServ = new RestServer();

            #endregion

            #region Firebase-Sender

            push_sender = new CloudPushSender();
            push_sender.OnLogV2 = main_log.WriteLog;
            push_sender.dbManager = db_manager;
            push_sender.Settings = Settings;

            #endregion

            #region Updater

            // With MultiInstance, this instance links to other service instances over cross
            // connections; the two delegates set up outgoing owner connections and incoming
            // passive connections.
            if (Settings.MultiInstance)
            {
                c_thread = new ServiceInstanceConnectThread<CrossConnection>();
                c_thread.Settings = Settings;
                c_thread.OnWriteLogV2 = main_log.WriteLog;
                c_thread.connection_pool = CrossConnections;
                c_thread.sil = sil;
                c_thread.InstanceConnectionInit = new InitConnectionDelegate(InitServiceInstanceConnection);
                c_thread.PassiveConnectionInit = new InitConnectionDelegate(InitPassiveCrossConnection);
                c_thread.DbManager = db_manager;
                c_thread.DbPool = db_pool; 
                c_thread.OwnServiceInstanceID = sil.ServiceLogID;
                c_thread.StartServiceInstance();
            }

            #endregion
        
            #region Client from Sender / Cloud-Gateway

            // The cross-connection delegates read client_register and db_manager each time a
            // connection is initialised, not when they are assigned above.
            client_register = new ClientRegister();
            client_register.OnLogV2 = main_log.WriteLog;
            client_register.Settings = Settings;
            client_register.pushSender = push_sender;
            client_register.ServiceInstanceID = sil.ServiceLogID;
            client_register.dbManager = db_manager;

            #endregion

            #region Hub: connection to the default gateway

            // In hub mode the register also gets the gateway pool, a connection thread serves it,
            // and a background thread keeps one gateway connection open.
            if (Settings.operationMode == OperationMode.Hub)
            {
                client_register.GatewayPool = GatewayConnections;

                var gateway_thread = new ConnectionThread<GatewayConnection>("Gateway", true);
                gateway_thread.connection_pool = GatewayConnections;
                gateway_thread.OnWriteLogV2 = main_log.WriteLog;
                gateway_thread.Start();
                GatewayThreads.Add(gateway_thread);

                GatewayMonitorThread = new System.Threading.Thread(MonitorGatewayConnection);
                GatewayMonitorThread.IsBackground = true;
                GatewayMonitorThread.Start();
            }

            #endregion

            #region Incoming connections

            // An empty listen address disables that listener; both listeners use
            // InitClientConnection and add their threads to ClientThreads.
            if (Settings.ListenAddr != String.Empty)
            { 
                starter = new ConnectThreadStarter<ClientConnection>();
                starter.OnLogV2 = main_log.WriteLog;
                starter.Address = Settings.ListenAddr;
                starter.Port = Settings.ClientPort;
                starter.ServicePointID = sil.ServiceLogID;
                starter.Settings = Settings;
                starter.ConnectionPool = ClientConnections;
                starter.ConnectionThreads = ClientThreads;
                starter.InitConnection = InitClientConnection;
                starter.StartStarter();
            }

            if (Settings.SslListenAddr != String.Empty)
            {
                starter = new ConnectThreadStarter<ClientConnection>();
                starter.OnLogV2 = main_log.WriteLog;
                starter.Address = Settings.SslListenAddr;
                starter.Port = Settings.ClientSslPort;
                starter.ServicePointID = sil.ServiceLogID;
                starter.Settings = Settings;
                starter.ConnectionPool = ClientSslConnections;
                starter.ConnectionThreads = ClientThreads;
                // The TLS listener differs from the plain one only in address, port, pool and
                // UseSSL.
                starter.UseSSL = true;
                starter.InitConnection = InitClientConnection;
                starter.StartStarter();
            }

            #endregion

            // ClientRegister.DeliverQueue runs on a thread-pool timer every 10 seconds, the first
            // time 10 seconds after this line.
            queueTimer = new Timer(client_register.DeliverQueue, null, 10 * 1000, 10 * 1000);

            restServ.OnLogV2 = main_log.WriteLog;
            restServ.settings = Settings;
            restServ.clientRegister = client_register;
            restServ.dbManager = db_manager;
            // RunAsync needs settings, clientRegister and dbManager set first; this await
            // completes only when the web host stops.
            await restServ.RunAsync();
        }

        /// <summary>
        /// Owner side of an instance link: besides the shared collaborators it gets Settings and
        /// this instance's ID. A connection of any other type is left untouched.
        /// </summary>
        private void InitServiceInstanceConnection(BaseConnection aConnection)
        {
            CrossConnection? cross_conn = aConnection as CrossConnection;

            if (cross_conn != null)
            {
                cross_conn.Settings = Settings;
                cross_conn.OnAbortConnection = RemoveCrossconnection; 

                cross_conn.OwnServiceInstanceID = sil.ServiceLogID;
                cross_conn.IsOwner = true;
                cross_conn.clientRegister = client_register;
                cross_conn.dbManager = db_manager;
            }
        }

        /// <summary>
        /// Passive side: the same wiring as the owner side, without Settings and the own instance
        /// ID, and with IsOwner set to false.
        /// </summary>
        private void InitPassiveCrossConnection(BaseConnection aConnection)
        {
            CrossConnection? cross_conn = aConnection as CrossConnection;

            if (cross_conn != null)
            {
                cross_conn.OnAbortConnection = RemoveCrossconnection;
                cross_conn.IsOwner = false;
                cross_conn.clientRegister = client_register;
                cross_conn.dbManager = db_manager;
            }
        }

        /// <summary>
        /// On abort, a connection with an empty SslCertificateFile is removed from
        /// ClientConnections and any other from ClientSslConnections, so that field has to match
        /// the pool its listener put the connection in.
        /// </summary>
        private void InitClientConnection(BaseConnection aConnection)
        {
            ClientConnection? client_conn = aConnection as ClientConnection;

            if (client_conn != null)
            {
                if (client_conn.SslCertificateFile == "")
                {
                    client_conn.OnAbortConnection = RemoveClientConnection;
                }
                else
                { 
                    client_conn.OnAbortConnection = RemoveClientSslConnection;
                }

                client_conn.clientRegister = client_register;
                client_conn.dbManager = db_manager;
                // Lets a client connection push a packet to every linked service instance.
                client_conn.OnBroadcastCrossPacket = BroadcastCrossPacket;
            }
        }

        /// <summary>
        /// The hard cast means this callback must only be called with a CrossConnection, or it
        /// throws InvalidCastException.
        /// </summary>
        private void RemoveCrossconnection(BaseConnection aConnection)
        {
            CrossConnection cross_conn = (CrossConnection)aConnection;

            CrossConnections.RemoveConnection( cross_conn );
        }

        private void RemoveClientConnection(BaseConnection aConnection)
        {
            
            ClientConnection client_conn = (ClientConnection)aConnection;

            ClientConnections.RemoveConnection( client_conn );
            // The connection leaves its pool first, and then its pending output is written to the
            // database queue.
            StoreEnqueuedClientPackets(client_conn);
        }

        private void RemoveClientSslConnection(BaseConnection aConnection)
        {

            ClientConnection client_conn = (ClientConnection)aConnection;

            ClientSslConnections.RemoveConnection( client_conn );
            StoreEnqueuedClientPackets(client_conn);
        }

        /// <summary>
        /// For sender-connections only
        /// </summary>
        private void StoreEnqueuedClientPackets(ClientConnection aConnection)
        {
            List<CrossPacket> output_packets = aConnection.GetQueuedPacketsWithoutLock();

            foreach (CrossPacket packet in output_packets)
            {
                // Only data and function-result commands, sync or async, are persisted; any other
                // queued command is lost with the connection.
                switch (packet.Command)
                {
                    case (byte)CrossPacketCommands.cpcSendData:
                    case (byte)CrossPacketCommands.cpcSendDataAsync:
                    case (byte)CrossPacketCommands.cpcFunctionResult:
                    case (byte)CrossPacketCommands.cpcFunctionResultAsync:
                        db_manager.EnqueuePacket(packet);
                        break;

                }
            }
        }

        /// <summary>
        /// Hub mode: keeps the connection to the default gateway open
        /// </summary>
        private void MonitorGatewayConnection()
        {
            // Runs for the life of the process on a background thread and checks every 10 seconds
            // whether the gateway pool is empty.
            while (true)
            {
                if (GatewayConnections.GetConnectionCount() == 0)
                {
                    try
                    {
                        GatewayConnection gateway_conn = new GatewayConnection();
                        // The TcpClient constructor connects immediately and throws if the gateway
                        // is unreachable; the catch logs the error and the next round tries again.
                        gateway_conn.Client = new System.Net.Sockets.TcpClient(Settings.DefaultGateway, Settings.GatewayPort);
                        gateway_conn.Settings = Settings;
                        gateway_conn.OnLogV2 = main_log.WriteLog;
                        gateway_conn.OnAbortConnection = RemoveGatewayConnection;
                        gateway_conn.clientRegister = client_register;
                        gateway_conn.dbManager = db_manager;
                        // Once the connection is added, the pool count stays above zero until
                        // RemoveGatewayConnection runs on abort, which lets the next round
                        // reconnect.
                        GatewayConnections.AddConnection(gateway_conn);
                    }
                    catch (Exception ex)
                    {
                        main_log.WriteLog("Error", "Worker.MonitorGatewayConnection", ex.Message, LogLevels.ERROR);
                    }
                }
                System.Threading.Thread.Sleep(10 * 1000);
            }
        }

        private void RemoveGatewayConnection(BaseConnection aConnection)
        {
            GatewayConnection gateway_conn = (GatewayConnection)aConnection;

            GatewayConnections.RemoveConnection( gateway_conn );
        }

        private void StopService()
        {
            main_log.WriteLog("Info", "Worker.StopService", "Stopping service ...", 1);

            // Only the REST server is stopped here; listeners, timer and threads are left running.
            restServ.StopService();
        }

        /// <summary>
        /// Broadcast CrossPacket to all known CloudInstances
        /// </summary>
        public void BroadcastCrossPacket(CrossPacket aPacket)
        {
            // Client connections reach this through OnBroadcastCrossPacket, set in
            // InitClientConnection.
            CrossConnections.Broadcast(aPacket);
        }

        /// <summary>
        /// Send CrossPacket to CloudInstance with the specified Identifier 
        /// (The connection with this Identifier SHOULD be a passive connection)
        /// </summary>
        public void SendCrossPacket(string aIdentifier, CrossPacket aPacket)
        {
            CrossConnections.Send(aIdentifier, aPacket);
        }

    }//### Worker
}
