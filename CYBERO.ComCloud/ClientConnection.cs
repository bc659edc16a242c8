using System;
using System.Linq;
using System.Threading.Tasks;

using CYBERO.ComCloud;

using CYBERO.Utils;
using CYBERO.Utils.Networking;


namespace CYBERO.ComCloud
{
    /// <summary>
    /// This class implements the Application endpoint
    /// </summary>
    public class ClientConnection : BaseComCloudConnection
    {
        // reason for disconnect
        int DisconnectCode = 0;

        // applicationtype
        int AppType;

        // login of the endpoint at hello (push information waits for it)
        Task loginTask = Task.CompletedTask;

        // queued packets sent on this connection (they wait for their confirmation)
        readonly HashSet<ulong> sentQueuedPackets = new HashSet<ulong>();


        /// <summary>
        /// Callback to broadcast Clientconnected packet.
        /// </summary>
        public BroadcastCrossPacketDelegate OnBroadcastCrossPacket { get; set; }


        #region Logging
        /// <summary>
        /// Refine log message.
        /// Is called by logwriter. With "this" as sender, The real sender class can be found.
        /// Is used to add prefixes, write to databases etc.
        /// </summary>
        /// <param name="aType">Type of the message.</param>
        /// <param name="aFunction">Sender of the message.</param>
        /// <param name="aMsg">The message itself</param>
        /// <param name="aLoglevel">Importance of the message.</param>    
        protected override void WriteLog(string aType, string aFunction, string aMsg, int aLogLevel)
        {
            // Name is empty until SayHello has arrived, so earlier messages carry an empty prefix.
            aMsg = "( " + Name + ") " + aMsg;

            base.WriteLog(aType, aFunction, aMsg, aLogLevel);
        }
        #endregion // Logging


        /// <summary>
        /// CrossPacket processing for endpoints
        /// </summary>
        public override void Process()
        {
            base.Process();
            // Sends a heartbeat once no packet has been received or heartbeat sent for a minute.
            // For example, if the last packet was at 10:00:00, the first Process after 10:01:00
            // sends one. Nothing is sent before SayHello has set Name.
            if (LastHeartbeat.AddMinutes(1) < DateTime.Now && Name != "")
            {
                SendHeartbeat();
            }
        }


