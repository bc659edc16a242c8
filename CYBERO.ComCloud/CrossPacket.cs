/*
 * Builds, parses and rewrites the byte frames exchanged between ComCloud endpoints, hubs and
 * clients. Each frame has a command byte, a four-byte payload length, the payload and a trailing
 * XOR checksum of the payload, so the whole buffer is always 6 + DataLength bytes. Static Create
 * methods assemble payloads from length-prefixed ASCII fields and finish with PreparePacket, which
 * sets length and checksum. Read properties such as SrcIdentifier, ResultIdent and GetData walk
 * those same prefixes from offset 5, so each layout written here and the offsets read back must
 * change together. The routing methods rewrite the source and destination fields in place, again
 * through PreparePacket.
 */
using System.Text;
using CYBERO.Utils.Networking;

namespace CYBERO.ComCloud {
    /// <summary>
    /// Packet for communication
    /// </summary>
    public class CrossPacket : BasePacket {
        /// <summary>
        /// Command codes stored in buffer[0]; the Queued variants carry an 8-byte message id
        /// appended at the end of the payload by ConvertToQueuedPacket.
        /// </summary>
        public const byte cmdSayHello = 1;
        public const byte cmdSayHelloResponse = 2;

        public const byte cmdHeartbeat = 3;
        public const byte cmdHeartbeatResponse = 4;
        public const byte cmdClose = 5;
        public const byte cmdPushInfo = 6;

        public const byte cmdClientConnected = 11;
        public const byte cmdClientDisconnected = 12;
        public const byte cmdClientList = 13;
        public const byte cmdSendData = 50;
        public const byte cmdCallOnEndpoint = 51;
        public const byte cmdCallOnEndpointAsync = 52;
        public const byte cmdFunctionResult = 53;
        public const byte cmdFunctionResultAsync = 54;
        public const byte cmdAsyncConfirm = 55;

        public const byte cmdSendDataQueued = 60;
        public const byte cmdCallOnEndpointQueued = 62;
        public const byte cmdFunctionResultQueued = 64;

        public const byte atHub = 2;

        /// <summary>
        /// Status codes carried in the code byte of a function result and returned as int by the
        /// routing methods below.
        /// </summary>
        public const byte frNotSent = 0;
        public const byte frOK = 1;
        public const byte frProgress = 2;
        public const byte frTransmitted = 5;
        public const byte frQueued = 6;
        public const byte frRouted = 7;
        public const byte frConfirmedByHub = 8;

        public const byte frNotConnected = 10;
        public const byte frTimeout = 11;
        public const byte frQueueError = 12;
        public const byte frUnknownEndpoint = 13;
        public const byte frEndpointDeactivated = 14;
        public const byte frRoutingError = 15;
        public const byte frUnknownFunction = 20;
        public const byte frInvalidParameters = 21;
        public const byte frServiceNotInitialized = 22;
        public const byte frErrorOnProcessing = 23;
        public const byte frAccessDenied = 24;
        public const byte frNoPermission = 25;

        public bool IsFromGateway = false;

        /// <summary>
        /// Aliases that map the Cross names onto the command codes; the client-async names resolve
        /// to the queued codes, not to the plain async ones.
        /// </summary>
        public static class CrossPacketTypes {
            public const byte CrossSayHello = cmdSayHello;
            public const byte CrossHeartbeat = cmdHeartbeat;
            public const byte CrossSayBye = cmdClose;
            public const byte CrossSetPushInformation = cmdPushInfo;
            public const byte CrossSendData = cmdSendData;
            public const byte CrossCallOnEndpoint = cmdCallOnEndpoint;
            public const byte CrossCallOnEndpointAsync = cmdCallOnEndpointAsync;
            public const byte CrossFunctionResult = cmdFunctionResult;
            public const byte CrossFunctionResultAsync = cmdFunctionResultAsync;
            public const byte CrossAsyncConfirm = cmdAsyncConfirm;
            // aus der Queue an den Client zugestellte asynchrone Aufrufe und Ergebnisse
            public const byte CrossCallOnClientAsync = cmdCallOnEndpointQueued;
            public const byte CrossClientFunctionResultAsync = cmdFunctionResultQueued;
        }

        /// <summary>
        /// Payload is exactly the 4 bytes of the int, which is the length ServiceInstanceID checks
        /// for before reading it back.
        /// </summary>
        public static CrossPacket CreateSayHello(int aSID) {
            var result = new CrossPacket(cmdSayHello);
            result.PreparePacket(4, BitConverter.GetBytes(aSID));
            return result;
        }

