/*
 * Six upload methods numbered 1 to 6, each with a Description label that begins with the same
 * "Postbox" word as its member name.
 */
using System.ComponentModel;

namespace ElnoLix.Utilities.Enums
{
    public enum UploadMethodTypes
    {
        [Description("Postbox Cloud")]
        PostboxCloud = 1,

        [Description("Postbox For Windows")]
        PostboxForWindows = 2,

        [Description("Postbox Print")]
        PostboxPrint = 3,

        [Description("Postbox Connect")]
        PostboxConnect = 4,

        [Description("Postbox Server")]
        PostboxServer = 5,

        [Description("Postbox Matrix")]
        PostboxMatrix = 6
    }
}
