/*
 * Declares looking up a Package entity by its name string.
 */
using ElnoLix.DL.Entities;

namespace ElnoLix.BL.Managers.Contracts
{
    public interface IPackageManager
    {
        Package GetPackageByName(string packageName);
    }
}
