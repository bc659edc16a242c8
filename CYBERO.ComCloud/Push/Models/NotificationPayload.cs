/*
 * Carries type, function and content strings, serialized by Newtonsoft.Json under lowercase keys.
 */
using Newtonsoft.Json;

namespace CYBERO.ComCloud.Push.Models;

public class NotificationPayload
{
    [JsonProperty("type")]
    public string Type { get; set; }
    [JsonProperty("function")]
    public string Function { get; set; }

    /// <summary>
    /// CloudPushSender puts a base64 packet buffer here.
    /// </summary>
    [JsonProperty("content")]
    public string Content { get; set; }
}
