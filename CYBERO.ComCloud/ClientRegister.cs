using System.Text;
using CYBERO.ComCloud.Push;
using CYBERO.Utils;
using CYBERO.Utils.Networking;

namespace CYBERO.ComCloud
{
    /// <summary>
    /// Informationen zu Clients, welche sich beim Server angemeldet haben
    /// </summary>
    public class ClientInfo
    {
        /// <summary>
        /// ServiceID 0 marks a client connected directly to this service. Any other value names the
        /// service whose connection forwards packets to the client (see GetLocalClientData and
        /// RedirectPacket).
        /// </summary>
        public ClientInfo(string aGUID, byte aAppType, long aServiceID, BaseConnection aConnection) 
            { this.GUID = aGUID; this.AppType = aAppType; this.ServiceID = aServiceID; this.connection = aConnection; }

        /// <summary>
        /// Globale ID des Clients
        /// </summary>
        public string GUID { get; set; } = "";

        /// <summary>
        /// Anwendungstyp-ID des Clients
        /// </summary>
        public byte AppType { get; set; } = 0;

        /// <summary>
        /// Der Service dessen Connection zum Client die Daten wegschicken kann
        /// </summary>
        public long ServiceID {  get; set; } = 0;

        /// <summary>
        /// Die Connection mit der die Daten abgeschickt werden können
        /// </summary>
        public BaseConnection? connection { get; set; } = null;

        public override string ToString()
        {
            var sb = new StringBuilder();
            sb.Append("GUID: ").Append(GUID).Append("\tAppType: ").Append(AppType).Append("\tSID: ").Append(ServiceID);
            return sb.ToString();
        }
    }

    /// <summary>
    /// Liste der mit dem Service verbundenen Clients
    /// </summary>
    public class ClientRegister : BaseObject
    {
        // Key = Guid
        protected Dictionary<string, ClientInfo> clientList = new Dictionary<string, ClientInfo>();

        /// <summary>
        /// Settings, dbManager, pushSender and GatewayPool are used without null checks in
        /// RedirectPacket and DeliverQueue, so they must be assigned before those run.
        /// </summary>
        public ComCloudServiceSettings Settings { get; set; }
        public int ServiceInstanceID { get; set; } = -1;
        public DbManager? dbManager { get; set; }
        public CloudPushSender? pushSender { get; set; }
        public ConnectionPool<GatewayConnection>? GatewayPool { get; set; }

        /// <summary>
        /// Client in Liste zufügen oder aktualisieren
        /// </summary>
        /// <param name="aGUID">Client GUID, und Key</param>
        /// <param name="aAppType"></param>
        /// <param name="aServiceID"></param>
        /// <param name="aConnection"></param>
        /// <router>via aServiceID</router>
        public void SetClient(string aGUID, byte aAppType, long aServiceID, BaseConnection? aConnection = null)
        {
            lock (clientList)
            {
                // An existing entry keeps its original AppType. Only the route (ServiceID and
                // connection) is replaced, and the connection is overwritten even when aConnection
                // is null.
                if (clientList.ContainsKey(aGUID))
                {
                    var info = clientList[aGUID];
                    info.ServiceID = aServiceID;
                    info.connection = aConnection;
                    WriteLog("Info", "ClientRegister.SetClient", "Changed " + info.ToString(), LogLevels.DebugInfo1);
                }
                else
                {
                    var newinfo = new ClientInfo(aGUID, aAppType, aServiceID, aConnection);
                    clientList.Add(aGUID, newinfo);
                    WriteLog("Info", "ClientRegister.SetClient", "Added " + newinfo.ToString(), LogLevels.DebugInfo1);
                }
            }
        }

