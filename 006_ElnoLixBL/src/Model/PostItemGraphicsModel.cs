/*
 * A minimal record of a creation time, a first-class flag and a cost.
 */
using System;

namespace ElnoLix.BL.Model
{
    public class PostItemGraphicsModel
    {
        public DateTime CreatedDate { get; set; }
        public bool IsFirstClass { get; set; }
        public decimal Cost { get; set; }
    }
}
