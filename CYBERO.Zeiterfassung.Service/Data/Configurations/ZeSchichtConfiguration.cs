/*
 * Maps ZeSchicht onto ZE_SCHICHT with an explicit upper-case column name per property. Notizen,
 * Orte and Unterschrift are optional, and the two text fields have length limits. No relationships
 * are configured, so FahrerId, ErsatzzeitId and the edit ids are plain columns.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using CYBERO.Zeiterfassung.Service.Entities;

namespace CYBERO.Zeiterfassung.Service.Data.Configurations;

public class ZeSchichtConfiguration : IEntityTypeConfiguration<ZeSchicht>
{
    public void Configure(EntityTypeBuilder<ZeSchicht> entity)
    {
        entity.HasKey(e => e.Id);
        entity.ToTable("ZE_SCHICHT");
        entity.HasIndex(e => e.Id).IsUnique();
        entity.Property(e => e.Id).HasColumnName("ID");
        entity.Property(e => e.FahrerId).HasColumnName("FAHRER_ID");
        entity.Property(e => e.ErsatzzeitId).HasColumnName("ERSATZZEIT_ID");
        entity.Property(e => e.Von).HasColumnName("VON");
        entity.Property(e => e.Bis).HasColumnName("BIS");
        entity.Property(e => e.Dauer).HasColumnName("DAUER");
        // IsRequired(false) makes NOTIZEN nullable regardless of the property type, and
        // HasMaxLength(4096) sets the column size that a generated schema uses.
        entity.Property(e => e.Notizen).HasColumnName("NOTIZEN")
            .HasMaxLength(4096).IsRequired(false);
        entity.Property(e => e.Orte).HasColumnName("ORTE")
            .HasMaxLength(1024).IsRequired(false);
        entity.Property(e => e.Source).HasColumnName("SOURCE");
        entity.Property(e => e.Unterschrift).HasColumnName("UNTERSCHRIFT").IsRequired(false);
        entity.Property(e => e.FlFixiert).HasColumnName("FL_FIXIERT");
        entity.Property(e => e.Naechtigung).HasColumnName("NAECHTIGUNG");
        entity.Property(e => e.Created).HasColumnName("CREATED");
        entity.Property(e => e.Updated).HasColumnName("UPDATED");
        entity.Property(e => e.Deleted).HasColumnName("DELETED");
        entity.Property(e => e.EditUserId).HasColumnName("EDIT_USER_ID");
        entity.Property(e => e.EditFahrerId).HasColumnName("EDIT_FAHRER_ID");
        // RowVersion only gets a column name here; this method applies no concurrency-token or
        // row-version setting to it.
        entity.Property(e => e.RowVersion).HasColumnName("ROW_VERSION");
    }
}
