/*
 * Records one client check-in: the linked user profile, client IP and version, an uptime value
 * held as a DateTime, and the creation time.
 */
using System;

namespace ElnoLix.DL.Entities
{
    public class Heartbeat
    {
        public int Id { get; set; }
        public virtual UserProfile UserProfile { get; set; }
        public string ClientIP { get; set; }
        public string ClientVersion { get; set; }
        public DateTime ApplicationUptime { get; set; }
        public DateTime CreatedDate { get; set; }
    }
}
