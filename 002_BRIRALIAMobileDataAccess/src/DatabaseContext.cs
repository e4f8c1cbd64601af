using Microsoft.EntityFrameworkCore;
using PrivaRo.Models;

namespace BRIRALIAMobileDataAccess
{
    /// <summary>
    /// Context bound to one SQLite file; the path is fixed at construction and read each time the
    /// context configures itself.
    /// </summary>
    public class DatabaseContext : DbContext
    {
        public DbSet<BabyProfile> BabyProfiles { get; set; }
        public DbSet<Relationship> Relationships { get; set; }
        public DbSet<RelationshipType> RelationshipTypes { get; set; }
        public DbSet<Functionality> Functionalities { get; set; }

        public DbSet<Ethnicity> Ethnicities { get; set; }
        public DbSet<User> Users { get; set; }
        public DbSet<Event> Events { get; set; }

        public DbSet<SleepTime> Sleeptimes { get; set; }
        public DbSet<TummyTime> Tummytimes { get; set; }
        public DbSet<BathTime> BathTimes { get; set; }

        public DbSet<Feeding> Feedings { get; set; }
        public DbSet<Nursing> Nursings { get; set; }
        public DbSet<Bottle> Bottles { get; set; }
        public DbSet<Solid> Solids { get; set; }

        public DbSet<Diaper> Diapers { get; set; }

        public DbSet<Tip> Tips { get; set; }

        public string DatabasePath { get; set; }
        public DatabaseContext(string databasePath)
        {
            DatabasePath = databasePath; 
        }

        public void InitializeDatabase()
        {
            // Creates the schema only when the database file has no tables; later model changes
            // are not applied to an existing file.
            Database.EnsureCreated();
        }

        protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder) {
            // The path is read here, so it must be set before first use of the context.
            optionsBuilder.UseSqlite($"Filename={DatabasePath}");
            optionsBuilder.EnableSensitiveDataLogging(true);
        }

        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            // ImageStream is kept out of the table, so it is never saved and comes back unset
            // after a load.
            modelBuilder.Entity<BabyProfile>().Ignore(b => b.ImageStream);
            modelBuilder.Entity<RelationshipType>().Ignore(f => f.Functionalities);
            // Rows are created with a null id; EF makes one (a Guid string) when they are added.
            modelBuilder.Entity<Event>().Property(e => e.Id).ValueGeneratedOnAdd();
            // A relationship keeps only the ids of its user and type, so storing one that came
            // with those objects attached does not insert them a second time.
            modelBuilder.Entity<Relationship>().Ignore(r => r.User).Ignore(r => r.RelationshipType);
            // Deleting a baby profile also deletes its relationships.
            modelBuilder.Entity<BabyProfile>()
                .HasMany(g => g.Relationships)
                .WithOne(x => x.BabyProfile)
                .OnDelete(DeleteBehavior.Cascade);
        }

    }
}
