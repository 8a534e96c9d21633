/*
 * Stores documents uploaded for an organisation. The file is written to a local Temp folder and
 * copied to the configured S3 bucket under a generated name, and only then recorded as a
 * DocumentLibrary row. Lookups read those rows by organisation or by id.
 */
using System.Configuration;
using System.IO;
using ElnoLix.DL.Entities;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;

namespace ElnoLix.BL.Managers
{
    public class DocumentLibraryManager : BaseManager
    {
        private readonly string documentLibraryBucketName = System.Configuration.ConfigurationManager.AppSettings["DocumentLibraryBucketName"];
        private readonly string TemporaryFolder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Temp");

        private readonly S3StorageManager s3StorageManager;

        public DocumentLibraryManager()
        {
            s3StorageManager = new S3StorageManager();
        }

        public IEnumerable<DocumentLibrary> GetAllForOrganisation(int organisationId)
        {
            // Returns a deferred query that runs against the database each time it is enumerated.
            return DbContext.DocumentLibrary.Where(x => x.OrganisationId == organisationId);
        }

        public DocumentLibrary GetById(int documentLibraryId)
        {
            return DbContext.DocumentLibrary.Find(documentLibraryId);
        }


        public int? SaveDocument(HttpPostedFileBase file, UserProfile userProfile)
        {
            IEnumerable<DocumentLibrary> documents = GetAllForOrganisation(userProfile.OrganizationId);
            // Names are compared only within the user's own organisation, so another organisation
            // may hold a file with the same name.
            if (documents.Any(x => x.OriginalFilename == file.FileName))
            {
               throw new InvalidOperationException("A template with that name already exists");
            }

            // The stored name is a new GUID plus the original extension, so report.pdf becomes
            // <guid>.pdf, and it serves as both the temp file name and the S3 key.
            string savePath = Guid.NewGuid() + Path.GetExtension(file.FileName);
            string path = Path.Combine(TemporaryFolder, savePath);
            file.SaveAs(path);
            try
            {
                if (s3StorageManager.Store(path, savePath, documentLibraryBucketName))
                {
                    DocumentLibrary newDocument = new DocumentLibrary
                       { OriginalFilename = file.FileName, S3Filename = savePath, UserProfileId = userProfile.Id, OrganisationId = userProfile.OrganizationId };

                    // Save to the database.
                    DbContext.DocumentLibrary.Add(newDocument);
                    DbContext.SaveChanges();

                    return newDocument.Id;
                }
                // When Store returns false, no database row is added and the result is null.
                return null;
            }
            finally
            {
                // The temp copy is removed whether the upload succeeded, failed or threw.
                File.Delete(path);
            }
           
        }
    }
}
