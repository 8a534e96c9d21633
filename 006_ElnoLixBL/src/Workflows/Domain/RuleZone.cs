/*
 * Plain rectangle with decimal X, Y, Width and Height, each zero until set.
 */
namespace ElnoLix.BL.Workflows.Domain
{
    public class RuleZone
    {
        public decimal X { get; set; }
        public decimal Y { get; set; }
        public decimal Width { get; set; }
        public decimal Height { get; set; }
    }
}
