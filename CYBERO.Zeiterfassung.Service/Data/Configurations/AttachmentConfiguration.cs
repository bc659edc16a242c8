/*
 * Maps the Attachment entity to the ATTACHMENT table and names the column for each mapped
 * property. Entity Framework Core applies it through ZeitDbContext.OnModelCreating.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using CYBERO.Zeiterfassung.Service.Entities;

namespace CYBERO.Zeiterfassung.Service.Data.Configurations
{
    public class AttachmentConfiguration : IEntityTypeConfiguration<Attachment>
    {
        public void Configure(EntityTypeBuilder<Attachment> builder)
        {
            builder.HasKey(x => x.Id);
            builder.ToTable("ATTACHMENT");
            // Id is already the key, so this adds a second unique index on the same ID column.
            builder.HasIndex(x => x.Id).IsUnique();

            builder.Property(e => e.Id).HasColumnName("ID");
            builder.Property(e => e.Dateiname).HasColumnName("DATEINAME");
            builder.Property(e => e.OriginalName).HasColumnName("ORIGINAL_NAME");
            builder.Property(e => e.Updated).HasColumnName("UDATUM");
        }
    }
}
