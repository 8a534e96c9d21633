/*
 * Holds file-extension constants, each lowercase with its leading dot, for PDF and Word documents.
 */
using System.Windows.Forms;

namespace CyneTro.Utilities
{
    internal class DocumentExtensions
    {
        #region Public Properties
        public const string PDF = ".pdf";
        public const string DOC = ".doc";
        public const string DOCX = ".docx";
        #endregion
    }
}