        public void RemoveClient(string aGUID, BaseConnection? aConnection = null)
        {
            lock (clientList)
            {
                WriteLog("Info", "ClientRegister.RemoveClient", "Removing " + aGUID, LogLevels.DebugInfo3);
                if (clientList.ContainsKey(aGUID))
                {
                    var info = clientList[aGUID];
                    // With a connection given, the entry is removed only if that connection is
                    // still the registered one. A closing older connection then cannot drop a
                    // newer registration. A null connection removes the entry unconditionally.
                    if ((aConnection == null) || (info.connection == aConnection))
                    {
                        clientList.Remove(aGUID);
                        WriteLog("Info", "ClientRegister.RemoveClient", "Removed " + info.ToString(), LogLevels.DebugInfo1);
                    }
                    else
                    {
                        WriteLog("Info", "ClientRegister.RemoveClient", "Not the active connection -> ClientRegister unchanged", LogLevels.DebugInfo1);
                    }
                }
            }
        }

        /// <summary>
        /// Returns the shared ClientInfo instance, not a snapshot. Its ServiceID and connection can
        /// change after the lock is released. Returns null for an unknown GUID.
        /// </summary>
        public ClientInfo? GetClient(string aGUID)
        {
            ClientInfo? info = null;
            lock (clientList)
            {
                if (clientList.ContainsKey(aGUID))
                {
                    info = clientList[aGUID];
                }
            }
            return info;
        }

        public int Count()
        {
            lock (clientList)
            {
                return clientList.Count;
            }
        }

        /// <summary>
        /// Lists only clients connected directly to this service (ServiceID 0) as "AppType,GUID"
        /// pairs joined by ';'. For example, AppType 3 with GUID "a" and AppType 5 with GUID "b"
        /// give "3,a;5,b". With no local clients the result is an empty string.
        /// </summary>
        public string GetLocalClientData()
        {
            var sb = new StringBuilder();
            lock (clientList)
            {
                foreach (var client in clientList)
                {
                    if (client.Value.ServiceID == 0)
                    {
                        if (sb.Length>0)
                        {
                            sb.Append(";");
                        }
                        sb.Append(client.Value.AppType).Append(",").Append(client.Value.GUID);
                    }
                }
            }
            return sb.ToString();
        }

        public void UpdateServiceClientData(long aServiceID, string aClientData, BaseConnection? aConnection)
        {
            // SetClient locks clientList again. This works because Monitor locks are reentrant for
            // the same thread, so the whole replace step stays atomic for other threads.
            lock (clientList)
            {
                // zuerst alle löschen
                foreach (var client in clientList)
                {
                    if (client.Value.ServiceID == aServiceID)
                    {
                        clientList.Remove(client.Key);
                    }
                }

                // dann neu anlegen
                string[] clientstrings = aClientData.Split(';');
                // Expects the GetLocalClientData format. An empty aClientData yields one empty
                // part, which is skipped, so every entry of that service is simply removed. Fields
                // after the second are ignored.
                foreach (var str in clientstrings)
                {
                    string[] clientstr = str.Split(',');
                    if (clientstr.Length >= 2)
                    {
                        // Convert.ToByte throws for a non-numeric or out-of-range (0..255) value.
                        // Entries already removed or re-added up to that point stay as they are.
                        byte appt = Convert.ToByte(clientstr[0]);
                        // A GUID already registered under another service (or locally) is moved to
                        // aServiceID by this call, keeping its AppType.
                        SetClient(clientstr[1], appt, aServiceID, aConnection);
                    }
                }
            }
        }

        /// <summary>
        /// Zeitgesteuert: die in der Datenbank gespeicherten Packete an die lokal verbundenen Clients zustellen
        /// </summary>
        public void DeliverQueue(object? state)
        {
            List<ClientInfo> clients;
            // Copies the list under the lock so the database calls below run without holding it.
            lock (clientList)
            {
                clients = clientList.Values.Where(e => e.ServiceID == 0 && e.connection is ClientConnection).ToList();
            }
            foreach (var client in clients)
            {
                foreach (CrossPacket packet in dbManager!.GetQueue(client.GUID))
                {
                    // A packet for which MarkQueuedPacketSent returns false is not enqueued on
                    // this pass.
                    if (!((ClientConnection)client.connection!).MarkQueuedPacketSent(packet)) continue;
                    WriteLog("Debug", "ClientRegister.DeliverQueue", "Deliver queued packet to " + client.GUID + ": " + packet, LogLevels.DebugInfo1);
                    client.connection!.EnqueuePacket(packet);
                }
            }
        }

