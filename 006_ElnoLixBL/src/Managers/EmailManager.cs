using Mvc.Mailer;
using System.Configuration;
using System.Net;
using System.Net.Mail;

namespace ElnoLix.BL.Managers
{
    public class EmailManager
    {
        private SmtpClient smtpClient;
        /// <summary>
        /// The setting keys are spelled "smpt"; the config file must use those exact names.
        /// </summary>
        private readonly string smptUsername = System.Configuration.ConfigurationManager.AppSettings["smptUsername"];
        private readonly string smptEmail = System.Configuration.ConfigurationManager.AppSettings["smptEmail"];
        private readonly string smptPassword = System.Configuration.ConfigurationManager.AppSettings["smptPassword"];
        private readonly string smptPort = System.Configuration.ConfigurationManager.AppSettings["smptPort"];
        private readonly string smptHost = System.Configuration.ConfigurationManager.AppSettings["smptHost"];

        public EmailManager()
        {
            // One client is created per manager and reused for every send, so the settings are
            // read once at construction.
            smtpClient = CreateSmtpClient();
        }

        public void SendEmail(string from, string to, string subject, string body)
        {
            smtpClient.Send(from, to, subject, body);
        }

        public void SendEmailWithDefaultSender(MvcMailMessage message)
        {
            // The configured address always replaces any sender already set on the message, with
            // the display name "Elnolix".
            message.From = new MailAddress(smptEmail, "Elnolix");
            // Mvc.Mailer sends through its own client abstraction and disposes it afterwards, so a
            // new SmtpClient with the same host and credentials is wrapped.
            var wrapper = new SmtpClientWrapper(CreateSmtpClient());
            message.Send(wrapper);
        }

        public void Send(MailMessage mail)
        {
            smtpClient.Send(mail);
        }

        public void Send(MvcMailMessage mail)
        {
            smtpClient.Send(mail);
        }

        private SmtpClient CreateSmtpClient()
        {
            SmtpClient mailClient = new SmtpClient()
            {
                Port = int.Parse(smptPort),
                Host = smptHost,
                Credentials = new NetworkCredential(smptUsername, smptPassword),
                EnableSsl = true
            };

            return mailClient;
        }
    }
}
