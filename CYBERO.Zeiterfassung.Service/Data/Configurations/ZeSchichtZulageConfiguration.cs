/*
 * Maps the ZeSchichtZulage entity onto the ZE_SCHICHT_ZULAGE table with explicit column names, and
 * binds each row to its Schicht through SchichtId as an entry in the parent's Zulagen collection.
 * EF Core applies Configure while building the model.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using CYBERO.Zeiterfassung.Service.Entities;

namespace CYBERO.Zeiterfassung.Service.Data.Configurations;

/// <summary>
///     EF Core Mapping
/// </summary>
public class ZeSchichtZulageConfiguration : IEntityTypeConfiguration<ZeSchichtZulage>
{
    /// <summary>
    ///     Configure method
    /// </summary>
    public void Configure(EntityTypeBuilder<ZeSchichtZulage> entity)
    {
        entity.HasKey(e => e.Id);

        entity.ToTable("ZE_SCHICHT_ZULAGE");

        entity.HasIndex(e => e.Id).IsUnique();


        entity.Property(e => e.Id)
            .HasColumnName("ID");
        entity.Property(e => e.SchichtId).HasColumnName("SCHICHT_ID");
        entity.Property(e => e.ZulageId).HasColumnName("ZULAGE_ID");
        entity.Property(e => e.Betrag).HasColumnName("BETRAG");
        // Notizen and Beleg get different length limits, 4096 and 1024, which set their column
        // sizes in the schema EF Core generates.
        entity.Property(e => e.Notizen).HasMaxLength(4096)
            .HasColumnName("NOTIZEN");
        entity.Property(e => e.Beleg).HasMaxLength(1024)
            .HasColumnName("BELEG");
        entity.Property(e => e.Created)
            .HasColumnName("CREATED");
        entity.Property(e => e.Updated)
            .HasColumnName("UPDATED");
        entity.Property(e => e.Deleted)
            .HasColumnName("DELETED");
        entity.Property(e => e.EditFahrerId).HasColumnName("EDIT_FAHRER_ID");
        entity.Property(e => e.EditUserId).HasColumnName("EDIT_USER_ID");

        // Cascade delete drops all Zulagen rows of a Schicht together with that Schicht.
        entity.HasOne(d => d.Schicht)
            .WithMany(m => m.Zulagen)
            .HasForeignKey(d => d.SchichtId)
            .OnDelete(DeleteBehavior.Cascade);
    }
}
