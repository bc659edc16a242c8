using System;

namespace CYBERO.Zeiterfassung.Service.Entities
{
    public class Mandant
    {
        public int Id { get; set; }
        public int Nummer { get; set; }
        public int? ZeConfigProfileId { get; set; }
        /// <summary>
        /// Natcode Id of the Mandant's country; when null the calculation falls back to 1.
        /// </summary>
        public int? LandID { get; set; }
    }

    public class Natcode
    {
        public int Id { get; set; }
        public string IsoCode { get; set; } = "";
    }

    public class Attachment
    {
        public int Id { get; set; }
        public string Dateiname { get; set; } = "";
        public string OriginalName { get; set; } = "";
        public DateTime? Updated { get; set; }
    }
}