        /// <summary>
        /// Payload is the type byte followed by the ASCII GUID, the layout that Identifier (from
        /// offset 6) and AppType (offset 5) read back.
        /// </summary>
        public static CrossPacket CreateSayHello(byte aType, string aGUID) {
            var result = new CrossPacket(cmdSayHello);
            var guid = Encoding.ASCII.GetBytes(aGUID);
            var data = new byte[1 + guid.Length];
            data[0] = aType;
            Array.Copy(guid, 0, data, 1, guid.Length);
            result.PreparePacket((uint)data.Length, data);
            return result;
        }

        public static CrossPacket CreateSayHelloResponse() {
            return new CrossPacket(cmdSayHelloResponse);
        }

        public static CrossPacket CreateHeartbeat() {
            return new CrossPacket(cmdHeartbeat);
        }

        public static CrossPacket CreateHearbeatResponse() {
            return new CrossPacket(cmdHeartbeatResponse);
        }

        public static CrossPacket CreateClosePacket() {
            return new CrossPacket(cmdClose);
        }

        /// <summary>
        /// Same layout as the typed SayHello: app type at payload offset 0, ASCII GUID after it.
        /// </summary>
        public static CrossPacket CreateClientConnected(string aGUID, byte aAppType) {
            var result = new CrossPacket(cmdClientConnected);
            var guid = Encoding.ASCII.GetBytes(aGUID);
            var data = new byte[guid.Length + 1];
            data[0] = aAppType;
            Array.Copy(guid, 0, data, 1, guid.Length);
            result.PreparePacket((uint)data.Length, data);
            return result;
        }

        /// <summary>
        /// Payload is just the ASCII GUID with no type byte, so Identifier reads it from offset 5.
        /// </summary>
        public static CrossPacket CreateClientDisconnected(string aGUID) {
            var result = new CrossPacket(cmdClientDisconnected);
            var guid = Encoding.ASCII.GetBytes(aGUID);
            result.PreparePacket((uint)guid.Length, guid);
            return result;
        }

        /// <summary>
        /// The client list travels as a single ASCII string that fills the whole payload and is
        /// returned by ClientData.
        /// </summary>
        public static CrossPacket CreateClientList(string aClientData) {
            var result = new CrossPacket(cmdClientList);
            var data = Encoding.ASCII.GetBytes(aClientData);
            result.PreparePacket((uint)data.Length, data);
            return result;
        }

        /// <summary>
        /// Short result without source or data: the layout is
        /// [0][destLen][dest][identLen][ident][code][0,0,0,0], so 8 fixed bytes plus both strings,
        /// and GetData reads a data length of zero.
        /// </summary>
        public static CrossPacket CreateFunctionResult(string aDest, string aResultIdent, byte aCode) {
            var result = new CrossPacket(cmdFunctionResult);
            var dest = Encoding.ASCII.GetBytes(aDest);
            var resultIdent = Encoding.ASCII.GetBytes(aResultIdent);
            var buf = new byte[8 + dest.Length + resultIdent.Length];
            buf[0] = 0; // source size
            buf[1] = (byte)dest.Length;
            Array.Copy(dest, 0, buf, 2, dest.Length);
            buf[2 + dest.Length] = (byte)resultIdent.Length;
            Array.Copy(resultIdent, 0, buf, 3 + dest.Length, resultIdent.Length);
            buf[3 + dest.Length + resultIdent.Length] = aCode;
            // These four zero bytes are the data-length field, keeping the layout identical to the
            // five-argument overload.
            for (int i = 0; i < 4; i++) buf[4 + dest.Length + resultIdent.Length + i] = 0;
            result.PreparePacket((uint)buf.Length, buf);
            return result;
        }

        /// <summary>
        /// Layout is [srcLen][src][destLen][dest][identLen][ident][code][int32 dataLen][data]; the
        /// 8 fixed bytes are three length bytes, the code and the four-byte data length.
        /// </summary>
        public static CrossPacket CreateFunctionResult(string aSource, string aDest, string aResultIdent, byte aCode, byte[] aData) {
            var result = new CrossPacket(cmdFunctionResult);

            // Truncating to 255 characters keeps each length within one byte, since ASCII encoding
            // yields one byte per character.
            if (aSource.Length > 255) aSource = aSource[..255];
            if (aDest.Length > 255) aDest = aDest[..255];
            if (aResultIdent.Length > 255) aResultIdent = aResultIdent[..255];

            var src = Encoding.ASCII.GetBytes(aSource);
            var dest = Encoding.ASCII.GetBytes(aDest);
            var resultIdent = Encoding.ASCII.GetBytes(aResultIdent);

            var buf = new byte[8 + src.Length + dest.Length + aData.Length + resultIdent.Length];

            buf[0] = (byte)src.Length;
            Array.Copy(src, 0, buf, 1, src.Length);
            var i = 1 + src.Length;

            buf[i] = (byte)dest.Length;
            Array.Copy(dest, 0, buf, i + 1, dest.Length);
            i = i + 1 + dest.Length;

            buf[i] = (byte)resultIdent.Length;
            Array.Copy(resultIdent, 0, buf, i + 1, resultIdent.Length);
            i = i + 1 + resultIdent.Length;

            buf[i] = aCode;
            i++;

            // Data length goes in as four bytes in BitConverter's host byte order; GetData reads
            // it back with BitConverter at 9 + src + dest + ident.
            Array.Copy(BitConverter.GetBytes(aData.Length), 0, buf, i, 4);

            Array.Copy(aData, 0, buf, i + 4, aData.Length);


            result.PreparePacket((uint)buf.Length, buf);
            return result;
        }

