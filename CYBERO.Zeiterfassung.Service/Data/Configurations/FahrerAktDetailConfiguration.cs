/*
 * Maps driver activity records to the FAHRER_AKT_DETAIL table. Each row spans Von to Bis, stored
 * in the columns suffixed _UTC, and carries slot, status, card status and activity values for one
 * driver. ZeitDbContext picks this class up by assembly scan.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using CYBERO.Zeiterfassung.Service.Entities;

namespace CYBERO.Zeiterfassung.Service.Data.Configurations
{
    public class FahrerAktDetailConfiguration : IEntityTypeConfiguration<FahrerAktDetail>
    {
        public void Configure(EntityTypeBuilder<FahrerAktDetail> builder)
        {
            builder.HasKey(x => x.Id);
            builder.ToTable("FAHRER_AKT_DETAIL");
            builder.HasIndex(x => x.Id).IsUnique();
            // Non-unique index on the start time, for queries that filter or sort activities by
            // when they began.
            builder.HasIndex(x => x.Von);

            builder.Property(e => e.Id).HasColumnName("ID");
            builder.Property(e => e.FahrerId).HasColumnName("FAHRER_ID");
            builder.Property(e => e.Von).HasColumnName("REC_DATUM_START_UTC");
            builder.Property(e => e.Bis).HasColumnName("REC_DATUM_ENDE_UTC");
            builder.Property(e => e.Steckplatz).HasColumnName("STECKPLATZ");
            builder.Property(e => e.Status).HasColumnName("STATUS");
            builder.Property(e => e.Kartenstatus).HasColumnName("KARTENSTATUS");
            builder.Property(e => e.Activity).HasColumnName("ACTIVITY");
        }
    }
}
