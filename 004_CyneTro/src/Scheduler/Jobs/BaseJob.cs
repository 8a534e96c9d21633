/*
 * Base for the scheduled jobs: it gives each job a logger named after its concrete type and a way
 * to show a message box from a job's background thread.
 */
using log4net;
using Quartz;
using System;
using System.Windows;

namespace CyneTro.Scheduler.Jobs
{
    class BaseJob
    {
        protected readonly ILog logger;
        protected BaseJob(Type type)
        {
            logger = LogManager.GetLogger(type);
        }

        /// <summary>
        /// This function shows message.
        /// </summary>
        /// <param name="message"></param>
        public void ShowMessage(string message)
        {
            // Dispatcher.Invoke runs the box on the UI thread and waits for it, so the calling job
            // stays blocked until the user closes the dialog.
            Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
            {
                MessageBox.Show(message);
            }));
        }
    }
}
