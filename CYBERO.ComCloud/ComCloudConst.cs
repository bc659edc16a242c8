namespace CYBERO.ComCloud
{
    /// <summary>
    /// Befehle und Antwortcodes des Cloud-Protokolls (dieselben Bytes wie CrossPacket.cmd* und CrossPacket.fr*)
    /// </summary>
    public static class ComCloudConst
    {
        /// <summary>
        /// App type byte, not a command. It can equal a command value because the two sit in
        /// different packet fields.
        /// </summary>
        public const byte APP_GATEWAY = CrossPacket.atHub;

        public const byte CLOUDE_SAY_HELLO = CrossPacket.cmdSayHello;
        public const byte CLOUDE_HEARTBEAT = CrossPacket.cmdHeartbeat;
        public const byte CLOUDE_LINK_CLIENT = CrossPacket.cmdClientConnected;
        public const byte CLOUDE_UNLINK_CLIENT = CrossPacket.cmdClientDisconnected;
        public const byte CLOUDE_SET_CLIENT_DATA = CrossPacket.cmdClientList;
        // Anforderung der Client-Liste (hat keinen eigenen CrossPacket-Befehl)
        public const byte CLOUDE_CLIENT_INFO_REQ = 14;

        public const byte CLOUD_COMMAND_SEND_DATA = CrossPacket.cmdSendData;
        public const byte CLOUD_COMMAND_CALL_ON_EP = CrossPacket.cmdCallOnEndpoint;
        public const byte CLOUD_COMMAND_CALL_ON_EP_ASYNC = CrossPacket.cmdCallOnEndpointAsync;
        public const byte CLOUD_COMMAND_FU_RESULT = CrossPacket.cmdFunctionResult;
        public const byte CLOUD_COMMAND_SEND_ASYNC_FU_RESULT = CrossPacket.cmdFunctionResultAsync;
        public const byte CLOUD_COMMAND_ASYNC_FU_CONF = CrossPacket.cmdAsyncConfirm;
        public const byte CLOUD_COMMAND_CALL_ON_EP_ASYNC_QUEUED = CrossPacket.cmdCallOnEndpointQueued;

        /// <summary>
        /// Result codes carried in the code byte of a function-result packet, not in byte 0.
        /// </summary>
        public const byte ACK_ASYNC_SUCCESS = CrossPacket.frQueued;
        public const byte ACK_ASYNC_DEST_OFFLINE = CrossPacket.frNotConnected;
        public const byte ACK_ASYNC_DEST_NOT_EXIST = CrossPacket.frUnknownEndpoint;
        public const byte ACK_ASYNC_DEST_INACTIVE = CrossPacket.frEndpointDeactivated;
    }

    public enum CrossPacketCommands : byte
    {
        cpcSendData = CrossPacket.cmdSendData,
        /// <summary>
        /// Maps to the queued send command (60), not to an async variant.
        /// </summary>
        cpcSendDataAsync = CrossPacket.cmdSendDataQueued,
        cpcFunctionResult = CrossPacket.cmdFunctionResult,
        cpcFunctionResultAsync = CrossPacket.cmdFunctionResultAsync,
    }

    public enum ResultCodes : byte
    {
        rcConfirmation = CrossPacket.frTransmitted,
    }
}
