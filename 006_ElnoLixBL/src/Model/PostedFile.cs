/*
 * A file name held with its raw bytes in memory.
 */
namespace ElnoLix.BL.Model
{
    public class PostedFile
    {
        public string FileName { get; set; }
        public byte[] FileData { get; set; }
    }
}
