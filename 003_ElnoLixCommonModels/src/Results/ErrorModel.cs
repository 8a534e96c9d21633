/*
 * Groups the documents that failed in one client batch under that batch's id.
 */
using ElnoLix.CommonModels.Models;
using System;
using System.Collections.Generic;

namespace ElnoLix.CommonModels.Results
{
    public class ErrorModel
    {
        public Guid BatchIdFromClient { get; set; }

        public List<ProcessingDoc> ErrorFiles { get; set; }
    }
}
