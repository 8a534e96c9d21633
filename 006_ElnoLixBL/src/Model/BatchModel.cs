/*
 * Pairs a list of processed entries with a list of errors; neither list is created here, so both
 * start null.
 */
using System.Collections.Generic;

namespace ElnoLix.BL.Model
{
    public class BatchModel
    {
        public List<string> Processed { get; set; }
        public List<string> Errors { get; set; }
    }
}
