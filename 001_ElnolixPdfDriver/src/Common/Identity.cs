/*
 * Holds the process-wide login model, AutoLoginModel.Empty until SSO login replaces it.
 */
using ElnoLix.CommonModels.Results;

namespace Elnolix.PdfDriver.Common
{
    public static class Identity
    {
        #region Properties

        public static AutoLoginModel AutoLoginModel { get; set; } = AutoLoginModel.Empty;

        #endregion
    }
}