        #region Implement Abstract functions
        /// <summary>
        /// Handles the processing of data packets received from cross
        /// </summary>
        /// <returns>Boolean value indicating if packet has been handled</returns>
        protected override bool ProcessPacket(CrossPacket packet)
        {
            bool res = true;

            // Any received packet counts as a sign of life and postpones the next heartbeat.
            LastHeartbeat = DateTime.Now;

            // New endpoint
            if (packet.Command == CrossPacket.CrossPacketTypes.CrossSayHello)
            {
                // The SayHello identifier becomes Name, which is the key for the client register
                // and the database entries of this endpoint.
                Name = packet.Identifier;
                AppType = packet.AppType;
               
                WriteLog(LogTypes.Debug, "ClientConnection.ProcessPacket", "New client connection: " + Name, LogLevels.DebugInfo1);

                WriteOutput(CrossPacket.CreateSayHelloResponse());

                // register client
                clientRegister.SetClient(Name, packet.AppType, 0, this);

                if (OnBroadcastCrossPacket != null) OnBroadcastCrossPacket(CrossPacket.CreateClientConnected(Name, packet.AppType));

                // Clientconnected database entry and queues
                loginTask = Task.Run(() =>
                {
                    // Login and queue replay run on a pool thread. loginTask is kept so that
                    // SetPushInformation can wait until EndpointLogin has finished.
                    dbManager.EndpointLogin(Name, packet.AppType);
                    // Search queued packets
                    WriteLog(LogTypes.Debug, "ClientConnection.ProcessPacket", "Search for queued packets", LogLevels.DebugInfo1);
                    foreach (CrossPacket p in dbManager.GetQueue(packet.Identifier))
                    {
                        // A MessageID already sent on this connection is skipped, so a repeated
                        // queue scan does not write it twice.
                        if (!MarkQueuedPacketSent(p)) continue;
                        WriteLog(LogTypes.Debug, "ClientConnection.ProcessPacket", "Processing queued packet: " + p, LogLevels.DebugInfo1);
                        WriteOutput(p);
                    }
                });
            }

            else if (packet.Command == CrossPacket.CrossPacketTypes.CrossHeartbeat)
            {
                WriteOutput(CrossPacket.CreateHearbeatResponse());
            }

            // Stop endpoint
            else if (packet.Command == CrossPacket.CrossPacketTypes.CrossSayBye)
            {
                WriteLog(LogTypes.Debug, "ClientConnection.ProcessPacket", "Client connection closed: " + Name, LogLevels.DebugInfo1);
                // Code 1 marks an orderly goodbye. Any other abort leaves 0, and
                // EndpointDisconnect records the value.
                DisconnectCode = 1;
                AbortConnection();
            }


            else if (packet.Command == CrossPacket.CrossPacketTypes.CrossSetPushInformation)
            {
                WriteLog(LogTypes.Debug, "ClientConnection.ProcessPacket", "Set PUSH information", LogLevels.DebugInfo1);
                // Blocks until the login has finished, so push data is stored only after
                // EndpointLogin. If SayHello never came, the task is already complete. If the
                // login task failed, Wait rethrows its exception here as an AggregateException.
                loginTask.Wait();
                dbManager.SetPushInformation(Name, packet.DataString);
            }

            else if (packet.Command == CrossPacket.CrossPacketTypes.CrossSendData)
            {
                WriteLog(LogTypes.Debug, "ClientConnection.ProcessPacket", "SendData: " + packet.SrcIdentifier + " -> " + packet.DestIdentifier, LogLevels.DebugInfo1);
                clientRegister.RedirectPacket(packet);
            }

            else if (packet.Command == CrossPacket.CrossPacketTypes.CrossCallOnEndpoint)
            {
                WriteLog(LogTypes.Debug, "ClientConnection.ProcessPacket", "CallOnEndpoint " + packet.FunctionName + ": " + packet.SrcIdentifier + " -> " + packet.DestIdentifier, LogLevels.DebugInfo1);
                int success = clientRegister.RedirectPacket(packet);
                // The routing result goes back to the sender as the response byte. The cast keeps
                // only the low 8 bits of the int.
                WriteOutput(packet.CreateResponse((byte)success));
            }

            else if (packet.Command == CrossPacket.CrossPacketTypes.CrossCallOnEndpointAsync)
            {
                WriteLog(LogTypes.Debug, "ClientConnection.ProcessPacket", "CallOnEndpointAsync " + packet.FunctionName + ": " + packet.SrcIdentifier + " -> " + packet.DestIdentifier, LogLevels.DebugInfo1);
                int success = clientRegister.RedirectPacket(packet, true, true);
                WriteOutput(packet.CreateResponse((byte)success));
            }

            else if (packet.Command == CrossPacket.CrossPacketTypes.CrossFunctionResult)
            {
                WriteLog(LogTypes.Debug, "ClientConnection.ProcessPacket", "FunctionResult: " + packet.SrcIdentifier + " -> " + packet.DestIdentifier, LogLevels.DebugInfo1);
                clientRegister.RedirectPacket(packet);
            }

            else if (packet.Command == CrossPacket.CrossPacketTypes.CrossFunctionResultAsync)
            {
                WriteLog(LogTypes.Debug, "ClientConnection.ProcessPacket", "FunctionResultAsync: " + packet.SrcIdentifier + " -> " + packet.DestIdentifier, LogLevels.DebugInfo1);
                clientRegister.RedirectPacket(packet, true, true);
            }

            else if (packet.Command == CrossPacket.CrossPacketTypes.CrossAsyncConfirm)
            {
                WriteLog(LogTypes.Debug, "ClientConnection.ProcessPacket", "AsyncConfirm: " + packet.ResultIdent, LogLevels.DebugInfo1);

                // Respond with a function result

                byte subtype = CrossPacket.frTransmitted;
                // A confirmation from a hub reports frConfirmedByHub. Any other application type
                // reports frTransmitted.
                if(AppType == CrossPacket.atHub) subtype = CrossPacket.frConfirmedByHub;

                // Handle Outbound messages...
                if(packet.OriginalPacketType == CrossPacket.CrossPacketTypes.CrossCallOnEndpointAsync 
                    || packet.OriginalPacketType == CrossPacket.CrossPacketTypes.CrossCallOnClientAsync)
                {
                    // Only confirmations of async calls create a function result, carrying the
                    // confirmed ResultIdent and empty data.
                    CrossPacket p = CrossPacket.CreateFunctionResult(packet.SrcIdentifier, packet.DestIdentifier, packet.ResultIdent, subtype, new byte[0]);
                    clientRegister.RedirectPacket(p, true, true);
                }
                // Every confirmation removes the packet from the database queue, whatever its
                // original type.
                dbManager.DeletePacket(packet);
            }

            // Every packet is reported as handled, including unknown commands.
            return res;
        }


