/*
 * Maps the pairing detail entity to COMS_PAIRING_DETAIL and ties each detail row to one pairing
 * through COMS_PAIRING_ID.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using CYBERO.ComCloud.EF.Data.Entities;

namespace CYBERO.ComCloud.EF.Data.Configuration
{
	public class ComsPairingDetailConfiguration : IEntityTypeConfiguration<ComsPairingDetail>
	{
		public void Configure(EntityTypeBuilder<ComsPairingDetail> builder)
		{
			// Primary Key
			builder.HasKey(x => x.Id);

			// Table & Column Mappings
			builder.ToTable("COMS_PAIRING_DETAIL");
			builder.HasIndex(x => x.Id).IsUnique();
			builder.Property(e => e.Id).HasColumnName("ID");
			builder.Property(e => e.ComsPairingID).HasColumnName("COMS_PAIRING_ID");
			builder.Property(e => e.EndpointToken).HasColumnName("ENDPOINT_TOKEN");
			builder.Property(e => e.AccessToken).HasColumnName("ACCESS_TOKEN");

			// Defines both sides of the one-to-many link; deleting a pairing also deletes its
			// detail rows, so their endpoint and access tokens go with it.
			builder.HasOne(d => d.Pairing).WithMany(m => m.Details).HasForeignKey(d => d.ComsPairingID).OnDelete(DeleteBehavior.Cascade);
		}

	}
}
