/*
 * Maps ZeProfileRule onto ZE_PROFILE_RULE and arranges the rules as a tree under each
 * ZeConfigProfile. Each rule points to its profile through ZE_CONFIG_PROFILE_ID and to a parent
 * rule through PARENT_ID.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using CYBERO.Zeiterfassung.Service.Entities;

namespace CYBERO.Zeiterfassung.Service.Data.Configurations;

public class ZeProfileRuleConfiguration : IEntityTypeConfiguration<ZeProfileRule>
{
    public void Configure(EntityTypeBuilder<ZeProfileRule> entity)
    {
        entity.HasKey(e => e.Id);
        entity.ToTable("ZE_PROFILE_RULE");
        entity.HasIndex(e => e.Id).IsUnique();
        entity.Property(e => e.Id).HasColumnName("ID");
        entity.Property(e => e.ConfigProfileId).HasColumnName("ZE_CONFIG_PROFILE_ID");
        entity.Property(e => e.ParentId).HasColumnName("PARENT_ID");
        entity.Property(e => e.Bezeichnung).HasColumnName("BEZEICHNUNG");
        entity.Property(e => e.Idx).HasColumnName("IDX");
        // The column names here differ from the property names (ZE_PARA_ZGRP_SRC_ID versus
        // ZeitgruppeSrcID), so the default convention would not find these columns.
        entity.Property(e => e.ZeitgruppeSrcID).HasColumnName("ZE_PARA_ZGRP_SRC_ID");
        entity.Property(e => e.Tag).HasColumnName("TAG");
        entity.Property(e => e.ZeitVon).HasColumnName("ZEIT_VON");
        entity.Property(e => e.ZeitBis).HasColumnName("ZEIT_BIS");
        entity.Property(e => e.FixTag).HasColumnName("FIX_TAG");
        entity.Property(e => e.FixMonat).HasColumnName("FIX_MONAT");
        entity.Property(e => e.ZeitgruppeDestId).HasColumnName("ZE_PARA_ZGRP_DEST_ID");

        // Deleting a profile cascades to all rules that reference it.
        entity.HasOne(d => d.Profile)
            .WithMany(m => m.Regeln)
            .HasForeignKey(d => d.ConfigProfileId)
            .OnDelete(DeleteBehavior.Cascade);
        // This is a self-reference: child rules appear in the parent's Regeln collection, and
        // deleting a rule cascades to its children and in turn to their children.
        entity.HasOne(d => d.Parent)
            .WithMany(m => m.Regeln)
            .HasForeignKey(d => d.ParentId)
            .OnDelete(DeleteBehavior.Cascade);
    }
}
