using ElnoLix.BL.Model;
using ElnoLix.DL.Entities;
using ElnoLix.DL.Infrastructure;

namespace ElnoLix.BL.Managers.Contracts
{
    public interface IConfigurationManager
    {
        /// <summary>
        /// Returns the current configuration settings as a single model.
        /// </summary>
        ConfigurationModel GetConfigSetting();
    }
}
