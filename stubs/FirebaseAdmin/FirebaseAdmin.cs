// Stand-in for the FirebaseAdmin package (Firebase Cloud Messaging sender), which is not served here.
// It sends nothing: every message handed to SendAsync is recorded in FirebaseMessaging.Sent and written
// as one line to standard output, so that a run or a test can see what would have been pushed.
using Google.Apis.Auth.OAuth2;

namespace FirebaseAdmin
{
    public class AppOptions
    {
        public GoogleCredential? Credential { get; set; }
    }

    public class FirebaseApp
    {
        public static FirebaseApp? DefaultInstance { get; private set; }

        public AppOptions Options { get; }

        private FirebaseApp(AppOptions aOptions)
        {
            Options = aOptions;
        }

        public static FirebaseApp Create(AppOptions aOptions)
        {
            if (DefaultInstance != null)
            {
                throw new ArgumentException("The default FirebaseApp already exists.");
            }
            DefaultInstance = new FirebaseApp(aOptions);
            return DefaultInstance;
        }
    }
}

namespace FirebaseAdmin.Messaging
{
    public class Aps
    {
        public bool ContentAvailable { get; set; }
    }

    public class ApnsConfig
    {
        public Aps? Aps { get; set; }
        public IDictionary<string, string>? Headers { get; set; }
    }

    public class Message
    {
        public IReadOnlyDictionary<string, string>? Data { get; set; }
        public string? Token { get; set; }
        public ApnsConfig? Apns { get; set; }
    }

    public class FirebaseMessagingException : Exception
    {
        public FirebaseMessagingException(string aMessage) : base(aMessage) { }
    }

    public class FirebaseMessaging
    {
        private static readonly FirebaseMessaging instance = new FirebaseMessaging();

        public static FirebaseMessaging DefaultInstance
        {
            get
            {
                if (FirebaseApp.DefaultInstance == null)
                {
                    throw new InvalidOperationException("FirebaseApp.Create was not called.");
                }
                return instance;
            }
        }

        public static List<Message> Sent { get; } = new List<Message>();

        public Task<string> SendAsync(Message aMessage)
        {
            // A message without a token fails here with FirebaseMessagingException, and topic or
            // condition targets are not accepted; the real library accepts any one of token, topic
            // or condition.
            if (string.IsNullOrEmpty(aMessage.Token))
            {
                throw new FirebaseMessagingException("Message has no token.");
            }
            lock (Sent)
            {
                Sent.Add(aMessage);
            }
            string data = string.Join(", ", (aMessage.Data ?? new Dictionary<string, string>()).Select(e => e.Key + "=" + e.Value));
            Console.WriteLine("FCM push to " + aMessage.Token + ": " + data);
            // The returned id is just "messages/" plus the list's count, not a message name issued
            // by the service as in the real SendAsync.
            return Task.FromResult("messages/" + Sent.Count);
        }
    }
}
