/*
 * Maps the pairing entity to table COMS_PAIRING, with Id as key and each property on an upper-case
 * column; the link to its detail rows is set up in the detail configuration, not here.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using CYBERO.ComCloud.EF.Data.Entities;

namespace CYBERO.ComCloud.EF.Data.Configuration
{
	public class ComsPairingConfiguration : IEntityTypeConfiguration<ComsPairing>
	{
		public void Configure(EntityTypeBuilder<ComsPairing> builder)
		{
			// Primary Key
			builder.HasKey(x => x.Id);

			// Table & Column Mappings
			builder.ToTable("COMS_PAIRING");
			// Adds a separate unique index on the key column, on top of the primary key.
			builder.HasIndex(x => x.Id).IsUnique();
			builder.Property(e => e.Id).HasColumnName("ID");
			builder.Property(e => e.PairingToken).HasColumnName("PAIRING_TOKEN");
			builder.Property(e => e.MobileAppType).HasColumnName("MOBILE_APP_TYPE");
			builder.Property(e => e.FahrerID).HasColumnName("FAHRER_ID");
			builder.Property(e => e.FlLenkprotokoll).HasColumnName("FL_LENKPROTOKOLL");
			builder.Property(e => e.FlFahrerakte).HasColumnName("FL_FAHRERAKTE");
			builder.Property(e => e.FlZeiterfassung).HasColumnName("FL_ZEITERFASSUNG");
		}
	}
}
