/*
 * Maps ZeConfigProfile onto the ZE_CONFIG_PROFILE table and binds each property to its upper-case
 * column. EF Core calls Configure once while it builds the model. The Diaeten and Regeln
 * collections on a profile are not configured here; the dependent entities' configurations attach
 * them from their side through ZE_CONFIG_PROFILE_ID.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using CYBERO.Zeiterfassung.Service.Entities;

namespace CYBERO.Zeiterfassung.Service.Data.Configurations;

public class ZeConfigProfileConfiguration : IEntityTypeConfiguration<ZeConfigProfile>
{
    public void Configure(EntityTypeBuilder<ZeConfigProfile> entity)
    {
        entity.HasKey(e => e.Id);
        entity.ToTable("ZE_CONFIG_PROFILE");
        // Besides the primary key on Id, a separately named unique index over the same column is
        // declared.
        entity.HasIndex(e => e.Id).IsUnique();
        entity.Property(e => e.Id).HasColumnName("ID");
        entity.Property(e => e.Bezeichnung).HasColumnName("BEZEICHNUNG");
        entity.Property(e => e.SchichtTrennZeit).HasColumnName("SCHICHT_TRENN_ZEIT");
        entity.Property(e => e.MinPause).HasColumnName("MIN_PAUSE");
        // The weekly value and the seven per-day values are separate columns, and this mapping
        // sets no constraint that ties them together.
        entity.Property(e => e.NazWoche).HasColumnName("NAZ_WOCHE");
        entity.Property(e => e.NazMo).HasColumnName("NAZ_MO");
        entity.Property(e => e.NazDi).HasColumnName("NAZ_DI");
        entity.Property(e => e.NazMi).HasColumnName("NAZ_MI");
        entity.Property(e => e.NazDo).HasColumnName("NAZ_DO");
        entity.Property(e => e.NazFr).HasColumnName("NAZ_FR");
        entity.Property(e => e.NazSa).HasColumnName("NAZ_SA");
        entity.Property(e => e.NazSo).HasColumnName("NAZ_SO");
        entity.Property(e => e.TgZeitMode).HasColumnName("TG_ZEIT_MODE");
        entity.Property(e => e.TgCalcMode).HasColumnName("TG_CALC_MODE");
        entity.Property(e => e.TgSchwelle1).HasColumnName("TG_SCHWELLE_1");
        entity.Property(e => e.TgSchwelle2).HasColumnName("TG_SCHWELLE_2");
        entity.Property(e => e.TgSchwelleA).HasColumnName("TG_SCHWELLE_A");
    }
}
