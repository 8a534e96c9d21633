namespace ElnoLix.BL.Model.Enums
{
    /// <summary>
    /// Error code of a post item created through the API; None is no error.
    /// </summary>
    public enum PostItemErrors
    {
        None = 0
    }
}
