/*
 * Sends templated HTML notification emails and creates matching HUB notices for three kinds of
 * subject: a post item, an organisation, or a single user. Each public SendNotification overload
 * looks up the stored notification for the type and returns quietly if there is none. It then
 * builds the body by swapping every field code listed for that type with a value from the matching
 * GetValue overload, sends the user email, optionally sends a system-admin copy, and optionally
 * records a HUB notification. Any exception is logged and swallowed, so a failed send stops the
 * steps after it without reaching the caller.
 */
using Newtonsoft.Json;
using ElnoLix.BL.Loggers;
using ElnoLix.BL.Model;
using ElnoLix.DL.Entities;
using ElnoLix.Utilities.Enums;
using ElnoLix.Utilities.Helper;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Mail;

namespace ElnoLix.BL.Managers
{
    public class CustomNotificationEmail : Contracts.ICustomNotificationEmail
    {
        private readonly string smptEmail = System.Configuration.ConfigurationManager.AppSettings["smptEmail"];
        private readonly string sender = System.Configuration.ConfigurationManager.AppSettings["customNotificationsSender"];
        /// <summary>
        /// Parsed when the instance is constructed, so a missing or non-numeric setting makes the
        /// constructor throw; the value sets how many days a HUB notification lasts before it
        /// expires.
        /// </summary>
        private readonly int days = int.Parse(System.Configuration.ConfigurationManager.AppSettings["customHUBNotificationValidityInDays"]);
        private readonly string elnolixSite = System.Configuration.ConfigurationManager.AppSettings["elnolix-site"];
        private readonly string newAccfileDir = System.Configuration.ConfigurationManager.AppSettings["NewAccountDocDir"];
        private readonly string newAccfileName = System.Configuration.ConfigurationManager.AppSettings["NewAccountDocName"];
        private readonly string newAccGuideFileName = System.Configuration.ConfigurationManager.AppSettings["NewAccGuideFileName"];
        private readonly string environmentDomain = System.Configuration.ConfigurationManager.AppSettings["EnvironmentDomain"];
        private readonly string bccEmail = System.Configuration.ConfigurationManager.AppSettings["BccEmail"];
        private readonly string supportEmailDisplayName = System.Configuration.ConfigurationManager.AppSettings["SupportEmailDisplayName"];
        private readonly string hubEmailDisplayName = System.Configuration.ConfigurationManager.AppSettings["HUBEmailDisplayName"];
        private readonly string signInNotificationEmail = System.Configuration.ConfigurationManager.AppSettings["SignInNotificationEmail"];

        private EmailManager emailManager = new EmailManager();
        private UserProfileManager userManager = new UserProfileManager();
        private EmailNotificationManager emailNotificationManager = new EmailNotificationManager();
        private NotificationManager notificationManager = new NotificationManager();
        private BalanceManager balanceManager = new BalanceManager();

        /// <summary>
        /// Every exception caught by the three SendNotification overloads is written here, with the
        /// message only.
        /// </summary>
        private NLogLogger logger = new NLogLogger("custom_notification_email_log");

