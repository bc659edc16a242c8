/*
 * Declares two property contracts: one with a required timestamp, optional timestamps and optional
 * integer ids; one pairing a timestamp with an integer id.
 */
using System;

namespace CYBERO.Zeiterfassung.Service.Entities
{
    public interface IEditableEntity
    {
        DateTime Created { get; set; }
        /// <summary>
        /// Unlike Created, these timestamps are nullable, so an implementer may leave them unset.
        /// </summary>
        DateTime? Updated { get; set; }
        DateTime? Deleted { get; set; }
        int? EditUserId { get; set; }
        int? EditFahrerId { get; set; }
    }

    public interface IFahrerLand
    {
        DateTime Zeitpunkt { get; set; }      
        int NatcodeID { get; set; }
    }
}
