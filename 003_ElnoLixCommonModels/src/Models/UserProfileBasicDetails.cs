/*
 * Core identity of a user profile: id, names, email, and an optional picture id with its file
 * extension.
 */
using System;

namespace ElnoLix.CommonModels.Models
{
    public class UserProfileBasicDetails
    {
        public Guid Id { get; set; }

        public string FirstName { get; set; }

        public string LastName { get; set; }

        /// <summary>
        /// Stored on its own and not built from FirstName and LastName here.
        /// </summary>
        public string FullName { get; set; }

        public string Email { get; set; }

        public Guid? PictureId { get; set; }

        public string ProfilePictureExtension { get; set; }
    }
}
