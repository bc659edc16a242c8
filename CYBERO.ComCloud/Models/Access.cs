/*
 * Holds two token strings, bound to snake_case JSON keys, each defaulting to an empty string.
 */
using System.Text.Json.Serialization;

namespace CYBERO.ComCloud.Models;

public class Access
{
    [JsonPropertyName("access_token")]
    public string access_token { get; set; } = "";

    [JsonPropertyName("local_access_token")]
    public string local_access_token { get; set; } = "";
}
