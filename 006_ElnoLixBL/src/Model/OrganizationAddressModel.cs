/*
 * Holds an organization's postal address as two lines, a city and a post code.
 */
namespace ElnoLix.BL.Model
{
    public class OrganizationAddressModel
    {
        public string Address1 { get; set; }
        public string Address2 { get; set; }
        public string City { get; set; }
        public string PostCode { get; set; }
    }
}
