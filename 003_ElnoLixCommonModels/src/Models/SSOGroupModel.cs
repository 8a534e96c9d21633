/*
 * Names one single sign-on group by its provider, display name and id.
 */
using ElnoLix.Utilities.Enums;

namespace ElnoLix.CommonModels.Models
{
    public sealed class SSOGroupModel
    {
        public SSOProvider SSOProvider { get; set; }

        public string Name { get; set; }

        public string Id { get; set; }
    }
}
