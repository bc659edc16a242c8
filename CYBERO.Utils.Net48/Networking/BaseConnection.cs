/*
 * Wraps one TCP connection, with an optional TLS layer, and gives subclasses byte-level read and
 * write helpers plus a way to tear the socket down. The stream is set up lazily. Every ReadInput
 * or WriteOutput call first runs InitStream, which either takes the plain network stream at once
 * or starts an asynchronous TLS handshake and polls its task on later calls until it completes,
 * faults or times out. Reads append to commandbuffer, which subclasses parse and shrink from the
 * front. Writes go straight to the current stream. Both paths lock the TcpClient object, and
 * AbortConnection closes the streams, sets client to null and fires OnAbortConnection.
 */
using System;
using System.Linq;
using System.Text;
using System.Net.Sockets;
using System.IO;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Net;
using System.Security.Authentication;
using System.Threading.Tasks;

namespace CYBERO.Utils.Networking
{
    #region BaseConnection

    public abstract class BaseConnection : BaseObject
    {
        #region properties

        public TcpClient Client
        {
            get { return client; }
            set { client = value; }
        }
        public BaseSettings Settings
        {
            get { return fSettings; }
            // Setting goes through SetSettings so that sslTimeout follows the new settings object.
            set { SetSettings(value); }
        }
        /// <summary>
        /// Chooses the handshake role in InitStream (AuthenticateAsServerAsync or
        /// AuthenticateAsClientAsync). ValidateClient accepts a missing remote certificate only
        /// while this is true.
        /// </summary>
        public bool IsServer { get; set; } = true;

        #endregion


        #region fields

        protected TcpClient client;
        protected BaseSettings fSettings;
        /// <summary>
        /// Time the TLS handshake task was started. InitStream compares it with sslTimeout to fail
        /// a handshake that does not finish.
        /// </summary>
        protected DateTime sslAuthStarted;
        /// <summary>
        /// Stream used for all reads and writes. It stays null until InitStream has either the
        /// plain network stream or a finished SslStream, so null means the connection is not ready
        /// for I/O yet.
        /// </summary>
        protected Stream ClientStream = null;
        protected X509Certificate2 SslCertificate = null;
        /// <summary>
        /// An empty string makes InitStream use plain TCP. Any other value is loaded as a
        /// certificate file and switches the connection to TLS.
        /// </summary>
        public string SslCertificateFile = "";
        protected SslStream sslStream = null;
        protected Task sslAuthTask = null;
        /// <summary>
        /// Handshake progress runs None, then Started, then Finished or Failed. Once Failed,
        /// InitStream returns false on every call without setting its abort flag again.
        /// </summary>
        protected SslAuthState sslAuthState = SslAuthState.None;
        /// <summary>
        /// Seconds allowed for the TLS handshake. SetSettings overwrites it from the settings
        /// object.
        /// </summary>
        protected int sslTimeout = 30;
        /// <summary>
        /// Accumulates received bytes across reads. commandbuffer_len counts the valid bytes
        /// starting at index 0, and BasePacketConnection removes parsed packets from the front.
        /// </summary>
        protected byte[] commandbuffer = new byte[10240];
        protected int commandbuffer_len = 0;
        protected DateTime CreateTime = DateTime.Now;
        /// <summary>
        /// Updated only when bytes are read, never on writes. BasePacketConnection.Process compares
        /// it with ConnectionTimeout, so a peer that only receives data is still dropped as idle.
        /// </summary>
        protected DateTime LastSuccessfulIO = DateTime.Now;
        protected DateTime LastOutputSent = DateTime.MinValue;

        public int ConnectionTimeout = 90; // in sec
        public string Name = "";
        /// <summary>
        /// -1 means unassigned. ConnectionPool.AddConnection replaces it with the pool's running
        /// total.
        /// </summary>
        public long ConnectionID = -1;

        /// <summary>
        /// Called at the end of AbortConnection with this connection, while the lock on the
        /// TcpClient is still held.
        /// </summary>
        public OnAbortConnectionDelegate OnAbortConnection = null;

        #endregion


        #region abstract methods

        /// <summary>
        /// ConnectionThread calls this once per turn, holding this connection's monitor.
        /// </summary>
        public abstract void Process();

        #endregion


        #region ctor

        public BaseConnection()
        {

        }

        public BaseConnection(TcpClient connection, long aConnectionID) : this()
        {
            client = connection;
            ConnectionID = aConnectionID;
        }

