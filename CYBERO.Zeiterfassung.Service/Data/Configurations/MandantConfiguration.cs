/*
 * Maps the Mandant entity onto the MANDANT table for Entity Framework Core, giving each property
 * an explicit upper-case column name. The model builder calls Configure once, through
 * IEntityTypeConfiguration, while it builds the model.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using CYBERO.Zeiterfassung.Service.Entities;

namespace CYBERO.Zeiterfassung.Service.Data.Configurations;

public class MandantConfiguration : IEntityTypeConfiguration<Mandant>
{
    public void Configure(EntityTypeBuilder<Mandant> entity)
    {
        entity.HasKey(e => e.Id);
        entity.ToTable("MANDANT");
        entity.HasIndex(e => e.Id).IsUnique();
        entity.Property(e => e.Id).HasColumnName("ID");
        entity.Property(e => e.Nummer).HasColumnName("NUMMER");
        entity.Property(e => e.ZeConfigProfileId).HasColumnName("ZE_CONFIG_PROFILE_ID");
        entity.Property(e => e.LandID).HasColumnName("LAND_ID");
    }
}

public partial class NatcodeConfiguration : IEntityTypeConfiguration<Natcode>
{
}
