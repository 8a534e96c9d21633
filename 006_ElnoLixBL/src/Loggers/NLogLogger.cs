using Newtonsoft.Json;
using NLog;
using NLog.Fluent;
using ElnoLix.BL.Model;
using ElnoLix.DL.Entities;
using System;
using System.Collections;
using System.Collections.Generic;

namespace ElnoLix.BL.Loggers
{
    /// <summary>
    /// NLogLogger for logging
    /// IMPORTANT, FluentSyntax --&gt; .Info()....Write() must me in a single line, in order to reveal the correct file name and line
    /// Example: logger.Info().Message(message).Write(); -- GOOD
    /// logger.Info().
    /// Message(message).
    /// Write() -- BAD
    /// </summary>
    public class NLogLogger
    {
        /// <summary>
        /// The logger
        /// </summary>
        private readonly Logger logger;

        /// <summary>
        /// Initializes a new instance of the <see cref="NLogLogger"/> class.
        /// </summary>
        /// <param name="name">The name.</param>
        public NLogLogger(string name)
        {
            this.logger = LogManager.GetLogger(name);
        }

        /// <summary>
        /// Logs the information.
        /// </summary>
        /// <param name="message">The message.</param>
        public void LogInfo(string message)
        {
            this.logger.Info().Message(message).Write();
        }

        /// <summary>
        /// Logs the information.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="properties">The properties.</param>
        public void LogInfo(string message, IDictionary properties)
        {
            this.logger.Info().Properties(properties).Message(message).Write();
        }

        /// <summary>
        /// Logs the debug.
        /// </summary>
        /// <param name="message">The message.</param>
        public void LogDebug(string message)
        {
            this.logger.Debug().Message(message).Write();
        }

        /// <summary>
        /// Logs the debug.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="properties">The properties.</param>
        public void LogDebug(string message, IDictionary properties)
        {
            this.logger.Debug().Properties(properties).Message(message).Write();
        }

        /// <summary>
        /// Logs the error.
        /// </summary>
        /// <param name="message">The message.</param>
        public void LogError(string message)
        {
            this.logger.Error().Message(message).Write();
        }

        /// <summary>
        /// Logs the error.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="ex">The exception.</param>
        public void LogError(string message, Exception ex)
        {
            // The exception chain is appended as text rather than attached as an exception object.
            message += " \r\n Exception: \r\n";
            message += ExceptionMessages(ex);

            this.logger.Error().Message(message).Write();
        }

        /// <summary>
        /// Logs the error.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="properties">The properties.</param>
        public void LogError(string message, IDictionary properties)
        {
            this.logger.Error().Properties(properties).Message(message).Write();
        }

        /// <summary>
        /// Logs the fatal.
        /// </summary>
        /// <param name="message">The message.</param>
        public void LogFatal(string message)
        {
            this.logger.Fatal().Message(message).Write();
        }

        /// <summary>
        /// Logs the fatal.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="properties">The properties.</param>
        public void LogFatal(string message, IDictionary properties)
        {
            this.logger.Fatal().Properties(properties).Message(message).Write();
        }

        /// <summary>
        /// Gets the model dictionary.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <returns>IDictionary.</returns>
        public IDictionary GetStatusLogProperties(PostItem item)
        {
            // Requires PostBatch, its UserProfile and Organization to be non-null. Each key is
            // added once, so Add cannot hit a duplicate.
            Dictionary<string, string> dict = new Dictionary<string, string>();

            var organization = item.PostBatch.UserProfile.Organization;
            dict.Add("ID", item.Id.ToString());
            dict.Add("UDR", item.UniqueDocumentReference);
            dict.Add("Status", item.StatusId.ToString());
            dict.Add("Error", item.Error);
            dict.Add("OrganizationId", organization.Id.ToString());
            dict.Add("OrganizationName", organization.Name);

            return dict;
        }

        /// <summary>
        /// Gets the model dictionary.
        /// </summary>
        /// <param name="info">The information.</param>
        /// <returns>IDictionary.</returns>
        public IDictionary GetPostItemProcessProperties(PostItemProcessInfo info)
        {
            Dictionary<string, string> dict = new Dictionary<string, string>();
            dict.Add("BatchId", info.BatchId.ToString());
            dict.Add("OriginalFileName", info.OriginalFileName);

            return dict;
        }

        /// <summary>
        /// Exceptions the messages.
        /// </summary>
        /// <param name="ex">The ex.</param>
        /// <returns>System.String.</returns>
        public string ExceptionMessages(Exception ex)
        {
            // Recurses through inner exceptions, outermost first, each message followed by its
            // stack trace.
            if (ex.InnerException == null)
                return ex.Message + " \r\n" + ex.StackTrace;

            // For example, a wrapper around one inner exception gives wrapper message, wrapper
            // trace, inner message, inner trace.
            return ex.Message + " \r\n" + ex.StackTrace + "  \r\n" + ExceptionMessages(ex.InnerException);
        }
    }

}
