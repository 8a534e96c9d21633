/*
 * Flat record of one collected data item: a private comment, submission date, cost and a sequence
 * of name/value pairs, each pair held in DataCollectionFieldValueModel.
 */
using ElnoLix.DL.Entities;
using System;
using System.Collections.Generic;

namespace ElnoLix.BL.Model
{
    public class CollectedDataItemCSVModel
    {
        public string PrivateComment { get; set; }
        public DateTime SubmittedDate { get; set; }
        public decimal CostValue { get; set; }
        public IEnumerable<DataCollectionFieldValueModel> DataCollectionFieldValues { get; set; }
    }

    public class DataCollectionFieldValueModel
    {
        public string Name { get; set; }
        public string Value { get; set; }
    }
}
