/*
 * Result of a fast-track check over a set of items: prices with and without VAT, a balance flag,
 * item counts by category, and the settings that gate fast tracking.
 */
namespace ElnoLix.BL.Model
{
    public class FastTrackItemsModel
    {
        /// <summary>
        /// True only when the settings allow fast tracking, the balance suffices and the net total
        /// is above zero. Settings is read first, so a null Settings throws.
        /// </summary>
        public bool Success => Settings.CanFastrack
            && SufficientBalance
            && TotalPriceWithoutVAT > 0;
        public bool SufficientBalance { get; set; }
        public decimal SingleItemPrice { get; set; }
        public decimal TotalPriceWithoutVAT { get; set; }
        public decimal TotalPriceWithVAT { get; set; }
        public int AlreadyFastTrackedItemsCount { get; set; }
        public int OthersItemsCount { get; set; }
        public int InvalidStatusCount { get; set; }
        public FastrackSettings Settings { get; set; }
    }

    public class FastrackSettings
    {
        /// <summary>
        /// All four flags must hold; for example, a working day after the cut-off but past the
        /// fast-track cut-off gives false.
        /// </summary>
        public bool CanFastrack => IsFastTrackEnabled
            && IsAfterCutOffTime
            && IsBeforeFastTrackCutOffTime
            && IsWorkingDay;
        public bool IsFastTrackEnabled { get; set; }
        public bool IsAfterCutOffTime { get; set; }
        public bool IsBeforeFastTrackCutOffTime { get; set; }
        public bool IsWorkingDay { get; set; }
    }
}
