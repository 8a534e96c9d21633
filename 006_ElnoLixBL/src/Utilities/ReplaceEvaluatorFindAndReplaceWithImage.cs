namespace ElnoLix.BL.Utilities
{
    using System.IO;
    using Aspose.Words.Replacing;

    /// <summary>
    /// Callback class for replacing with an image: the replacement text is the path of the image
    /// file, which is inserted in place of the match as the QR code callback inserts its code.
    /// </summary>
    public class ReplaceEvaluatorFindAndReplaceWithImage : IReplacingCallback
    {
        public int Width { get; set; }

        public int Height { get; set; }

        public ReplaceEvaluatorFindAndReplaceWithImage(int width, int height)
        {
            this.Width = width;
            this.Height = height;
        }

        ReplaceAction IReplacingCallback.Replacing(ReplacingArgs e)
        {
            IReplacingCallback insert = new ReplaceEvaluatorFindAndReplaceWithQRCode(File.ReadAllBytes(e.Replacement), this.Width, this.Height);
            return insert.Replacing(e);
        }
    }
}
