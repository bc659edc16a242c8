/*
 * Describes a rule that turns overlap with a daily or fixed-date time window into minutes of a
 * destination Zeitgruppe, optionally limited to the span of a source Zeitgruppe. Its child rules
 * run only after it produced minutes.
 */
using System.Collections.Generic;
using System.Linq;

namespace CYBERO.Zeiterfassung.Models
{
    /// <summary>
    /// Represents a rule for Zeitgruppenberechnung.
    /// </summary>
    public class ProfileRule : IProfileRule
    {
        #region Properties

        public int Id { get; set; }
        public int? ConfigProfileId { get; set; }
        public int? ParentId { get; set; }
        public string Bezeichnung { get; set; } = "";
        public int Idx { get; set; }

        public int? ZeitgruppeSrcID { get; set; }

        /// <summary>
        /// Bit mask of the weekdays (Monday = 1 ... Sunday = 64).
        /// </summary>
        public int? Tag { get; set; }
        /// <summary>
        /// These are minutes after midnight. A ZeitBis earlier than ZeitVon makes the window run
        /// into the next day, so 1320 to 360 means 22:00 to 06:00.
        /// </summary>
        public int? ZeitVon { get; set; }
        public int? ZeitBis { get; set; }
        /// <summary>
        /// The window sits on this fixed date only when both FixTag and FixMonat are set.
        /// </summary>
        public int? FixTag { get; set; }
        public int? FixMonat { get; set; }
        public int ZeitgruppeDestId { get; set; }
        public ICollection<ProfileRule> Regeln { get; set; } = new List<ProfileRule>();
        ICollection<IProfileRule> IProfileRule.Regeln => Regeln.Cast<IProfileRule>().ToList();

        #endregion
    }
}
