/*
 * Links this service instance to a peer instance over a single connection. When IsOwner is true,
 * Process sends the opening say-hello, then heartbeats after a minute of silence, and periodic
 * client lists; a non-owner connection only reacts to packets. ProcessPacket handles each incoming
 * packet in one of three ways: it answers it, updates clientRegister with the peer's clients and
 * client data, or forwards it through clientRegister.RedirectPacket. LastHeartbeat is shared by
 * both paths: DateTime.MinValue means no hello has gone out yet, and every received packet or
 * successful hello resets it to now.
 */
using System;
using CYBERO.Utils;
using CYBERO.Utils.Networking;

namespace CYBERO.ComCloud
{
    public class CrossConnection : BaseComCloudConnection
    {
        /// <summary>
        /// Only an owner connection starts the handshake and runs the heartbeat and client-info
        /// timers in Process; otherwise the connection sends only in reply to received packets.
        /// </summary>
        public bool IsOwner { get; set; }
        /// <summary>
        /// Sent to the peer in the say-hello packet, whereas the peer's own ID, taken from a
        /// received hello, is kept in ConnectionID.
        /// </summary>
        public int OwnServiceInstanceID;
        /// <summary>
        /// Set at construction, so the first periodic client list goes out ClientInfoInterval
        /// seconds after creation, unless a received hello or client-info request triggers
        /// SendClientInfo sooner.
        /// </summary>
        private DateTime LastClientInfoSent = DateTime.Now;
        /// <summary>
        /// In seconds; keeps 60 unless SetSettings receives ComCloudServiceSettings.
        /// </summary>
        private int ClientInfoInterval = 60;


        public CrossConnection()
        {
            // Process reads MinValue as "no hello sent yet", so an owner connection begins with
            // SendSayHello instead of a heartbeat.
            LastHeartbeat = DateTime.MinValue;
        }

        protected override void SetSettings(BaseSettings aSettings)
        {
            base.SetSettings(aSettings);

            // Other settings types leave the interval at its default.
            if (aSettings is ComCloudServiceSettings serviceSettings)
            {
                ClientInfoInterval = serviceSettings.ClientInfoInterval;
            }
        }
        protected override void WriteLog(string aType, string aFunction, string aMsg, int aLogLevel)
        {
            // Every log line of this connection is prefixed with ConnectionID, which holds the
            // peer's service instance ID once a hello has been received, so lines from several
            // peer links can be told apart.
            aMsg = "(SID: " + ConnectionID.ToString() + ") " + aMsg;
            base.WriteLog(aType, aFunction, aMsg, aLogLevel);
        }

        public override void Process()
        {
            base.Process();

            if (IsOwner)
            {
                // If the hello write fails, LastHeartbeat stays MinValue and the hello is retried
                // on the next pass; after a hello sent at 10:00:00 and no traffic, the first
                // heartbeat goes out on the first pass after 10:01:00.
                if (LastHeartbeat == DateTime.MinValue)
                {
                    SendSayHello();
                }
                else if (LastHeartbeat.AddMinutes(1) < DateTime.Now)
                {
                    SendHeartbeat();
                }

                // With the default 60 seconds and LastClientInfoSent at 10:00:00, the list is sent
                // on the first pass after 10:01:00; SendClientInfo resets the time even when it
                // sends nothing.
                if (LastClientInfoSent.AddSeconds(ClientInfoInterval) < DateTime.Now)
                {
                    SendClientInfo();
                }
            }
        }

