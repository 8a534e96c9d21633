using System.Collections.Generic;

namespace ElnoLix.BL.Model.FileProcessing
{
    /// <summary>
    /// Input to merge processing: batch, processing state, rules and files.
    /// </summary>
    public class ProcessMergeSumbissionParameters
    {
        public List<string> Attachments { get; set; }

        public PostBatchParameters Batch { get; set; }

        public PostItemProcessInfo ProcessingInfo { get; set; }

        /// <summary>
        /// Rule specific on document type or other object(organization, application setting etc.)
        /// </summary>
        public IEnumerable<DocumentRuleParameter> DocumentRules { get; set; }

        /// <summary>
        /// Generated file names
        /// </summary>
        public IEnumerable<string> GeneratedFileNames { get; set; }
    }
}