        /// <summary>
        /// Notifies the owner of the post item's batch, taking the recipient, their organisation
        /// and every template value from item.PostBatch.UserProfile.
        /// </summary>
        public void SendNotification(PostItem item, CustomNotificationEmailType type)
        {
            try
            {
                var notification = this.emailNotificationManager.GetNotificationByType(type);
                if (notification == null)
                {
                    return;
                }

                var subject = type.ToDescription();
                // The template content is wrapped in a minimal HTML document; field values are
                // HTML-encoded inside GetEmailBody before they are inserted.
                var body = "<!DOCTYPE html><html><head><meta name='viewport' content='width=device-width' /></head><body>" + this.GetEmailBody(item, type, notification.Content) + "</body></html>";

                MailMessage mailMessage = new MailMessage();
                mailMessage.From = new MailAddress(this.smptEmail, this.supportEmailDisplayName);
                mailMessage.To.Add(item.PostBatch.UserProfile.Email);
                mailMessage.Bcc.Add(bccEmail);
                mailMessage.Subject = subject;
                mailMessage.IsBodyHtml = true;
                mailMessage.Body = body;

                // For these two types the same document is attached: first looked for under the
                // process's current directory, then under the folder FileHelper gives for the
                // configured directory. It is attached only if one of the paths exists, so a
                // missing file just means no attachment.
                if(type == CustomNotificationEmailType.ResetPassword || type == CustomNotificationEmailType.LowCreditReminder)
                {
                    string fileDirPathNewAcc = Path.Combine(Environment.CurrentDirectory, this.newAccfileDir, this.newAccfileName);

                    if (!System.IO.File.Exists(fileDirPathNewAcc))
                    {
                        var folderPath = FileHelper.GetFolderPath(this.newAccfileDir).FullName;
                        fileDirPathNewAcc = Path.Combine(folderPath, this.newAccfileName);
                    }

                    if (System.IO.File.Exists(fileDirPathNewAcc))
                    {
                        mailMessage.Attachments.Add(new Attachment(fileDirPathNewAcc));
                    }
                }

                // The user email goes out before the admin copy and the HUB notice, so if this
                // send throws, neither of those is created.
                this.emailManager.Send(mailMessage);

                // The admin copy uses the separate SysAdminContent template and goes to the
                // support mailbox, with no BCC and no attachment.
                if (notification.SendToPW)
                {
                    body = "<!DOCTYPE html><html><head><meta name='viewport' content='width=device-width' /></head><body>" + this.GetEmailBody(item, type, notification.SysAdminContent) + "</body></html>";

                    mailMessage = new MailMessage();
                    mailMessage.From = new MailAddress(this.sender, this.hubEmailDisplayName);
                    mailMessage.To.Add(this.smptEmail);
                    mailMessage.Subject = subject;
                    mailMessage.IsBodyHtml = true;
                    mailMessage.Body = body;

                    this.emailManager.Send(mailMessage);
                }

                if (notification.DisplayOnHUB)
                {
                    var hubContent = this.GetEmailBody(item, type, notification.HUBContent);

                    // The HUB notice is tied to the user's organisation; the user is passed so
                    // CreateNotifications can set the user id for ResetPassword and
                    // LowCreditReminder.
                    this.CreateNotifications(type, hubContent, item.PostBatch.UserProfile.OrganizationId, item.PostBatch.UserProfile);
                }
            }
            catch (Exception ex)
            {
                logger.LogError(this.GetType().Name + " end with error - " + ex.Message);
            }
        }

        /// <summary>
        /// Notifies the users of an organisation, one email per user, and logs the notification and
        /// the recipient list.
        /// </summary>
        public void SendNotification(Organization organization, CustomNotificationEmailType type)
        {
            try
            {
                var notification = this.emailNotificationManager.GetNotificationByType(type);
                // Logged before the null check, so a type with no stored notification still leaves
                // a log line showing null.
                logger.LogInfo("Sending notification: " + JsonConvert.SerializeObject(notification));

                if (notification == null)
                {
                    return;
                }

                var subject = type.ToDescription();

                // The TopUpNotification subject holds the placeholder "x%"; with a warning
                // percentage of 20, it becomes "20%".
                if (type == CustomNotificationEmailType.TopUpNotification)
                {
                    var percentage = emailNotificationManager.ConfigurationSetting.BalanceWarningPercentage;
                    subject = subject.Replace("x%", $"{percentage}%");
                }

                var users = new List<UserProfile>();
                var accountUrl = string.Empty;

                // The type decides both the recipients and the URL. Both top-up types link to the
                // TopUps page: TopUpNotification goes to super and admin users,
                // NoTopUpNotification to administrators. Any other type goes to all active users
                // with an empty URL.
                switch (type)
                {
                    case CustomNotificationEmailType.TopUpNotification:
                        accountUrl = $"{environmentDomain}/AccountAdmin/TopUps";
                        users = userManager.GetAllSuperAndAdminUsersPerOrganisation(organization.Id).ToList();

                        break;

                    case CustomNotificationEmailType.NoTopUpNotification:
                        accountUrl = $"{environmentDomain}/AccountAdmin/TopUps";
                        users = userManager.GetAdministratorUsers(organization.Id).ToList();

                        break;

                    default:
                        users = userManager.GetAllActiveUsersByOrganisation(organization.Id).ToList();

                        break;
                }

                if (users.Any())
                {
                    logger.LogInfo("Sending notification to users: " + string.Join(", ", users.Select(x => x.Email)));
                }
                else
                {
                    logger.LogInfo("Sending notification to users (no users found). Notification type: " + type.ToDescription());
                }

                foreach (var user in users)
                {
                    // The user overload of GetEmailBody is reused with an empty password and the
                    // account URL standing in as the callback URL, so [activation-link] and
                    // [low-credit-link] in these templates point at the TopUps page.
                    var body = "<!DOCTYPE html><html><head><meta name='viewport' content='width=device-width' /></head><body>" + this.GetEmailBody(user, string.Empty, accountUrl, type, notification.Content) + "</body></html>";
                    var mailMessage = new MailMessage
                    {
                        From = new MailAddress(this.smptEmail, this.supportEmailDisplayName),
                        To = { user.Email },
                        Bcc = { bccEmail },
                        Subject = subject,
                        Body = body,
                        IsBodyHtml = true
                    };

                    this.emailManager.Send(mailMessage);
                }

                if (notification.SendToPW)
                {
                    // The admin copy is built from the organisation, so only the account name,
                    // number and balance codes resolve in SysAdminContent.
                    var body = "<!DOCTYPE html><html><head><meta name='viewport' content='width=device-width' /></head><body>" + this.GetEmailBody(organization, type, notification.SysAdminContent) + "</body></html>";

                    var mailMessage = new MailMessage();
                    mailMessage.From = new MailAddress(this.sender, this.hubEmailDisplayName);
                    mailMessage.To.Add(this.smptEmail);
                    mailMessage.Subject = subject;
                    mailMessage.IsBodyHtml = true;
                    mailMessage.Body = body;

                    this.emailManager.Send(mailMessage);
                }

                if (notification.DisplayOnHUB)
                {
                    var hubContent = this.GetEmailBody(organization, type, notification.HUBContent);

                    // No user is passed, so the HUB notice carries only the organisation id.
                    this.CreateNotifications(type, hubContent, organization.Id, null);
                }
            }
            catch (Exception ex)
            {
                logger.LogError(this.GetType().Name + " end with error - " + ex.Message);
            }
        }

