using CyneTro.Models.Entities;
using System.Data.Entity;
using System.Data.Entity.Infrastructure;

namespace CyneTro.Models
{
    /// <summary>
    /// Interface for the BoxContext implementation in Box context.
    /// This interface allows for IoC (Inversion of Control). 
    /// </summary>
    internal interface IBoxContext
    {
        IDbSet<UserProfile> UserProfiles { get; set; }

        IDbSet<Workflow> Workflows { get; set; }

        /// <summary>
        /// Resolves to the entity type, not the migrations configuration class.
        /// </summary>
        IDbSet<Configuration> Configurations { get; set; }

        IDbSet<PostHistory> PostHistories { get; set; }

        IDbSet<Profile> Profiles { get; set; }

        /// <summary>
        /// Exposes change tracking so callers can inspect an entity or set its state, for example
        /// marking a detached object as modified before saving.
        /// </summary>
        DbEntityEntry<T> Entry<T>(T entity) where T : class;

        void SaveChanges();
    }
}
