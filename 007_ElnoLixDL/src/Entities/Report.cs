/*
 * A named report of a ReportTypes kind covering a start date and an optional end date.
 */
using System;
using ElnoLix.Utilities.Enums;

namespace ElnoLix.DL.Entities
{
    public class Report
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public ReportTypes Type { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime? EndDate { get; set; }
        public DateTime CreatedDate { get; set; }
    }
}
