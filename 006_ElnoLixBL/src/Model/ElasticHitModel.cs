namespace ElnoLix.BL.Model
{
    /// <summary>
    /// The address index document of a search hit: its delivery point suffix.
    /// </summary>
    public class ElasticHitModel
    {
        public string DeliveryPointSuffix { get; set; }
    }
}
