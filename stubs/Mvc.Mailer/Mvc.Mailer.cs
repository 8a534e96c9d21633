// Stands in for MvcMailer (Mvc.Mailer: mails rendered from MVC views): the views are not in the program, so Populate
// builds a plain-text body from the view's name, the model's properties and the ViewBag entries; sending is handed
// on to System.Net.Mail.
using System;
using System.IO;
using System.Linq;
using System.Net.Mail;
using System.Text;
using System.Web.Mvc;

namespace Mvc.Mailer
{
    public class MvcMailMessage : MailMessage
    {
        public string ViewName { get; set; }
        public string MasterName { get; set; }

        /// <summary>Sends through the given client, or an SmtpClient set up from the config file.</summary>
        public void Send(ISmtpClient smtpClient = null)
        {
            if (smtpClient != null)
            {
                smtpClient.Send(this);
                return;
            }
            using (var client = new SmtpClientWrapper(new SmtpClient()))
                client.Send(this);
        }
    }

    public interface ISmtpClient : IDisposable
    {
        void Send(MailMessage mailMessage);
    }

    public class SmtpClientWrapper : ISmtpClient
    {
        private readonly SmtpClient innerSmtpClient;

        public SmtpClientWrapper(SmtpClient innerSmtpClient)
        {
            this.innerSmtpClient = innerSmtpClient;
        }

        public void Send(MailMessage mailMessage) => innerSmtpClient.Send(mailMessage);

        public void Dispose() => innerSmtpClient.Dispose();
    }

    /// <summary>ViewData and ViewBag come from MVC's ControllerBase, as for a controller.</summary>
    public class MailerBase : ControllerBase
    {
        public virtual MvcMailMessage Populate(Action<MvcMailMessage> action)
        {
            var message = new MvcMailMessage();
            action(message);
            message.Body = Render(message.ViewName);
            message.IsBodyHtml = false;
            return message;
        }

        /// <summary>The view's name, then one "Name: value" line for each model property and ViewBag entry.</summary>
        private string Render(string viewName)
        {
            var body = new StringBuilder(Path.GetFileNameWithoutExtension(viewName ?? "")).AppendLine();
            var model = ViewData.Model;
            if (model != null)
                foreach (var property in model.GetType().GetProperties().Where(p => p.CanRead && p.GetIndexParameters().Length == 0))
                    body.AppendLine($"{property.Name}: {property.GetValue(model)}");
            foreach (var entry in ViewData)
                body.AppendLine($"{entry.Key}: {entry.Value}");
            return body.ToString();
        }

        protected override void ExecuteCore()
        {
        }
    }
}
