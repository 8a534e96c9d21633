/*
 * Current-user details with id, names, email, organisation, activity and permissions. The
 * permission class repeats the print and postage flags of UserPermissionModel and adds price
 * visibility.
 */
using System;

namespace ElnoLix.CommonModels.Results
{
    public sealed class UserCurrentDetails
    {
        public Guid Id { get; set; }

        public string FirstName { get; set; }

        public string LastName { get; set; }

        public string Email { get; set; }

        /// <summary>
        /// A plain int, so an unset organisation reads as zero rather than null.
        /// </summary>
        public int OrganisationId { get; set; }

        public DateTime? RecentActivity { get; set; }

        public bool IsActive { get; set; }

        public UserPermission Permissions { get; set; }
    }

    public class UserPermission
    {
        public bool? Mono { get; set; }

        public bool? Colour { get; set; }

        public bool? FirstClass { get; set; }

        public bool? SecondClass { get; set; }

        public bool? PriorityClass { get; set; }

        public bool? EcoClass { get; set; }

        public bool? InternationalPost { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether Price visibility.
        /// </summary>
        public bool? PriceVisibility { get; set; }
    }
}
