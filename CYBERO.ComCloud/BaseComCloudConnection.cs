using CYBERO.Utils;
using CYBERO.Utils.Networking;

namespace CYBERO.ComCloud
{
    /// <summary>
    /// Hilfsklasse für die Verwendung des Cloud-Protokolls zum Handling vom Basis-Verbindungen
    /// </summary>
    public class BaseComCloudConnection : BasePacketConnection<CrossPacket>
    {
        /// <summary>
        /// SayHello is set to Waiting after a successful send and back to None on abort.
        /// </summary>
        public enum SendingState { None = 0, Waiting = 1, Sent = 2 }

        /// <summary>
        /// eigener Anwendungstyp
        /// </summary>
        protected byte AppType { get; set; } = 2;

        /// <summary>
        /// eigene globale Identifizierung
        /// </summary>
        public string OwnGUID { get; protected set; } = "";

        /// <summary>
        /// erste Nachricht bereits in eigener Initialisierung erhalten
        /// </summary>
        protected bool SaidHello = false;

        protected DateTime LastSayHello = DateTime.Now;

        protected DateTime LastHeartbeat = DateTime.Now;

        /// <summary>
        /// Register für an andere Anwendungsserver weitergeleitete Packete
        /// </summary>
        public ClientRegister clientRegister { get; set; } = null;

        public DbManager? dbManager { get; set; } = null;

        public BaseComCloudConnection() { }

        /// <summary>
        /// jedes Packet wird hierher weitergeleitet, um in der Basisklasse zu behandeln
        /// </summary>
        /// <param name="packet"></param>
        /// <returns>true wenn das Packet nicht verarbeitet werden soll (z.B. INIT)</returns>
        protected override bool ProcessPacket(CrossPacket packet)
        {
            // The base implementation does no work with the packet. Subclasses override it.
            return true;
        }

        /// <summary>
        /// WICHTIG: Schließt die Verbindung ohne einen möglicherweise wartenden Sende-Thread zu berücksichtigen
        /// (wird auch bei Disconnect aufgerufen)
        /// </summary>
        public override void AbortConnection()
        {
            // Hello state is reset before the base closes, so the next connection has to send
            // SayHello again.
            SaidHello = false;
            SayHelloSendingState = SendingState.None;
            base.AbortConnection();
        }

        /// <summary>
        /// Returns false and sends nothing while OwnGUID is empty. The hello fields are updated
        /// only when WriteOutput succeeds.
        /// </summary>
        protected virtual bool SendSayHello()
        {
            bool answ = false;
            if (OwnGUID != "")
            {
                CrossPacket ip = CrossPacket.CreateSayHello(AppType, OwnGUID);
                if (WriteOutput(ip))
                {
                    // A sent hello also counts as a heartbeat and restarts the heartbeat interval.
                    LastHeartbeat = DateTime.Now;
                    SaidHello = true;
                    LastSayHello = DateTime.Now;
                    SayHelloSendingState = SendingState.Waiting;
                    answ = true;
                }
            }
            return answ;
        }

        protected void SendHeartbeat()
        {
            var packet = CrossPacket.CreateHeartbeat();
            // LastHeartbeat advances only on a successful write, so a failed heartbeat is tried
            // again at the next check.
            if (WriteOutput(packet))
            {
                LastHeartbeat = DateTime.Now;
            }
        }

        protected SendingState SayHelloSendingState = SendingState.None;

    }
}
