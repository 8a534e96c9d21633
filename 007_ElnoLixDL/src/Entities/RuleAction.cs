using System;

namespace ElnoLix.DL.Entities
{
    public class RuleAction
    {
        public int Id { get; set; }
        public DateTime CreatedDate { get; set; }
        public virtual DocumentRuleType DocumentRuleType { get; set; }
        public string AWSAccessKey { get; set; }
        public string AWSSecretKey { get; set; }
        public string AWSRegion { get; set; }
        public string S3BucketAddress { get; set; }
    }
}