        /// <summary>
        /// Notifies one user, for example after account creation, a password event or a sign-in,
        /// with the password and callback URL available to the template.
        /// </summary>
        public void SendNotification(UserProfile user, string password, string callbackUrl, CustomNotificationEmailType type)
        {
            try
            {
                var notification = this.emailNotificationManager.GetNotificationByType(type);
                if (notification == null)
                {
                    return;
                }

                var subject = type.ToDescription();

                var userEmail = user.Email;

                // Sign-in notifications go to the super user when the user has one; otherwise they
                // go to the user. The template values still come from the signed-in user.
                if (type == CustomNotificationEmailType.SignInNotification)
                {
                    var superuser = user;
                    if (user.SuperUserId != null)
                    {
                        superuser = this.userManager.GetUserProfileById(user.SuperUserId.Value);
                    }

                    userEmail = superuser.Email;
                }

                var body = "<!DOCTYPE html><html><head><meta name='viewport' content='width=device-width' /></head><body>" + this.GetEmailBody(user, password, callbackUrl, type, notification.Content) + "</body></html>";
                var mailMessage = new MailMessage
                {
                    From = new MailAddress(this.smptEmail, this.supportEmailDisplayName),
                    To = { userEmail },
                    Bcc = { bccEmail },
                    Subject = subject,
                    Body = body,
                    IsBodyHtml = true
                };

                // New-account types get the account document and, if a guide file name is
                // configured, the guide, both from the folder FileHelper resolves. Unlike the
                // post-item overload, the current directory is not tried first.
                if (type == CustomNotificationEmailType.MainSuperUserCreated || type == CustomNotificationEmailType.UserAdded)
                {
                    var folderPath = FileHelper.GetFolderPath(this.newAccfileDir).FullName;
                    folderPath = Path.Combine(folderPath, this.newAccfileName);
                    if (System.IO.File.Exists(folderPath))
                    {
                        mailMessage.Attachments.Add(new Attachment(folderPath));
                    }

                    if (!string.IsNullOrWhiteSpace(this.newAccGuideFileName))
                    {
                        var folderNewAccGuidePath = FileHelper.GetFolderPath(this.newAccfileDir).FullName;
                        folderNewAccGuidePath = Path.Combine(folderNewAccGuidePath, this.newAccGuideFileName);
                        if (System.IO.File.Exists(folderNewAccGuidePath))
                        {
                            mailMessage.Attachments.Add(new Attachment(folderNewAccGuidePath));
                        }
                    }
                }

                this.emailManager.Send(mailMessage);

                if (notification.SendToPW)
                {
                    body = "<!DOCTYPE html><html><head><meta name='viewport' content='width=device-width' /></head><body>" + this.GetEmailBody(user, password, callbackUrl, type, notification.SysAdminContent) + "</body></html>";

                    mailMessage = new MailMessage();
                    mailMessage.From = new MailAddress(this.sender, this.hubEmailDisplayName);
                    // The admin copy for a newly created main super user goes to the sign-in
                    // notification address; every other type goes to the support mailbox.
                    if (type == CustomNotificationEmailType.MainSuperUserCreated)
                    {
                        mailMessage.To.Add(this.signInNotificationEmail);
                    }
                    else
                    {
                        mailMessage.To.Add(this.smptEmail);
                    }

                    mailMessage.Subject = subject;
                    mailMessage.IsBodyHtml = true;
                    mailMessage.Body = body;

                    this.emailManager.Send(mailMessage);
                }

                if (notification.DisplayOnHUB)
                {
                    var hubContent = this.GetEmailBody(user, password, callbackUrl, type, notification.HUBContent);

                    this.CreateNotifications(type, hubContent, user.Organization.Id, user);
                }
            }
            catch (Exception ex)
            {
                logger.LogError(this.GetType().Name + " end with error - " + ex.Message);
            }
        }

