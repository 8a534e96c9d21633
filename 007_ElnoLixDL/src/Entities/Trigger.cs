/*
 * Named trigger tied to one ProductCategory and a collection of Operator rows, with creation and
 * optional update times; EF loads the virtual navigations.
 */
using System;
using System.Collections.Generic;

namespace ElnoLix.DL.Entities
{
    public class Trigger
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public virtual ProductCategory ProductCategory { get; set; }
        public virtual ICollection<Operator> Operators { get; set; }
        public DateTime CreatedDate { get; set; }
        public DateTime? UpdatedDate { get; set; }
    }
}
