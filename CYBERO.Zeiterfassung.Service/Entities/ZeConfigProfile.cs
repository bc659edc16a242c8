using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;
using CYBERO.Zeiterfassung;
using CYBERO.Zeiterfassung.Models;

namespace CYBERO.Zeiterfassung.Service.Entities
{
    public class ZeConfigProfile : IConfigProfile
    {
        public int Id { get; set; }

        /// <summary>
        /// Not stored; GetConfigProfile fills it from the Mandant's LandID after loading.
        /// </summary>
        [NotMapped]
        public string IsoCode { get; set; } = "";
        public string Bezeichnung { get; set; } = "";
        /// <summary>
        /// Minutes of accumulated rest after which a new shift starts; also the largest gap for
        /// merging with the last stored shift.
        /// </summary>
        public int SchichtTrennZeit { get; set; }
        /// <summary>
        /// Minutes; shorter breaks inside a shift are counted as Arbeit instead of rest.
        /// </summary>
        public int MinPause { get; set; }
        public int NazWoche { get; set; }
        public int NazMo { get; set; }
        public int NazDi { get; set; }
        public int NazMi { get; set; }
        public int NazDo { get; set; }
        public int NazFr { get; set; }
        public int NazSa { get; set; }
        public int NazSo { get; set; }
        public TgZeitMode TgZeitMode { get; set; } = TgZeitMode.Kalendertag;
        public TgCalcMode TgCalcMode { get; set; } = TgCalcMode.Aliquot12;
        public int TgSchwelle1 { get; set; }
        public int? TgSchwelle2 { get; set; }
        public int? TgSchwelleA { get; set; }

        public ICollection<ZeProfileRule> Regeln { get; set; } = new List<ZeProfileRule>();
        /// <summary>
        /// Each access builds a new list, so adding to the returned collection never changes
        /// Regeln.
        /// </summary>
        ICollection<IProfileRule> IConfigProfile.Regeln => Regeln.Cast<IProfileRule>().ToList();

        public ICollection<ZeProfileDiaeten> Diaeten { get; set; } = new List<ZeProfileDiaeten>();
        ICollection<IProfileDiaeten> IConfigProfile.Diaeten => Diaeten.Cast<IProfileDiaeten>().ToList();
    }

    public class ZeProfileRule : IProfileRule
    {
        public int Id { get; set; }
        public int? ConfigProfileId { get; set; }
        /// <summary>
        /// Null for root rules; GetConfigProfile loads roots with two nested levels below them.
        /// </summary>
        public int? ParentId { get; set; }
        public string Bezeichnung { get; set; } = "";
        public int Idx { get; set; }
        public int? ZeitgruppeSrcID { get; set; }
        public int? Tag { get; set; }
        public int? ZeitVon { get; set; }
        public int? ZeitBis { get; set; }
        public int? FixTag { get; set; }
        public int? FixMonat { get; set; }
        public int ZeitgruppeDestId { get; set; }

        public ZeConfigProfile? Profile { get; set; }
        public ZeProfileRule? Parent { get; set; }
        public ICollection<ZeProfileRule> Regeln { get; set; } = new List<ZeProfileRule>();
        ICollection<IProfileRule> IProfileRule.Regeln => Regeln.Cast<IProfileRule>().ToList();
    }

    /// <summary>
    /// Daily and night allowance amounts per IsoCode for one profile.
    /// </summary>
    public class ZeProfileDiaeten : IProfileDiaeten
    {
        public int Id { get; set; }
        public int? ConfigProfileId { get; set; }
        public string? IsoCode { get; set; }
        public decimal Tagesgeld { get; set; }
        public decimal Tagesgeld2 { get; set; }
        public decimal Nachtgeld { get; set; }
        public decimal Nachtgeld2 { get; set; }

        public ZeConfigProfile? Profile { get; set; }
    }
}
