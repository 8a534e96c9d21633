/*
 * Models a user profile with data-annotation limits on the name and email fields. It links to
 * permission, organisation and default postbox by id and by navigation property, and refers to a
 * parent profile and a super user.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace ElnoLix.BL.Model
{
    public class UserProfileModel
    {
        public Guid Id { get; set; }

        public int? TitleId { get; set; }

        /// <summary>
        /// StringLength and Required are enforced only by code that reads data annotations, such as
        /// MVC model binding or Validator.ValidateObject; assigning the property directly is not
        /// blocked.
        /// </summary>
        [StringLength(255)]
        [Required]
        public string FirstName { get; set; }

        [StringLength(255)]
        [Required]
        public string LastName { get; set; }

        /// <summary>
        /// Joins the names with one space. A null part leaves a leading or trailing space, and
        /// being virtual lets a subclass or proxy override it.
        /// </summary>
        public virtual string FullName
        {
            get
            {
                return FirstName + " " + LastName;
            }
        }

        /// <summary>
        /// Email is limited to 129 characters, tighter than the 255 allowed for each name.
        /// </summary>
        [StringLength(129)]
        [Required]
        public string Email { get; set; }

        public string Position { get; set; }

        public string Department { get; set; }

        public string CostCenter { get; set; }

        public string OfficePhone { get; set; }

        public string MobilePhone { get; set; }

        public int UserStatusId { get; set; }

        public Guid? ParentProfileId { get; set; }

        public Guid? SuperUserId { get; set; }

        public DateTime? LastLoginDate { get; set; }

        public int PermissionId { get; set; }

        public virtual PermissionModel Permission { get; set; }

        public int? OrganizationId { get; set; }

        public virtual OrganizationModel Organization { get; set; }

        public Guid? PictureId { get; set; }

        public string AspRoleId { get; set; }

        public DateTime CreatedDate { get; set; }

        public DateTime? UpdatedDate { get; set; }

        public Guid? DefaultPostboxId { get; set; }

        public PostboxModel DefaultPostbox { get; set; }

        public bool HideSplitInfoModal { get; set; }
    }
}
