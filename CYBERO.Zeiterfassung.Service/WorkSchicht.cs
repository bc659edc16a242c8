/*
 * A shift type that also carries a list of driver activity details.
 */
using CYBERO.Zeiterfassung.Service.Entities;

namespace CYBERO.Zeiterfassung.Service
{
    internal class WorkSchicht:ZeSchicht
    {
        public List<FahrerAktDetail> Activities {  get; set; } = new List<FahrerAktDetail>();
    }
}
