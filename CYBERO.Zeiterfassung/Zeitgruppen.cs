/*
 * Names the numeric Zeitgruppe IDs used as ISchichtZgrp.ZgrpId, the activity groups first and then
 * the standard groups.
 */
using CYBERO.Zeiterfassung.Common;

namespace CYBERO.Zeiterfassung
{
    /// <summary>
    /// Technische Bezeichnungen der Zeitgruppen
    /// </summary>
    public enum Zeitgruppen
    {
        // Minuten
        Pause = 0,
        /// <summary>
        /// Together with Pause, the values 0 to 3 are the only IDs that AddActivityZeit and
        /// SetActivityZeit accept; any other ID returns without change.
        /// </summary>
        Bereitschaft = 1,
        Arbeit = 2,
        Lenkzeit = 3,

        // Standard-Zeitgruppen
        Normalarbeitszeit = 10,
        UebstAllgemein = 20,
        Nachtarbeit = 30,
        Zuschlag50 = 150,
        Zuschlag75 = 175,
        Zuschlag100 = 200,

    }
}
