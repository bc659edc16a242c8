/*
 * Entity Framework context over the settings, pairing and pairing-detail tables, whose table and
 * column mappings come from the configuration classes in the same assembly.
 */
using Microsoft.EntityFrameworkCore;
using CYBERO.ComCloud.EF.Data.Entities;

namespace CYBERO.ComCloud.EF.Data
{
	public class BaseComCloudDbContext : DbContext
	{
		public virtual DbSet<ComsSettings> Settings { get; set; }
		public virtual DbSet<ComsPairing> Pairing { get; set; }
		public virtual DbSet<ComsPairingDetail> PairingDetail { get; set; }

		public BaseComCloudDbContext() { }

		public BaseComCloudDbContext(DbContextOptions<BaseComCloudDbContext> options) : base(options) { }

		protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
		{
			base.OnConfiguring(optionsBuilder);
		}

		protected override void OnModelCreating(ModelBuilder modelBuilder)
		{
			// Applies every IEntityTypeConfiguration found in this assembly by reflection, so
			// configurations placed in another assembly are not picked up.
			modelBuilder.ApplyConfigurationsFromAssembly(typeof(BaseComCloudDbContext).Assembly);
		}
	}
}
