/*
 * Defines the JSON data shapes used for pairing, function calls, push data and REST packet
 * transport. JsonPropertyName attributes fix the snake_case wire names on the pairing and access
 * types. Packets travel over REST as raw bytes: RestPacketEnvelope carries a packet's buffer and
 * insert time, and RestPacketEnvelopeHelper takes the bytes back as a Base64 string and rebuilds a
 * CrossPacket.
 */
using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace CYBERO.ComCloud
{
    public class ComCloudPairingCode
    {
        [JsonPropertyName("app_type")]
        public int app_type { get; set; }

        [JsonPropertyName("mobile_app_type")]
        public int mobile_app_type { get; set; }

        [JsonPropertyName("port")]
        public int port { get; set; }

        [JsonPropertyName("connect_mode")]
        public int connect_mode { get; set; }

        [JsonPropertyName("service_mode")]
        public int service_mode { get; set; }

        [JsonPropertyName("endpoint_guid")]
        public string endpoint_guid { get; set; } = "";

        [JsonPropertyName("pairing_token")]
        public string pairing_token { get; set; } = "";

        /// <summary>
        /// Starts as a default JsonElement, whose ValueKind is Undefined, not as null, so HasValue
        /// is true even when no data was supplied.
        /// </summary>
        [JsonPropertyName("app_specific_data")]
        public System.Text.Json.JsonElement? app_specific_data { get; set; } = default(System.Text.Json.JsonElement);

        [JsonPropertyName("app_guid")]
        public string app_guid { get; set; } = "";

        [JsonPropertyName("host")]
        public string host { get; set; } = "";

        [JsonPropertyName("rest_url")]
        public string rest_url { get; set; } = "";
    }

    public class ComCloudPairingInitData
    {
        [JsonPropertyName("mobile_app_type")]
        public int mobile_app_type { get; set; }

        [JsonPropertyName("pairing_token")]
        public string pairing_token { get; set; } = "";

        [JsonPropertyName("app_guid")]
        public string app_guid { get; set; } = "";

        [JsonPropertyName("pairing_pin")]
        public string pairing_pin { get; set; } = "";
    }

    public class FunctionCallParameters
    {
        /// <summary>
        /// Has no JsonPropertyName, so under default options it is read from a property named
        /// Access.
        /// </summary>
        public AccessData Access { get; set; } = new AccessData();

        /// <summary>
        /// JsonExtensionData gathers every JSON property not mapped to Access into this dictionary,
        /// so arbitrary call arguments arrive here.
        /// </summary>
        [JsonExtensionData]
        public Dictionary<string, object> Parameters { get; set; } = new Dictionary<string, object>();

    }

    public class AccessData
    {
        [JsonPropertyName("access_token")]
        public string access_token { get; set; } = "";
    }

    /// <summary>
    /// res_code holds one of these constants: PairingOK is the single positive value, and each
    /// negative value names a failure.
    /// </summary>
    public class PairingResult
    {
        public const int PairingOK = 1;
        public const int PairingError = -1;
        public const int PairingNoMoreUses = -2;
        public const int PairingLoginChanged = -3;
        public const int PairingInvalidMobileAppType = -4;
        public const int PairingInvalidPairingtoken = -5;
        public const int PairingInvalidPIN = -6;

        [JsonPropertyName("res_code")]
        public int res_code { get; set; }

        [JsonPropertyName("access_token")]
        public string access_token { get; set; } = "";

        [JsonPropertyName("public_key")]
        public string public_key { get; set; } = "";
    }

    public class PushData
    {
        public string FirebaseToken { get; set; }

        /// <summary>
        /// The parameterless constructor is what JsonSerializer uses when
        /// DbManager.SetPushInformation parses a JSON string.
        /// </summary>
        public PushData()
        {

        }

        public PushData(string aFirebaseToken)
        {
            FirebaseToken = aFirebaseToken;
        }
    }

    public class CallOnEndpointParams
    {
        public string Function { get; set; }
        public string RawData { get; set; }
        public string ResultIdent { get; set; }
    }

    public class FunctionResultParams
    {
        public string ResultIdent { get; set; }
        public int ResultCode { get; set; }
        public string RawData { get; set; }
    }

    public class RestPacketEnvelope
    {
        public byte[] RawPacket { get; set; }
        public DateTime InsertTime { get; set; } = DateTime.MinValue;

        public RestPacketEnvelope(CrossPacket aPacket)
        {
            RawPacket = aPacket.Buffer;
        }
    }

    /// <summary>
    /// rawPacket is expected as Base64, which is how System.Text.Json writes a byte array such as
    /// RestPacketEnvelope.RawPacket.
    /// </summary>
    public class RestPacketEnvelopeHelper
    {
        public string rawPacket { get; set; }
        public DateTime insertTime { get; set; }

        /// <summary>
        /// Returns null instead of throwing when rawPacket is null or not valid Base64, or when the
        /// CrossPacket constructor throws.
        /// </summary>
        public CrossPacket GetPacket()
        {
            try
            {
                return new CrossPacket(Convert.FromBase64String(rawPacket));
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