        /// <summary>
        /// Same payload as a synchronous result; only the command byte changes, and PreparePacket
        /// is not needed again because the checksum covers just the payload.
        /// </summary>
        public static CrossPacket CreateFunctionResultAsync(string aSource, string aDest, string aResultIdent, byte aCode, byte[] aData) {
            var result = CreateFunctionResult(aSource, aDest, aResultIdent, aCode, aData);
            result.Command = cmdFunctionResultAsync;
            return result;
        }

        /// <summary>
        /// Layout is [srcLen][src][destLen][dest][int32 dataLen][data]; 6 fixed bytes are two
        /// length bytes and the four-byte data length.
        /// </summary>
        public static CrossPacket CreateSendData(string aSrc, string aDest, byte[] aData) {
            if (aSrc.Length > 255) aSrc = aSrc[..255];
            if (aDest.Length > 255) aDest = aDest[..255];

            var result = new CrossPacket(cmdSendData);
            var src = Encoding.ASCII.GetBytes(aSrc);
            var dest = Encoding.ASCII.GetBytes(aDest);
            var buf = new byte[6 + src.Length + dest.Length + aData.Length];
            buf[0] = (byte)src.Length;
            Array.Copy(src, 0, buf, 1, src.Length);
            var i = 1 + src.Length;
            buf[i] = (byte)dest.Length;
            Array.Copy(dest, 0, buf, i + 1, dest.Length);
            i = i + 1 + dest.Length;
            Array.Copy(BitConverter.GetBytes(aData.Length), 0, buf, i, 4);
            Array.Copy(aData, 0, buf, i + 4, aData.Length);
            result.PreparePacket((uint)buf.Length, buf);
            return result;
        }

        /// <summary>
        /// String data is sent as UTF-8, while the source and destination stay ASCII.
        /// </summary>
        public static CrossPacket CreateSendData(string aSrc, string aDest, string aData) {
            return CreateSendData(aSrc, aDest, Encoding.UTF8.GetBytes(aData));
        }

        /// <summary>
        /// Layout is [srcLen][src][destLen][dest][funLen][fun][int32
        /// dataLen][data][identLen][ident]. For example src "A", dest "B", function "f", two data
        /// bytes and ident "r" give a 14-byte payload with the ident length at payload offset 12.
        /// </summary>
        public static CrossPacket CreateCallOnEndpoint(string aSrc, string aDest, string aFunction, byte[] aData, string aResultIdent) {
            var result = new CrossPacket(cmdCallOnEndpoint);
            if (aSrc.Length > 255) aSrc = aSrc[..255];
            if (aDest.Length > 255) aDest = aDest[..255];
            if (aFunction.Length > 255) aFunction = aFunction[..255];
            if (aResultIdent.Length > 255) aResultIdent = aResultIdent[..255];

            var src = Encoding.ASCII.GetBytes(aSrc);
            var dest = Encoding.ASCII.GetBytes(aDest);
            var fun = Encoding.ASCII.GetBytes(aFunction);
            var resIdent = Encoding.ASCII.GetBytes(aResultIdent);

            // 8 fixed bytes: four one-byte lengths plus the four-byte data length.
            var buf = new byte[8 + src.Length + dest.Length + fun.Length + aData.Length + resIdent.Length];

            buf[0] = (byte)src.Length;
            Array.Copy(src, 0, buf, 1, src.Length);
            var i = 1 + src.Length;

            buf[i] = (byte)dest.Length;
            Array.Copy(dest, 0, buf, i + 1, dest.Length);
            i = i + 1 + dest.Length;

            buf[i] = (byte)fun.Length;
            Array.Copy(fun, 0, buf, i + 1, fun.Length);
            i = i + 1 + fun.Length;

            Array.Copy(BitConverter.GetBytes(aData.Length), 0, buf, i, 4);
            Array.Copy(aData, 0, buf, i + 4, aData.Length);
            i = i + 4 + aData.Length;

            // The result ident comes after the variable-length data, so ResultIdent must read
            // dataLen first to find it.
            buf[i] = (byte)resIdent.Length;
            Array.Copy(resIdent, 0, buf, i + 1, resIdent.Length);

            result.PreparePacket((uint)buf.Length, buf);
            return result;
        }

