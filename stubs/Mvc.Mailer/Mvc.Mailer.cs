// Stands in for MvcMailer (Mvc.Mailer: mails rendered from MVC views): Populate renders the named Razor view inside its
// master as an HTML body, with the few Razor expressions the program's views use (@Model.Name, @ViewBag.Name, values
// HTML-encoded, and @RenderBody() in the master); "~/" is the program's folder. Sending is handed on to System.Net.Mail.
using System;
using System.IO;
using System.Net;
using System.Net.Mail;
using System.Text.RegularExpressions;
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
        private static readonly Regex Expression = new Regex(@"@(Model|ViewBag)\.(\w+)");

        public virtual MvcMailMessage Populate(Action<MvcMailMessage> action)
        {
            var message = new MvcMailMessage();
            action(message);
            message.Body = Render(message.ViewName);
            if (message.MasterName != null)
                message.Body = Render(message.MasterName).Replace("@RenderBody()", message.Body);
            message.IsBodyHtml = true;
            return message;
        }

        /// <summary>The view's text with each @Model.Name and @ViewBag.Name replaced by its HTML-encoded value.</summary>
        private string Render(string viewPath)
        {
            string text = File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, viewPath.TrimStart('~', '/')));
            return Expression.Replace(text, match =>
            {
                string name = match.Groups[2].Value;
                object value = match.Groups[1].Value == "ViewBag" ? ViewData[name]
                    : (ViewData.Model.GetType().GetProperty(name) ?? throw new InvalidOperationException($"{viewPath}: the model has no {name}")).GetValue(ViewData.Model);
                return WebUtility.HtmlEncode(Convert.ToString(value));
            });
        }

        protected override void ExecuteCore()
        {
        }
    }
}
