/*
 * One condition of a Trigger using an Operator, each held by foreign key and navigation, matched
 * against Text in a float rectangle (X, Y, Width, Height) on an optional Page, with its creation
 * time.
 */
using System;

namespace ElnoLix.DL.Entities
{
    public class TriggerCondition
    {
        public int Id { get; set; }
        public DateTime CreatedDate { get; set; }
        public int TriggerId { get; set; }
        public virtual Trigger Trigger { get; set; }
        public int OperatorId { get; set; }
        public virtual Operator Operator { get; set; }
        public int? Page { get; set; }
        public string Text { get; set; }
        public float X { get; set; }
        public float Y { get; set; }
        public float Width { get; set; }
        public float Height { get; set; }
    }
}
