/*
 * Manages one TCP connection, plain or TLS, in either the server or the client role, and collects
 * received bytes for subclasses. A connection is opened by Connect or ConnectAsync, or handed in
 * through a constructor. Each ReadInput or WriteOutput call sets up the stream lazily through
 * InitStream; after ConnectAsync, InitStreamAsync sets it up at once. ReadInput appends incoming
 * bytes to commandbuffer and WriteOutput sends bytes. Failed I/O ends in AbortConnection, which
 * closes everything and resets the TLS state. Client and the streams are guarded by _semaphore,
 * which AbortConnection takes itself, so callers release it before aborting.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Principal;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace CYBERO.Utils.Networking
{
    public abstract class BaseConnection : BaseObject
    {
        /// <summary>
        /// Set through Settings; SetSettings also copies its SslTimeout into sslTimeout.
        /// </summary>
        protected BaseSettings fSettings;

        /// <summary>
        /// Loaded from SslCertificateFile the first time InitStream or InitStreamAsync starts a TLS
        /// setup, and kept for later setups; it stays null if loading failed.
        /// </summary>
        protected X509Certificate2 SslCertificate;

        /// <summary>
        /// A non-empty file name makes the connection use TLS even when UseSSL is false.
        /// </summary>
        public string SslCertificateFile = "";

        /// <summary>
        /// Password used when loading SslCertificateFile; the four-argument constructor replaces it
        /// only together with a non-empty file name.
        /// </summary>
        public string SslCertificatePwd = "<certificate-password>";

        /// <summary>
        /// Seconds a pending handshake may run in InitStream before it counts as failed; only the
        /// polling InitStream checks it, and InitStreamAsync waits without a limit.
        /// </summary>
        protected int sslTimeout = 30;

        /// <summary>
        /// Created for each TLS setup; becomes ClientStream only after a successful handshake.
        /// </summary>
        protected SslStream sslStream;

        /// <summary>
        /// Handshake started by InitStream and polled on its later calls, so no call blocks on the
        /// handshake.
        /// </summary>
        protected Task sslAuthTask;

        protected DateTime sslAuthStarted;

        /// <summary>
        /// Moves None → Started → Finished or Failed; AbortConnection sets it back to None so the
        /// next InitStream starts a new handshake.
        /// </summary>
        protected SslAuthState sslAuthState;

        /// <summary>
        /// Chooses AuthenticateAsServerAsync or AuthenticateAsClientAsync, and in ValidateClient
        /// allows a peer without a certificate only on the server side.
        /// </summary>
        public bool IsServer
        {
            get;
            set;
        } = true;


        /// <summary>
        /// Null until stream setup succeeds, then either the raw network stream or the
        /// authenticated sslStream; InitStream returns true as soon as this is set.
        /// </summary>
        protected Stream ClientStream;

        /// <summary>
        /// Count 1 makes it a mutex, and SemaphoreSlim is not reentrant: code that holds it must
        /// release it before calling AbortConnection, which waits on it again.
        /// </summary>
        protected SemaphoreSlim _semaphore = new SemaphoreSlim(1, 1);

        /// <summary>
        /// Received but not yet consumed input; only the first commandbuffer_len bytes are valid.
        /// </summary>
        protected byte[] commandbuffer = new byte[10240];

        protected int commandbuffer_len;

        /// <summary>
        /// Extra room added whenever commandbuffer grows, so later reads do not resize it again at
        /// once.
        /// </summary>
        protected int commandbuffer_delta = 10240;

        protected DateTime CreateTime = DateTime.Now;

        /// <summary>
        /// Set by ConnectAsync and by each read that returned data; writes do not touch it.
        /// </summary>
        protected DateTime LastSuccessfulIO = DateTime.Now;

        protected DateTime LastOutputSent = DateTime.MinValue;

        /// <summary>
        /// Seconds without a successful read after which the packet layer aborts the connection.
        /// </summary>
        public int ConnectionTimeout = 90;

        public string Name = "";

        /// <summary>
        /// Stays -1 unless a constructor supplies an ID.
        /// </summary>
        public long ConnectionID = -1L;


        /// <summary>
        /// The setter reads aSettings.SslTimeout, so a null value throws a NullReferenceException.
        /// </summary>
        public BaseSettings Settings
        {
            get { return fSettings; }
            set { SetSettings(value); }
        }

        public bool UseSSL
        {
            get;
            set;
        }

        public TcpClient Client
        {
            get;
            set;
        }

        public DateTime? LastConnected
        {
            get;
            protected set;
        }

        public OnAbortConnectionDelegate OnAbortConnection;

        // Name, unter dem der Server verbunden wurde (Prüfung seines Zertifikats)
        protected string TargetHost = "";

        public BaseConnection()
        {
        }

        public BaseConnection(TcpClient connection, long aConnectionID) : this()
        {
            this.Client = connection;
            this.ConnectionID = aConnectionID;
        }

        /// <summary>
        /// An empty or null file name leaves the default SslCertificateFile in place.
        /// </summary>
        public BaseConnection(TcpClient connection, long aConnectionID, string aSslCertFile) : this(connection, aConnectionID)
        {
            if (!String.IsNullOrEmpty(aSslCertFile))
            {
                SslCertificateFile = aSslCertFile;
            }
        }

        /// <summary>
        /// The password is taken only together with a non-empty file name; otherwise both defaults
        /// stay.
        /// </summary>
        public BaseConnection(TcpClient connection, long aConnectionID, string aSslCertFile, string aSslCertificatePwd) : this(connection, aConnectionID)
        {
            if (!String.IsNullOrEmpty(aSslCertFile))
            {
                SslCertificateFile = aSslCertFile;
                SslCertificatePwd = aSslCertificatePwd;
            }
        }

        protected virtual void SetSettings(BaseSettings aSettings)
        {
            fSettings = aSettings;
            this.sslTimeout = aSettings.SslTimeout;
        }

        /// <summary>
        /// Only opens the socket and does no stream setup; that happens on the first ReadInput or
        /// WriteOutput. Any connect exception gives false. LastConnected is set before the attempt,
        /// so it also records failed attempts.
        /// </summary>
        protected virtual bool Connect(string aHost, int aPort)
        {
            _semaphore.Wait();
            try
            {
                Client = new TcpClient();
                TargetHost = aHost;
                try
                {
                    LastConnected = DateTime.Now;
                    Client.Connect(aHost, aPort);
                    return true;
                }
                catch (Exception)
                {
                    return false;
                }
            }
            finally
            {
                _semaphore.Release();
            }
        }

        /// <summary>
        /// Connects and then finishes the stream setup, including the whole TLS handshake, before
        /// returning. If setup gives false, the connection is aborted after the semaphore is
        /// released. An exception returns false straight from the inner catch, so it skips that
        /// abort.
        /// </summary>
        protected virtual async Task<bool> ConnectAsync(string aHost, int aPort, CancellationToken ct = default(CancellationToken))
        {
            WriteLog("Debug", "BaseConnection.ConnectAsync", "called", LogLevels.DebugInfo1);
            bool f = false;
            await _semaphore.WaitAsync();
            try
            {
                Client = new TcpClient();
                TargetHost = aHost;
                try
                {
                    LastConnected = DateTime.Now;
                    await Client.ConnectAsync(aHost, aPort, ct);
                    this.LastSuccessfulIO = DateTime.Now;

                    f = await InitStreamAsync();
                }
                catch (Exception)
                {
                    return false;
                }
            }
            finally
            {
                _semaphore?.Release();
            }

            // Called outside the semaphore block because AbortConnection waits on _semaphore
            // itself.
            if (!f)
            {
                AbortConnection();
            }

            WriteLog("Debug", "BaseConnection.ConnectAsync", "finished: " + f, LogLevels.DebugInfo1);
            return f;
        }

        /// <summary>
        /// TcpClient.Connected reports the state seen at the last socket operation, so it can stay
        /// true after the peer has gone until a read or write fails.
        /// </summary>
        public virtual bool IsConnected()
        {
            if (Client == null) return false;

            return Client.Connected;
        }

        public virtual void CloseConnection()
        {
            AbortConnection();
        }

        /// <summary>
        /// Closes the streams and the socket and resets the TLS state, checking each for null so
        /// that repeated calls do nothing harmful. OnAbortConnection is raised while _semaphore is
        /// still held, so a handler must not call members that wait on it.
        /// </summary>
        public virtual void AbortConnection()
        {
            _semaphore.Wait();
            try
            {
                if (ClientStream != null)
                {
                    try
                    {
                        ClientStream.Close();
                        ClientStream.Dispose();
                    }
                    catch (Exception ex)
                    {
                        WriteLog("Error", "Baseconnection.AbortConnection", ex.Message + Environment.NewLine + ex.StackTrace, 0);
                    }
                    ClientStream = null;
                }

                if (sslStream != null)
                {
                    try
                    {
                        sslStream.Close();
                        sslStream.Dispose();
                    }
                    catch (Exception ex)
                    {
                        WriteLog("Error", "Baseconnection.AbortConnection", ex.Message + Environment.NewLine + ex.StackTrace, 0);
                    }
                    sslStream = null;
                }
                sslAuthState = SslAuthState.None;
                sslAuthTask = null;

                if (Client != null)
                {
                    if (Client.Connected)
                    {
                        // Linger on with a zero timeout makes Close drop unsent data and reset the
                        // connection instead of a graceful shutdown.
                        Client.Client.LingerState = new System.Net.Sockets.LingerOption(true, 0);
                    }
                    Client.Close();
                    Client.Dispose();
                }
                Client = null;

                if (OnAbortConnection != null)
                {
                    OnAbortConnection(this);
                }
            }
            finally
            {
                _semaphore.Release();
            }
        }

        /// <summary>
        /// Polled step by step: it returns true only once ClientStream is usable, and it sets
        /// aAbort when the TLS setup has failed. For TLS, the first call starts the handshake and
        /// returns false, and later calls check the task. Once the state is Failed, no branch
        /// matches and every call returns false without setting aAbort.
        /// </summary>
        private bool InitStream(ref bool aAbort)
        {
            bool f = false;

            aAbort = false;

            if (Client == null) return false;

            if (ClientStream == null)
            {
                // Plain TCP is used only when no certificate file is set and UseSSL is false.
                if (SslCertificateFile == "" && !UseSSL)
                {
                    WriteLog("Info", "BaseConnection.InitStream", "Init non SSL connection", 10);
                    ClientStream = Client.GetStream();
                    f = true;
                }
                else if (sslAuthState == SslAuthState.None)
                {
                    WriteLog("Info", "BaseConnection.InitStream", "Init SSL connection", 10);
                    // A load failure is only logged; server authentication then starts with a null
                    // certificate, and an exception thrown while starting it is handled below.
                    if (SslCertificate == null && SslCertificateFile != "")
                    {
                        try
                        {
                            WriteLog("Debug", "BaseConnection.InitStream", "Load certificate: " + SslCertificateFile, LogLevels.DebugInfo1);
                            SslCertificate = new X509Certificate2(SslCertificateFile, SslCertificatePwd);
                        }
                        catch (Exception ex)
                        {
                            WriteLog("Error", "BaseConnection.InitStream", ex.Message + Environment.NewLine + ex.StackTrace, 0);
                            SslCertificate = null;
                        }
                    }

                    sslStream = new SslStream(Client!.GetStream(), false, new RemoteCertificateValidationCallback(ValidateClient), null);
                    try
                    {
                        sslAuthStarted = DateTime.Now;
                        if (IsServer)
                        {
                            // No client certificate is required and revocation is not checked.
                            sslAuthTask = sslStream.AuthenticateAsServerAsync(SslCertificate!, false, false);
                        }
                        else
                        {
                            // Without a TargetHost, as for a connection handed in through a
                            // constructor, the peer's IP address string is used as the name to
                            // validate.
                            sslAuthTask = sslStream.AuthenticateAsClientAsync(TargetHost != "" ? TargetHost : ((IPEndPoint)Client.Client.RemoteEndPoint!).Address.ToString());
                        }
                        WriteLog("Debug", "BaseConnection.InitStream", "SSL auth task (" + sslAuthTask.Id + ") started in: " + (DateTime.Now - sslAuthStarted), LogLevels.DebugInfo1);

                        sslAuthState = SslAuthState.Started;
                    }
                    catch (Exception e)
                    {
                        WriteLog("Error", "BaseConnection.InitStream", e.Message, 0);
                        if (e.InnerException != null)
                        {
                            WriteLog("Error", "BaseConnection.InitStream", "(Inner Exception): " + e.InnerException.Message, 0);
                        }
                        sslAuthState = SslAuthState.Failed;
                        aAbort = true;
                    }
                }
                else if (sslAuthState == SslAuthState.Started && sslAuthTask != null)
                {
                    StringBuilder sb = new StringBuilder();
                    if (sslAuthTask.Status == TaskStatus.RanToCompletion)
                    {
                        ClientStream = sslStream;
                        WriteLog("Debug", "BaseConnection.InitStream", "SSL auth task (" + sslAuthTask.Id + ") successfull after: " + (DateTime.Now - sslAuthStarted), LogLevels.DebugInfo1);
                        sslAuthState = SslAuthState.Finished;
                        f = true;
                    }
                    else if (sslAuthTask.Status == TaskStatus.Faulted)
                    {
                        sb = new StringBuilder();
                        sb.Append("SSL auth task (" + sslAuthTask.Id + ") failed after: ").Append(DateTime.Now - sslAuthStarted);
                        sb.AppendLine();
                        if (sslAuthTask.Exception != null)
                        {
                            sb.Append("-> ").AppendLine(sslAuthTask.Exception.Message);
                            foreach (Exception e in sslAuthTask.Exception.InnerExceptions)
                            {
                                sb.Append("--> ").AppendLine(e.Message);
                                if (e.InnerException != null)
                                {
                                    sb.Append("---> ").Append(e.InnerException.Message);
                                }
                            }
                        }
                        WriteLog("Error", "BaseConnection.InitStream", sb.ToString(), LogLevels.ERROR);

                        sslAuthState = SslAuthState.Failed;
                        aAbort = true;
                    }
                    else if (sslAuthStarted.AddSeconds(sslTimeout) < DateTime.Now)
                    {
                        sb = new StringBuilder();
                        sb.Append("SSL auth task (" + sslAuthTask.Id + ") timeout: ").Append(DateTime.Now - sslAuthStarted);
                        sb.Append(" - Current task-state: ").Append(sslAuthTask.Status);
                        WriteLog("Error", "BaseConnection.InitStream", sb.ToString(), LogLevels.ERROR);

                        sslStream.Dispose();
                        sslAuthState = SslAuthState.Failed;
                        aAbort = true;
                    }
                }
            }
            else
            {
                f = true;
            }

            return f;
        }

        /// <summary>
        /// Awaits the whole handshake in one call and needs no further polling. On failure it
        /// disposes sslStream and returns false, leaving the abort to the caller; ConnectAsync does
        /// this. It never applies sslTimeout.
        /// </summary>
        private async Task<bool> InitStreamAsync()
        {
            bool result = false;

            if (Client == null) return false;

            if (ClientStream == null)
            {
                if (SslCertificateFile == "" && !UseSSL)
                {
                    WriteLog("Info", "BaseConnection.InitStream", "Init non SSL connection", 10);
                    ClientStream = Client.GetStream();
                    result = true;
                }
                else if (sslAuthState == SslAuthState.None)
                {
                    WriteLog("Info", "BaseConnection.InitStream", "Init SSL connection", 10);
                    if (SslCertificate == null && SslCertificateFile != "")
                    {
                        try
                        {
                            WriteLog("Debug", "BaseConnection.InitStream", "Load certificate: " + SslCertificateFile, LogLevels.DebugInfo1);
                            SslCertificate = new X509Certificate2(SslCertificateFile, SslCertificatePwd);
                        }
                        catch (Exception ex)
                        {
                            WriteLog("Error", "BaseConnection.InitStream", ex.Message + Environment.NewLine + ex.StackTrace, 0);
                            SslCertificate = null;
                        }
                    }

                    sslStream = new SslStream(Client!.GetStream(), false, new RemoteCertificateValidationCallback(ValidateClient), null);
                    try
                    {
                        sslAuthStarted = DateTime.Now;
                        if (IsServer)
                        {
                            await sslStream.AuthenticateAsServerAsync(SslCertificate!, false, false);
                        }
                        else
                        {
                            await sslStream.AuthenticateAsClientAsync(TargetHost != "" ? TargetHost : ((IPEndPoint)Client.Client.RemoteEndPoint!).Address.ToString());
                        }

                        ClientStream = sslStream;
                        WriteLog("Debug", "BaseConnection.InitStream", "SSL auth successfull after: " + (DateTime.Now - sslAuthStarted), LogLevels.DebugInfo1);
                        sslAuthState = SslAuthState.Finished;
                        result = true;
                    }
                    catch (Exception e)
                    {
                        WriteLog("Error", "BaseConnection.InitStream", "SSL auth failed: " + e.Message, 0);
                        if (e.InnerException != null)
                        {
                            WriteLog("Error", "BaseConnection.InitStream", "(Inner Exception): " + e.InnerException.Message, 0);
                        }
                        sslAuthState = SslAuthState.Failed;
                        sslStream.Dispose();
                        sslStream = null;
                    }
                }
            }
            else
            {
                result = true;
            }

            return result;
        }

        /// <summary>
        /// Certificate callback for both roles: any policy error rejects the peer, except that a
        /// server accepts a client that sent no certificate.
        /// </summary>
        public bool ValidateClient(object sender, X509Certificate? certificate, X509Chain? chain, SslPolicyErrors sslPolicyErrors)
        {
            WriteLog("Debug", "BaseConnection.ValidateClient", sslPolicyErrors.ToString(), LogLevels.DebugInfo1);
            // der Server verlangt kein Client-Zertifikat
            return sslPolicyErrors == SslPolicyErrors.None || (IsServer && sslPolicyErrors == SslPolicyErrors.RemoteCertificateNotAvailable);
        }

        /// <summary>
        /// Appends all readable bytes to commandbuffer and returns true only if at least one byte
        /// arrived. Any exception, and a failed TLS setup, aborts the connection after the
        /// semaphore is released and returns false.
        /// </summary>
        protected virtual bool ReadInput()
        {
            bool f = false;
            bool abort = false;
            _semaphore.Wait();

            try
            {
                // Poll with timeout 0 checks without waiting; it is also true when the peer has
                // closed, in which case nothing is read.
                if (InitStream(ref abort) && Client!.Client!.Poll(0, SelectMode.SelectRead))
                {
                    byte[] buffer = new byte[1024];
                    int read = -1;

                    if (ClientStream is SslStream ssl)
                    {
                        do
                        {
                            // Each TLS read may wait up to 10 ms; a cancellation counts as 0 bytes
                            // and ends the loop, as does a read returning 0 at end of stream.
                            using var cts = new CancellationTokenSource(TimeSpan.FromMilliseconds(10));
                            try
                            {
                                read = ssl.ReadAsync(buffer, 0, buffer.Length, cts.Token).GetAwaiter().GetResult();
                            }
                            catch (OperationCanceledException)
                            {
                                read = 0;
                            }

                            if (read > 0)
                            {
                                // Example: with 10000 bytes held and 1024 read, 11024 exceeds
                                // 10240, so the buffer grows to 10000 + 1024 + 10240 = 21264
                                // bytes.
                                if (commandbuffer_len + read > commandbuffer.Length)
                                {
                                    Array.Resize(ref commandbuffer, commandbuffer_len + read + commandbuffer_delta);
                                    WriteLog("Debug", "BaseConnection.ReadInput", "Inputbuffer too short -> resized (" + commandbuffer.Length + " b)", LogLevels.ERROR);
                                }

                                Array.Copy(buffer, 0, commandbuffer, commandbuffer_len, read);
                                commandbuffer_len += read;
                                f = true;
                                LastSuccessfulIO = DateTime.Now;
                            }
                        } while (read > 0);

                    }
                    else
                    {
                        // Plain path: reads while the socket reports pending bytes, growing the
                        // scratch buffer to at least that count so that one Read can take them
                        // all.
                        while (Client.Available > 0)
                        {
                            if (buffer.Length < Client.Available)
                            {
                                Array.Resize(ref buffer, Client.Available);
                            }

                            read = ClientStream.Read(buffer, 0, buffer.Length);

                            if (commandbuffer_len + read > commandbuffer.Length)
                            {
                                Array.Resize(ref commandbuffer, commandbuffer_len + read + commandbuffer_delta);
                                WriteLog("Debug", "BaseConnection.ReadInput", "Inputbuffer too short -> resized (" + commandbuffer.Length + " b)", LogLevels.ERROR);
                            }

                            Array.Copy(buffer, 0, commandbuffer, commandbuffer_len, read);
                            commandbuffer_len += read;
                            f = true;
                            LastSuccessfulIO = DateTime.Now;
                        }
                    }
                }
            }
            catch (Exception)
            {
                abort = true;
            }
            finally
            {
                _semaphore.Release();
            }

            if (abort)
            {
                AbortConnection();
                f = false;
            }

            return f;
        }

        protected bool WriteOutput(string aOutput)
        {
            WriteLog("Debug", "BaseConnection.WriteOutput", "Output -> " + aOutput, LogLevels.DebugInfo3);

            // Characters outside ASCII are sent as '?' by Encoding.ASCII.
            var output = Encoding.ASCII.GetBytes(aOutput);

            return WriteOutput(output);
        }

        /// <summary>
        /// Returns true only when the bytes were written. f first serves as the abort flag for
        /// InitStream, so a failed TLS setup or a write exception aborts the connection. While a
        /// handshake is still pending, it returns false and leaves the connection open.
        /// </summary>
        protected bool WriteOutput(byte[] aOutput)
        {
            bool f = false;

            _semaphore.Wait();

            try
            {
                WriteLog("Verbose", "BaseConnection.WriteOutput", "Output -> " + BitConverter.ToString(aOutput), LogLevels.Verbose1);
                if (InitStream(ref f))
                {
                    ClientStream.Write(aOutput, 0, aOutput.Length);
                    LastOutputSent = DateTime.Now;
                    return true;
                }
            }
            catch (Exception)
            {
                WriteLog("Error", "BaseConnection.WriteOutput", "Connection broken -> Close socket", LogLevels.DebugInfo1);
                f = true;
            }
            finally
            {
                _semaphore.Release();
            }

            if (f)
            {
                AbortConnection();
            }

            return false;
        }

        /// <summary>
        /// Uses the polling InitStream as well, so an async write also advances a pending handshake
        /// by one step instead of awaiting it.
        /// </summary>
        protected async Task<bool> WriteOutputAsync(byte[] aOutput)
        {
            bool abort = false;

            await _semaphore.WaitAsync();

            try
            {
                WriteLog("Verbose", "BaseConnection.WriteOutputAsync", "Output -> " + BitConverter.ToString(aOutput), LogLevels.Verbose1);
                if (InitStream(ref abort))
                {
                    await ClientStream.WriteAsync(aOutput, 0, aOutput.Length);
                    this.LastOutputSent = DateTime.Now;
                    return true;
                }
            }
            catch (Exception)
            {
                WriteLog("Error", "BaseConnection.WriteOutput", "Connection broken -> Close socket", LogLevels.DebugInfo1);
                abort = true;
            }
            finally
            {
                _semaphore.Release();
            }

            if (abort)
            {
                AbortConnection();
            }


            return false;
        }
        public abstract void Process();

        public abstract Task ProcessAsync(CancellationToken ct = default(CancellationToken));
        /// <summary>
        /// Throws NotSupportedException; the packet layer overrides it with a queue.
        /// </summary>
        public virtual void EnqueuePacket(BasePacket aPacket)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Empty when there is no client; otherwise one line of tab-separated fields (ID, StdLogId,
        /// remote IP, CreateTime) with a line break at the end.
        /// </summary>
        public override string ToString()
        {
            if (this.Client == null)
            {
                return "";
            }

            StringBuilder sb = new StringBuilder();

            // The IP field stays empty when the socket is gone or the remote address is missing.
            var ep = (this.Client.Client != null) ? (IPEndPoint)this.Client.Client.RemoteEndPoint : null;


            sb.Append("ID: ");
            sb.Append(this.ConnectionID);
            sb.Append("\t");

            sb.Append(this.StdLogId);
            sb.Append("\t");

            sb.Append("IP: ");
            if (ep != null && ep.Address != null)
            {
                sb.Append(ep.Address.ToString());
            }
            sb.Append("\t");

            sb.Append("Established: ");
            sb.Append(this.CreateTime);

            sb.AppendLine();
            return sb.ToString();
        }
    }
}
