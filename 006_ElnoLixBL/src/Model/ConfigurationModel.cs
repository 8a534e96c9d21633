/*
 * Holds one set of system-wide settings as flat properties: times stored as TimeSpan, sheet,
 * weight and batch limits, integer status codes, VAT, eight holiday dates, courier mail strings
 * and times, a barcode configuration and a list of quantity entries. It extends BaseModel, so it
 * also carries Id and timestamps. Most members are marked with DataAnnotations Required.
 * Non-nullable value types always hold a value, so that check can only fail on the string members,
 * which it rejects when they are null or empty.
 */
using ElnoLix.DL.Entities;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace ElnoLix.BL.Model
{
    public class ConfigurationModel : BaseModel
    {
        [Required]
        public TimeSpan RoyalMailPickUpTime { get; set; }
        [Required]
        public int DefaultPostTrayWaitingMin { get; set; }
        [Required]
        public TimeSpan EarlyCutOffTime { get; set; }
        [Required]
        public TimeSpan MidCutOffTime { get; set; }
        [Required]
        public TimeSpan LateCutOffTime { get; set; }
        [Required]
        public TimeSpan FastTrackingCutOffTime { get; set; }
        [Required]
        public int MaxNumberOfSheetSimplex { get; set; }
        [Required]
        public int MaxNumberOfSheetDuplex { get; set; }
        [Required]
        public int BalanceWarningPercentage { get; set; }
        [Required]
        public int ServerStatus { get; set; }
        [Required]
        public int PostroomStatus { get; set; }
        [Required]
        public int RoyalMailStatus { get; set; }
        [Required]
        public int DeleteDocsAfterXdaysInApp { get; set; }
        /// <summary>
        /// The decimal is stored as given; nothing in this class scales it or checks its range.
        /// </summary>
        [Required]
        public decimal VAT { get; set; }
        [Required]
        public decimal SheetWeightA4 { get; set; }
        [Required]
        public decimal MaxTrayWeight { get; set; }
        [Required]
        public int TrialPeriod { get; set; }
        [Required]
        public string DirectMailTip { get; set; }
        [Required]
        public int BatchQuantitySorted { get; set; }
        [Required]
        public int BatchQuantityUnSorted { get; set; }
        /// <summary>
        /// Eight fixed holiday slots as separate properties. An unset slot reads as
        /// DateTime.MinValue, and Required does not reject that.
        /// </summary>
        [Required]
        public DateTime Holiday1 { get; set; }
        [Required]
        public DateTime Holiday2 { get; set; }
        [Required]
        public DateTime Holiday3 { get; set; }
        [Required]
        public DateTime Holiday4 { get; set; }
        [Required]
        public DateTime Holiday5 { get; set; }
        [Required]
        public DateTime Holiday6 { get; set; }
        [Required]
        public DateTime Holiday7 { get; set; }
        [Required]
        public DateTime Holiday8 { get; set; }
        [Required]
        public int RetryPeriodUploadingOpus { get; set; }
        /// <summary>
        /// Unlike its neighbours it has no Required attribute, so an unbound value stays 0.
        /// </summary>
        public int PostTrayMaxDaysHeld { get; set; }
        [Required]
        public string WhistlMail { get; set; }
        [Required]
        public TimeSpan WhistlMailTime { get; set; }
        [Required]
        public string TNTMail { get; set; }
        [Required]
        public TimeSpan TNTMailTime { get; set; }
        /// <summary>
        /// No Required attribute, so this reference may be null.
        /// </summary>
        public BarcodeConfigurationModel DocumentIntegrityBarcodeConfig { get; set; }
        [Required]
        public int ShareInterval { get; set; }
        [Required]
        public string BusinessPurposesOnlyNotificationText { get; set; }
        /// <summary>
        /// Nullable, so it can hold "not set", which is different from 0.
        /// </summary>
        public double? MaxBatchSize { get; set; }
        public virtual List<QuantityConfigModel> QuantityConfigs { get; set; }
        /// <summary>
        /// Not marked Required; it defaults to 0 when unset.
        /// </summary>
        public int MailMergeChunkSize { get; set; }
    }
}
