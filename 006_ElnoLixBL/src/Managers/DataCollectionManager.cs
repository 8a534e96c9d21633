/*
 * Builds a deferred Entity Framework query for one organization's data collection templates,
 * eager-loading their fields and each field's predefined values so callers can add filters before
 * it executes.
 */
using System.Data.Entity;
using System.Linq;
using ElnoLix.BL.Managers.Contracts;
using System.Runtime.Caching;
using ElnoLix.DL.Entities;

namespace ElnoLix.BL.Managers
{
    /// <summary>
    ///     This class implements the IDataCollectionManager contract for the operations available in the IDataCollectionManager
    /// </summary>
    public class DataCollectionManager : BaseManager, IDataCollectionManager
    {
        public IQueryable<DataCollectionTemplate> GetTemplatesByOrganizationId(int organizationId)
        {
            // The Select inside Include reaches through the field collection, loading every
            // field's PredefinedValues in the same query.
            var templates = DbContext.DataCollectionTemplates.Include(x => x.DataCollectionFields).Include(x => x.DataCollectionFields.Select(y =>
                y.PredefinedValues));

            var orgTemplates = templates.Where(x => x.OrganizationId == organizationId);

            // Nothing executes until enumeration, so the DbContext must still be open then.
            return orgTemplates;
        }
    }
}
