/*
 * A named insert with a code, an integer weight and a soft-delete flag.
 */
namespace ElnoLix.DL.Entities
{
    public class InsertType
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string Code { get; set; }
        public int Weight { get; set; }
        public bool IsDeleted { get; set; }
    }
}
