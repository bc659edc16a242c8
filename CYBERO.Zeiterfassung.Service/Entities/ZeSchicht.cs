/*
 * Entity classes for a shift and its child records: times, time groups, allowances, countries and
 * vehicles. Each child holds a SchichtId and a Schicht back-reference. Each type implements
 * IEditableEntity, so ZeitDbContext.SaveChangesAsync sets its Updated value when it is modified.
 * ZeSchicht owns the five child collections, starts them as empty lists, and offers helpers that
 * add, update or remove children in memory only. Callers working through the ISchicht interface
 * receive copies of those collections, so changes must go through the helpers or the typed
 * properties.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel.DataAnnotations;
using CYBERO.Zeiterfassung.Models;
using CYBERO.Zeiterfassung.Common;

namespace CYBERO.Zeiterfassung.Service.Entities
{
    /// <summary>
    /// Vehicle used in a shift. Bis and KmEnde are nullable, so a record can exist before its end
    /// is known. The constructor sets Created to local time and makes Kennzeichen and Notizen empty
    /// strings rather than null.
    /// </summary>
    public class ZeSchichtFz : ISchichtFz, IEditableEntity
    {
        public ZeSchichtFz() : base()
        {
            Created = DateTime.Now;
            Kennzeichen = "";
            Notizen = "";
        }

        public int Id { get; set; }
        public int SchichtId { get; set; }
        public int? FahrzeugID { get; set; }
        public DateTime Von { get; set; }
        public DateTime? Bis { get; set; }
        public double KmStart { get; set; }
        public double? KmEnde { get; set; }
        public string Kennzeichen { get; set; }
        public string Notizen { get; set; }
        public DateTime Created { get; set; }
        public DateTime? Updated { get; set; }
        public DateTime? Deleted { get; set; }
        public int? EditUserId { get; set; }
        public int? EditFahrerId { get; set; }

        public ZeSchicht Schicht { get; set; }
    }

    /// <summary>
    /// Stay in one country during a shift, identified by IsoCode. Unlike the time and vehicle rows,
    /// both Von and Bis are non-nullable.
    /// </summary>
    public class ZeSchichtLand : ISchichtLand, IEditableEntity
    {
        public ZeSchichtLand() : base()
        {
            Created = DateTime.Now;
            IsoCode = "";
            Notizen = "";
        }

        public int Id { get; set; }
        public int SchichtId { get; set; }
        public string IsoCode { get; set; }
        public DateTime Von { get; set; }
        public DateTime Bis { get; set; }
        public int Dauer { get; set; }
        public double BetragTag { get; set; }
        public double BetragNacht { get; set; }
        public int FlLeistung { get; set; }
        public string Notizen { get; set; }
        public DateTime Created { get; set; }
        public DateTime? Updated { get; set; }
        public DateTime? Deleted { get; set; }
        public int? EditUserId { get; set; }
        public int? EditFahrerId { get; set; }

        public ZeSchicht Schicht { get; set; }
    }

    /// <summary>
    /// One time span of type Typ within a shift. Bis and Dauer may be null for a span that has no
    /// end yet.
    /// </summary>
    public class ZeSchichtZeit : ISchichtZeit, IEditableEntity
    {
        public ZeSchichtZeit() : base()
        {
            Created = DateTime.Now;
        }

        public int Id { get; set; }
        public int SchichtId { get; set; }
        public Zeittyp Typ { get; set; }
        public DateTime Von { get; set; }
        public DateTime? Bis { get; set; }
        public int? Dauer { get; set; }
        public DateTime Created { get; set; }
        public DateTime? Updated { get; set; }
        public DateTime? Deleted { get; set; }
        public int? EditUserId { get; set; }
        public int? EditFahrerId { get; set; }

        public ZeSchicht Schicht { get; set; }
    }

    /// <summary>
    /// Assigns the time group ZgrpId to a shift. The range, duration and notes are all optional.
    /// </summary>
    public class ZeSchichtZgrp : ISchichtZgrp, IEditableEntity
    {
        public ZeSchichtZgrp() : base()
        {
            Created = DateTime.Now;
        }

        public int Id { get; set; }
        public int SchichtId { get; set; }
        public int ZgrpId { get; set; }
        public DateTime? Von { get; set; }
        public DateTime? Bis { get; set; }
        public int? Dauer { get; set; }
        public string? Notizen { get; set; }
        public DateTime Created { get; set; }
        public DateTime? Updated { get; set; }
        public DateTime? Deleted { get; set; }
        public int? EditUserId { get; set; }
        public int? EditFahrerId { get; set; }

        public ZeSchicht Schicht { get; set; }
    }

    /// <summary>
    /// Allowance amount for one ZulageId, held as decimal. ZeSchicht.SetZulage updates an existing
    /// row with the same ZulageId rather than adding a second one.
    /// </summary>
    public class ZeSchichtZulage : ISchichtZulage, IEditableEntity
    {
        public ZeSchichtZulage() : base()
        {
            Created = DateTime.Now;
        }

        public int Id { get; set; }
        public int SchichtId { get; set; }
        public int ZulageId { get; set; }
        public decimal Betrag { get; set; }
        public string? Notizen { get; set; }
        public string? Beleg { get; set; }
        public DateTime Created { get; set; }
        public DateTime? Updated { get; set; }
        public DateTime? Deleted { get; set; }
        public int? EditUserId { get; set; }
        public int? EditFahrerId { get; set; }

        public ZeSchicht Schicht { get; set; }
    }

    /// <summary>
    /// A driver's shift and the root of its child records. The constructor makes all five
    /// collections empty lists, so the helper methods can add to them without null checks.
    /// </summary>
    public class ZeSchicht : ISchicht, IEditableEntity
    {
        public ZeSchicht() : base()
        {
            Zeiten = new List<ZeSchichtZeit>();
            Zulagen = new List<ZeSchichtZulage>();
            Fahrzeuge = new List<ZeSchichtFz>();
            Laender = new List<ZeSchichtLand>();
            Zeitgruppen = new List<ZeSchichtZgrp>();
        }

        public int Id { get; set; }
        public int FahrerId { get; set; }
        public int? ErsatzzeitId { get; set; }
        public DateTime Von { get; set; }
        public DateTime? Bis { get; set; }
        public int? Dauer { get; set; }
        public string Orte { get; set; }
        public string Notizen { get; set; }
        public string Unterschrift { get; set; }
        public int FlFixiert { get; set; }
        public int Naechtigung { get; set; }
        /// <summary>
        /// A new shift starts with Source 1 and with Created set to local time at construction.
        /// </summary>
        public int Source { get; set; } = 1;
        public DateTime Created { get; set; } = DateTime.Now;
        public DateTime? Updated { get; set; }
        public DateTime? Deleted { get; set; }
        public int? EditUserId { get; set; }
        public int? EditFahrerId { get; set; }

        /// <summary>
        /// The value read for this column is included in the update's WHERE clause. If another
        /// writer changed it first, the save matches no row and Entity Framework Core raises a
        /// concurrency exception. No code in this class changes the value.
        /// </summary>
        [ConcurrencyCheck]
        public int RowVersion { get; set; } = 1;

        public ICollection<ZeSchichtZeit> Zeiten { get; set; }
        public ICollection<ZeSchichtZgrp> Zeitgruppen { get; set; }
        public ICollection<ZeSchichtZulage> Zulagen { get; set; }
        public ICollection<ZeSchichtLand> Laender { get; set; }
        public ICollection<ZeSchichtFz> Fahrzeuge { get; set; }

        /// <summary>
        /// Each getter builds a new list with ToList. For example, adding an item to
        /// ((ISchicht)s).Zeiten leaves s.Zeiten unchanged.
        /// </summary>
        ICollection<ISchichtZeit> ISchicht.Zeiten { get { return Zeiten.ToList<ISchichtZeit>(); } }
        ICollection<ISchichtZgrp> ISchicht.Zeitgruppen { get { return Zeitgruppen.ToList<ISchichtZgrp>(); } }
        ICollection<ISchichtZulage> ISchicht.Zulagen { get { return Zulagen.ToList<ISchichtZulage>(); } }
        ICollection<ISchichtLand> ISchicht.Laender { get { return Laender.ToList<ISchichtLand>(); } }
        ICollection<ISchichtFz> ISchicht.Fahrzeuge { get { return Fahrzeuge.ToList<ISchichtFz>(); } }

        /// <summary>
        /// Creates a time span with SchichtId copied from Id as it stands at the call, appends it
        /// to Zeiten and returns it. Dauer is left null.
        /// </summary>
        public ISchichtZeit AddZeit(Zeittyp aTyp, DateTime aVon, DateTime? aBis)
        {
            var loZeit = new ZeSchichtZeit();
            loZeit.SchichtId = Id;
            loZeit.Typ = aTyp;
            loZeit.Von = aVon;
            loZeit.Bis = aBis;

            Zeiten.Add(loZeit);
            return loZeit;
        }

        /// <summary>
        /// Appends a new group row without checking whether ZgrpId is already present. It returns
        /// the new row, never null, even though the return type allows it.
        /// </summary>
        public ISchichtZgrp? AddZeitgruppe(int ZgrpID)
        {
            var loGruppe = new ZeSchichtZgrp();
            loGruppe.SchichtId = Id;
            loGruppe.ZgrpId = ZgrpID;

            Zeitgruppen.Add(loGruppe);
            return loGruppe;
        }

        /// <summary>
        /// Removes only the first row with a matching ZgrpId. If the same group was added twice,
        /// one row remains. An unknown id does nothing.
        /// </summary>
        public void DeleteZeitgruppe(int aZgrpID)
        {
            var loGrp = Zeitgruppen.Where(e => e.ZgrpId == aZgrpID).FirstOrDefault();
            if (loGrp != null)
                Zeitgruppen.Remove(loGrp);
        }

        /// <summary>
        /// Sets only IsoCode, Von and Bis before appending. Unlike AddZeit, it does not assign
        /// SchichtId here.
        /// </summary>
        public ISchichtLand AddLand(string aIsoCode, DateTime aVon, DateTime aBis)
        {
            var loLand = new ZeSchichtLand();
            loLand.IsoCode = aIsoCode;
            loLand.Von = aVon;
            loLand.Bis = aBis;

            Laender.Add(loLand);
            return loLand;
        }

        /// <summary>
        /// Works as an upsert keyed by the enum's integer value. For example, if a row with
        /// ZulageId 3 holds 10, then SetZulage((ZulagenTyp)3, 25) changes it to 25 and adds
        /// nothing. If no such row exists, a new one is added with SchichtId taken from Id.
        /// </summary>
        public ISchichtZulage SetZulage(ZulagenTyp aZulageId, decimal aBetrag)
        {
            var loZul = Zulagen.Where(e => e.ZulageId == (int) aZulageId).FirstOrDefault();
            if (loZul != null)
                loZul.Betrag = aBetrag;
            else
            {
                loZul = new ZeSchichtZulage();
                loZul.SchichtId = Id;
                loZul.ZulageId = (int)aZulageId;
                loZul.Betrag = aBetrag;
                Zulagen.Add(loZul);
            }

            return loZul;
        }

        /// <summary>
        /// Removes the first allowance whose ZulageId equals the enum's integer value. Nothing
        /// happens if none matches.
        /// </summary>
        public void DeleteZulage(ZulagenTyp aTyp)
        {
            var loZul = Zulagen.Where(e => e.ZulageId == (int)aTyp).FirstOrDefault();
            if (loZul != null)
                Zulagen.Remove(loZul);
        }
    }
}
