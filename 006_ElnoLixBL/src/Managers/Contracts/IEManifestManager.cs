/*
 * Declares an asynchronous upload of the daily e-manifest.
 */
using System.Threading.Tasks;

namespace ElnoLix.BL.Managers.Contracts
{
    public interface IEManifestManager
    {
        Task UploadDailyManifest();
    }
}
