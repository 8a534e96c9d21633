/*
 * Settings row holding sheet limits for simplex and duplex, a string LeftTime, and a day count.
 */
namespace CyneTro.Models.Entities
{
    class Configuration : BaseEntity
    {
        public int MaxNumberOfSheetSimplex { get; set; }
        public int MaxNumberOfSheetDuplex { get; set; }
        public string LeftTime { get; set; }
        public int DeleteAfterXday { get; set; }
    }
}
