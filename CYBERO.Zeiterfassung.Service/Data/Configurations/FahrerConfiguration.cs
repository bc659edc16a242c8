/*
 * Maps the driver entity to the FAHRER table, with name, business, client and configuration
 * profile columns. ZeitDbContext loads it together with the other configurations in this assembly.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using CYBERO.Zeiterfassung.Service.Entities;

namespace CYBERO.Zeiterfassung.Service.Data.Configurations
{
    public class FahrerConfiguration : IEntityTypeConfiguration<Fahrer>
    {
        public void Configure(EntityTypeBuilder<Fahrer> builder)
        {
            builder.HasKey(x => x.Id);
            builder.ToTable("FAHRER");
            builder.HasIndex(x => x.Id).IsUnique();

            builder.Property(e => e.Id).HasColumnName("ID");
            builder.Property(e => e.Vorname).HasColumnName("VORNAME");
            builder.Property(e => e.Nachname).HasColumnName("NACHNAME");
            builder.Property(e => e.Betrieb).HasColumnName("BETRIEB");
            // The property is MandantId but the column is MANDANT, without an ID suffix.
            builder.Property(e => e.MandantId).HasColumnName("MANDANT");
            builder.Property(e => e.ZeConfigProfileId).HasColumnName("ZE_CONFIG_PROFILE_ID");
        }
    }
}
