using CYBERO.Utils;
using CYBERO.Utils.Networking;

namespace CYBERO.ComCloud
{
    /// <summary>
    /// Startet den Listener für eingehende Verbindungen (Address:Port) in den Verbindungspool
    /// und die Threads, die die Verbindungen des Pools verarbeiten
    /// </summary>
    public class ConnectThreadStarter<T> : BaseObject where T : BaseConnection, new()
    {
        public string Address { get; set; } = "";
        public int Port { get; set; }
        public int ServicePointID { get; set; }
        public ComCloudServiceSettings Settings { get; set; } = new ComCloudServiceSettings();
        public ConnectionPool<T> ConnectionPool { get; set; } = new ConnectionPool<T>();
        public List<ConnectionThread<T>> ConnectionThreads { get; set; } = new List<ConnectionThread<T>>();
        public bool UseSSL { get; set; }
        public InitConnectionDelegate? InitConnection { get; set; }

        /// <summary>
        /// Address, Port, Settings and InitConnection must be set before calling. The callback is
        /// handed to the pool before the listener starts, so the first accepted connection already
        /// has it.
        /// </summary>
        public void StartStarter()
        {
            ConnectionPool.Address = Address;
            ConnectionPool.Port = Port;
            // Certificate data is copied only for SSL; otherwise the certificate fields of the
            // pool are left untouched.
            if (UseSSL)
            {
                ConnectionPool.SslCertificate = Settings.SslCertificate;
                ConnectionPool.SslCertificatePwd = Settings.SslCertificatePwd;
            }
            ConnectionPool.OnInitConnection = InitConnection;
            ConnectionPool.StartListenerThread();
            WriteLog("Info", "ConnectThreadStarter.StartStarter", "Service point " + ServicePointID + " listening on " + Address + ":" + Port + (UseSSL ? " (SSL)" : ""), LogLevels.StatusMsg1);

            // All workers share one pool. A ClientWorkerCount of 0 starts the listener with no
            // worker thread. Names are unique per port, e.g. type Foo on port 8080 gives
            // "Foo-8080-0".
            for (int i = 0; i < Settings.ClientWorkerCount; i++)
            {
                var thread = new ConnectionThread<T>(typeof(T).Name + "-" + Port + "-" + i, true);
                thread.connection_pool = ConnectionPool;
                thread.OnWriteLogV2 = OnLogV2;
                thread.Start();
                ConnectionThreads.Add(thread);
            }
        }
    }
}
