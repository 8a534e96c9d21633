/*
 * Legal forms of an organisation, numbered 1 to 4 with Description labels. The label for
 * SoleTrader also covers partnerships.
 */
using System.ComponentModel;

namespace ElnoLix.Utilities.Enums
{
    public enum OrganisationTypes
    {
        [Description("Sole trader/partnership")]
        SoleTrader = 1,

        [Description("Private company (Ltd)")]
        PrivateCompany = 2,

        [Description("Public company (PLC)")]
        PublicCompany = 3,

        [Description("Registered charity")]
        RegisteredCharity = 4
    }
}
