/*
 * Holds a local workflow's numeric option ids as enums nested in one static class, reached as
 * Enums.DeliveryType and its siblings.
 */
namespace CyneTro.MemoryCacheProviders
{
    /// <summary>
    /// Option ids stored in a local workflow (workflow.txt).
    /// </summary>
    public static class Enums
    {
        /// <summary>
        /// Every enum here numbers from 1, so a zero value, the enum default, matches no named
        /// option.
        /// </summary>
        public enum DeliveryType
        {
            FirstClass = 1,
            SecondClass = 2,
            Priority = 3,
            Eco = 4
        }

        public enum DocumentRecipientType
        {
            OneRecipientPerDocument = 1,
            MultiRecipientPerDocument = 2
        }

        public enum DocumentSideType
        {
            Single = 1,
            Double = 2
        }

        public enum PrintType
        {
            Colour = 1,
            Mono = 2
        }
    }
}
