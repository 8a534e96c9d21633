/*
 * Stored settings row: sheet limits and weights, cut-off and mail times, statuses, batch and chunk
 * sizes, holidays, several texts, VAT, a barcode placement and quantity configs. Each time of day
 * has a long ticks column that EF maps and a NotMapped TimeSpan property that only converts. Its
 * getter builds a TimeSpan from the ticks and its setter writes the ticks back, so code may use
 * either form and the two cannot drift.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;
using ElnoLix.Utilities.Enums;

namespace ElnoLix.DL.Entities
{
    public class Configuration
    {
        public int Id { get; set; }
        public int MaxNumberOfSheetSimplex { get; set; }
        public int MaxNumberOfSheetDuplex { get; set; }
        public decimal SheetWeightA4 { get; set; }
        public bool AutomaticBatchInProgress { get; set; }
        public int? ShareInterval { get; set; }
        /// <summary>
        /// This navigation has no id property, so EF keeps the link to the barcode row in a column
        /// of its own.
        /// </summary>
        public virtual BarcodeConfiguration DocumentIntegrityBarcodeConfig { get; set; }
        public virtual ICollection<QuantityConfig> QuantityConfigs { get; set; }
        /// <summary>
        /// One tick is 100 nanoseconds. Example: a time of 17:30 is 63,000 seconds, stored as
        /// 630,000,000,000 ticks.
        /// </summary>
        public long RoyalMailPickUpTimeTicks { get; set; }
        public int RoyalMailStatus { get; set; }
        public int BalanceWarningPercentage { get; set; }
        public long EarlyCutOffTimeTicks { get; set; }
        public long MidCutOffTimeTicks { get; set; }
        public long LateCutOffTimeTicks { get; set; }
        public long FastTrackingCutOffTimeTicks { get; set; }
        public long TNTMailTimeTicks { get; set; }
        public long WhistlMailTimeTicks { get; set; }
        public string TNTMail { get; set; }
        public string WhistlMail { get; set; }
        public int DefaultPostTrayWaitingMin { get; set; }
        public int DeleteDocsAfterXdaysInApp { get; set; }
        public int ServerStatus { get; set; }
        public int PostroomStatus { get; set; }
        public decimal VAT { get; set; }
        public decimal MaxTrayWeight { get; set; }
        public double? MaxBatchSize { get; set; }
        public int BatchQuantitySorted { get; set; }
        public int BatchQuantityUnSorted { get; set; }
        public int MailMergeChunkSize { get; set; }
        public int PostTrayMaxDaysHeld { get; set; }
        public int RetryPeriodUploadingOpus { get; set; }
        public int TrialPeriod { get; set; }
        public string DirectMailTip { get; set; }
        public string BusinessPurposesOnlyNotificationText { get; set; }
        /// <summary>
        /// There are eight fixed holiday columns rather than a list. Each is a non-nullable
        /// DateTime, so every slot holds some value, and a ninth holiday needs a new column.
        /// </summary>
        public DateTime Holiday1 { get; set; }
        public DateTime Holiday2 { get; set; }
        public DateTime Holiday3 { get; set; }
        public DateTime Holiday4 { get; set; }
        public DateTime Holiday5 { get; set; }
        public DateTime Holiday6 { get; set; }
        public DateTime Holiday7 { get; set; }
        public DateTime Holiday8 { get; set; }
        public DateTime CreatedDate { get; set; }
        public DateTime? UpdatedDate { get; set; }

        // SQLite has no time type: the times of day are stored as ticks.
        [NotMapped]
        public TimeSpan RoyalMailPickUpTime { get => TimeSpan.FromTicks(RoyalMailPickUpTimeTicks); set => RoyalMailPickUpTimeTicks = value.Ticks; }
        /// <summary>
        /// Like the wrapper above it, this property is not mapped; it only reads and writes
        /// EarlyCutOffTimeTicks.
        /// </summary>
        [NotMapped]
        public TimeSpan EarlyCutOffTime { get => TimeSpan.FromTicks(EarlyCutOffTimeTicks); set => EarlyCutOffTimeTicks = value.Ticks; }
        [NotMapped]
        public TimeSpan MidCutOffTime { get => TimeSpan.FromTicks(MidCutOffTimeTicks); set => MidCutOffTimeTicks = value.Ticks; }
        [NotMapped]
        public TimeSpan LateCutOffTime { get => TimeSpan.FromTicks(LateCutOffTimeTicks); set => LateCutOffTimeTicks = value.Ticks; }
        [NotMapped]
        public TimeSpan FastTrackingCutOffTime { get => TimeSpan.FromTicks(FastTrackingCutOffTimeTicks); set => FastTrackingCutOffTimeTicks = value.Ticks; }
        [NotMapped]
        public TimeSpan TNTMailTime { get => TimeSpan.FromTicks(TNTMailTimeTicks); set => TNTMailTimeTicks = value.Ticks; }
        [NotMapped]
        public TimeSpan WhistlMailTime { get => TimeSpan.FromTicks(WhistlMailTimeTicks); set => WhistlMailTimeTicks = value.Ticks; }
    }
}
