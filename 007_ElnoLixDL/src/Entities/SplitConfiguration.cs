/*
 * Keyword and PBID with a watch zone rectangle stored as float X, Y, width and height, plus a
 * creation time and an optional update time.
 */
using System;

namespace ElnoLix.DL.Entities
{
    public class SplitConfiguration
    {
        public int Id { get; set; }
        public string Keyword { get; set; }
        public string PBID { get; set; }
        public float WatchZoneX { get; set; }
        public float WatchZoneY { get; set; }
        public float WatchZoneWidth { get; set; }
        public float WatchZoneHeight { get; set; }
        public DateTime CreatedDate { get; set; }
        public DateTime? UpdatedDate { get; set; }
    }
}
