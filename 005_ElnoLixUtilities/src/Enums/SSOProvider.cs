namespace ElnoLix.Utilities.Enums
{
    /// <summary>
    /// No explicit values, so Elnolix is 0, Microsoft 1 and Google 2; inserting a member shifts
    /// every later value.
    /// </summary>
    public enum SSOProvider
    {
        Elnolix,
        Microsoft,
        Google,
        None
    }
}
