/*
 * Maps the ZeSchichtZgrp entity onto the ZE_SCHICHT_ZGRP table, naming each column explicitly, and
 * attaches every row to its Schicht through SchichtId as an entry in the parent's Zeitgruppen
 * collection. EF Core applies Configure while building the model.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using CYBERO.Zeiterfassung.Service.Entities;

namespace CYBERO.Zeiterfassung.Service.Data.Configurations;

/// <summary>
///     EF Core Mapping
/// </summary>
public class ZeSchichtZgrpConfiguration : IEntityTypeConfiguration<ZeSchichtZgrp>
{
    /// <summary>
    ///     Configure method
    /// </summary>
    public void Configure(EntityTypeBuilder<ZeSchichtZgrp> entity)
    {
        entity.HasKey(e => e.Id);

        entity.ToTable("ZE_SCHICHT_ZGRP");

        entity.HasIndex(e => e.Id).IsUnique();


        entity.Property(e => e.Id)
            .HasColumnName("ID");
        entity.Property(e => e.SchichtId)
            .HasColumnName("SCHICHT_ID");
        entity.Property(e => e.ZgrpId)
            .HasColumnName("ZGRP_ID");
        entity.Property(e => e.Von)
            .HasColumnName("VON");
        entity.Property(e => e.Bis)
            .HasColumnName("BIS");
        entity.Property(e => e.Dauer)
            .HasColumnName("DAUER");
        // HasMaxLength(4096) sizes the NOTIZEN column in the schema EF Core generates; no other
        // property in this mapping is given a length.
        entity.Property(e => e.Notizen).HasMaxLength(4096)
            .HasColumnName("NOTIZEN");
        entity.Property(e => e.Created)
            .HasColumnName("CREATED");
        entity.Property(e => e.Updated)
            .HasColumnName("UPDATED");
        entity.Property(e => e.Deleted)
            .HasColumnName("DELETED");
        entity.Property(e => e.EditFahrerId).HasColumnName("EDIT_FAHRER_ID");
        entity.Property(e => e.EditUserId).HasColumnName("EDIT_USER_ID");

        // Cascade delete removes these rows along with their Schicht, so deleting a Schicht
        // through EF Core needs no separate cleanup of its Zeitgruppen.
        entity.HasOne(d => d.Schicht)
            .WithMany(m => m.Zeitgruppen)
            .HasForeignKey(d => d.SchichtId)
            .OnDelete(DeleteBehavior.Cascade);
    }
}
