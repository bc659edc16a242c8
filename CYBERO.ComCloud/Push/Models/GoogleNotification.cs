using Newtonsoft.Json;

namespace CYBERO.ComCloud.Push.Models;

/// <summary>
/// Models a notification body with a data payload, a notification payload and a priority, using
/// Newtonsoft JSON names.
/// </summary>
public class GoogleNotification
{
    [JsonProperty("data")]
    public NotificationPayload Data { get; set; }

    [JsonProperty("notification")]
    public NotificationPayload Notification { get; set; }

    [JsonProperty("priority")]
    public string Priority { get; set; } = "high";
}