        public int RedirectPacket(CrossPacket aPacket)
        {
            return RedirectPacket(aPacket, true, true);  
        }

        /// <summary>
        /// Packet an Verbindung weiterleiten
        /// </summary>
        /// <param name="aPacket">das Packet</param>
        /// <param name="aAllowPush">nur bei einzelnen Widerholungsversuchen pushen</param>
        /// <param name="aSaveToDB">wenn nötig bzw. möglich das Packet in der DB speichern</param>
        /// <returns>CloudFunctions.QueueStates-Wert</returns>
        /// <router>via aPacket.DestIdentifier</router>
        public int RedirectPacket(CrossPacket aPacket, bool aAllowPush = true, bool aSaveToDB = true)
        {
            // 0 means "not handled yet". In the not-found branch, a result still 0 at the end
            // triggers the database fallback.
            int answ = 0;

            // Ziel extrahieren
            string dest = aPacket.DestIdentifier;
            if (aPacket.IsDestinationRoute())
            {
                dest = aPacket.GetFirstRoutePart();
                // If the route starts with this service's own GUID, that hop is stripped and the
                // next route part becomes the lookup key.
                if (dest == Settings.GUID)
                {
                    // erster Eintrag ist Self -> Routing-Textteil löschen
                    _ = aPacket.PrepareDestForRouting();
                    dest = aPacket.GetFirstRoutePart();
                }
            }

            WriteLog("Info", "ClientRegister.RedirectPacket", "Route: " + aPacket.DestIdentifier + " -> " + dest, LogLevels.StatusMsg4); 

            // Client in der Verbindungsliste? ansonsten kommt die Antwort auch nie zurück und wir können uns den Eintrag gleich sparen
            var info = GetClient(dest);
            if (info != null)
            {
                // Local client: a routed packet has its destination prepared once more before
                // sending and is reported as frRouted. A plain packet is reported as
                // frTransmitted.
                if (info.ServiceID == 0)
                {
                    // Client ist hier über einen lokal verbundenen Kommunikationspartner verbunden -> senden
                    if (info.connection != null)
                    {
                        WriteLog("Debug", "ClientRegister.RedirectPacket", "Send to " + dest, LogLevels.DebugInfo3);
                        // kein Redirect wenn dieser Service der Destination-Service ist
                        if (aPacket.IsDestinationRoute())
                        {
                            _ = aPacket.PrepareDestForRouting();
                            answ = CrossPacket.frRouted;
                        }
                        else
                        {
                            answ = CrossPacket.frTransmitted;
                        }

                        info.connection.EnqueuePacket(aPacket);
                    }
                }
                else
                {
                    // Client behind another service: the packet goes out unchanged over that
                    // service's connection. If a registered client has no connection, answ stays 0
                    // and nothing is stored, because the database fallback only runs in the
                    // not-found branch.
                    if (info.connection != null)
                    {
                        WriteLog("Debug", "ClientRegister.RedirectPacket", "Redirect to " + info.ServiceID.ToString(), LogLevels.DebugInfo3);
                        info.connection.EnqueuePacket(aPacket);
                        answ = CrossPacket.frTransmitted;
                    }
                }
            }
            else
            {
                // Erst pushen falls erforderlich
                if ((Settings.operationMode == OperationMode.CloudNode) & aAllowPush)
                {
                    // einmalige Sendeversuche führen zum Verlust von Packeten
                    // wird in einem Retry gemacht
                    // Empfänger ist nicht angemeldet
                    // im Moment probieren wir auch dann die Push-Message zu senden
                    WriteLog("Debug", "ClientRegister.RedirectPacket", "Client not connected -> Try PUSH", LogLevels.DebugInfo3);
                    // Push needs a stored packet key, so the packet is queued first. The push then
                    // carries the queued form built with DbPacketKey.
                    PushData pd = dbManager!.GetPushInformation(dest);
                    // Hat der Empfänger unserer Nachricht eine Push-Firebaseverbindung
                    if (pd.FirebaseToken != "")
                    {
                        // trotzdem erst in die Queue schreiben
                        WriteLog("Debug", "ClientRegister.RedirectPacket", "PUSH packet -> Add to Queue", LogLevels.DebugInfo1);
                        ulong DbPacketKey = 0;
                        answ = dbManager!.EnqueuePacket(aPacket, ref DbPacketKey);
                        // Only a successful enqueue leads to a push. Any nonzero result from this
                        // branch also skips the database save below, so the packet is stored once.
                        if (answ == ComCloudConst.ACK_ASYNC_SUCCESS)
                        {
                            if (aPacket.IsDestinationRoute())
                            {
                                aPacket.PrepareDestForRouting();
                            }
                            var pcktosend = CrossPacket.ConvertToQueuedPacket(aPacket, DbPacketKey);
                            //Die eigentliche Push Nachricht ist in aPacket in der Queue schon enthalten
                            //Die Nachricht aus aPacket extrahieren und zum senden in eine CrossPacket stecken.
                            //bei erfolgreichem Push, wird die Nachricht nur mit "received" ergänzt
                            pushSender!.PushPacket(pd, pcktosend);
                        }
                    }
                }
                else if ((this.Settings.operationMode == OperationMode.Hub) && (!aPacket.IsFromGateway))
                {
                    // Hub-Betrieb: alternativ - falls nicht von einem Gateway gekommen - Default-Gateway als Endpunkt nehmen
                    if (dbManager!.CheckEndpoint(dest) == ComCloudConst.ACK_ASYNC_DEST_NOT_EXIST)
                    {
                        WriteLog("Debug", "ClientRegister.RedirectPacket", "Redirect to Default-Gateway", LogLevels.DebugInfo3);
                        // answ takes PrepareSrcForRouting's result. Only frOK goes on to the
                        // broadcast, and any other value is returned as is.
                        answ = aPacket.PrepareSrcForRouting(Settings.GUID);
                        if (answ == CrossPacket.frOK)
                        {
                            // Broadcast returning 0 (no gateway took the packet) is reported as
                            // frRoutingError.
                            if (GatewayPool!.Broadcast(aPacket) > 0)
                            {
                                answ = CrossPacket.frRouted;
                            }
                            else
                            {
                                // Record already in EmergencyEpTable
                                answ = CrossPacket.frRoutingError;
                            }
                        }
                    }
                }

                // falls hier nicht gesendet werden konnte: in Datenbank speichern
                if ((answ == 0) & aSaveToDB)
                {
                    // einmalige Sendeversuche führen zum Verlust von Packeten
                    // wird in einem Retry gemacht
                    // Empfänger ist nicht angemeldet
                    WriteLog("Debug", "ClientRegister.RedirectPacket", "Client not connected -> Add to Queue", LogLevels.DebugInfo1);

                    answ = dbManager!.EnqueuePacket(aPacket);
                }
                else if (answ == 0)
                {
                    // falls hier nicht gesendet werden konnte
                    WriteLog("Debug", "ClientRegister.RedirectPacket", "Client not connected", LogLevels.DebugInfo3);
                    // Without aSaveToDB nothing is stored. The caller receives CheckEndpoint's
                    // result for dest instead.
                    answ = dbManager!.CheckEndpoint(dest);
                }
            }
            return answ;
        }
    }
}
