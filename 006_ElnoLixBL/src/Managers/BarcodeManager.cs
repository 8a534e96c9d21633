/*
 * Stamps barcodes onto PDF files through a PdfManipulator that the constructor creates. Envelope
 * data matrix codes take their placement from the envelope's barcode configuration, and ad hoc
 * codes take it from the caller. The document integrity code takes it from the shared
 * configuration settings, after a duplex document has been padded to an even page count.
 */
using ElnoLix.BL.Model;
using ElnoLix.PDF;

namespace ElnoLix.BL.Managers
{
    public class BarcodeManager : BaseManager
    {
        private readonly IPDFActions pdfManipulator;
        public BarcodeManager()
        {
            pdfManipulator = new PdfManipulator();
        }

        public void AddDataMatrixBarcode(string file, string key, string hrid, EnvelopeModel envelope, int size)
        {
            var barcodeConfiguration = envelope.BarcodeConfiguration;
            pdfManipulator.AddDataMatrixToPdf(file, key, hrid, barcodeConfiguration.BarcodeX, barcodeConfiguration.BarcodeY, barcodeConfiguration.BarcodeWidth, barcodeConfiguration.BarcodeHeight, size);
        }

        public void AddBarcode(string file, string text, int X, int Y, int width, int height, int size)
        {
            // This is the same data matrix call as for envelopes, with caller-given placement and
            // no hrid.
            pdfManipulator.AddDataMatrixToPdf(file, text, null, X, Y, width, height, size);
        }

        public void AddQRCodeToPdf(string filename, string text, float x, float y, float barcodeWidth, float barcodeHeight)
        {
            pdfManipulator.AddQRCodeToPdf(filename, text, x, y, barcodeWidth, barcodeHeight);
        }
        public void AddDocumentIntegrityBarcode(string file,int pages, bool isSimplex, bool hasDre, string uniqueNumber)
        {
            // Duplex prints two pages per sheet, so an odd page count gets a blank page added as
            // page pages + 1 before the sheet count is stamped.
            if(!isSimplex && pages % 2 != 0)
            {
                pdfManipulator.AddBlankPage(file, pages + 1);
            }

            int totalPages;
            if(isSimplex)
            {
                totalPages = pages;
            }
            else
            {
                // This gives the sheet count for duplex: 5 pages gives 1 + 2 = 3, which matches
                // the six pages after padding, and 4 pages gives 0 + 2 = 2.
                totalPages = (pages % 2) + (pages / 2);
            }

            var config = ConfigurationSetting.DocumentIntegrityBarcodeConfig;
            pdfManipulator.AddDocumentIntegrityBarcode(file, isSimplex, hasDre, uniqueNumber, totalPages,
                config.BarcodeX, config.BarcodeY, config.BarcodeWidth,config.BarcodeHeight, config.WhiteZoneX,
                config.WhiteZoneY, config.WhiteZoneWidth, config.WhiteZoneHeight, config.IntegrityHRIDx, config.IntegrityHRIDy);

        }
    }
}
