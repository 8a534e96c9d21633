/*
 * Merge placeholder for a QR code that stores the placeholder name, the text to encode, the code
 * image bytes and a square size. Two constructors make the bytes from the text with
 * TextSharpManipulator.GenerateBarcode, and two take bytes already made. The sized constructors
 * square the box on its larger side and fall back to the default when that side is not positive.
 */
using ElnoLix.BL.Model.Contracts;
using ElnoLix.PDF;
using System;

namespace ElnoLix.BL.Model
{
    public class MergeQRCodePlaceholder : IMergePlaceholder
    {
        /// <summary>
        /// Side length used when no size is given, or when the given larger side is zero or
        /// negative.
        /// </summary>
        const int DefaultSize = 100;
        public string PlaceholderName { get; }
        public string QRCodeText { get; }
        public byte[] QRCode { get; }
        public int Width { get; }
        public int Height { get; }

        public MergeQRCodePlaceholder(string placeholderName, string qRCodeText, int width, int height)
        {
            this.PlaceholderName = placeholderName;
            this.QRCodeText = qRCodeText;
            // Both sides take the larger input, so 120 by 80 becomes 120 by 120, while -5 by 0
            // becomes 0 by 0 and the fallback below applies.
            this.Width = Math.Max(width, height);
            this.Height = Math.Max(width, height);

            // Height equals Width at this point, so this is true exactly when the shared side is
            // zero or negative.
            if (this.Width <= 0 && !(this.Height > 0))
            { 
                this.Width = DefaultSize; 
                this.Height = DefaultSize;
            }

            this.QRCode = TextSharpManipulator.GenerateBarcode(QRCodeText);
        }

        public MergeQRCodePlaceholder(string placeholderName, string qRCodeText, byte[] qrCode, int width, int height)
        {
            this.PlaceholderName = placeholderName;
            this.QRCodeText = qRCodeText;
            this.Width = Math.Max(width, height);
            this.Height = Math.Max(width, height);

            if (this.Width <= 0 && !(this.Height > 0))
            {
                this.Width = DefaultSize;
                this.Height = DefaultSize;
            }

            this.QRCode = qrCode;
        }

        public MergeQRCodePlaceholder(string placeholderName, string qRCodeText)
        {
            this.PlaceholderName = placeholderName;
            this.QRCodeText = qRCodeText;
            this.Width = DefaultSize;
            this.Height = DefaultSize;

            this.QRCode = TextSharpManipulator.GenerateBarcode(QRCodeText);
        }

        public MergeQRCodePlaceholder(string placeholderName, string qRCodeText, byte[] qrCode)
        {
            this.PlaceholderName = placeholderName;
            this.QRCodeText = qRCodeText;
            this.Width = DefaultSize;
            this.Height = DefaultSize;
            this.QRCode = qrCode;
        }
    }
}
