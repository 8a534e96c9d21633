// Stands in for Quartz.Plugins' XML scheduling plugin (the package is not served), named by the
// "quartz.plugin.xml.type" setting as "Quartz.Plugin.Xml.XMLSchedulingDataProcessorPlugin, Quartz.Plugins": on start it
// hands each file of "quartz.plugin.xml.fileNames" to Quartz's own Quartz.Xml.XMLSchedulingDataProcessor, which
// schedules the jobs the file holds.
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Quartz.Simpl;
using Quartz.Spi;
using Quartz.Xml;

namespace Quartz.Plugin.Xml
{
    public class XMLSchedulingDataProcessorPlugin : ISchedulerPlugin
    {
        private IScheduler scheduler;

        /// <summary>Comma-separated; "~" and relative paths start at the program's folder.</summary>
        public string FileNames { get; set; } = XMLSchedulingDataProcessor.QuartzXmlFileName;

        public bool FailOnFileNotFound { get; set; } = true;

        public string Name { get; private set; }

        public Task Initialize(string pluginName, IScheduler scheduler, CancellationToken cancellationToken = default(CancellationToken))
        {
            Name = pluginName;
            this.scheduler = scheduler;
            return Task.CompletedTask;
        }

        public async Task Start(CancellationToken cancellationToken = default(CancellationToken))
        {
            var typeLoadHelper = new SimpleTypeLoadHelper();
            typeLoadHelper.Initialize();
            foreach (var name in FileNames.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(n => n.Trim()))
            {
                string relative = name.StartsWith("~") ? name.TrimStart('~', '/', '\\') : name;
                string path = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, relative));
                if (!File.Exists(path))
                {
                    if (FailOnFileNotFound)
                        throw new SchedulerException("File named '" + path + "' does not exist.");
                    continue;
                }
                var processor = new XMLSchedulingDataProcessor(typeLoadHelper);
                await processor.ProcessFileAndScheduleJobs(path, scheduler, cancellationToken).ConfigureAwait(false);
            }
        }

        public Task Shutdown(CancellationToken cancellationToken = default(CancellationToken)) => Task.CompletedTask;
    }
}