        public BaseConnection(TcpClient connection, long aConnectionID, string aSslCertFile) : this(connection,  aConnectionID)
        {
            // A null or empty file name leaves SslCertificateFile at "", so the connection stays
            // plain TCP.
            if(!String.IsNullOrEmpty(aSslCertFile))
            {
                SslCertificateFile = aSslCertFile;
            }
        }

        #endregion


        #region methods

        protected virtual void SetSettings(BaseSettings aSettings)
        {
            fSettings = aSettings;
            // aSettings must not be null, because its SslTimeout is read directly.
            sslTimeout = aSettings.SslTimeout;
        }

        /// <summary>
        /// A new TcpClient replaces client before connecting. On failure, client holds an
        /// unconnected instance and the method returns false instead of throwing.
        /// </summary>
        protected bool Connect(string aHost, int aPort)
        {
            client = new TcpClient();
            try
            {
                client.Connect(aHost, aPort);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public virtual void CloseConnection()
        {
            // Closing is the same hard abort as AbortConnection unless a subclass overrides it.
            AbortConnection(); 
        }

        public virtual void AbortConnection()
        {
            // This is the same lock that ReadInput and WriteOutput take, so a close cannot
            // interleave with a read or write on another thread. Monitor locks are reentrant, so
            // ReadInput can call this while it already holds the lock.
            lock (client)
            {
                if (ClientStream != null)
                {
                    try
                    {
                        // The stream, possibly the SslStream, is closed before the socket. A
                        // failure here is only logged, and the socket is still closed below.
                        ClientStream.Close();
                        ClientStream = null;
                    }
                    catch (Exception ex)
                    {
                        WriteLog("Error", "Baseconnection.AbortConnection", ex.Message + Environment.NewLine + ex.StackTrace, 0);
                    }
                }
                // A zero-second linger makes Close reset the connection and discard unsent data
                // instead of waiting for it to drain.
                if (client.Connected) client.Client.LingerState = new LingerOption(true, 0);
                client.Close();
                // From here on the connection has no client, and ToString checks for this and
                // returns an empty string.
                client = null;

                if(OnAbortConnection != null) OnAbortConnection(this);
            }
        }

        /// <summary>
        /// Returns true only once ClientStream can be used. aAbort becomes true only when TLS setup
        /// throws, the handshake faults or it times out, and that tells the caller to abort. While
        /// a handshake is still running, it returns false with aAbort false. Example: with
        /// sslTimeout 30, a call 10 s after the start returns false/false, and a call at 31 s with
        /// the task still running returns false/true.
        /// </summary>
        private bool InitStream(ref bool aAbort)
        {
            bool res = false;

            aAbort = false;

            if (ClientStream == null)
            {
                if (SslCertificateFile == "")
                {
                    // non SSL connection
                    WriteLog("Info", "BaseConnection.InitStream", "Init non SSL connection", 10);
                    ClientStream = client.GetStream();
                    res = true;
                }
                else
                {
                    if (sslAuthState == SslAuthState.None)
                    {
                        WriteLog("Info", "BaseConnection.InitStream", "Init SSL connection", 10);

                        // The certificate is loaded once and cached for later attempts. A load
                        // error is swallowed and leaves SslCertificate null, which is then passed
                        // on to the handshake.
                        if (SslCertificate == null)
                        {
                            try
                            {
                                SslCertificate = new X509Certificate2(SslCertificateFile, "<certificate-password>");                          
                            }
                            catch (Exception)
                            {
                                SslCertificate = null;
                            }
                        }

                        // With leaveInnerStreamOpen set to false, disposing the SslStream also
                        // closes the underlying network stream. ValidateClient decides about the
                        // remote certificate.
                        sslStream = new SslStream(client.GetStream(), false, new RemoteCertificateValidationCallback(ValidateClient), null);

                        try
                        {
                            SslProtocols protocol = SslProtocols.Tls12;

                            // TlsVersion must name an SslProtocols member such as "Tls12".
                            // Otherwise Enum.Parse throws, and the catch below marks the handshake
                            // Failed and requests an abort.
                            if(Settings != null)
                                protocol = (SslProtocols)Enum.Parse(typeof(SslProtocols), fSettings.TlsVersion);

                            WriteLog("Debug", "BaseConnection.InitStream", "SSL-Protocol: " + protocol.ToString(), LogLevels.DebugInfo1);

                            sslAuthStarted = DateTime.Now;
                            if (IsServer)
                            {
                                // The server role presents the loaded certificate, does not ask
                                // for a client certificate and skips the revocation check.
                                sslAuthTask = sslStream.AuthenticateAsServerAsync(SslCertificate, false, protocol, false);
                            }
                            else
                            {
                                // The client role uses the peer's IP address as the target host
                                // name, which the server certificate must match.
                                sslAuthTask = sslStream.AuthenticateAsClientAsync(((IPEndPoint)client.Client.RemoteEndPoint).Address.ToString());
                            }

                            WriteLog("Debug", "BaseConnection.InitStream", "SSL auth task (" + sslAuthTask.Id.ToString() + ") started in: " + (DateTime.Now - sslAuthStarted), LogLevels.DebugInfo1);

                            // The task is not awaited. This call returns false, and later calls
                            // check the task's status.
                            sslAuthState = SslAuthState.Started;
                        }
                        catch (Exception ex)
                        {
                            WriteLog("Error", "BaseConnection.InitStream", ex.Message, 0);
                            if(ex.InnerException != null) WriteLog("Error", "BaseConnection.InitStream", "(Inner Exception): " + ex.InnerException.Message, 0);

                            sslAuthState = SslAuthState.Failed;
                            aAbort = true;
                        }
                    }
                    else if(sslAuthState == SslAuthState.Started)
                    {
                        if (sslAuthTask != null)
                        {
                            StringBuilder sb = new StringBuilder();

                            sb.Append("SSL auth task (").Append(sslAuthTask.Id).Append(") status: ").Append(sslAuthTask.Status).Append(" time ellapsed: ").Append(DateTime.Now - sslAuthStarted);
                            WriteLog("Debug", "BaseConnection.InitStream", sb.ToString(), LogLevels.DebugInfo2);

                            // Status is read without blocking, and only a completed task hands the
                            // SslStream over as ClientStream.
                            if (sslAuthTask.Status == TaskStatus.RanToCompletion)
                            {
                                ClientStream = sslStream;

                                WriteLog("Debug", "BaseConnection.InitStream", "SSL auth task (" + sslAuthTask.Id.ToString() + ") successfull after: " + (DateTime.Now - sslAuthStarted), LogLevels.DebugInfo1);
                                sslAuthState = SslAuthState.Finished;
                                res = true;
                            }
                            else if (sslAuthTask.Status == TaskStatus.Faulted)
                            {
                                sb = new StringBuilder();
                                sb.Append("SSL auth task (" + sslAuthTask.Id.ToString() + ") failed after: ").Append(DateTime.Now - sslAuthStarted);
                                sb.AppendLine();
                                if (sslAuthTask.Exception != null)
                                {
                                    sb.Append("-> ").AppendLine(sslAuthTask.Exception.Message);
                                    foreach (var innerExp in sslAuthTask.Exception.InnerExceptions)
                                    {
                                        sb.Append("--> ").AppendLine(innerExp.Message);
                                        if(innerExp.InnerException != null) sb.Append("---> ").Append(innerExp.InnerException.Message);
                                    }

                                }
                                WriteLog("Error", "BaseConnection.InitStream", sb.ToString(), LogLevels.ERROR);

                                sslAuthState = SslAuthState.Failed;
                                aAbort = true;
                            }
                            else if (sslAuthStarted.AddSeconds(sslTimeout) < DateTime.Now)
                            {
                                sb = new StringBuilder();
                                sb.Append("SSL auth task (" + sslAuthTask.Id.ToString() + ") timeout: ").Append(DateTime.Now - sslAuthStarted);
                                sb.Append(" - Current task-state: ").Append(sslAuthTask.Status);
                                WriteLog("Error", "BaseConnection.InitStream", sb.ToString(), LogLevels.ERROR);
                                sslStream.Dispose();

                                sslAuthState = SslAuthState.Failed;
                                aAbort = true;
                            }
                        }
                    }
                }
            }
            else res = true;

            return res;
        }

        /// <summary>
        /// The handshake succeeds when there are no policy errors, or when acting as server and the
        /// peer sent no certificate. Any other error rejects the handshake, so the auth task faults
        /// and InitStream aborts.
        /// </summary>
        public bool ValidateClient(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            WriteLog("Error", "BaseConnection.ValidateClient", "Certificate error: " + sslPolicyErrors.ToString(), 10);
            
            // der Server verlangt kein Client-Zertifikat
            return sslPolicyErrors == SslPolicyErrors.None || (IsServer && sslPolicyErrors == SslPolicyErrors.RemoteCertificateNotAvailable);
        }

        /// <summary>
        /// Returns true when at least one chunk was read into commandbuffer. Poll with a zero
        /// timeout checks readability without blocking, and the loop then drains what the socket
        /// reports as available. A pending handshake returns false without reading. A failed
        /// handshake or any exception aborts the connection.
        /// </summary>
        protected virtual bool ReadInput()
        {
            bool res = false;
            bool connStateChanged = false;

            lock (client)
            {
                try
                {
                    if (InitStream(ref connStateChanged))
                    {
                        if (client.Client.Poll(0, SelectMode.SelectRead))
                        {
                            byte[] buffer = new byte[1024];
                            int no = -1;
                            while (Client.Available > 0)
                            {
                                no = ClientStream.Read(buffer, 0, buffer.Length);
                                // Doubles the buffer when the next chunk would not fit. Example:
                                // capacity 10240 with 10000 bytes held and a 1024-byte read gives
                                // 11024 > 10240, so the capacity grows to 20480 before the copy.
                                if (commandbuffer_len + no > commandbuffer.Length)
                                {
                                    Array.Resize<byte>(ref commandbuffer, commandbuffer.Length * 2);

                                    WriteLog("Debug", "BaseConnection.ReadInput", "Inputbuffer too short -> resized (" + commandbuffer.Length.ToString() + " b)", LogLevels.ERROR);
                                }
                                Array.Copy(buffer, 0, commandbuffer, commandbuffer_len, no);
                                commandbuffer_len += no;

                                res = true;
                                LastSuccessfulIO = DateTime.Now;
                            }
                        }
                    }
                    else
                    {
                        // Only a failure flagged by InitStream aborts here. A handshake still in
                        // progress returns false quietly.
                        if (connStateChanged)
                        {
                            AbortConnection();
                            res = false;
                        }
                    }
                }
                catch (Exception)
                {
                    AbortConnection();
                    res = false;
                }
            }
            return res;
        }

        /// <summary>
        /// ASCII encoding turns any non-ASCII character into '?' before sending.
        /// </summary>
        protected bool WriteOutput(string aOutput)
        {
            lock (client)
            {
                WriteLog("Debug", "BaseConnection.WriteOutput", "Output -> " + aOutput, LogLevels.DebugInfo3);

                Byte[] sendBytes = Encoding.ASCII.GetBytes(aOutput);

                return WriteOutput(sendBytes);
            }
        }

        /// <summary>
        /// Runs the same lazy stream setup as ReadInput. If the TLS handshake is still pending, the
        /// bytes are not sent and false is returned without aborting. A failed setup or a write
        /// exception aborts the connection.
        /// </summary>
        protected bool WriteOutput(Byte[] aOutput)
        {
            lock (client)
            {
                try
                {
                    WriteLog("Verbose", "BaseConnection.WriteOutput", "Output -> " + BitConverter.ToString(aOutput), LogLevels.Verbose1);

                    bool connStateChanged = false;
                    if (InitStream(ref connStateChanged))
                    {
                        ClientStream.Write(aOutput, 0, aOutput.Length);
                        LastOutputSent = DateTime.Now;

                        return true;
                    }
                    else if (connStateChanged)
                        AbortConnection();
                }
                catch (Exception)
                {
                    WriteLog("Error", "BaseConnection.WriteOutput", "Connection broken -> Close socket", LogLevels.DebugInfo1);
                    AbortConnection();
                }
            }
            return false;
        }

        #endregion


        #region virtual methods

        /// <summary>
        /// The base type does not support queueing. BasePacketConnection overrides this with its
        /// send queue.
        /// </summary>
        public virtual void EnqueuePacket(BasePacket aPacket)
        {
            throw new NotSupportedException();
        }

        #endregion


        #region override methods

        /// <summary>
        /// Gives one tab-separated line of ID, log id, remote IP and creation time, ending with a
        /// newline. ConnectionPool.ListConnections uses it. The result is empty once the client is
        /// gone.
        /// </summary>
        public override string ToString()
        {
            if (Client == null) return "";
            StringBuilder sb = new StringBuilder();
            IPEndPoint remIpep = Client.Client != null?(IPEndPoint)client.Client.RemoteEndPoint:null;

            sb.Append("ID: "); sb.Append(ConnectionID); sb.Append("\t"); sb.Append(StdLogId); sb.Append("\t");
            sb.Append("IP: "); if (remIpep != null && remIpep.Address != null) sb.Append(remIpep.Address.ToString()); sb.Append("\t");
            sb.Append("Established: "); sb.Append(CreateTime); sb.AppendLine();

            return sb.ToString();
        }

        #endregion
    }

    #endregion
}
