/*
 * Adds packet framing for one packet type T on top of BaseConnection. Each Process or ProcessAsync
 * call sends at most one queued packet, reads input and cuts commandbuffer into packets with
 * ParseInputBuffer. It then handles the received packets and aborts the connection when nothing
 * was read within ConnectionTimeout seconds. Parsed packets are kept in RcvPackets and handled in
 * arrival order, or, with IgnorePacketBuffer set, handled at once while parsing. The send queue
 * and the received list each have their own semaphore, apart from the stream semaphore of the base
 * class.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

namespace CYBERO.Utils.Networking
{
    public abstract class BasePacketConnection<T> : BaseConnection where T : BasePacket, new()
    {
        /// <summary>
        /// When true, ParseInputBuffer hands each parsed packet straight to ProcessPacket and
        /// ignores its result; RcvPackets then stays empty, and ReadInput logs a packet count for
        /// each read.
        /// </summary>
        protected bool IgnorePacketBuffer;

        /// <summary>
        /// Oldest packet at index 0; guarded by _rcvPacketsSemaphore.
        /// </summary>
        protected List<T> RcvPackets = new List<T>(10);

        protected SemaphoreSlim _rcvPacketsSemaphore = new SemaphoreSlim(1, 1);

        /// <summary>
        /// Filled by EnqueuePacket and drained one packet per Process call, so five queued packets
        /// need five calls.
        /// </summary>
        protected Queue<T> sendQueue = new Queue<T>();

        protected SemaphoreSlim _sendQueueSemaphore = new SemaphoreSlim(1, 1);

        public BasePacketConnection()
        {
        }

        public BasePacketConnection(TcpClient connection, long aConnectionID) : base(connection, aConnectionID)
        {
        }

        public BasePacketConnection(TcpClient connection, long aConnectionID, string aSslCertFile) : base(connection, aConnectionID, aSslCertFile)
        {
        }

        public BasePacketConnection(TcpClient connection, long aConnectionID, string aSslCertFile, string aSslCertificatePwd) : base(connection, aConnectionID, aSslCertFile, aSslCertificatePwd)
        {
        }

        /// <summary>
        /// Runs one cycle in a fixed order: send, read and parse, handle, timeout check.
        /// OnSendQueuedPacketFailed runs while _sendQueueSemaphore is held, so an override must not
        /// call EnqueuePacket, which waits on that same non-reentrant semaphore.
        /// </summary>
        public override void Process()
        {
            _sendQueueSemaphore.Wait();
            try
            {
                if (sendQueue.Count > 0)
                {
                    WriteLog("Info", "BasePacketConnection.Process", "Send queued packet. Count: " + sendQueue.Count, LogLevels.DebugInfo1);
                    // The packet leaves the queue before the send, so a failed send is not retried
                    // here; only OnSendQueuedPacketFailed gets the packet.
                    var packet = sendQueue.Dequeue();
                    if (!SendPacket(packet))
                    {
                        OnSendQueuedPacketFailed(packet);
                    }
                }
            }
            finally
            {
                _sendQueueSemaphore.Release();
            }

            if (ReadInput())
            {
                ProcessPackets();
            }

            // Only reads and connects refresh LastSuccessfulIO, so a connection that only sends is
            // closed after ConnectionTimeout seconds (90 by default).
            if (LastSuccessfulIO < DateTime.Now.AddSeconds(-1 * ConnectionTimeout))
            {
                WriteLog("Info", "BasePacketConnection.Process", "Inactive connection since " + (DateTime.Now - LastSuccessfulIO) + " -> Close socket", LogLevels.DebugInfo1);
                AbortConnection();
            }
        }

        /// <summary>
        /// Handles packets in order and stops after the first one whose handler returns false. That
        /// packet is still removed, and the rest wait for the next call. With the default
        /// ProcessPacket, one packet is handled per call.
        /// </summary>
        protected virtual bool ProcessPackets()
        {
            bool result = true;

            _rcvPacketsSemaphore.Wait();

            try
            {
                DateTime dtStart = DateTime.Now;
                int cnt_pkg = 0;
                while (RcvPackets.Count > 0 & result)
                {
                    cnt_pkg++;
                    T packet = RcvPackets[0];
                    try
                    {
                        result = ProcessPacket(packet);
                    }
                    catch (Exception exception)
                    {
                        // An exception leaves result unchanged, so the loop moves on to the next
                        // packet.
                        WriteLog("Error", "BasePacketConnection.ProcessPackets", exception.Message + Environment.NewLine + exception.StackTrace, LogLevels.DebugInfo1);
                    }

                    // Removed even after an exception, so a packet that throws is not handled
                    // again.
                    RcvPackets.RemoveAt(0);
                }
                WriteLog("Debug", "BasePacketConnection.ProcessPackets", "Packets processed: " + cnt_pkg + " in " + (DateTime.Now - dtStart), LogLevels.DebugInfo1);
            }
            finally
            {
                _rcvPacketsSemaphore.Release();
            }

            return result;
        }

        protected virtual bool ProcessPacket(T packet)
        {
            return false;
        }

        /// <summary>
        /// Same cycle as Process; the queued packet is still sent with the synchronous SendPacket.
        /// </summary>
        public override async Task ProcessAsync(CancellationToken ct = default(CancellationToken))
        {
            await _sendQueueSemaphore.WaitAsync();
            try
            {
                if (sendQueue.Count > 0)
                {
                    WriteLog("Info", "BasePacketConnection.Process", "Send queued packet. Count: " + sendQueue.Count, LogLevels.DebugInfo1);
                    var packet = sendQueue.Dequeue();
                    if (!SendPacket(packet))
                    {
                        OnSendQueuedPacketFailed(packet);
                    }
                }
            }
            finally
            {
                _sendQueueSemaphore.Release();
            }

            if (ReadInput())
            {
                ProcessPacketsAsync();
            }

            if (LastSuccessfulIO < DateTime.Now.AddSeconds(-1 * ConnectionTimeout))
            {
                WriteLog("Info", "BasePacketConnection.Process", "Inactive connection since " + (DateTime.Now - LastSuccessfulIO) + " -> Close socket", LogLevels.DebugInfo1);
                AbortConnection();
            }
        }

        /// <summary>
        /// Same rules as ProcessPackets, but the default ProcessPacketAsync returns true, so all
        /// packets are handled in one pass.
        /// </summary>
        protected virtual async Task<bool> ProcessPacketsAsync()
        {
            bool result = true;

            await _rcvPacketsSemaphore.WaitAsync();

            try
            {
                DateTime dtStart = DateTime.Now;
                int cnt_pkg = 0;
                while (RcvPackets.Count > 0 & result)
                {
                    cnt_pkg++;
                    T x = RcvPackets[0];
                    try
                    {
                        result = await ProcessPacketAsync(x);
                    }
                    catch (Exception e)
                    {
                        WriteLog("Error", "BasePacketConnection.ProcessPacketsAsync", e.Message + Environment.NewLine + e.StackTrace, LogLevels.DebugInfo1);
                    }

                    RcvPackets.RemoveAt(0);
                }
                WriteLog("Debug", "BasePacketConnection.ProcessPacketsAsync", "Packets processed: " + cnt_pkg + " in " + (DateTime.Now - dtStart), LogLevels.DebugInfo1);
            }
            finally
            {
                _rcvPacketsSemaphore?.Release();
            }

            return result;
        }

        protected virtual Task<bool> ProcessPacketAsync(T packet)
        {
            return Task.FromResult(true);
        }

        public bool SendPacket(BasePacket aPacket)
        {
            return WriteOutput(aPacket);
        }

        public async Task<bool> SendPacketAsync(BasePacket aPacket)
        {
            return await WriteOutputAsync(aPacket);
        }

        /// <summary>
        /// The cast throws InvalidCastException for a packet that is not a T.
        /// </summary>
        public override void EnqueuePacket(BasePacket aPacket)
        {
            _sendQueueSemaphore.Wait();

            try
            {
                sendQueue.Enqueue((T)aPacket);
            }
            finally
            {
                _sendQueueSemaphore.Release();
            }
        }

        /// <summary>
        /// Returns a copy in queue order, taken without waiting on _sendQueueSemaphore.
        /// </summary>
        public List<T> GetQueuedPacketsWithoutLock()
        {
            List<T> result = new List<T>();
            result.AddRange(sendQueue);
            return result;
        }

        /// <summary>
        /// Called with a packet that has already been dequeued and failed to send; does nothing by
        /// default.
        /// </summary>
        protected virtual void OnSendQueuedPacketFailed(T aPacket)
        {
        }

        /// <summary>
        /// Sends the packet's Buffer, that is, whatever GetBuffer returns.
        /// </summary>
        protected bool WriteOutput(BasePacket aPacket)
        {
            WriteLog("Debug", "BasePacketConnection.WriteOutput", "Output packet -> " + aPacket.ToString(), LogLevels.DebugInfo3);
            return WriteOutput(aPacket.Buffer);
        }
        protected async Task<bool> WriteOutputAsync(BasePacket aPacket)
        {
            WriteLog("Debug", "BasePacketConnection.WriteOutputAsync", "Output packet -> " + aPacket.ToString(), LogLevels.DebugInfo3);
            return await WriteOutputAsync(aPacket.Buffer);
        }
        /// <summary>
        /// After the base read appends bytes, it cuts off parsed packets one by one and shifts the
        /// rest to the front. Example: with 30 bytes held and a 12-byte packet, the last 18 bytes
        /// move to index 0 and commandbuffer_len becomes 18. It returns true if at least one parse
        /// step consumed bytes.
        /// </summary>
        protected override bool ReadInput()
        {
            if (base.ReadInput())
            {
                bool newpacket_rcvd = false;

                DateTime dtStart = DateTime.Now;
                int parsedext = ParseInputBuffer();
                int packets = 0;
                while (parsedext > 0)
                {
                    packets++;
                    for (int i = 0; i < commandbuffer_len - parsedext; i++)
                    {
                        commandbuffer[i] = commandbuffer[i + parsedext];
                    }

                    commandbuffer_len -= parsedext;

                    newpacket_rcvd = true;
                    // Stops parsing once the buffer is empty, so ParseInputBuffer never runs on
                    // zero bytes.
                    if (commandbuffer_len > 0)
                    {
                        parsedext = ParseInputBuffer();
                    }
                    else
                    {
                        parsedext = 0;
                    }
                }
                if (IgnorePacketBuffer)
                {
                    WriteLog("Debug", "BasePacketConnection.ReadInput", "Packets processed: " + packets + " in " + (DateTime.Now - dtStart), LogLevels.DebugInfo1);
                }

                return newpacket_rcvd;
            }

            return false;
        }

        /// <summary>
        /// Returns how many bytes to drop from the front of commandbuffer: 0 while the packet is
        /// incomplete, otherwise the packet's Buffer length, capped at commandbuffer_len. A
        /// ParseError, including a Parse exception, still drops that many bytes but keeps no
        /// packet. A zero-length Buffer returns 0 and stops the parse loop.
        /// </summary>
        protected virtual int ParseInputBuffer()
        {
            T newpkg = new T();
            PacketParseResult x = PacketParseResult.ParseError;
            try
            {
                x = newpkg.Parse(commandbuffer, commandbuffer_len);
            }
            catch (Exception e)
            {
                WriteLog("Error", "BasePacketConnection.ParseInputbuffer", e.Message + Environment.NewLine + e.StackTrace + Environment.NewLine + "Input <- " + BitConverter.ToString(commandbuffer, 0, commandbuffer_len), LogLevels.ERROR);
            }

            if (x == PacketParseResult.Incomplete)
            {
                return 0;
            }

            WriteLog("Verbose", "BasePacketConnection.ParseInputbuffer", "Input <- " + BitConverter.ToString(newpkg.Buffer), LogLevels.Verbose1);
            WriteLog("Debug", "BasePacketConnection.ParseInputbuffer", "Input packet <- " + newpkg.ToString(), LogLevels.DebugInfo3);

            if (x == PacketParseResult.OK)
            {
                // Handled here directly, without _rcvPacketsSemaphore, and the ProcessPacket
                // result is not used.
                if (IgnorePacketBuffer)
                {
                    ProcessPacket(newpkg);
                }
                else
                {
                    _rcvPacketsSemaphore.Wait();
                    try
                    {
                        RcvPackets.Add(newpkg);
                    }
                    finally
                    {
                        _rcvPacketsSemaphore.Release();
                    }
                }
            }

            // Example: a 12-byte packet with 30 bytes held returns 12; a fresh 8-byte buffer after
            // a failed parse with 5 bytes held returns 5.
            return Math.Min(newpkg.Buffer.Length, commandbuffer_len);
        }
    }
}
