/*
 * Maps ZeProfileDiaeten onto ZE_PROFILE_DIAETEN and links each row to its owning ZeConfigProfile
 * through ZE_CONFIG_PROFILE_ID, so the rows fill that profile's Diaeten collection.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using CYBERO.Zeiterfassung.Service.Entities;

namespace CYBERO.Zeiterfassung.Service.Data.Configurations;

public class ZeProfileDiaetenConfiguration : IEntityTypeConfiguration<ZeProfileDiaeten>
{
    /// <summary>
    /// Configure is implemented explicitly, so it can be reached only through the interface, which
    /// is how ModelBuilder.ApplyConfiguration calls it.
    /// </summary>
    void IEntityTypeConfiguration<ZeProfileDiaeten>.Configure(EntityTypeBuilder<ZeProfileDiaeten> builder)
    {
        builder.HasKey(e => e.Id);

        builder.ToTable("ZE_PROFILE_DIAETEN");

        builder.HasIndex(e => e.Id).IsUnique();

        builder.Property(e => e.Id).HasColumnName("ID");

        builder.Property(e => e.ConfigProfileId).HasColumnName("ZE_CONFIG_PROFILE_ID");

        builder.Property(e => e.IsoCode).HasColumnName("ISO_CODE");

        builder.Property(e => e.Tagesgeld).HasColumnName("TAGESGELD");

        builder.Property(e => e.Tagesgeld2).HasColumnName("TAGESGELD_2");

        builder.Property(e => e.Nachtgeld).HasColumnName("NACHTGELD");

        builder.Property(e => e.Nachtgeld2).HasColumnName("NACHTGELD_2");

        // Cascade delete makes EF Core delete a profile's tracked Diaeten rows with it, and a
        // schema created from this model gets an ON DELETE CASCADE foreign key.
        builder.HasOne(d => d.Profile).WithMany(m => m.Diaeten).HasForeignKey(d => d.ConfigProfileId).OnDelete(DeleteBehavior.Cascade);
    }
}
