/*
 * Sends the application's transactional emails. Some methods render a Razor view inside a shared
 * layout through MvcMailer's Populate, using the model placed in ViewData just before. Others
 * build a MailMessage with a hand-written HTML or plain-text body. Sender addresses, BCC and
 * display names come from appSettings and are read once per instance. Every message goes to the
 * EmailManager this object creates: through SendEmailWithDefaultSender when no From was set here,
 * and through Send when the method set From itself.
 */
namespace ElnoLix.BL.Managers
{
    using System.Configuration;
    using System.Net.Mail;
    using System.Web;
    using Utilities;
    using Model.EmailModels;
    using Mvc.Mailer;

    /// <summary>
    /// Derives from MailerBase so that ViewData, ViewBag and Populate are available for rendering
    /// views.
    /// </summary>
    public class MvcEmailManager : MailerBase
    {
        private readonly EmailManager emailManager;

        /// <summary>
        /// Read from appSettings when the instance is created, and null if the key is absent.
        /// smptEmail serves as the From address of most messages and, in SendEndTrialEmail, also as
        /// the recipient.
        /// </summary>
        readonly string smptEmail = System.Configuration.ConfigurationManager.AppSettings["smptEmail"];
        readonly string bccEmail = System.Configuration.ConfigurationManager.AppSettings["BccEmail"];
        readonly string customNotificationsSender = System.Configuration.ConfigurationManager.AppSettings["customNotificationsSender"];
        readonly string supportEmailDisplayName = System.Configuration.ConfigurationManager.AppSettings["SupportEmailDisplayName"];
        readonly string hubEmailDisplayName = System.Configuration.ConfigurationManager.AppSettings["HUBEmailDisplayName"];
        readonly string WhiteLabelDisplayName = System.Configuration.ConfigurationManager.AppSettings["WhiteLabelDisplayName"];

        public MvcEmailManager()
        {
            this.emailManager = new EmailManager();
        }
        public void SendConfirmationEmail(EmailModel model)
        {
            // The view reads ViewData.Model, so it must be set before Populate renders the body.
            ViewData.Model = model;

            // Populate renders ViewName inside MasterName and returns an MvcMailMessage; no From
            // is set here, which is why this message goes through SendEmailWithDefaultSender.
            var email = Populate(x =>
                {
                    x.Subject = model.Subject;
                    x.ViewName = "~/Views/Email/ConfirmationEmail.cshtml";
                    x.To.Add(model.ToEmail);
                    x.Bcc.Add(bccEmail);
                    x.MasterName = "~/Views/Email/Layout.cshtml";
                });

            this.emailManager.SendEmailWithDefaultSender(email);
        }

        public void SendResetPasswordEmail(EmailModel model)
        {
            ViewData.Model = model;

            var email = Populate(x =>
            {
                // Unlike the confirmation email, this one sets the sender explicitly to the
                // support address and name, so the plain Send is used.
                x.From = new MailAddress(smptEmail, supportEmailDisplayName);
                x.Bcc.Add(bccEmail);
                x.Subject = model.Subject;
                x.ViewName = "~/Views/Email/ResetPasswordEmail.cshtml";
                x.To.Add(model.ToEmail);
                x.MasterName = "~/Views/Email/Layout.cshtml";
            });

            this.emailManager.Send(email);
        }

        public void SendResetPasswordConfirmationEmail(EmailModel model)
        {
            ViewData.Model = model;

            var email = Populate(x =>
            {
                x.From = new MailAddress(smptEmail, supportEmailDisplayName);
                x.Bcc.Add(bccEmail);
                x.Subject = model.Subject;
                x.ViewName = "~/Views/Email/ConfirmPasswordResetEmail.cshtml";
                x.To.Add(model.ToEmail);
                x.MasterName = "~/Views/Email/Layout.cshtml";
            });

            this.emailManager.Send(email);
        }

        /// <summary>
        /// Same shape as SendConfirmationEmail, but with the invitation view and model type.
        /// </summary>
        public void SendInvitationEmail(InvitationEmailModel model)
        {
            ViewData.Model = model;

            var email = Populate(x =>
            {
                x.Subject = model.Subject;
                x.ViewName = "~/Views/Email/InvitationEmail.cshtml";
                x.To.Add(model.ToEmail);
                x.Bcc.Add(bccEmail);
                x.MasterName = "~/Views/Email/Layout.cshtml";
            });

            this.emailManager.SendEmailWithDefaultSender(email);
        }

