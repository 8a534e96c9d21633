/*
 * Declares custom notification emails, with overloads chosen by what the message concerns: a post
 * item, an organization or a user profile.
 */
using ElnoLix.DL.Entities;
using ElnoLix.Utilities.Enums;

namespace ElnoLix.BL.Managers.Contracts
{
    public interface ICustomNotificationEmail
    {
        void SendNotification(PostItem item, CustomNotificationEmailType type);
        void SendNotification(Organization organization, CustomNotificationEmailType type);
        /// <summary>
        /// The user overload also carries a password and a callback URL for the email.
        /// </summary>
        void SendNotification(UserProfile user, string password,string callbackUrl, CustomNotificationEmailType type);
    }
}
