/*
 * Entity Framework 6 context exposing the entity sets through IBoxContext. Its constructor
 * registers a migrate-to-latest initializer, so the schema is brought to the newest migration when
 * the database is first used.
 */
using CyneTro.Models.Entities;
using System;
using System.Data.Entity;
using System.Data.Entity.Infrastructure;
namespace CyneTro.Models
{
    class BoxContext : DbContext, IBoxContext
    {
        public BoxContext()
            : base("name=BoxConnection")
        {
            Database.SetInitializer(new MigrateDatabaseToLatestVersion<BoxContext, Migrations.Configuration>("BoxConnection"));
        }
        public IDbSet<UserProfile> UserProfiles { get; set; }
        public IDbSet<Workflow> Workflows { get; set; }
        public IDbSet<Configuration> Configurations { get; set; }
        public IDbSet<PostHistory> PostHistories { get; set; }
        public IDbSet<Profile> Profiles { get; set; }
        /// <summary>
        /// Hides the base SaveChanges, which returns an int, with a void one. Callers through this
        /// type get no row count, and any failure reaches them unchanged.
        /// </summary>
        public void SaveChanges()
        {
            try
            {
                base.SaveChanges();
            }
            catch (Exception)
            {
                throw;
            }
        }
        /// <summary>
        /// Explicit interface member that forwards to DbContext.Entry, for change tracking through
        /// IBoxContext.
        /// </summary>
        DbEntityEntry<T> IBoxContext.Entry<T>(T entity)
        {
            return Entry(entity);
        }
    }
}
