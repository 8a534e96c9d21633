namespace ElnoLix.BL.Model
{
    /// <summary>
    /// One cleansed address from Loqate: the match outcome and the address lines.
    /// </summary>
    public class LoqateAddressResultModel
    {
        public string Outcome { get; set; }
        public string Line1 { get; set; }
        public string Line2 { get; set; }
        public string Line3 { get; set; }
        public string Line4 { get; set; }
        public string Line5 { get; set; }
        public string PostTown { get; set; }
        public string Postcode { get; set; }
    }
}
