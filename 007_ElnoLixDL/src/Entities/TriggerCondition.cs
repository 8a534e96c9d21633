using System;

namespace ElnoLix.DL.Entities
{
    public class TriggerCondition
    {
        public int Id { get; set; }
        public DateTime CreatedDate { get; set; }
        public virtual Trigger Trigger { get; set; }
        public virtual Operator Operator { get; set; }
    }
}
