/*
 * Reads packages from the DbContext inherited from BaseManager and creates custom packages.
 * CreateEmptyPackage saves a blank PackageSpec and a blank Permission first, so their ids can be
 * set on a new Custom package tied to an account number. GetPackageByTypeId and
 * GetOldCustomPackage find such a package by that account number. For the Custom type,
 * GetPackageByTypeId falls back to the organisation's current package.
 */
using System.Linq;
using ElnoLix.DL.Entities;
using ElnoLix.BL.Managers.Contracts;
using ElnoLix.Utilities.Enums;

namespace ElnoLix.BL.Managers
{
    public class PackageManager : BaseManager, IPackageManager
    {
        public Package GetPackageById(int? packageId)
        {
            Package package = DbContext.Packages.FirstOrDefault(o => o.Id == packageId);

            return package;
        }

        public IQueryable<Package> GetAllPackages()
        {
            // Returns the set itself, so query operators that callers add run in the database.
            return DbContext.Packages;
        }

        public Package GetPackageByName(string packageName)
        {
            Package package = DbContext.Packages.FirstOrDefault(o => o.Name == packageName);

            return package;
        }

        public Package CreateEmptyPackage(string accountNumber)
        {
            PackageSpec packageSpec = new PackageSpec();
            // Each save comes before the next object needs the saved id; Reload refreshes the
            // entity from its stored row.
            DbContext.PackageSpecs.Add(packageSpec);
            DbContext.SaveChanges();
            DbContext.Entry(packageSpec).Reload();

            Permission permission = new Permission();
            DbContext.Permissions.Add(permission);
            DbContext.SaveChanges();
            DbContext.Entry(permission).Reload();

            // Name and type both come from PackageTypes.Custom; CustomisedForAccountNumber is the
            // value that later lookups match on.
            Package package = new Package();
            package.Name = PackageTypes.Custom.ToString();
            package.PermissionId = permission.Id;
            package.PackageSpecId = packageSpec.Id;
            package.PackageTypeId = (int)PackageTypes.Custom;
            package.CustomisedForAccountNumber = accountNumber;

            DbContext.Packages.Add(package);
            DbContext.SaveChanges();
            DbContext.Entry(package).Reload();

            return package;
        }

        public Package GetPackageByTypeId(int otherPackageTypeId, string accountNumber)
        {
            Package package;
            // A Custom package is looked up by account: first the package customised for that
            // account, otherwise the package currently on the organisation with that account
            // number. Any other type id returns the first package of that type.
            if (otherPackageTypeId == (int)PackageTypes.Custom)
            {
                package = DbContext.Packages.FirstOrDefault(o => o.CustomisedForAccountNumber == accountNumber);

                if(package == null)
                {
                    package = DbContext.Organizations.FirstOrDefault(x => x.AccountNumber == accountNumber).Package;
                }
            }
            else
            {
                package = DbContext.Packages.FirstOrDefault(o => o.PackageTypeId == otherPackageTypeId);
            }

            return package;
        }

        public Package GetPackageByOrganizationId(int organizationId)
        {
            // Find checks tracked entities before querying the database.
            var package = DbContext.Organizations.Find(organizationId).Package;

            return package;
        }

        public Package GetOldCustomPackage(string accountNumber)
        {
            Package package = DbContext.Packages.FirstOrDefault(x => x.CustomisedForAccountNumber == accountNumber);

            return package;
        }
    }
}
