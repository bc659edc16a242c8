/*
 * Runs the client side of a link to a gateway, with APP_GATEWAY as its app type. Process repeats
 * the say-hello until a response arrives, then sends a heartbeat after a minute without received
 * packets. ProcessPacket marks each packet as coming from the gateway, answers heartbeats,
 * forwards data, calls and results through clientRegister.RedirectPacket, and answers calls with
 * the redirect status. SaidHello, LastSayHello and SayHelloSendingState carry the handshake state
 * between Process and ProcessPacket, and OwnGUID, set from settings, is placed in queued-call
 * confirmations.
 */
using System;
using CYBERO.Utils;
using CYBERO.Utils.Networking;

namespace CYBERO.ComCloud
{
    public class GatewayConnection : BaseComCloudConnection
    {
        public GatewayConnection()
        {
            IsServer = false;
            AppType = ComCloudConst.APP_GATEWAY;
        }

        public override void Process()
        {
            // The hello is retried: if no response has set the state to Sent within 3 seconds of
            // LastSayHello, SaidHello is cleared and the next pass sends it again. For example, a
            // hello sent at 10:00:00 with no answer is cleared on the first pass after 10:00:03.
            if (!SaidHello)
            {
                SendSayHello();
            }
            else if (LastSayHello.AddSeconds(3) < DateTime.Now && SayHelloSendingState == SendingState.Waiting)
            {
                SaidHello = false;
            }

            base.Process();

            // Every received packet refreshes LastHeartbeat, so a heartbeat goes out only after a
            // full minute with nothing received.
            if (LastHeartbeat.AddMinutes(1) < DateTime.Now)
            {
                SendHeartbeat();
            }
        }

        protected override bool ProcessPacket(CrossPacket packet)
        {
            bool result = true;
            LastHeartbeat = DateTime.Now;
            // Set on every packet before dispatch, so the flag travels with the packet into
            // clientRegister.RedirectPacket.
            packet.IsFromGateway = true;

            if (packet.Command == CrossPacket.cmdSayHelloResponse)
            {
                WriteLog("Debug", "GatewayConnection.ProcessPacket", "SayHallo: Server Response OK", LogLevels.DebugInfo1);
                // Ends the retry loop in Process, which resends only while the state is Waiting.
                SayHelloSendingState = SendingState.Sent;
            }
            else if (packet.Command == ComCloudConst.CLOUDE_HEARTBEAT)
            {
                WriteOutput(CrossPacket.CreateHearbeatResponse());
            }
            else if (packet.Command == ComCloudConst.CLOUD_COMMAND_SEND_DATA)
            {
                WriteLog("Debug", "GatewayConnection.ProcessPacket", "SendData: " + packet.SrcIdentifier + " -> " + packet.DestIdentifier, LogLevels.DebugInfo1);
                clientRegister.RedirectPacket(packet, true);
            }
            else if (packet.Command == ComCloudConst.CLOUD_COMMAND_CALL_ON_EP)
            {
                WriteLog("Debug", "GatewayConnection.ProcessPacket", "CallOnEndpoint: " + packet.FunctionName + ": " + packet.SrcIdentifier + " -> " + packet.DestIdentifier, LogLevels.DebugInfo1);
                int ret = clientRegister.RedirectPacket(packet, true, false);
                WriteOutput(packet.CreateResponse((byte)ret));
            }
            else if (packet.Command == ComCloudConst.CLOUD_COMMAND_CALL_ON_EP_ASYNC)
            {
                WriteLog("Debug", "GatewayConnection.ProcessPacket", "CallOnEndpointAsync: " + packet.FunctionName + ": " + packet.SrcIdentifier + " -> " + packet.DestIdentifier, LogLevels.DebugInfo1);
                int ret = clientRegister.RedirectPacket(packet, true, true);
                // Unlike CrossConnection, an async call is answered with whatever status the
                // redirect returned.
                WriteOutput(packet.CreateResponse((byte)ret));
            }
            else if (packet.Command == ComCloudConst.CLOUD_COMMAND_CALL_ON_EP_ASYNC_QUEUED)
            {
                WriteLog("Debug", "GatewayConnection.ProcessPacket", "CallOnEndpointQueued: " + packet.FunctionName + ": " + packet.SrcIdentifier + " -> " + packet.DestIdentifier, LogLevels.DebugInfo1);
                // The confirmation, carrying OwnGUID, is written before the redirect, so it
                // precedes the status response in the output.
                WriteOutput(packet.CreateConfirmation(OwnGUID));
                int ret = clientRegister.RedirectPacket(packet, true, true);
                WriteOutput(packet.CreateResponse((byte)ret));
            }
            else if (packet.Command == ComCloudConst.CLOUD_COMMAND_FU_RESULT)
            {
                WriteLog("Debug", "GatewayConnection.ProcessPacket", "FunctionResult: " + packet.SrcIdentifier + " -> " + packet.DestIdentifier, LogLevels.DebugInfo1);
                clientRegister.RedirectPacket(packet, true);
            }
            else if (packet.Command == ComCloudConst.CLOUD_COMMAND_SEND_ASYNC_FU_RESULT)
            {
                WriteLog("Debug", "GatewayConnection.ProcessPacket", "FunctionResultAsync: " + packet.SrcIdentifier + " -> " + packet.DestIdentifier, LogLevels.DebugInfo1);
                clientRegister.RedirectPacket(packet, true, true);
            }
            else if (packet.Command == ComCloudConst.CLOUD_COMMAND_ASYNC_FU_CONF)
            {
                // Only logged; no response is sent and no queue row is removed here.
                WriteLog("Debug", "GatewayConnection.ProcessPacket", "AsyncConfirm: " + packet.ResultIdent, LogLevels.DebugInfo1);
            }
            
            return result;
        }

        protected override void SetSettings(BaseSettings aSettings)
        {
            base.SetSettings(aSettings);

            if (aSettings is ComCloudServiceSettings serviceSettings)
            {
                // Only ComCloudServiceSettings supply OwnGUID; other settings types leave it
                // unchanged.
                OwnGUID = serviceSettings.GUID;
            }
        }
    }
}
