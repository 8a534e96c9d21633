// Stands in for ELMAH (error logging modules and handlers): a logged error goes to the program's NLog log, logger "elmah".
using System;
using System.Web;
using NLog;

namespace Elmah
{
    public class Error
    {
        public Error(Exception e)
        {
            Exception = e;
            Type = e?.GetType().FullName;
            Message = e?.Message;
            Time = DateTime.Now;
        }

        public Exception Exception { get; }
        public string Type { get; }
        public string Message { get; }
        public DateTime Time { get; }
    }

    public class ErrorLog
    {
        private static readonly ErrorLog Default = new ErrorLog();
        private static readonly Logger Logger = LogManager.GetLogger("elmah");

        /// <summary>The one log of the program, whatever the request.</summary>
        public static ErrorLog GetDefault(HttpContext context) => Default;

        /// <summary>Writes the error and returns the id it was logged under.</summary>
        public virtual string Log(Error error)
        {
            string id = Guid.NewGuid().ToString();
            Logger.Error(error.Exception, "{0}: {1} (error {2}, {3:o})", error.Type, error.Message, id, error.Time);
            return id;
        }
    }
}
