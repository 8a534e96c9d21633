namespace ElnoLix.Utilities.Enums
{
    /// <summary>
    /// Values start at 1, so the default value 0 is not a webhook type.
    /// </summary>
    public enum WebhookTypes
    {
        PostItem = 1,
        PostItemProductionStatus = 2
    }
}
