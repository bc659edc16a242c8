/*
 * Holds one calculation profile: normal working minutes per weekday, daily-allowance settings, and
 * the rules and allowance rates ZeitRechner reads. The initial values form a fallback for Austria
 * with 8-hour weekdays and free weekends.
 */
using System.Collections.Generic;
using System.Linq;

namespace CYBERO.Zeiterfassung.Models
{
    public class ConfigProfile : IConfigProfile
    {
        #region IProperties (Interface)

        public string IsoCode { get; set; } = "AT";
        public string Bezeichnung { get; set; } = "Fallback (KV Güterbef. AT)";
        public int SchichtTrennZeit { get; set; } = 420;
        public int MinPause { get; set; } = 15;

        // Normalarbeitszeit
        public int NazWoche { get; set; } = 2400;
        /// <summary>
        /// All Naz values are minutes. The defaults give 480 per weekday and 0 on Saturday and
        /// Sunday, which adds up to the weekly 2400.
        /// </summary>
        public int NazMo { get; set; } = 8 * 60;
        public int NazDi { get; set; } = 8 * 60;
        public int NazMi { get; set; } = 8 * 60;
        public int NazDo { get; set; } = 8 * 60;
        public int NazFr { get; set; } = 8 * 60;
        public int NazSa { get; set; } = 0;
        public int NazSo { get; set; } = 0;

        // Tagesgeld
        public TgZeitMode TgZeitMode { get; set; } = TgZeitMode.Kalendertag;
        public TgCalcMode TgCalcMode { get; set; } = TgCalcMode.Aliquot12;
        /// <summary>
        /// These thresholds are minutes of shift duration. Below TgSchwelle1 (180) no daily
        /// allowance is paid. From TgSchwelle2, when set, the second rate applies. In aliquot mode,
        /// TgSchwelleA is a further minimum.
        /// </summary>
        public int TgSchwelle1 { get; set; } = 3 * 60;
        public int? TgSchwelle2 { get; set; } = null;
        public int? TgSchwelleA { get; set; } = 3 * 60;

        /// <summary>
        /// Rules for the calculation of the working times
        /// </summary>
        public ICollection<ProfileRule> Regeln { get; } = new List<ProfileRule>();
        /// <summary>
        /// The interface view builds a new list on every access, so adding to or removing from it
        /// leaves the profile's rules unchanged. Edit Regeln or Diaeten directly.
        /// </summary>
        ICollection<IProfileRule> IConfigProfile.Regeln => Regeln.Cast<IProfileRule>().ToList();

        public ICollection<ProfileDiaeten> Diaeten { get; } = new List<ProfileDiaeten>();
        ICollection<IProfileDiaeten> IConfigProfile.Diaeten => Diaeten.Cast<IProfileDiaeten>().ToList(); 

        #endregion
    }
}
