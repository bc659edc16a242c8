/*
 * Outcome of CheckLogin: a CrossPacket result code, the FahrerID for paired logins (null for local
 * ones), and the local-login and feature flags.
 */
namespace CYBERO.ComCloud.EF.Models
{
    public class ComsLoginResult
    {
        public byte Code { get; set; }
        public int? FahrerID { get; set; }
        public bool LocalLogin { get; set; } = false;
        public bool HasLenkprotokoll { get; set; }
        public bool HasFahrerakte { get; set; }
        public bool HasZeiterfassung { get; set; }
    }
}
