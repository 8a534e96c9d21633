/*
 * Heartbeat reply carrying a version string and an uptime timestamp.
 */
using System;

namespace ElnoLix.CommonModels.Results
{
    public class HeartbeatModel
    {
        public string Version { get; set; }
        public DateTime Uptime { get; set; }
    }
}