        /// <summary>
        /// Built as a synchronous call, then only the command byte is switched to the async code.
        /// </summary>
        public static CrossPacket CreateCallOnEndpointAsync(string aSrc, string aDest, string aFunction, byte[] aData, string aResultIdent) {
            var result = CreateCallOnEndpoint(aSrc, aDest, aFunction, aData, aResultIdent);
            result.Command = cmdCallOnEndpointAsync;
            return result;
        }

        /// <summary>
        /// Convenience overload that encodes the data as UTF-8; the packet keeps the synchronous
        /// command.
        /// </summary>
        public static CrossPacket CreateCallOnEndpointPlain(string aSrc, string aDest, string aFunction, string aData, string aResultIdent) {
            return CreateCallOnEndpoint(aSrc, aDest, aFunction, Encoding.UTF8.GetBytes(aData), aResultIdent);
        }

        public static CrossPacket CreateCallOnEndpointAsyncPlain(string aSrc, string aDest, string aFunction, string aData, string aResultIdent) {
            var result = CreateCallOnEndpoint(aSrc, aDest, aFunction, Encoding.UTF8.GetBytes(aData), aResultIdent);
            result.Command = cmdCallOnEndpointAsync;
            return result;
        }

        /// <summary>
        /// Push information is a UTF-8 string filling the whole payload, read back by DataString.
        /// </summary>
        public static CrossPacket CreatePushInformation(string aInfo) {
            var result = new CrossPacket(cmdPushInfo);
            var data = Encoding.UTF8.GetBytes(aInfo);
            result.PreparePacket((uint)data.Length, data);
            return result;
        }

        /// <summary>
        /// Copies the payload unchanged and appends the 8-byte message id, so MessageID finds it
        /// just before the checksum. A 20-byte payload becomes 28 bytes with the id at payload
        /// offset 20. Sync and async calls both become cmdCallOnEndpointQueued and both result
        /// kinds become cmdFunctionResultQueued; any other command keeps its code.
        /// </summary>
        public static CrossPacket ConvertToQueuedPacket(CrossPacket aSource, ulong aMessageID) {
            byte cmd = aSource.Command;
            if ((cmd == cmdCallOnEndpointAsync) || (cmd == cmdCallOnEndpoint)) cmd = cmdCallOnEndpointQueued;
            else if ((cmd == cmdFunctionResultAsync) || (cmd == cmdFunctionResult)) cmd = cmdFunctionResultQueued;
            else if (cmd == cmdSendData) cmd = cmdSendDataQueued;
            var msgID = BitConverter.GetBytes(aMessageID);
            var data = new byte[aSource.DataLength + 8];
            // The payload starts at buffer offset 5, after the command byte and the four length
            // bytes.
            Array.Copy(aSource.buffer, 5, data, 0, aSource.DataLength);
            Array.Copy(msgID, 0, data, data.Length - 8, 8);
            var result = new CrossPacket(cmd);
            result.PreparePacket((uint)data.Length, data);
            return result;
        }

        /// <summary>
        /// Creates a result packet based on an incoming packet
        /// </summary>
        /// <param name="aCode">The return code </param>
        public CrossPacket CreateResponse(byte aCode) {
            // The result goes back to this packet's source, with an empty source field and no
            // data, using the short FunctionResult layout.
            return CreateFunctionResult(this.SrcIdentifier, this.ResultIdent, aCode);
        }

        /// <summary>
        /// Layout is [guidLen][guid][srcLen][src][identLen][ident][original command][8-byte
        /// MessageID]; 12 fixed bytes are three length bytes, the command and the id. Because the
        /// GUID comes first, SrcIdentifier on the result reads the GUID and DestIdentifier reads
        /// this packet's source.
        /// </summary>
        public CrossPacket CreateConfirmation(string aGUID = "") {
            var result = new CrossPacket(cmdAsyncConfirm);
            var guid = Encoding.ASCII.GetBytes(aGUID);
            var source = Encoding.ASCII.GetBytes(SrcIdentifier);
            var resIdent = Encoding.ASCII.GetBytes(ResultIdent);
            var buf = new byte[12 + guid.Length + source.Length + resIdent.Length];
            buf[0] = (byte)guid.Length;
            if (guid.Length > 0) {
                Array.Copy(guid, 0, buf, 1, guid.Length);
            }
            var i = 1 + guid.Length;
            buf[i] = (byte)source.Length;
            Array.Copy(source, 0, buf, i + 1, source.Length);
            i += 1 + source.Length;
            buf[i] = (byte)resIdent.Length;
            Array.Copy(resIdent, 0, buf, i + 1, resIdent.Length);
            i += 1 + resIdent.Length;
            // Placing the command directly before the 8-byte id is what lets OriginalPacketType
            // read it at buffer.Length - 10.
            buf[i] = Command;
            var ident = BitConverter.GetBytes(MessageID);
            Array.Copy(ident, 0, buf, i + 1, ident.Length);
            result.PreparePacket((uint)buf.Length, buf);
            return result;
        }

