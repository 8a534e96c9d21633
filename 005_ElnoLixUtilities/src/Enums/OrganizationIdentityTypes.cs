/*
 * Backed by ushort; Domain is 0, which is also the default.
 */
namespace ElnoLix.Utilities.Enums
{
    public enum OrganizationIdentityTypes : ushort
    {
        Domain = 0,
        SMSIdentity = 1,
    }
}
