/*
 * Mutable result passed along a rule chain. Each rule writes its flags, zones, weights, tags or
 * errors onto the same object and returns it.
 */
using System.Collections.Generic;

namespace ElnoLix.BL.Workflows.Domain
{
    public class RuleProcessResult
    {
        public bool HasError { get; set; }
        public string ErrorDescription { get; set; }
        public string Warning { get; set; }
        /// <summary>
        /// These nullable flags stay null until a rule sets them. The rules here only ever set them
        /// to true, so both flags of a pair can end up true.
        /// </summary>
        public bool? FirstClass { get; set; }
        public bool? SecondClass { get; set; }
        public bool? Simplex { get; set; }
        public bool? Duplex { get; set; }
        public bool? Color { get; set; }
        public bool? Mono { get; set; }
        /// <summary>
        /// Each zone is replaced whole by SetWhitezone or SetWatchzone, so the last such rule to
        /// run wins.
        /// </summary>
        public RuleZone Whitezone { get; set; }
        public RuleZone Watchzone { get; set; }
        public bool BreTag { get; set; }
        public bool OfflineInsertTag { get; set; }
        public bool CustomStock { get; set; }
        public decimal BreEnvelopeWeight { get; set; }
        public decimal OfflineInsertWeight { get; set; }
        public string InsertTypeCode { get; set; }
        public bool BypassPostTray { get; set; }
        public bool PAFAddressChecker { get; set; }
        public IList<int> RuleIds { get; set; }
        public int? PostTrayWaitingTimeMin { get; set; }
        public string CustomOuterName { get; set; }
        public bool IsAddressLocked { get; set; }
        public bool IsForMatchAndMerging { get; set; }
        /// <summary>
        /// Starts as an empty list so FailDocument can add entries without a null check.
        /// </summary>
        public List<CommonModels.Models.FileError> FileErrors { get; set; } = new List<CommonModels.Models.FileError>();
    }
}
