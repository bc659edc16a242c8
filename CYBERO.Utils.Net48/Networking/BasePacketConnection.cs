/*
 * Adds packet framing on top of BaseConnection, for a packet type T that can be created empty.
 * Each Process call sends at most one queued outgoing packet and reads the available bytes. It
 * cuts as many complete packets as it can from the front of commandbuffer, then hands the stored
 * packets to the subclass's ProcessPacket in arrival order. Finally it aborts the connection if no
 * bytes arrived within ConnectionTimeout. Received packets either wait in RcvPackets or, with
 * IgnorePacketBuffer, are handled during parsing.
 */
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Diagnostics;

namespace CYBERO.Utils.Networking
{
    public abstract class BasePacketConnection<T> : BaseConnection where T : BasePacket, new()
    {
        #region fields

        /// <summary>
        /// When true, parsed packets go straight to ProcessPacket inside ParseInputBuffer, and
        /// RcvPackets stays empty.
        /// </summary>
        protected bool IgnorePacketBuffer = false;
        protected List<T> RcvPackets = new List<T>(10); // Packetqueue
        /// <summary>
        /// Filled from other threads through EnqueuePacket, for example by
        /// ConnectionPool.Broadcast. Process drains it one packet per call, so n queued packets
        /// need n calls.
        /// </summary>
        protected Queue<T> sendQueue = new Queue<T>();

        #endregion


        #region ctor

        public BasePacketConnection()
        {
        }

        public BasePacketConnection(TcpClient connection, long aConnectionID) : base(connection, aConnectionID)
        {
        }

        public BasePacketConnection(TcpClient connection, long aConnectionID, string aSslCertFile) : base(connection, aConnectionID, aSslCertFile)
        {
        }

        #endregion


        #region override methods

        public override void Process()
        {
            // The same lock EnqueuePacket takes, so producers on other threads cannot modify the
            // queue while it is being drained.
            lock (sendQueue)
            {
                if (sendQueue.Count > 0)
                {
                    WriteLog("Info", "BasePacketConnection.Process", "Send queued packet. Count: " + sendQueue.Count.ToString(), LogLevels.DebugInfo1);
                    SendPacket(sendQueue.Dequeue());
                }
            }

            if (ReadInput())
            {
                ProcessPackets();
            }

            // Timeout check
            if (LastSuccessfulIO < DateTime.Now.AddSeconds(-1 * ConnectionTimeout))
            {
                WriteLog("Info", "BasePacketConnection.Process", "Inactive connection since " + (DateTime.Now - LastSuccessfulIO).ToString() + " -> Close socket", LogLevels.DebugInfo1);

                AbortConnection();
            }
        }
            
        #endregion


        #region virtual methods

        protected virtual bool ProcessPackets()
        {
            bool res = true;

            lock (RcvPackets)
            {
                DateTime now = DateTime.Now;
                int packets = 0;
                // Stops at the first packet for which ProcessPacket returns false and leaves the
                // rest for the next call. That packet itself is still removed. An exception keeps
                // res as it was, so the loop moves on to the next packet.
                while (RcvPackets.Count > 0 & res)
                {
                    packets++;
                    T packet = RcvPackets[0];

                    try
                    {
                        res = ProcessPacket(packet);
                    }
                    catch (Exception ex)
                    {
                        WriteLog("Error", "BasePacketConnection.ProcessPackets", ex.Message + Environment.NewLine + ex.StackTrace, LogLevels.DebugInfo1);
                    }

                    RcvPackets.RemoveAt(0);
                }
                WriteLog("Debug", "BasePacketConnection.ProcessPackets", "Packets processed: " + packets.ToString() + " in " + (DateTime.Now - now).ToString(), LogLevels.DebugInfo1);
            }
            
            return res;
        }

        #endregion


        #region abstract methods

        protected abstract bool ProcessPacket(T packet);

        #endregion


        #region methods

        public bool SendPacket(BasePacket aPacket)
        {
            return WriteOutput(aPacket);
        }

        public override void EnqueuePacket(BasePacket aPacket)
        {
            lock (sendQueue)
            {
                // Throws InvalidCastException for a packet that is not of type T.
                sendQueue.Enqueue((T)aPacket);
            }
        }

        protected bool WriteOutput(BasePacket aPacket)
        {
            lock (client)
            {
                WriteLog("Debug", "BasePacketConnection.WriteOutput", "Output packet -> " + aPacket.ToString(), LogLevels.DebugInfo3);

                return WriteOutput(aPacket.Buffer);
            }
        }

        /// <summary>
        /// Returns true only when at least one complete packet was cut from the buffer, not merely
        /// when bytes arrived. Example: 25 bytes held and a 10-byte first packet shift the
        /// remaining 15 bytes to index 0 and set the length to 15. The loop then parses again, and
        /// if that parse is incomplete, the 15 bytes wait for more input.
        /// </summary>
        protected override bool ReadInput()
        {
            if (base.ReadInput())
            {
                bool newpacket_rcvd = false;
                DateTime now = DateTime.Now;

                // Check buffer contents
                int parsedext = ParseInputBuffer();
                int packets = 0;
                while (parsedext > 0)
                {
                    packets++;
                    // Remove buffer
                    for (int i = 0; i < commandbuffer_len - parsedext; i++)
                        commandbuffer[i] = commandbuffer[(i + parsedext)];
                    // Fix stream len
                    commandbuffer_len -= parsedext;

                    newpacket_rcvd = true;

                    if (commandbuffer_len > 0) parsedext = ParseInputBuffer(); else parsedext = 0;
                }

                if(IgnorePacketBuffer) WriteLog("Debug", "BasePacketConnection.ReadInput", "Packets processed: " + packets.ToString() + " in " + (DateTime.Now - now).ToString(), LogLevels.DebugInfo1);
                return newpacket_rcvd;
            }
            else return false;
        }

        /// <summary>
        /// Returns how many bytes to drop from the front: 0 when the packet is incomplete,
        /// otherwise the parsed packet's Buffer length. A result other than OK or Incomplete still
        /// consumes those bytes but throws the packet away.
        /// </summary>
        protected virtual int ParseInputBuffer()
        {
            T packet = new T();

            PacketParseResult parsed = packet.Parse(commandbuffer, commandbuffer_len);

            if (parsed == PacketParseResult.Incomplete) return 0; // packet uncompleted
            else
            {
                WriteLog("Verbose", "BasePacketConnection.ParseInputbuffer", "Input <- " + BitConverter.ToString(packet.Buffer), LogLevels.Verbose1);
                WriteLog("Debug", "BasePacketConnection.ParseInputbuffer", "Input packet <- " + packet.ToString(), LogLevels.DebugInfo3);

                if (parsed == PacketParseResult.OK)
                {
                    if(IgnorePacketBuffer)
                    {
                        ProcessPacket(packet);
                    }
                    else
                    {
                        lock (RcvPackets)
                        {
                            RcvPackets.Add(packet);
                        }
                    }
                }
                return packet.Buffer.Length;
            }
        }

        #endregion
    }
}
