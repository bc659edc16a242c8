using CYBERO.ComCloud.Models;

namespace CYBERO.Zeiterfassung.Interface.Common
{
    /// <summary>Kommando zum Abrufen des Profils</summary>
    public class GetProfileRequest : BaseRequest
    {
    }
}
