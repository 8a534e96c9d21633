/*
 * Holds display labels for print and postage options, form titles, and the folder and file-name
 * fragments used to lay out working directories, all as string constants.
 */
using System;

namespace CyneTro.Messages
{
    public class Names
    {
        #region Public Properties
        public const string None = "(none)";
        /// <summary>
        /// Composite format string: string.Format(Pages, 3) yields "3 Pages".
        /// </summary>
        public const string Pages = "{0} Pages";
        public const string EveryPages = "Every page";
        /// <summary>
        /// Both sided labels end in a comma and a space, so they read correctly only when more text
        /// is appended after them.
        /// </summary>
        public const string OneSided = "Single-sided, ";
        public const string TwoSided = "Double-sided, ";
        public const string Black = "Black";
        public const string Colour = "Colour";
        public const string FirrsClass = "1st Class";
        public const string SecondClass = "2nd Class";
        public const string Priority = "Priority";
        public const string Eco = "Eco";
        public const string CreateFormName = "New Postbox folder";
        public const string EditFormName = "Edit Postbox folder";
        public const string DeleteConfirmationTitle = "Delete Confirmation";
        /// <summary>
        /// These folder names share a leading underscore, which sets them apart from ordinary
        /// folder names that do not start with one.
        /// </summary>
        public const string SuccessFolder = "_Successful";
        public const string FailedFolder = "_Failed";
        public const string OriginaldFolder = "_Originals";
        public const string ProccessingFolder = "_Processing";
        public const string DownloadingFolder = "_Downloading";
        public const string FactoryFolder = "Factory";
        /// <summary>
        /// The short names below name subfolders inside a batch directory; they are used exactly as
        /// written, so changing one changes where files are placed and looked up.
        /// </summary>
        public const string ConvertedFolderInBatchDirectory = "C";
        public const string SpilttedFolderInBatchDirectory = "S";
        public const string DimensionValidFolderInBatchDirectory = "VD";
        public const string VerifiedSizeFolderInBatchDirectory = "VS";
        public const string UploadedFolderInBatchDirectory = "U";
        public const string InvalidFolderInBatchDirectory = "I";
        public const string OriginalFileNameConvension = "original";
        public const string ConvertedFileNameConvension = "converted";
        public const string SplitByKeyword = "Keyword";
        #endregion Public Properties
    }
}
