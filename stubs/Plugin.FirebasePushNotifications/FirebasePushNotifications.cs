// Stand-in for the Plugin.FirebasePushNotifications device plugin, which is not served here and needs a
// phone: only the types that the ComCloud client names. The app that uses the library hands in the
// implementation of IFirebasePushNotification.
namespace Plugin.FirebasePushNotifications
{
    public class FirebasePushNotificationTokenEventArgs : EventArgs
    {
        public string Token { get; }

        public FirebasePushNotificationTokenEventArgs(string aToken)
        {
            Token = aToken;
        }
    }

    public class FirebasePushNotificationDataEventArgs : EventArgs
    {
        public IDictionary<string, object> Data { get; }

        public FirebasePushNotificationDataEventArgs(IDictionary<string, object> aData)
        {
            Data = aData;
        }
    }

    public interface IFirebasePushNotification
    {
        string Token { get; }

        event EventHandler<FirebasePushNotificationTokenEventArgs>? TokenRefreshed;

        event EventHandler<FirebasePushNotificationDataEventArgs>? NotificationReceived;

        Task RegisterForPushNotificationsAsync();
    }
}
