namespace ElnoLix.DL.Entities
{
    public class PackageSpec
    {
        public int Id { get; set; }
        public int ArchiveLengthDays { get; set; }
        public int CutOffTimeType { get; set; }
        public int RunningSubmissions { get; set; }
        public decimal FastTrackingPrice { get; set; }
        public decimal InboundPricePerPage { get; set; }
        public decimal DREReceivePrice { get; set; }
        public decimal InboundRequestOriginalPrice { get; set; }
        public decimal ManualHandlingFee { get; set; }
        public decimal MonthlyAccountFee { get; set; }
    }
}
