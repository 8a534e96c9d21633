/*
 * Prepares PDF pages for printing and posting: it adds barcodes, works out the human-readable
 * print code, moves the address into the envelope window, and checks for password protection.
 * Barcode work is passed to a BarcodeManager, and PDF edits and checks to a PdfManipulator, both
 * created in the constructor; this class mainly reads zone settings from the envelope and forwards
 * them.
 */
using System.Drawing;
using ElnoLix.BL.Model;
using ElnoLix.PDF;

namespace ElnoLix.BL.Managers
{
    public class DocumentIntelligenceManager : BaseManager
    {
        private readonly BarcodeManager barcodeManager;
        private readonly IPDFActions pdfManipulator;

        private readonly string font = "Courier";
        private readonly Color color = Color.Black;

        public DocumentIntelligenceManager()
        {
            this.barcodeManager = new BarcodeManager();
            this.pdfManipulator = new PdfManipulator();
        }

        public void AddDataMatrixBarcode(string file, string uniqueNumber, string hrid, EnvelopeModel envelope, int size)
        {
            barcodeManager.AddDataMatrixBarcode(file, uniqueNumber, hrid, envelope, size);
        }

        public void AddDocumentIntegrityBarcode(string file, int pageCount, bool isSimplex, bool hasDre, string uniqueNumber)
        {
            barcodeManager.AddDocumentIntegrityBarcode(file, pageCount, isSimplex, hasDre, uniqueNumber);
        }

        /// <summary>
        /// Builds the readable code as uniqueNumber_&lt;colour&gt;&lt;class&gt;_&lt;sheets&gt;: B
        /// for mono or C for colour, 1 or 2 for post class, then the sheet count padded to at least
        /// two digits. Duplex printing puts two pages on a sheet, so the count is rounded up: 5
        /// pages gives 5 % 2 + 5 / 2 = 3, and a mono first-class duplex job for "123" becomes
        /// "123_B1_03". Simplex uses the page count as is, so 12 pages gives "12", and counts above
        /// 99 print all their digits.
        /// </summary>
        public string GetHRIDCode(string uniqueNumber, bool isMono, bool isFirstClass, bool isSimplex, int pages)
        {
            var ch1 = isMono ? "B" : "C";
            var ch2 = isFirstClass ? "1" : "2";
            int pagination;
            if (isSimplex)
            {
                pagination = pages;
            }
            else
            {
                pagination = pages % 2 + pages / 2;
            }

            var barcode =
                $"{uniqueNumber}_{ch1}{ch2}_{pagination:00}";
            return barcode;
        }

        /// <summary>
        /// Reads the white, must and watch zones from the envelope's address configuration and
        /// moves the item's address lines into place. The PdfManipulator expects the zones in the
        /// order white, watch, must, which is not the order they are read here.
        /// </summary>
        public void RepositionAddress(string file, PostItemProcessInfo postItemProcessInfo, bool clearWatchZone, bool isAddressLocked)
        {
            var envelope = postItemProcessInfo.Envelope;
            var whiteZoneX = envelope.AddressConfiguration.WhiteZoneX;
            var whiteZoneY = envelope.AddressConfiguration.WhiteZoneY;
            var whiteZoneWidth = envelope.AddressConfiguration.WhiteZoneWidth;
            var whiteZoneHeight = envelope.AddressConfiguration.WhiteZoneHeight;

            var mustZoneX = envelope.AddressConfiguration.MustZoneX;
            var mustZoneY = envelope.AddressConfiguration.MustZoneY;
            var mustZoneWidth = envelope.AddressConfiguration.MustZoneWidth;
            var mustZoneHeight = envelope.AddressConfiguration.MustZoneHeight;

            var watchZoneX = envelope.AddressConfiguration.WatchZoneX;
            var watchZoneY = envelope.AddressConfiguration.WatchZoneY;
            var watchZoneWidth = envelope.AddressConfiguration.WatchZoneWidth;
            var watchZoneHeight = envelope.AddressConfiguration.WatchZoneHeight;

            this.pdfManipulator.RepositionAddress(file, postItemProcessInfo.PostItemAddressInfo.AddressLines, clearWatchZone, whiteZoneX, whiteZoneY, whiteZoneWidth, whiteZoneHeight, watchZoneX, watchZoneY, watchZoneWidth, watchZoneHeight, mustZoneX, mustZoneY, mustZoneWidth, mustZoneHeight, isAddressLocked);

        }

        /// <summary>
        /// Same as the overload above, but takes the address lines and envelope directly and always
        /// passes false for clearing the watch zone.
        /// </summary>
        public void RepositionAddress(string file, System.Collections.Generic.List<string> lines, EnvelopeModel envelope, bool isAddressLocked)
        {
            var whiteZoneX = envelope.AddressConfiguration.WhiteZoneX;
            var whiteZoneY = envelope.AddressConfiguration.WhiteZoneY;
            var whiteZoneWidth = envelope.AddressConfiguration.WhiteZoneWidth;
            var whiteZoneHeight = envelope.AddressConfiguration.WhiteZoneHeight;

            var mustZoneX = envelope.AddressConfiguration.MustZoneX;
            var mustZoneY = envelope.AddressConfiguration.MustZoneY;
            var mustZoneWidth = envelope.AddressConfiguration.MustZoneWidth;
            var mustZoneHeight = envelope.AddressConfiguration.MustZoneHeight;

            var watchZoneX = envelope.AddressConfiguration.WatchZoneX;
            var watchZoneY = envelope.AddressConfiguration.WatchZoneY;
            var watchZoneWidth = envelope.AddressConfiguration.WatchZoneWidth;
            var watchZoneHeight = envelope.AddressConfiguration.WatchZoneHeight;

            this.pdfManipulator.RepositionAddress(file, lines, false, whiteZoneX, whiteZoneY, whiteZoneWidth, whiteZoneHeight, watchZoneX, watchZoneY, watchZoneWidth, watchZoneHeight, mustZoneX, mustZoneY, mustZoneWidth, mustZoneHeight, isAddressLocked);
        }

        public bool IsPasswordProtected(string filePath)
        {
            return this.pdfManipulator.IsPasswordProtected(filePath);
        }
    }
}