        /// <summary>
        /// Six bytes hold an empty frame: command, four length bytes and the checksum byte.
        /// </summary>
        public CrossPacket() {
            Array.Resize(ref buffer, 6);
        }

        public CrossPacket(byte aCmd) : this() {
            buffer[0] = aCmd;
        }

        /// <summary>
        /// Takes a ready buffer through the base class, so DataLength and the checksum come from
        /// that buffer as given.
        /// </summary>
        public CrossPacket(byte[] aBuffer) : base(aBuffer) {
        }

        /// <summary>
        /// The getter reads buffer[0] without a length check, while the setter ignores writes to an
        /// empty buffer.
        /// </summary>
        public byte Command {
            get => buffer[0];
            set {
                if (buffer.Length > 0) buffer[0] = value;                
            }
        }

        /// <summary>
        /// Reads the four length bytes at offsets 1 to 4 in BitConverter's host byte order.
        /// </summary>
        public uint DataLength { get => BitConverter.ToUInt32(buffer, 1); }

        /// <summary>
        /// Resizes to 6 + aLength, writes the length and copies the payload to offset 5, then
        /// refreshes the checksum; each builder and rewriter finishes through here so the frame
        /// stays consistent.
        /// </summary>
        protected void PreparePacket(uint aLength, byte[] aData) {
            Array.Resize(ref buffer, 6 + (int)aLength);
            Array.Copy(BitConverter.GetBytes(aLength), 0, buffer, 1, 4);
            Array.Copy(aData, 0, buffer, 5, aLength);
            UpdateCheckSum();
        }

        /// <summary>
        /// The checksum byte sits right after the payload, at 5 + DataLength, which is always the
        /// last byte of the buffer.
        /// </summary>
        protected void UpdateCheckSum() {
            buffer[5 + DataLength] = CalcCheckSum(buffer, 5, DataLength);
        }

        /// <summary>
        /// XOR of every payload byte; an empty payload gives 0, and bytes 0x01 and 0x03 give 0x02.
        /// </summary>
        protected byte CalcCheckSum(byte[] aData, uint aStart, uint aLength) {
            byte result = 0;

            for (int i = 0; i < aLength; i++) {
                result = Convert.ToByte(result ^ aData[aStart + i]);
            }
            return result;
        }

        /// <summary>
        /// Fills this packet from a receive buffer whose first aLength bytes are valid, reporting
        /// Incomplete until the whole frame has arrived and ParseError when the checksum byte does
        /// not match.
        /// </summary>
        public override PacketParseResult Parse(byte[] aBuffer, int aLength) {
            if (aLength < 6) return PacketParseResult.Incomplete;
            // The command byte is taken before the completeness checks, so an Incomplete result
            // has already overwritten it.
            buffer[0] = aBuffer[0];
            var len = BitConverter.ToUInt32(aBuffer, 1);

            // A frame needs 6 + len bytes: five header bytes, the payload and one checksum byte.
            if (aLength < 6 + len) return PacketParseResult.Incomplete;

            Array.Resize(ref buffer, 6 + (int)len);

            if (CalcCheckSum(aBuffer, 5, len) != aBuffer[5 + len]) {
                return PacketParseResult.ParseError;
            }
            // The range copies only the payload; PreparePacket writes length and checksum again
            // into this packet's own buffer.
            PreparePacket(len, aBuffer[5..(int)(5 + len)]);
            return PacketParseResult.OK;
        }

        /// <summary>
        /// Gets the ServiceInstanceID included in SayHello command
        /// </summary>
        public int ServiceInstanceID {
            get {
                // Only a 4-byte SayHello payload is read as the instance id; anything else gives
                // -1.
                if ((Command == cmdSayHello) && (DataLength == 4)) {
                    return BitConverter.ToInt32(buffer, 5);
                }
                else {
                    return -1;
                }
            }
        }

        /// <summary>
        /// GUID string for the client-status and SayHello commands; for Connected and SayHello it
        /// skips the leading type byte, so a payload of one byte or less gives "".
        /// </summary>
        public string Identifier {
            get {
                if (Command == cmdClientDisconnected) {
                    return DataLength > 0 ? Encoding.ASCII.GetString(buffer, 5, (int)DataLength) : "";
                }
                if (Command == cmdClientConnected) {
                    return DataLength > 1 ? Encoding.ASCII.GetString(buffer, 6, (int)(DataLength-1)) : "";
                }
                if (Command == cmdSayHello) {
                    return DataLength > 1 ? Encoding.ASCII.GetString(buffer, 6, (int)(DataLength-1)) : "";
                }
                return "";
            }
        }

