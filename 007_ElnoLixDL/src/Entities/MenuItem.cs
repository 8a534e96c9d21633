namespace ElnoLix.DL.Entities
{
    public class MenuItem
    {
        public int Id { get; set; }
        public int Order { get; set; }
    }
}
