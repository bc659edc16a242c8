/*
 * Maps place tags to the FAHRER_PLACE_TAG table. Each row holds a driver id, a recording time in
 * REC_DATUM_UTC, a work period value and a work country id.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using CYBERO.Zeiterfassung.Service.Entities;

namespace CYBERO.Zeiterfassung.Service.Data.Configurations
{
    class FahrerPlaceTagConfiguration : IEntityTypeConfiguration<FahrerPlaceTag>
    {
        public void Configure(EntityTypeBuilder<FahrerPlaceTag> builder)
        {
            builder.HasKey(x => x.Id);
            builder.ToTable("FAHRER_PLACE_TAG");
            builder.HasIndex(x => x.Id).IsUnique();
            // Non-unique index on the recording time, as on the other per-driver event tables.
            builder.HasIndex(x => x.Zeitpunkt);

            builder.Property(e => e.Id).HasColumnName("ID");
            builder.Property(e => e.FahrerId).HasColumnName("FAHRER_ID");
            builder.Property(e => e.Zeitpunkt).HasColumnName("REC_DATUM_UTC");
            builder.Property(e => e.Workperiod).HasColumnName("WORKPERIOD");
            builder.Property(e => e.NatcodeID).HasColumnName("WORKCOUNTRY_ID");
        }
    }
}
