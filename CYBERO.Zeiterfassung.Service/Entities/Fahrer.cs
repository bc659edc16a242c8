using System;

namespace CYBERO.Zeiterfassung.Service.Entities
{
    public class Fahrer
    {
        public int Id { get; set; }
        public string? Vorname { get; set; }
        public string? Nachname { get; set; }
        public int Betrieb { get; set; }
        public int? MandantId { get; set; }
        public int? ZeConfigProfileId { get; set; }

        /// <summary>
        /// Null name parts concatenate as empty strings, and Trim drops the separator when one part
        /// is missing, so only a Nachname gives just that Nachname.
        /// </summary>
        public string FullName => (Vorname + " " + Nachname).Trim();
    }

    /// <summary>
    /// Dauer truncates to whole minutes: 10:00:00 to 10:01:59 gives 1.
    /// </summary>
    public class FahrerAktDetail
    {
        public int Id { get; set; }
        public int FahrerId { get; set; }
        public DateTime Von { get; set; }
        public DateTime Bis { get; set; }
        public int Steckplatz { get; set; }
        public int Status { get; set; }
        public int Kartenstatus { get; set; }
        public int Activity { get; set; }

        /// <summary>
        /// Dauer der Aktivität in Minuten (keine Spalte)
        /// </summary>
        public int Dauer => (int)(Bis - Von).TotalMinutes;
    }

    /// <summary>
    /// AddCountries reads only Zeitpunkt and NatcodeID, treating NatcodeID as the country in effect
    /// from Zeitpunkt on.
    /// </summary>
    public class FahrerPlaceTag : IFahrerLand
    {
        public int Id { get; set; }
        public int FahrerId { get; set; }
        public DateTime Zeitpunkt { get; set; }
        public int Workperiod { get; set; }
        public int NatcodeID { get; set; }
    }

    /// <summary>
    /// NatcodeID is the country after the crossing; AddCountries never reads LeftNatcodeID.
    /// </summary>
    public class FahrerBorderCrossing : IFahrerLand
    {
        public int Id { get; set; }
        public int FahrerId { get; set; }
        public DateTime Zeitpunkt { get; set; }
        public int LeftNatcodeID { get; set; }
        public int NatcodeID { get; set; }
    }

    /// <summary>
    /// Land zu einem Zeitpunkt (keine Tabelle)
    /// </summary>
    public class FahrerLand : IFahrerLand
    {
        public DateTime Zeitpunkt { get; set; }
        public int NatcodeID { get; set; }
    }
}
