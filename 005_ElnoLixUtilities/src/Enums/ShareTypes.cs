namespace ElnoLix.Utilities.Enums
{
    /// <summary>
    /// Of the first three only NoShare is set to 1; the others follow as 2 and 3, so reordering
    /// changes them.
    /// </summary>
    public enum ShareTypes
    {
        NoShare = 1,
        ShareWithTeam,
        ShareWithOrganization,
        Inbound = 4,
        ShareCase = 5,
        ShareInbound = 6
    }
}
