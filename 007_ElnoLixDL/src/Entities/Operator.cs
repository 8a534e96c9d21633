namespace ElnoLix.DL.Entities
{
    public class Operator
    {
        public int Id { get; set; }
        public string Name { get; set; }
    }
}
