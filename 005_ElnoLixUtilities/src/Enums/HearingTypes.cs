/*
 * Lists sources such as referral, social media, event or blog, each with a Description label.
 * Values run 1 to 8, so the default 0 matches no member, and Other sits at 8.
 */
using System.ComponentModel;

namespace ElnoLix.Utilities.Enums
{
    public enum HearingTypes
    {
        [Description("Google")]
        Google = 1,

        [Description("Elnolix Direct")]
        ElnolixDirect = 2,

        [Description("Referral")]
        Referral = 3,

        [Description("Social media")]
        SocialMedia = 4,

        [Description("Direct Mail")]
        DirectMail = 5,

        [Description("Event")]
        Event = 6,

        [Description("Blog")]
        Blog = 7,

        [Description("Other")]
        Other = 8,
    }
}