        /// <summary>
        /// Stores one dismissable Information notification, titled with the type's description and
        /// valid from now (UTC) for the configured number of days.
        /// </summary>
        private void CreateNotifications(CustomNotificationEmailType type, string hubContent, int organizationId, UserProfile user)
        {
            Guid? userProfileId = null;

            // For a sign-in the notice is linked to the super user if there is one, else to the
            // user, which matches who receives the sign-in email.
            if (type == CustomNotificationEmailType.SignInNotification)
            {
                userProfileId = user.Id;
                if (user.SuperUserId != null)
                {
                    userProfileId = user.SuperUserId;
                }
            }

            // Types not named here leave UserProfileId null, so the notice carries only the
            // organisation id.
            if (type == CustomNotificationEmailType.ResetPassword || type == CustomNotificationEmailType.LowCreditReminder)
            {
                userProfileId = user.Id;
            }

            notificationManager.Addnotification(new NotificationModel
            {
                CreatedDate = DateTime.UtcNow,
                Title = type.ToDescription(),
                Description = hubContent,
                Dismissable = true,
                NotificationTypeId = (int)NotificationTypes.Information,
                StartDate = DateTime.UtcNow,
                ExpiryDate = DateTime.UtcNow.AddDays(days),
                OrganizationId = organizationId,
                UserProfileId = userProfileId
            });
        }

        /// <summary>
        /// Replaces each field code registered for the type with the post item's value,
        /// HTML-encoded. Every occurrence of a code is replaced, and codes with no case in GetValue
        /// become empty text.
        /// </summary>
        private string GetEmailBody(PostItem item, CustomNotificationEmailType type, string template)
        {
            var body = template;
            var fields = emailNotificationManager.GetEmailnotificationFields(type);

            foreach (var field in fields)
            {
                var value = GetValue(field.Code, item);
                body = body.Replace(field.Code, WebUtility.HtmlEncode(value));
            }

            return body;
        }

        private string GetEmailBody(UserProfile user, string password, string callbackUrl, CustomNotificationEmailType type, string template)
        {
            // A null template is treated as empty text, so the result is an empty body rather than
            // an exception.
            var body = template ?? "";
            var fields = emailNotificationManager.GetEmailnotificationFields(type);

            foreach (var field in fields)
            {
                var value = GetValue(field.Code, password, callbackUrl, user);
                // No encoding here, because GetValue already encodes each value and some values
                // are deliberately built as anchor tags that must stay as raw HTML.
                body = body.Replace(field.Code, value);
            }

            return body;
        }

        private string GetEmailBody(Organization organization, CustomNotificationEmailType type, string template)
        {
            var body = template;
            var fields = emailNotificationManager.GetEmailnotificationFields(type);

            foreach (var field in fields)
            {
                // GetValue reads the organisation balance on every call, so a template with n
                // registered fields reads it n times.
                var value = GetValue(field.Code, organization);
                body = body.Replace(field.Code, WebUtility.HtmlEncode(value));
            }

            return body;
        }

