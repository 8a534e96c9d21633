/*
 * Groups the facts about one document in a batch: its batch id, several directory paths, its file
 * name with and without extension, its extension, the related workflow row and an email string.
 */
using System;
using CyneTro.BL;

namespace CyneTro.Models
{
    class DocumentInfoModel
    {
        public Guid BatchId { get; set; }
        public string BatchDirectory { get; set; }
        public string VarifiedSizeDirectory { get; set; }
        public string OrifinalFileName { get; set; }
        public string OrifinalFileNameWithExtension { get; set; }
        public string Extension { get; set; }
        public WorkflowGridDataModel Workflow { get; set; }
        public string Email { get; set; }
        public string InvalidDirectory { get; set; }
        public string UploadedDirectory { get; set; }
        public string FactoryDirectory { get; set; }
    }
}
