/*
 * Maps the settings entity to COMS_SETTINGS with Id as key; CheckLogin reads the row with Id 1
 * from this table to compare the local access token.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using CYBERO.ComCloud.EF.Data.Entities;

namespace CYBERO.ComCloud.EF.Data.Configuration
{
	public class ComsSettingsConfiguration : IEntityTypeConfiguration<ComsSettings>
	{
		public void Configure(EntityTypeBuilder<ComsSettings> builder)
		{
			// Primary Key
			builder.HasKey(x => x.Id);

			// Table & Column Mappings
			builder.ToTable("COMS_SETTINGS");
			builder.HasIndex(x => x.Id).IsUnique();
			builder.Property(e => e.Id).HasColumnName("ID");
			builder.Property(e => e.Guid).HasColumnName("GUID");
			builder.Property(e => e.LocalAccessToken).HasColumnName("LOCAL_ACCESS_TOKEN");
		}

	}
}
