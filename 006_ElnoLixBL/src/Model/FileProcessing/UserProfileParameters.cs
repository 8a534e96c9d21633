/*
 * Holds a flattened user profile for file processing: identity, contact and cost-centre fields,
 * the data-layer Permission, the user's OrganizationParameters and an integer AspRoleId.
 */
using ElnoLix.DL.Entities;
using System;
namespace ElnoLix.BL.Model.FileProcessing
{
    public class UserProfileParameters
    {
        public Guid Id
        {
            get; set;
        }

        public string FirstName
        {
            get; set;
        }

        public string LastName
        {
            get; set;
        }

        public string Email
        {
            get; set;
        }

        public string Position
        {
            get; set;
        }

        public string Department
        {
            get; set;
        }

        public string CostCenter
        {
            get; set;
        }

        public Permission Permission { get; set; }

        public OrganizationParameters Organization { get; set; }

        /// <summary>
        /// This is an int here, but UserProfileModel keeps AspRoleId as a string, so mapping
        /// between the two needs a conversion.
        /// </summary>
        public int AspRoleId { get; set; }
    }
}