        /// <summary>
        /// Maps a field code to text from the post item and its batch. The boolean batch flags map
        /// to fixed labels: IsFirstClass gives "1st" or "2nd", IsSimplex gives "Single-sided" or
        /// "Double-sided", IsMono gives "Mono" or "Colour".
        /// </summary>
        private String GetValue(string code, PostItem item)
        {
            switch (code)
            {
                case "[account-name]":
                    return item.PostBatch.UserProfile.Organization.Name;
                case "[account-number]":
                    return item.PostBatch.UserProfile.Organization.AccountNumber;
                case "[user-firstname]":
                    return item.PostBatch.UserProfile.FirstName;
                case "[user-lastname]":
                    return item.PostBatch.UserProfile.LastName;
                case "[user-email]":
                    return item.PostBatch.UserProfile.Email;
                case "[document-name]":
                    return item.Reference;
                case "[urn]":
                    return item.UniqueDocumentReference;
                case "[pagecount-original]":
                    return item.OriginalPageCount.ToString();
                case "[pagecount-final]":
                    return item.PageCount.ToString();
                case "[post-class]":
                    return item.PostBatch.IsFirstClass ? "1st" : "2nd";
                case "[print-type]":
                    return item.PostBatch.IsSimplex ? "Single-sided" : "Double-sided";
                case "[print-color]":
                    return item.PostBatch.IsMono ? "Mono" : "Colour";
                case "[stream]":
                    return Common.GetStreem(item.PostBatch);
                case "[sent-date]":
                    // Uses the default ToString of the creation date, so the format follows the
                    // current culture.
                    return item.CreatedDate.ToString();
                case "[pbid]":
                    return item.Tag;
                case "[address]":
                    return item.Address;
                case "[document-error]":
                    return item.Error;
                case "[cost]":
                    return item.Cost.ToString();
                case "[recipient]":
                    return item.Recipient;

                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Maps a field code to HTML-ready text for one user; plain values are encoded, and link
        /// codes return a complete anchor with the encoded URL in href.
        /// </summary>
        private String GetValue(string code, string password, string callbackUrl, UserProfile user)
        {
            // The super user is fetched whenever SuperUserId is set, on each call, even when the
            // code being resolved does not need it. Without a super user, the super-user codes
            // fall back to the user's own details.
            var superUser = user;
            if (user.SuperUserId != null)
            {
                superUser = this.userManager.GetUserProfileById(user.SuperUserId.Value);
            }

            switch (code)
            {
                case "[account-name]":
                    return WebUtility.HtmlEncode(user.Organization.Name);
                case "[account-number]":
                    return WebUtility.HtmlEncode(user.Organization.AccountNumber);
                case "[account-admin-email]":
                    // This makes a separate profile lookup for the organisation's administrator,
                    // so it costs one query per occurrence in the field list.
                    return WebUtility.HtmlEncode(this.userManager.GetUserProfileById(user.Organization.AdministratorUserProfile_Id).Email);
                case "[account-address-1]":
                    return WebUtility.HtmlEncode(user.Organization.Address1);
                case "[account-address-2]":
                    return WebUtility.HtmlEncode(user.Organization.Address2);
                case "[account-city]":
                    return WebUtility.HtmlEncode(user.Organization.City);
                case "[account-postcode]":
                    return WebUtility.HtmlEncode(user.Organization.PostCode);
                case "[account-created-date]":
                    return WebUtility.HtmlEncode(user.Organization.CreatedDate.ToString());
                case "[user-operating-system]":
                    return WebUtility.HtmlEncode(user.OperatingSystem);
                case "[user-ip-address]":
                    return WebUtility.HtmlEncode(user.IpAddress);
                case "[user-browser]":
                    return WebUtility.HtmlEncode(user.Browser);
                case "[user-firstname]":
                    return WebUtility.HtmlEncode(user.FirstName);
                case "[user-lastname]":
                    return WebUtility.HtmlEncode(user.LastName);
                case "[user-email]":
                    return WebUtility.HtmlEncode(user.Email);
                case "[user-role]":
                    // AspRoleId is cast to the UserRoles enum, and that value's description is
                    // shown.
                    return WebUtility.HtmlEncode(((UserRoles)user.AspRoleId).ToDescription());
                case "[user-password]":
                    return WebUtility.HtmlEncode(password);
                case "[activation-link]":
                    return "<a href=\"" + WebUtility.HtmlEncode(callbackUrl) + "\">Click here</a>";
                case "[activation-link-text]":
                    return WebUtility.HtmlEncode(callbackUrl);
                case "[low-credit-link]":
                    return "<a href=\"" + WebUtility.HtmlEncode(callbackUrl) + "\">Click here</a>";
                case "[super-user-firstname]":
                    return WebUtility.HtmlEncode(superUser.FirstName);
                case "[super-user-lastname]":
                    return WebUtility.HtmlEncode(superUser.LastName);
                case "[super-user-email]":
                    return WebUtility.HtmlEncode(superUser.Email);
                case "[elnolix-site]":
                    return "<a href=\"" + WebUtility.HtmlEncode(elnolixSite) + "\">Click here</a>";

                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Maps the organisation codes to text, with the balance shown with a leading pound sign
        /// and its default number formatting.
        /// </summary>
        private String GetValue(string code, Organization organization)
        {
            var organisationBalance = this.balanceManager.GetOrganisationBalance(organization.Id);

            switch (code)
            {
                case "[account-name]":
                    return organization.Name;
                case "[account-number]":
                    return organization.AccountNumber;
                case "[account-balance]":
                    return string.Format("£{0}", organisationBalance);

                default:
                    return string.Empty;
            }
        }
    }
}
