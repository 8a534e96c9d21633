/*
 * Named tax type with an active flag and its XeroTaxType value.
 */
namespace ElnoLix.DL.Entities
{
    public class TaxType
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public bool IsActive { get; set; }
        public string XeroTaxType { get; set; }
    }
}