        /// <summary>
        /// Every packet refreshes LastHeartbeat, even one with an unknown command; such a packet is
        /// otherwise ignored, and the method always returns true.
        /// </summary>
        protected override bool ProcessPacket(CrossPacket packet)
        {
            bool result = true;
            LastHeartbeat = DateTime.Now;

            if (packet.Command == ComCloudConst.CLOUDE_SAY_HELLO)
            {
                // The peer's ID becomes ConnectionID, which the log prefix and the later link and
                // client-data calls use.
                ConnectionID = packet.ServiceInstanceID;
                WriteLog("Debug", "CrossConnection.ProcessPacket", "ServiceInstanceID: " + ConnectionID.ToString(), LogLevels.DebugInfo3);
                WriteOutput(CrossPacket.CreateSayHelloResponse());

                // send own client list
                SendClientInfo();
            }
            else if (packet.Command == ComCloudConst.CLOUDE_CLIENT_INFO_REQ)
            {
                SendClientInfo();
            }
            else if (packet.Command == ComCloudConst.CLOUDE_HEARTBEAT)
            {
                WriteOutput(CrossPacket.CreateHearbeatResponse());
            }
            else if (packet.Command == ComCloudConst.CLOUDE_LINK_CLIENT)
            {
                // Registers the peer's client against this connection, so that packets for that
                // client can be routed here.
                clientRegister.SetClient(packet.Identifier, packet.AppType, ConnectionID, this);
            }
            else if (packet.Command == ComCloudConst.CLOUDE_UNLINK_CLIENT)
            {
                clientRegister.RemoveClient(packet.Identifier, null);
            }
            else if (packet.Command == ComCloudConst.CLOUDE_SET_CLIENT_DATA)
            {
                clientRegister.UpdateServiceClientData(ConnectionID, packet.ClientData, this);
            }
            else if (packet.Command == ComCloudConst.CLOUD_COMMAND_SEND_DATA)
            {
                WriteLog("Debug", "CrossConnection.ProcessPacket", "SendData: " + packet.SrcIdentifier + " -> " + packet.DestIdentifier, LogLevels.DebugInfo1);
                clientRegister.RedirectPacket(packet, true);
            }
            else if (packet.Command == ComCloudConst.CLOUD_COMMAND_CALL_ON_EP)
            {
                WriteLog("Debug", "CrossConnection.ProcessPacket", "CallOnEndpoint " + packet.FunctionName + ": " + packet.SrcIdentifier + " -> " + packet.DestIdentifier, LogLevels.DebugInfo1);
                // The redirect status is cast to byte for the response, so the status values have
                // to fit in a byte.
                int ret = clientRegister.RedirectPacket(packet, true);
                WriteOutput(packet.CreateResponse((byte)ret));
            }
            else if (packet.Command == ComCloudConst.CLOUD_COMMAND_CALL_ON_EP_ASYNC)
            {
                WriteLog("Debug", "CrossConnection.ProcessPacket", "CallOnEndpointAsync " + packet.FunctionName + ": " + packet.SrcIdentifier + " -> " + packet.DestIdentifier, LogLevels.DebugInfo1);
                int ret = clientRegister.RedirectPacket(packet, true, true);

                // Only these two outcomes are answered; for any other redirect result, no response
                // goes back to the peer.
                if (ret == ComCloudConst.ACK_ASYNC_SUCCESS || ret == ComCloudConst.ACK_ASYNC_DEST_OFFLINE)
                {
                    WriteOutput(packet.CreateResponse((byte)ret));
                }
            }
            else if (packet.Command == ComCloudConst.CLOUD_COMMAND_FU_RESULT)
            {
                WriteLog("Debug", "CrossConnection.ProcessPacket", "FunctionResult: " + packet.SrcIdentifier + " -> " + packet.DestIdentifier, LogLevels.DebugInfo1);
                clientRegister.RedirectPacket(packet, true);
            }
            else if (packet.Command == ComCloudConst.CLOUD_COMMAND_SEND_ASYNC_FU_RESULT)
            {
                WriteLog("Debug", "CrossConnection.ProcessPacket", "FunctionResultAsync: " + packet.SrcIdentifier + " -> " + packet.DestIdentifier, LogLevels.DebugInfo1);
                // No response is sent for a forwarded async result.
                clientRegister.RedirectPacket(packet, true, true);
            }
            return result;
        }

        protected void SendSayHello()
        {
            CrossPacket packet = CrossPacket.CreateSayHello(OwnServiceInstanceID);
            // LastHeartbeat moves only when the write reports success, which is what lets Process
            // retry a failed hello.
            if (WriteOutput(packet))
            {
                LastHeartbeat = DateTime.Now;
            }
        }

        public void SendClientInfo()
        {
            // An empty register sends nothing, but the timestamp below still advances, so Process
            // does not call this on every pass.
            if (clientRegister.Count() > 0)
            {
                CrossPacket packet = CrossPacket.CreateClientList(clientRegister.GetLocalClientData());

                WriteOutput(packet);
            }
            LastClientInfoSent = DateTime.Now;
        }
    }
}
