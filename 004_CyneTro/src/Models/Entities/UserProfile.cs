/*
 * User account row with login settings, a stored access token, print permissions and names. It
 * doesn't derive from BaseEntity, so it declares its own Id and a non-nullable UpdatedDate and has
 * no CreatedDate.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
namespace CyneTro.Models.Entities
{
    class UserProfile
    {
        /// <summary>
        /// EF treats this property as the key by naming convention.
        /// </summary>
        public int Id { get; set; }
        /// <summary>
        /// Required makes the column non-nullable and fails validation on save when Email is null.
        /// </summary>
        [Required]
        [Column(Order = 2)]
        public string Email { get; set; }
        public int UserStatusTypeId { get; set; }
        public bool AutoLogin { get; set; }
        public string AccessToken { get; set; }
        public bool CanPrintMono { get; set; }
        public bool CanPrintColour { get; set; }
        public bool CanPrintFirstClass { get; set; }
        public bool CanPrintSecondClass { get; set; }
        public bool PriceVisibility { get; set; }
        public DateTime UpdatedDate { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
    }
}