        public void SendLowCreditEmail(EmailModel model)
        {
            // Built by hand instead of from a view; the recipient name and callback URL are
            // HTML-encoded before they go into the markup.
            MailMessage email = new MailMessage();

            email.From = new MailAddress(smptEmail, supportEmailDisplayName);
            email.To.Add(model.ToEmail);
            email.Bcc.Add(bccEmail);
            email.Subject = model.Subject;
            email.IsBodyHtml = true;
            email.Body =
            "<!DOCTYPE html>" +
                "<html>" +
                    "<head>" +
                        "<meta name='viewport' content='width=device-width' />" +
                    "</head>" +
                    "<body>" +
                        "<div class='' style='padding: 15px;line-height: 24px;text-align: left;margin: 0;'>" +
                            "<p>Dear " + HttpUtility.HtmlEncode(model.ToName) + ",<br /><br />" +
                            "We thought you might like to know your remaining credit on your " + WhiteLabelDisplayName + " account is getting low. If it runs out, we won't be able to post your letters so add credit now to make sure your letters get posted.<br /><br />" +
                            "What to do next:<br /><br />" +
                            "<a href='" + HttpUtility.HtmlAttributeEncode(model.CallbackUrl) + "'>Click here to Sign in and go to the Add Credit page.</a>  </p>" +
                        "</div>" +
                    "</body>" +
                "</html>";
            emailManager.Send(email);
        }

        public void SendRegistrationUncompletedEmail(EmailModel model, string fName, string lName, string emailStr)
        {
            // The view reads the model through ViewData and the three extra strings through
            // ViewBag; this email uses the custom notification sender and has no BCC.
            ViewData.Model = model;
            ViewBag.fName = fName;
            ViewBag.lName = lName;
            ViewBag.emailStr = emailStr;

            var email = Populate(x =>
            {
                x.From = new MailAddress(customNotificationsSender, hubEmailDisplayName);
                x.Subject = model.Subject;
                x.ViewName = "~/Views/Email/RegistrationUncompletedEmail.cshtml";
                x.To.Add(model.ToEmail);
                x.MasterName = "~/Views/Email/Layout.cshtml";
            });

            this.emailManager.Send(email);
        }

        public void SendOpusUnavailableEmail(EmailModel model)
        {
            MailMessage email = new MailMessage();

            // No BCC is added, and the body uses no data from the model.
            email.From = new MailAddress(smptEmail, supportEmailDisplayName);
            email.To.Add(model.ToEmail);
            email.Subject = model.Subject;
            email.IsBodyHtml = true;
            email.Body =
            "<!DOCTYPE html>" +
                "<html>" +
                    "<head>" +
                        "<meta name='viewport' content='width=device-width' />" +
                    "</head>" +
                    "<body>" +
                        "<div class='' style='padding: 15px;line-height: 24px;text-align: left;margin: 0;'>" +
                            "<p>Dear " + WhiteLabelDisplayName + ",<br />" +
                            "FTP server is currently down and items can not be transferred at this time.<br /><br />" +
                            "Warm regards,<br /><br />" + WhiteLabelDisplayName + " Support Team</p>" +
                        "</div>" +
                    "</body>" +
                "</html>";
            emailManager.Send(email);
        }

        public void SendEndTrialEmail(string accountNumber)
        {
            MailMessage email = new MailMessage();

            email.From = new MailAddress(smptEmail, supportEmailDisplayName);
            // Sent to the configured sender address itself rather than to the caller's recipient;
            // only the account number comes from the caller, and it is HTML-encoded.
            email.To.Add(smptEmail);
            email.Subject = "End trial period";
            email.IsBodyHtml = true;
            email.Body =
            "<!DOCTYPE html>" +
                "<html>" +
                    "<head>" +
                        "<meta name='viewport' content='width=device-width' />" +
                    "</head>" +
                    "<body>" +
                        "<div class='' style='padding: 15px;line-height: 24px;text-align: left;margin: 0;'>" +
                            "<p>Dear " + WhiteLabelDisplayName + ",<br />" +
                            "The trial period for account " + HttpUtility.HtmlEncode(accountNumber) + " is expired!<br /><br />" +
                            "Warm regards,<br /><br />" + WhiteLabelDisplayName + " Support Team</p>" +
                        "</div>" +
                    "</body>" +
                "</html>";
            emailManager.Send(email);
        }

