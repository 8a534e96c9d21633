/*
 * Describes one condition of a document rule: a trigger and an operator, each by id and by
 * navigation, the text to compare, and an optional page with an X, Y, Width and Height rectangle.
 */
namespace ElnoLix.BL.Model
{
    public class TriggerConditionModel
    {
        public int TriggerId { get; set; }

        public TriggerModel Trigger { get; set; }

        public int OperatorId { get; set; }

        public OperatorModel Operator { get; set; }

        public string Text { get; set; }

        public int? Page { get; set; }

        public float X { get; set; }

        public float Y { get; set; }

        public float Width { get; set; }

        public float Height { get; set; }
    }
}
