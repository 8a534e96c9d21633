/*
 * Gives a minimal organisation reference (id, name and account number) to DocumentRuleParameter.
 */
namespace ElnoLix.BL.Model.FileProcessing
{
    public class OrganisationParameter
    {
        public int Id { get; set; }

        public string Name { get; set; }

        public string AccountNumber { get; set; }
    }
}
