/*
 * A named operator with creation and optional update timestamps.
 */
using System;

namespace ElnoLix.DL.Entities
{
    public class Operator
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public DateTime CreatedDate { get; set; }
        public DateTime? UpdatedDate { get; set; }
    }
}
