/*
 * Pairs a Type string with a Role string, keyed by Id.
 */
namespace ElnoLix.DL.Entities
{
    public class TypePermission
    {
        public int Id { get; set; }
        public string Type { get; set; }
        public string Role { get; set; }
    }
}
