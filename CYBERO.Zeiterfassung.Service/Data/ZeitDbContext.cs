/*
 * Entity Framework Core context for time tracking. It exposes the shift, attachment, driver,
 * driver event, client and country sets. Table mappings come from the IEntityTypeConfiguration
 * classes in this assembly. On async save, it stamps the modified time on every changed entity
 * that implements IEditableEntity.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using CYBERO.Zeiterfassung.Service.Entities;

namespace CYBERO.Zeiterfassung.Service.Data
{
    public class ZeitDbContext : DbContext
    {
        public ZeitDbContext() { }

        public ZeitDbContext(DbContextOptions<ZeitDbContext> options) : base(options) { }

        public virtual DbSet<ZeSchicht> ZeSchicht { get; set; }
        public virtual DbSet<ZeSchichtAttachment> ZeSchichtAttachment { get; set; }
        public virtual DbSet<Attachment> Attachment { get; set; }
        public virtual DbSet<ZeConfigProfile> ZeConfigProfile { get; set; }
        public virtual DbSet<Fahrer> Fahrer { get; set; }
        public virtual DbSet<FahrerAktDetail> FahrerAktDetail { get; set; }
        public virtual DbSet<FahrerPlaceTag> FahrerPlaceTag { get; set; }
        public virtual DbSet<FahrerBorderCrossing> FahrerBorderCrossing { get; set; }
        public virtual DbSet<Mandant> Mandant { get; set; }
        public virtual DbSet<Natcode> Natcode { get; set; }

        protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
        {
            base.OnConfiguring(optionsBuilder);
        }

        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            // Registers every IEntityTypeConfiguration found in this assembly. A new configuration
            // class therefore takes effect without being listed here.
            modelBuilder.ApplyConfigurationsFromAssembly(typeof(ZeitDbContext).Assembly);
        }

        public override Task<int> SaveChangesAsync(CancellationToken cancellationToken = new CancellationToken())
        {
            try
            {
                // Only entries in state Modified get Updated set, to local DateTime.Now. Added and
                // Deleted entries are left as they are. An exception while stamping is ignored,
                // and the save below still runs.
                foreach (var e in ChangeTracker.Entries().Where(e => e.Entity is IEditableEntity && e.State == EntityState.Modified))
                    ((IEditableEntity)e.Entity).Updated = DateTime.Now;
            }
            catch (Exception)
            {
            }

            return base.SaveChangesAsync(cancellationToken);
        }
    }
}
