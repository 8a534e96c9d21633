/*
 * Extends the basic profile with activity state, role, login dates, permissions, locations and the
 * profile of a linked super user.
 */
using System;
using System.Collections.Generic;

namespace ElnoLix.CommonModels.Models
{
    public class UserProfileDetails : UserProfileBasicDetails
    {
        public bool IsActive { get; set; }

        public int Role { get; set; }

        /// <summary>
        /// Computed from Role on every read and never stored, and true only when Role equals 2.
        /// </summary>
        public bool IsSuperUser => this.Role == 2;

        public Guid? SuperUserId { get; set; }

        public DateTime? RecentActivity { get; set; }

        public DateTime CreatedDate { get; set; }

        public UserProfileDetails SuperUser { get; set; }

        public UserPermissionModel Permission { get; set; }

        public IEnumerable<string> Locations { get; set; }

        public DateTime? LastLoginDate { get; set; }
    }
}
