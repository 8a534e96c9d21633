/*
 * Carries what goes into an email about a shared item: the recipient, subject, URN and share date,
 * and the sharing user's contact and account details.
 */
using System;

namespace ElnoLix.BL.Model.EmailModels
{
    public class ShareItemEmailModel
    {
        public string To { get; set; }

        public string Subject { get; set; }

        public string URN { get; set; }

        public DateTime ShareDate { get; set; }

        public string UserFirstName { get; set; }

        public string UserLastname { get; set; }

        /// <summary>
        /// Joins first and last name with one space. C# treats a null part as empty, so a missing
        /// last name leaves a trailing space.
        /// </summary>
        public string UserName { get { return UserFirstName + " " + UserLastname; } }

        public string UserEmail { get; set; }

        public string AccountName { get; set; }

        public string AccoundCode { get; set; }

        public string UserOfficePhone { get; set; }

        public string UserMobilePhone { get; set; }
    }
}
