/*
 * Maps ZeSchichtAttachment onto ZE_SCHICHT_ATTACHMENT. ZE_SCHICHT_ID, ZULAGE_ID and ATTACHMENT_ID
 * are mapped as plain columns, with no navigation or foreign key configured.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using CYBERO.Zeiterfassung.Service.Entities;

namespace CYBERO.Zeiterfassung.Service.Data.Configurations;

internal class ZeSchichtAttachmentConfiguration : IEntityTypeConfiguration<ZeSchichtAttachment>
{
    public void Configure(EntityTypeBuilder<ZeSchichtAttachment> builder)
    {
        builder.HasKey(x => x.Id);
        builder.ToTable("ZE_SCHICHT_ATTACHMENT");
        builder.HasIndex(x => x.Id)
            .IsUnique();
        // This index is non-unique, so many rows may share a ZeSchichtId, and the attachments of
        // one ZeSchicht can be found by that column.
        builder.HasIndex(e => e.ZeSchichtId);
        builder.Property(e => e.Id).HasColumnName("ID");

        builder.Property(e => e.ZeSchichtId).HasColumnName("ZE_SCHICHT_ID");

        builder.Property(e => e.ZulageId).HasColumnName("ZULAGE_ID");

        builder.Property(e => e.AttachmentId).HasColumnName("ATTACHMENT_ID");
    }
}
