namespace ElnoLix.BL.Model
{
    /// <summary>
    /// The details an organisation edits about itself: name, kind, registration and contact.
    /// </summary>
    public class OrganizationDetailsModel
    {
        public string Name { get; set; }
        public int? IndustryTypeId { get; set; }
        public int? OrganizationTypeId { get; set; }
        public string RegistrationNumber { get; set; }
        public string Address1 { get; set; }
        public string Address2 { get; set; }
        public string City { get; set; }
        public string PostCode { get; set; }
        public string PhoneNumber { get; set; }
        public string WebSite { get; set; }
    }
}
