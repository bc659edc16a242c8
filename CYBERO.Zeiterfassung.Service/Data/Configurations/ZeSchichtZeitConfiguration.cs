/*
 * Maps the ZeSchichtZeit entity onto the ZE_SCHICHT_ZEIT table and links each row to its Schicht
 * through SchichtId, with the parent's Zeiten collection as the inverse side. EF Core applies
 * Configure once, when it builds the model.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using CYBERO.Zeiterfassung.Service.Entities;

namespace CYBERO.Zeiterfassung.Service.Data.Configurations;

/// <summary>
///     EF Core Mapping
/// </summary>
public class ZeSchichtZeitConfiguration : IEntityTypeConfiguration<ZeSchichtZeit>
{
    /// <summary>
    ///     Configure method
    /// </summary>
    public void Configure(EntityTypeBuilder<ZeSchichtZeit> builder)
    {
        builder.HasKey(e => e.Id);

        builder.ToTable("ZE_SCHICHT_ZEIT");

        builder.HasIndex(e => e.Id).IsUnique();


        builder.Property(e => e.Id)
            .HasColumnName("ID");
        builder.Property(e => e.SchichtId)
            .HasColumnName("SCHICHT_ID");
        // The property Typ is stored in a column named ZTYP rather than TYP, so this column name
        // cannot be inferred from the property name.
        builder.Property(e => e.Typ)
            .HasColumnName("ZTYP");
        builder.Property(e => e.Von)
            .HasColumnName("VON");
        builder.Property(e => e.Bis)
            .HasColumnName("BIS");
        builder.Property(e => e.Dauer)
            .HasColumnName("DAUER");
        builder.Property(e => e.Created)
            .HasColumnName("CREATED");
        builder.Property(e => e.Updated)
            .HasColumnName("UPDATED");
        builder.Property(e => e.Deleted)
            .HasColumnName("DELETED");
        builder.Property(e => e.EditFahrerId).HasColumnName("EDIT_FAHRER_ID");
        builder.Property(e => e.EditUserId).HasColumnName("EDIT_USER_ID");

        // Cascade delete removes all Zeiten rows of a Schicht when that Schicht is deleted.
        builder.HasOne(d => d.Schicht)
            .WithMany(m => m.Zeiten)
            .HasForeignKey(d => d.SchichtId)
            .OnDelete(DeleteBehavior.Cascade);
    }
}
