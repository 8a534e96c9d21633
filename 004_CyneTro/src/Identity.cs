/*
 * Holds the signed-in user's id, email, token and login times as process-wide static state.
 */
using System;
using System.Security.RightsManagement;

namespace CyneTro
{
    class Identity
    {
        public static Guid CurrentUserId { get; set; }

        /// <summary>
        /// Authentication depends only on a non-empty user id; the token and expiry are not
        /// checked.
        /// </summary>
        public static bool IsAuthenticated
        {
            get
            {
                return (CurrentUserId != Guid.Empty);
            }
        }
        public static string CurrentUserEmail { get; set; }

        public static string Token { get; set; }
        public static DateTime LastLogin { get; set; }
        public static DateTime? ExpiryDate { get; set; }
    }
}
