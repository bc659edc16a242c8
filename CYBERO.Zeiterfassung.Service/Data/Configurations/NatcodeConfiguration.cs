using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using CYBERO.Zeiterfassung.Service.Entities;

namespace CYBERO.Zeiterfassung.Service.Data.Configurations;

public partial class NatcodeConfiguration
{
    /// <summary>
    /// Maps Natcode to NATCODE. Id is the key and also gets its own unique index.
    /// </summary>
    public void Configure(EntityTypeBuilder<Natcode> entity)
    {
        entity.HasKey(e => e.Id);
        entity.ToTable("NATCODE");
        entity.HasIndex(e => e.Id).IsUnique();
        entity.Property(e => e.Id).HasColumnName("ID");
        entity.Property(e => e.IsoCode).HasColumnName("ISO_CODE");
    }
}