        public void SendWhistlEmail(string to, string file)
        {
            MailMessage email = new MailMessage();
            // file is a path on disk, opened here as the message's single attachment.
            Attachment attachment = new Attachment(file);
            email.From = new MailAddress(smptEmail, supportEmailDisplayName);
            email.To.Add(to);
            email.Subject = WhiteLabelDisplayName + " – 24 hour pre-note and files";
            email.IsBodyHtml = true;
            email.Body =
            "<!DOCTYPE html>" +
                "<html>" +
                    "<head>" +
                        "<meta name='viewport' content='width=device-width' />" +
                    "</head>" +
                    "<body>" +
                        "<div class='' style='padding: 15px;line-height: 24px;text-align: left;margin: 0;'>" +
                            "<p>Summary of the attachments and request<br /><br />" +
                            "Kind regards,<br /><br />" + WhiteLabelDisplayName + " Support Team</p>" +
                        "</div>" +
                    "</body>" +
                "</html>";
            email.Attachments.Add(attachment);
            emailManager.Send(email);
        }

        public void SendBillingReportEmail(string to, string invoiceRef, string file)
        {
            MailMessage email = new MailMessage();
            // The using block disposes the attachment, and with it the open file, once Send
            // returns, so Send must have finished reading the file by then.
            using (Attachment attachment = new Attachment(file))
            {
                email.From = new MailAddress(smptEmail, supportEmailDisplayName);
                email.To.Add(to);
                // Example: invoiceRef "INV1" gives the subject "INV1 - Invoice Report";
                // SendPasswordEmail builds its subject from the same reference for the matching
                // password mail.
                email.Subject = invoiceRef + " - Invoice Report";
                email.IsBodyHtml = true;
                email.Body =
                "<!DOCTYPE html>" +
                    "<html>" +
                        "<head>" +
                            "<meta name='viewport' content='width=device-width' />" +
                        "</head>" +
                        "<body>" +
                            "<div class='' style='padding: 15px;line-height: 24px;text-align: left;margin: 0;'>" +
                                "<p>Hi there,<br /> <br /> " +
                                "Your latest postage report has arrived and is attached to this email.<br />" +
                                "Your invoice and the password to open this file will be sent separately.<br /><br />" +
                                "Thank you for choosing Elnolix.<br /><br />" +
                                "Have a lovely day.<br /><br />" +
                                "All the best,<br /><br />" + WhiteLabelDisplayName + " Payment Team</p>" +
                            "</div>" +
                        "</body>" +
                    "</html>";

                email.Attachments.Add(attachment);
                emailManager.Send(email);
            }
        }

        /// <summary>
        /// Companion to SendBillingReportEmail: sends the report password as a plain-text body that
        /// holds nothing but the password, under a subject built from the same invoice reference.
        /// </summary>
        public void SendPasswordEmail(string to, string password, string invoiceRef)
        {
            MailMessage email = new MailMessage();

            email.From = new MailAddress(smptEmail, supportEmailDisplayName);
            email.To.Add(to);
            // The configured BCC address is added here as a second To recipient.
            email.To.Add(bccEmail);
            email.Subject = invoiceRef + " - Report Password (CONFIDENTIAL)";
            email.IsBodyHtml = false;
            email.Body = password;

            emailManager.Send(email);
        }

        public void SendShareItemEmail(ShareItemEmailModel model)
        {
            ViewData.Model = model;

            // Populate is used only to render the view. Its message is discarded apart from Body,
            // which is why the recipient and subject are set again below.
            var emailBodyMvc = Populate(x =>
            {
                x.Subject = model.Subject;
                x.ViewName = "~/Views/Email/SharePostItem.cshtml";
                x.To.Add(model.To);
                x.MasterName = "~/Views/Email/Layout.cshtml";
            });

            var email = new MvcMailMessage();
            // Sent from the custom notification sender under the hub display name, with no BCC.
            email.From = new MailAddress(customNotificationsSender, hubEmailDisplayName);
            email.To.Add(model.To);
            email.Subject = model.Subject;
            email.IsBodyHtml = true;
            email.Body = emailBodyMvc.Body;

            emailManager.Send(email);
        }
    }
}