        /// <summary>
        /// First payload byte for the listed commands, 0 for an empty payload or any other command.
        /// </summary>
        public byte AppType {
            get {
                if ((Command == cmdSayHello) || (Command == cmdClientConnected) || (Command == cmdClientDisconnected)) {
                    return DataLength > 0 ? buffer[5] : (byte)0;
                }
                return 0;
            }
        }

        public string SrcIdentifier {
            get {
                // Minimum payload lengths are the fixed bytes of each layout: 6 for SendData and 8
                // for calls, results and confirmations.
                if (((Command == cmdSendData || Command == cmdSendDataQueued) && (DataLength >= 6)) ||
                    ((Command == cmdCallOnEndpoint || Command == cmdCallOnEndpointAsync || (Command == cmdCallOnEndpointQueued) || Command == cmdFunctionResult || Command == cmdFunctionResultAsync || Command == cmdFunctionResultQueued || Command == cmdAsyncConfirm) &&
                      (DataLength >= 8))) {
                    var srcLen = buffer[5];
                    return Encoding.ASCII.GetString(buffer, 6, srcLen);
                }
                return "";
            }
        }

        public string DestIdentifier {
            get {
                if (((Command == cmdSendData) && (DataLength >= 6)) ||
                    ((Command == cmdSendData || Command == cmdSendDataQueued || Command == cmdCallOnEndpoint || Command == cmdCallOnEndpointAsync || Command == cmdCallOnEndpointQueued || Command == cmdFunctionResult || Command == cmdFunctionResultAsync || Command == cmdFunctionResultQueued || Command == cmdAsyncConfirm) &&
                      (DataLength >= 8))) {
                    var srcLen = buffer[5];
                    // The destination length byte follows the source string, at offset 6 + srcLen.
                    var destLen = buffer[6 + srcLen];
                    return Encoding.ASCII.GetString(buffer, 7 + srcLen, destLen);
                }
                return "";
            }
        }

        /// <summary>
        /// Only call packets carry a function name, placed after the source and destination fields.
        /// </summary>
        public string FunctionName {
            get {
                if ((Command == cmdCallOnEndpoint) || (Command == cmdCallOnEndpointAsync) || (Command == cmdCallOnEndpointQueued)) {
                    if (DataLength >= 8) {
                        var srcLen = buffer[5];
                        var destLen = buffer[6 + srcLen];
                        var nameLen = buffer[7 + srcLen + destLen];
                        return Encoding.ASCII.GetString(buffer, 8 + srcLen + destLen, nameLen);
                    }
                }
                return "";
            }
        }

        /// <summary>
        /// The ident's position depends on the layout: in calls it follows the data block, in
        /// results and confirmations it follows the destination.
        /// </summary>
        public string ResultIdent {
            get {
                if ((Command == cmdCallOnEndpoint) || (Command == cmdCallOnEndpointAsync) || (Command == cmdCallOnEndpointQueued)) {
                    if (DataLength >= 8) {
                        var srcLen = buffer[5];
                        var destLen = buffer[6 + srcLen];
                        var nameLen = buffer[7 + srcLen + destLen];

                        // Example: src "A", dest "B", function "f", two data bytes put dataLen at
                        // offset 11, the ident length at 17 and the ident at 18.
                        uint dataLen = BitConverter.ToUInt32(buffer, 8 + srcLen + destLen + nameLen);
                        var identLen = buffer[12 + srcLen + destLen + nameLen + dataLen];
                        return Encoding.ASCII.GetString(buffer, 13 + srcLen + destLen + nameLen + (int)dataLen, identLen);
                    }
                }
                else if ((Command == cmdFunctionResult) || (Command == cmdFunctionResultAsync) || (Command == cmdAsyncConfirm) || (Command == cmdFunctionResultQueued)) {
                    if (DataLength >= 8) {
                        var srcLen = buffer[5];
                        var destLen = buffer[6 + srcLen];
                        var identLen = buffer[7 + srcLen + destLen];
                        return Encoding.ASCII.GetString(buffer, 8 + srcLen + destLen, identLen);
                    }
                }
                return "";
            }
        }

        /// <summary>
        /// Original packettype CallOnEndpoint or CallOnEndpointAsync for a FunctionResultA
        /// </summary>
        public byte OriginalPacketType {
            get {
                // Only confirmations store the original command, so every other packet reports 0.
                if (Command == cmdAsyncConfirm) {
                    // the byte left of the otherwise fixed trailing message id
                    return buffer[buffer.Length - 10];
                }
                return 0;
            }
        }

        public ulong MessageID {
            get {
                // For these commands the last 8 payload bytes are the id, which ends one byte
                // before the buffer end because of the checksum.
                if ((Command == cmdAsyncConfirm) || (Command == cmdSendDataQueued) || (Command == cmdCallOnEndpointQueued) || (Command == cmdFunctionResultQueued)) {
                    return BitConverter.ToUInt64(buffer, buffer.Length - 9);
                }
                return 0;
            }
        }

