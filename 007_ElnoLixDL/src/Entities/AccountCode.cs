/*
 * Stored row with only an id and an active flag.
 */
namespace ElnoLix.DL.Entities
{
    public class AccountCode
    {
        public int Id { get; set; }
        public bool IsActive { get; set; }
    }
}
