namespace ElnoLix.Utilities.Enums
{
    /// <summary>
    /// Explicit values, with none at 0, so an unset value matches no type.
    /// </summary>
    public enum AccountTypes
    {
        [System.ComponentModel.Description("Top up")]
        TopUp = 1,
        [System.ComponentModel.Description("Credit")]
        Credit = 2,
        [System.ComponentModel.Description("Individual")]
        Individual = 3
    }
}
