/*
 * Carries a single GUID string, empty by default, as event data.
 */
namespace CYBERO.ComCloud
{
    public class GuidChangedEventArgs
    {
        public string Guid { get; set; } = "";
    }
}
