namespace ElnoLix.BL.Utilities
{
    using Aspose.Words;
    using Aspose.Words.Replacing;

    /// <summary>
    /// Callback class for replacing with QR codes.
    /// </summary>
    public class ReplaceEvaluatorFindAndReplaceWithQRCode : IReplacingCallback
    {
        /// <summary>
        /// Gets or sets the width of the QR code.
        /// </summary>
        /// <value>
        /// The width.
        /// </value>
        public int Width { get; set; }


        /// <summary>
        /// Gets or sets the height of the QR code.
        /// </summary>
        /// <value>
        /// The height.
        /// </value>
        public int Height { get; set; }

        /// <summary>
        /// Gets or sets the QR code to be replaced with.
        /// </summary>
        /// <value>
        /// The qr code.
        /// </value>
        public byte[] QRCode { get; set; }

        public ReplaceEvaluatorFindAndReplaceWithQRCode(byte[] qrCode, int width, int height)
        {
            this.Width = width;
            this.Height = height;
            this.QRCode = qrCode;
        }

        /// <summary>
        /// Called when a match is found in the modified text.
        /// </summary>
        /// <param name="e">The <see cref="Aspose.Words.Replacing.ReplacingArgs"/> instance containing the event data.</param>
        ReplaceAction IReplacingCallback.Replacing(ReplacingArgs e)
        {
            Document doc = (Document)e.MatchNode.Document;

            Node currentNode = e.MatchNode;
            // Split off the text before the match, so currentNode becomes the part starting at
            // MatchOffset.
            if (e.MatchOffset > 0)
                currentNode = SplitRun((Run)currentNode, e.MatchOffset);

            System.Collections.Generic.List<Run> runs = new System.Collections.Generic.List<Run>();
            int remainingLength = e.Match.Value.Length;
            // Gathers whole runs inside the match and skips non-run siblings. A run longer than
            // the remainder ends the loop and is trimmed below.
            while (remainingLength > 0 && currentNode != null)
            {
                if (currentNode.GetText().Length > remainingLength)
                    break; //Do not manage complex cases when several nodes match.

                runs.Add((Run)currentNode);
                remainingLength = remainingLength - currentNode.GetText().Length;

                do
                {
                    currentNode = currentNode.NextSibling;
                } while (currentNode != null && currentNode.NodeType != NodeType.Run);
            }

            // Example: "abc[[QR]]def" matching "[[QR]]" at offset 3 is first split to "[[QR]]def"
            // (9 > 6). It is then cut at 6, leaving "[[QR]]" here and "def" in a new run after it.
            if (currentNode != null && remainingLength > 0)
            {
                SplitRun((Run)currentNode, remainingLength);
                runs.Add((Run)currentNode);
            }

            DocumentBuilder documentBuilder = new DocumentBuilder(doc);
            // Inserting before removing the runs leaves the image where the match was.
            documentBuilder.MoveTo(runs[runs.Count - 1]);
            documentBuilder.InsertImage(QRCode, this.Width, this.Height);

            foreach (Run run in runs)
                run.Remove();

            // Skip stops Aspose from applying its own replacement to this match.
            return ReplaceAction.Skip;
        }


        /// <summary>
        /// The original keeps the text before position; the returned clone keeps the same
        /// formatting and holds the rest.
        /// </summary>
        private static Run SplitRun(Run run, int position)
        {
            Run afterRun = (Run)run.Clone(true);
            run.ParentNode.InsertAfter(afterRun, run);
            afterRun.Text = run.Text.Substring(position);
            run.Text = run.Text.Substring(0, position);
            return afterRun;
        }

    }
}