        /// <summary>
        /// Whole payload as ASCII for the client list, "" otherwise.
        /// </summary>
        public string ClientData {
            get {
                if (Command == cmdClientList) {
                    return Encoding.ASCII.GetString(buffer, 5, (int)DataLength);
                }
                else return "";
            }
        }

        /// <summary>
        /// Whole payload decoded as UTF-8 for push information, "" otherwise.
        /// </summary>
        public string DataString {
            get {
                if (Command == cmdPushInfo) {
                    return Encoding.UTF8.GetString(buffer, 5, (int)DataLength);
                }
                return "";
            }
        }

        /// <summary>
        /// Encodes the entire SendData payload, including the source, destination and length
        /// fields, not only the data block that GetData returns.
        /// </summary>
        public string Base64Data {
            get {
                if (Command == cmdSendData) {
                    var payload = new byte[(int)DataLength];
                    Array.Copy(buffer, 5, payload, 0, DataLength);
                    return Convert.ToBase64String(payload);
                }
                return "";
            }
        }

        /// <summary>
        /// Abrufen der empfangenen Funktionsdaten
        /// </summary>
        /// <returns>eingegangene Funktionsdaten</returns>
        public byte[] GetData() {
            // Returns the data block of send, call or result packets; other commands and payloads
            // shorter than their fixed bytes give an empty array.
            var result = new byte[0];
            if (((Command == cmdSendData) || (Command == cmdSendDataQueued)) && (DataLength >= 6)) {
                var srcLen = buffer[5];
                var destLen = buffer[6 + srcLen];
                // The four bytes after the destination hold the data length, and the data follows
                // at 11 + srcLen + destLen.
                uint dataLen = BitConverter.ToUInt32(buffer, 7 + srcLen + destLen);
                Array.Resize(ref result, (int)dataLen);
                Array.Copy(buffer, 11 + srcLen + destLen, result, 0, dataLen);

            }
            else if (((Command == cmdCallOnEndpoint) || (Command == cmdCallOnEndpointAsync) || (Command == cmdCallOnEndpointQueued)) && (DataLength >= 8)) {
                var srcLen = buffer[5];
                var destLen = buffer[6 + srcLen];
                var nameLen = buffer[7 + srcLen + destLen];
                uint dataLen = BitConverter.ToUInt32(buffer, 8 + srcLen + destLen + nameLen);
                Array.Resize(ref result, (int)dataLen);
                Array.Copy(buffer, 12 + srcLen + destLen + nameLen, result, 0, dataLen);
            }
            else if (((Command == cmdFunctionResult) || (Command == cmdFunctionResultAsync) || (Command == cmdFunctionResultQueued)) && (DataLength >= 8)) {
                var srcLen = buffer[5];
                var destLen = buffer[6 + srcLen];
                var identLen = buffer[7 + srcLen + destLen];
                // The data length starts at 9 + src + dest + ident, one byte past the status code.
                // With src "A", dest "B" and ident "r" the code is at 11, the length at 12 and the
                // data from 16.
                uint dataLen = BitConverter.ToUInt32(buffer, 9 + srcLen + destLen + identLen);
                Array.Resize(ref result, (int)dataLen);
                Array.Copy(buffer, 13 + srcLen + destLen + identLen, result, 0, dataLen);
            }
            return result;
        }

        public int GetStatusCode() {
            var result = 0;
            if (((Command == cmdFunctionResult) || (Command == cmdFunctionResultAsync) || (Command == cmdFunctionResultQueued)) && (DataLength >= 8)) {
                var srcLen = buffer[5];
                var destLen = buffer[6 + srcLen];
                var identLen = buffer[7 + srcLen + destLen];
                // Status code byte directly after the result ident; non-result packets give 0.
                result = buffer[8 + srcLen + destLen + identLen];

            }
            return result;
        }

        /// <summary>
        /// A '&gt;' in the destination marks a multi-hop route such as "H1&gt;C".
        /// </summary>
        public bool IsDestinationRoute() {
            var current = DestIdentifier;
            return current.IndexOf('>') >= 0;
        }

        /// <summary>
        /// Text before the first '&gt;', e.g. "H1" for "H1&gt;C"; without '&gt;' the whole
        /// destination.
        /// </summary>
        public string GetFirstRoutePart() {
            var current = DestIdentifier;
            var p = current.IndexOf('>');
            return (p >= 0) ? current[..p] : current;
        }

