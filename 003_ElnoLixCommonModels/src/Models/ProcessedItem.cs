/*
 * Result for one processed item: its id, status, PDF key and reference, plus an optional rectangle
 * and net amount.
 */
namespace ElnoLix.CommonModels.Models
{
    public class ProcessedItem
    {
        public int ItemId { get; set; }

        public int StatusId { get; set; }

        public string ItemPDFKey { get; set; }

        /// <summary>
        /// The four zone values are nullable and independent, and nothing here requires them to be
        /// set together.
        /// </summary>
        public float? MustZoneX { get; set; }
        public float? MustZoneY { get; set; }
        public float? MustZoneWidth { get; set; }
        public float? MustZoneHeight { get; set; }
        public decimal? AmountWithoutVAT { get; set; }
        public string URN { get; set; }
        public bool IsFirstItem { get; set; }
    }
}
