/*
 * Holds a device token together with a flag marking it transferred.
 */
namespace CYBERO.ComCloud
{
    public class FcmData
    {
        public bool Transferred { get; set; }
        public string DeviceToken { get; set; } = "";
    }
}
