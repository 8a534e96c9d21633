/*
 * Pairs a delivery point suffix with an optional score, both read-only outside the class, and
 * offers static factories for two fixed suffix codes.
 */
namespace ElnoLix.BL.Model
{
    public class DeliveryPointSuffixModel
    {
        public DeliveryPointSuffixModel(string deliveryPointSuffix, double? score = null)
        {
            DeliveryPointSuffix = deliveryPointSuffix;
            Score = score;
        }

        /// <summary>
        /// Expression-bodied, so each read builds a new instance rather than sharing one.
        /// </summary>
        public static DeliveryPointSuffixModel International => new DeliveryPointSuffixModel("XY11");

        public static DeliveryPointSuffixModel Unknown => new DeliveryPointSuffixModel("9Z");

        /// <summary>
        /// Uses the same suffix as Unknown but carries the given score; with no argument the result
        /// matches Unknown.
        /// </summary>
        public static DeliveryPointSuffixModel UnknownWithScore(double? score = null) => new DeliveryPointSuffixModel("9Z", score);

        public string DeliveryPointSuffix { get; private set; }

        public double? Score { get; private set; }
    }
}
