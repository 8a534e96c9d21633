/*
 * Three user kinds implicitly numbered 0 to 2, so HubUser is the default.
 */
using System.ComponentModel;

namespace ElnoLix.Utilities.Enums
{
    public enum MatrixUserTypes
    {
        [Description("Hub User")]
        HubUser,
        [Description("Matrix User New")]
        MatrixUserNew,
        [Description("Matrix User Migrated")]
        MatrixUserMigrated,
    }
}