        /// <summary>
        /// Marks a queued packet as sent on this connection.
        /// </summary>
        /// <returns>false if it was sent before and still waits for its confirmation</returns>
        public bool MarkQueuedPacketSent(CrossPacket aPacket)
        {
            // Locked because queue replay calls this from the Task.Run thread, and the method is
            // public to other callers.
            lock (sentQueuedPackets)
            {
                // HashSet.Add returns false when the MessageID is already present.
                return sentQueuedPackets.Add(aPacket.MessageID);
            }
        }


        /// <summary>
        /// Handle send error of packets immediately queued.
        /// </summary>
        /// <param name="aPacket"></param>
        protected override void OnSendQueuedPacketFailed(CrossPacket aPacket)
        {
            WriteLog(LogTypes.Debug, "ClientConnection.OnSendQueuedPacketFailed", "Handle queue sending error", LogLevels.DebugInfo1);
            // Without dbManager, a failed packet is dropped.
            if (dbManager != null)
            {
                switch (aPacket.Command)
                {
                    // we queue up packets only for client or endpoint
                    case CrossPacket.CrossPacketTypes.CrossCallOnEndpointAsync:
                    // Only async call and async result packets are stored for later delivery.
                    // Every other command is dropped when sending fails.
                    case CrossPacket.CrossPacketTypes.CrossCallOnClientAsync:
                    case CrossPacket.CrossPacketTypes.CrossFunctionResultAsync:
                    case CrossPacket.CrossPacketTypes.CrossClientFunctionResultAsync:
                        WriteLog(LogTypes.Debug, "ClientConnection.OnSendQueuedPacketFailed", "Store packet to database: " + aPacket, LogLevels.DebugInfo1);
                        dbManager.EnqueuePacket(aPacket);
                        break;
                }
            }
        }
        #endregion // implement Abstract functions


        #region Closing
        /// <summary>
        /// Request to force connection shutdown.
        ///   Via flag, object release shall be performed.
        /// </summary>
        public override void AbortConnection()
        {
            WriteLog(LogTypes.Debug, "ClientConnection.AbbortConnection", Name, LogLevels.DebugInfo1);

            // Clientdisconnected database entry
            Task.Run(() =>
            {
                // The disconnect entry is written in the background so the abort does not wait for
                // the database. DisconnectCode is read only when the task runs.
                dbManager.EndpointDisconnect(Name, DisconnectCode);
            });

            clientRegister.RemoveClient(Name, this);
            if (OnBroadcastCrossPacket != null) OnBroadcastCrossPacket(CrossPacket.CreateClientDisconnected(Name));

            // The base close runs last, after deregistration and the broadcast. It also resets the
            // hello state.
            base.AbortConnection();
        }
        #endregion

    }
}
