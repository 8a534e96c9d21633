/*
 * Builds paths under Setting.DataDirectory and fills a DocumentInfoModel that tells where a
 * batch's document is handled. Each batch gets a folder _Processing\<batchId> with fixed short
 * subfolder names, and all batches share _Processing\Factory. Paths are only combined here;
 * nothing is created on disk.
 */
using CyneTro.Models;
using System;
using System.IO;

namespace CyneTro.Helper
{
    class PathHelper
    {
        public static string GetFloderPath(string root, string folderName)
        {
            return Path.Combine( Setting.DataDirectory , root, folderName);
        }
        public static string GetRootFloderPath(string root)
        {
            return Path.Combine(Setting.DataDirectory, root);
        }
        /// <summary>
        /// Example: path "C:\in\scan.pdf" gives OrifinalFileName "scan",
        /// OrifinalFileNameWithExtension "scan.pdf" and Extension ".pdf". workflow must not be
        /// null, because its UserEmail is read.
        /// </summary>
        public static DocumentInfoModel GetDocumentInfo(string path, WorkflowGridDataModel workflow, Guid batchId)
        {
            string baseDirectory = GetFloderPath("_Processing", batchId.ToString());
            string clientDirectory = Path.Combine(baseDirectory, "C");
            string serviceDirectory = Path.Combine(baseDirectory, "S");
            string verifiedDirectory = Path.Combine(baseDirectory, "VD");
            string verifiedSizeDirectory = Path.Combine(baseDirectory, "VS");
            string uploadedDirectory = Path.Combine(baseDirectory, "U");
            string invalidDirectory = Path.Combine(baseDirectory, "I");


            string factoryDirectory = GetFloderPath("_Processing", "Factory");


            DocumentInfoModel documentInfo = new DocumentInfoModel
            {
                BatchId = batchId,
                BatchDirectory = baseDirectory,    
                VarifiedSizeDirectory= verifiedSizeDirectory,
                UploadedDirectory= uploadedDirectory,
                InvalidDirectory= invalidDirectory,
                FactoryDirectory= factoryDirectory,
                Workflow = workflow,
                OrifinalFileName = Path.GetFileNameWithoutExtension(path),
                OrifinalFileNameWithExtension = Path.GetFileName(path),
                Extension = Path.GetExtension(path),
                Email = workflow.UserEmail
            };

            return documentInfo;

        }

    }
}
