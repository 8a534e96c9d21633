/*
 * Empty manager that only inherits BaseManager's context, mapper and settings.
 */
using ElnoLix.DL.Entities;

namespace ElnoLix.BL.Managers
{
    public class BillingManager : BaseManager
    {
        public BillingManager()
        {

        }
    }
}