        /// <summary>
        /// Prefixes the source with "aGUID&gt;" so the reply can retrace the hop. It returns
        /// frRoutingError and leaves the packet unchanged when the source is empty or the new
        /// source exceeds 255 bytes.
        /// </summary>
        public int PrepareSrcForRouting(string aGUID) {
            int result = frOK;
            string curSrc = SrcIdentifier;
            if (curSrc != "") {
                curSrc = aGUID + ">" + curSrc;
                var bytes = Encoding.ASCII.GetBytes(curSrc);
                if (bytes.Length <= Byte.MaxValue) {
                    // Growth of the payload, always aGUID's length plus one: source "A" with GUID
                    // "G" becomes "G>A", so two bytes longer.
                    byte newLen = (byte)(bytes.Length - buffer[5]);
                    var buf = new byte[DataLength + newLen];
                    buf[0] = (byte)bytes.Length;
                    System.Buffer.BlockCopy(bytes, 0, buf, 1, bytes.Length);
                    // Copies everything after the old source up to, but not including, the old
                    // checksum: DataLength - 1 - oldSrcLen bytes.
                    System.Buffer.BlockCopy(buffer, 6 + buffer[5], buf, 1 + buf[0], buffer.Length - 7 - buffer[5]);
                    PreparePacket((uint)buf.Length, buf);
                }
                else result = frRoutingError;
            }
            else result = frRoutingError;
            return result;
        }

        /// <summary>
        /// Removes the first hop and its '&gt;' from the destination, so "H1&gt;C" becomes "C". A
        /// destination without '&gt;' returns frOK unchanged; an empty one returns frRoutingError.
        /// </summary>
        public int PrepareDestForRouting() {
            var result = frOK;
            var curDest = DestIdentifier;
            if (curDest != "") {
                var p = curDest.IndexOf('>');
                if (p >= 0) {
                    curDest = curDest.Substring(p + 1);
                    var bytes = Encoding.ASCII.GetBytes(curDest);
                    if (bytes.Length <= Byte.MaxValue) {
                        // Negative change in payload size, e.g. -3 when "H1>C" (4 bytes) becomes
                        // "C" (1 byte).
                        int newLen = bytes.Length - buffer[6 + buffer[5]];
                        var buf = new byte[DataLength + newLen];
                        // Source length byte and source string are copied unchanged.
                        System.Buffer.BlockCopy(buffer, 5, buf, 0, 1 + buffer[5]);
                        int j = 1 + buf[0];
                        buf[j] = (byte)bytes.Length;

                        System.Buffer.BlockCopy(bytes, 0, buf, j + 1, bytes.Length);
                        j = j + 1 + buf[j];
                        // In the old payload the rest starts at j - newLen, right after the old
                        // destination, and its length is the remaining old payload, so everything
                        // after the destination keeps its order.
                        System.Buffer.BlockCopy(buffer, 5 + j - newLen, buf, j, buffer.Length - 6 - j + newLen);
                        PreparePacket((uint)buf.Length, buf);
                    }
                    else result = frRoutingError;
                }
            } else result = frRoutingError;
            return result;
        }
        
        /// <summary>
        /// Name of the command, with the function name appended for call packets.
        /// </summary>
        public override string ToString() {
            var sb = new StringBuilder();
            if (Command == cmdSayHello) {
                sb.Append("SayHello");
            }
            else if (Command == cmdSayHelloResponse) {
                sb.Append("SayHelloResponse");
            }
            else if (Command == cmdHeartbeat) {
                sb.Append("Heartbeat");
            }
            else if (Command == cmdHeartbeatResponse) {
                sb.Append("HeartbeatResponse");
            }
            else if (Command == cmdClose) {
                sb.Append("Close");
            }
            else if (Command == cmdPushInfo) {
                sb.Append("PushInfo");
            }
            else if (Command == cmdClientConnected) {
                sb.Append("ClientConnected");
            }
            else if (Command == cmdClientDisconnected) {
                sb.Append("ClientDisconnected");
            }
            else if (Command == cmdClientList) {
                sb.Append("ClientList");
            } else if (Command == cmdSendData) {
                sb.Append("SendData");
            } else if (Command == cmdCallOnEndpoint) {
                sb.Append("CallOnEndpoint: ").Append(FunctionName);
            }
            else if (Command == cmdCallOnEndpointAsync) {
                sb.Append("CallOnEndpointAsync: ").Append(FunctionName);
            }
            else if (Command == cmdFunctionResult) {
                sb.Append("FunctionResult");
            }
            else if (Command == cmdFunctionResultAsync) {
                sb.Append("FunctionResultAsync");
            }
            else if (Command == cmdAsyncConfirm) {
                sb.Append("AsyncConfirm");
            }
            else if (Command == cmdCallOnEndpointQueued) {
                sb.Append("CallOnEndpointQueued: ").Append(FunctionName);
            }
            else if (Command == cmdFunctionResultQueued) {
                sb.Append("FunctionResultQueued");
            }
            else {
                // Commands without their own branch here, such as cmdSendDataQueued, also print
                // this text.
                sb.Append("Unknown packet");
            }
            return sb.ToString();
        }
    }
}
