namespace CyneTro.Enums
{
    /// <summary>
    /// Recipient type id of a local workflow: Number splits a document by page count.
    /// </summary>
    public enum SplitTypes
    {
        Number = 2
    }

    /// <summary>
    /// Side type id as the server's postboxes carry it (SideTypes).
    /// </summary>
    public enum DocumentSideTypes
    {
        OneSide = ElnoLix.Utilities.Enums.SideTypes.SingleSided
    }

    /// <summary>
    /// Colour type id as the server's postboxes carry it (PrintColorTypes).
    /// </summary>
    public enum PrintTypes
    {
        BlackAndWhite = ElnoLix.Utilities.Enums.PrintColorTypes.Mono
    }
}
