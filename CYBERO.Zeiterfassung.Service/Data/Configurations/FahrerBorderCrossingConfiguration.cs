/*
 * Maps driver border crossings to the FAHRER_BORDER_CROSSING table. Each row records one point in
 * time, the country left and the country entered, stored as ids in COUNTRY_LEFT and
 * COUNTRY_ENTERED.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using CYBERO.Zeiterfassung.Service.Entities;

namespace CYBERO.Zeiterfassung.Service.Data.Configurations
{
    public class FahrerBorderCrossingConfiguration : IEntityTypeConfiguration<FahrerBorderCrossing>
    {
        public void Configure(EntityTypeBuilder<FahrerBorderCrossing> builder)
        {
            builder.HasKey(x => x.Id);
            builder.ToTable("FAHRER_BORDER_CROSSING");
            builder.HasIndex(x => x.Id).IsUnique();
            // Non-unique index on the crossing time for range lookups.
            builder.HasIndex(x => x.Zeitpunkt);

            builder.Property(e => e.Id).HasColumnName("ID");
            builder.Property(e => e.FahrerId).HasColumnName("FAHRER_ID");
            builder.Property(e => e.Zeitpunkt).HasColumnName("ZEITPUNKT_UTC");
            builder.Property(e => e.LeftNatcodeID).HasColumnName("COUNTRY_LEFT");
            builder.Property(e => e.NatcodeID).HasColumnName("COUNTRY_ENTERED");
        }
    }
}
