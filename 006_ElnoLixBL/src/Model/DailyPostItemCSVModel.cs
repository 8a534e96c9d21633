/*
 * Flat per-item record for a daily post listing, mixing scalar fields with two string lists for
 * rules and batch ids. PageCount is nullable while the other numbers default to zero, and
 * FastTracked is text rather than a flag.
 */
using System;
using System.Collections.Generic;

namespace ElnoLix.BL.Model
{
    public class DailyPostItemCSVModel
    {
        public string URN { get; set; }
        public DateTime Submitted { get; set; }
        public string AccountNumber { get; set; }
        public int StatusId { get; set; }
        public int? PageCount { get; set; }
        public bool IsMono { get; set; }
        public bool IsFirstClass { get; set; }
        public decimal Weight { get; set; }
        public string Envelope { get; set; }
        public List<string> Rules { get; set; }
        public List<string> BatchIds { get; set; }
        public string PostboxName { get; set; }
        public string FastTracked { get; set; }
        public DateTime TimeTransferred { get; set; }
    }
}
