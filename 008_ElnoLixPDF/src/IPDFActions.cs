using System.Collections.Generic;

namespace ElnoLix.PDF
{
    /// <summary>
    /// PDF checks and edits the validators, rule checks and barcode/address managers use.
    /// Pages are 1-based; zone coordinates are millimetres from the page's top-left corner.
    /// </summary>
    public interface IPDFActions
    {
        /// <summary>Page count, or -1 with the reader's message when the file can't be read.</summary>
        int GetPageCount(string path, out string message);

        /// <summary>Text inside a zone of one page, lines joined by "\n"; empty when none.</summary>
        string GetBox(string path, int page, float x, float y, float width, float height);

        /// <summary>A document information entry such as Title, Subject, Author or Keywords.</summary>
        string GetPdfMetadata(string path, string key);

        /// <summary>Flattens form fields and annotations into the page content, in place.</summary>
        bool Flatten(string path, out string error);

        /// <summary>True when every page is A4, upright or turned.</summary>
        bool ValidateDimension(string path, out string message);

        /// <summary>True when the document has pages and needs no more sheets than maxSheets (null: no limit).</summary>
        bool ValidatePageCount(string path, int? maxSheets, bool isSimplex, out int pageCount, out string message);

        /// <summary>True when the pages divide into whole documents of splitPageCount pages.</summary>
        bool ValidateSplitability(string path, int splitPageCount, out int pageCount, out string message);

        /// <summary>Address text in the watch zone of the first page.</summary>
        string GetAddressBox(string path, float x, float y, float width, float height, bool isEasyMailer);

        /// <summary>
        /// Removes the text shown inside a zone of a page from its content; whiteOut also paints
        /// the area the text covered white.
        /// </summary>
        void DeleteTextFromPage(string path, int page, string text, float x, float y, float width, float height, bool whiteOut);

        bool IsPasswordProtected(string path);

        /// <summary>
        /// Writes the address lines into the must zone of the first page after clearing the white
        /// zone (and the watch zone when asked). A locked address is left where it is.
        /// </summary>
        void RepositionAddress(string path, List<string> lines, bool clearWatchZone,
            float whiteZoneX, float whiteZoneY, float whiteZoneWidth, float whiteZoneHeight,
            float watchZoneX, float watchZoneY, float watchZoneWidth, float watchZoneHeight,
            float mustZoneX, float mustZoneY, float mustZoneWidth, float mustZoneHeight, bool isAddressLocked);

        /// <summary>Inserts a blank page so that it becomes page number <paramref name="page"/>.</summary>
        void AddBlankPage(string path, int page);

        /// <summary>Data Matrix of text on the first page; hrid, when given, is printed under it in the given font size.</summary>
        void AddDataMatrixToPdf(string path, string text, string hrid, float x, float y, float width, float height, int size);

        void AddQRCodeToPdf(string path, string text, float x, float y, float width, float height);

        /// <summary>
        /// Stamps every sheet's front page with a Data Matrix of "urn|sheet|sheets|dre" on a white
        /// zone, and its readable form at the HRID point.
        /// </summary>
        void AddDocumentIntegrityBarcode(string path, bool isSimplex, bool hasDre, string urn, int sheets,
            float barcodeX, float barcodeY, float barcodeWidth, float barcodeHeight,
            float whiteZoneX, float whiteZoneY, float whiteZoneWidth, float whiteZoneHeight, float hridX, float hridY);
    }
}
