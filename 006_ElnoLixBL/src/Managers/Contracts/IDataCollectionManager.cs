/*
 * Declares a query for an organization's data collection templates, returned as IQueryable.
 */
using System.Linq;
using ElnoLix.DL.Entities;

namespace ElnoLix.BL.Managers.Contracts
{
    public interface IDataCollectionManager
    {
        IQueryable<DataCollectionTemplate> GetTemplatesByOrganizationId(int organizationId);
    }
}
