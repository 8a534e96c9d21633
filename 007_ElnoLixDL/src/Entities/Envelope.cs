namespace ElnoLix.DL.Entities
{
    public class Envelope
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public int MaxSheets { get; set; }
    }
}
