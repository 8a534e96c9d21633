namespace ElnoLix.DL.Entities
{
    public class Trigger
    {
        public int Id { get; set; }
        public string Name { get; set; }
    }
}
