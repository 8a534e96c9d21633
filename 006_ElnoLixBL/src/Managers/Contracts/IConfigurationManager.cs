/*
 * Declares retrieval of the configuration settings as a ConfigurationModel.
 */
using ElnoLix.BL.Model;
using ElnoLix.DL.Entities;

namespace ElnoLix.BL.Managers.Contracts
{
    public interface IConfigurationManager
    {
        ConfigurationModel GetConfigSetting();
    }
}
