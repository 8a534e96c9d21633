/*
 * Pairs an organization id with an amount that includes VAT.
 */
namespace ElnoLix.BL.Model
{
    public class MonthOrgSpentModel
    {
        public int OrgId { get; set; }
        public decimal AmountWithVAT { get; set; }
    }
}
