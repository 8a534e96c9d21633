namespace ElnoLix.DL.Entities
{
    public class ApiKey
    {
        public int Id { get; set; }
    }
}
