/*
 * Generic API result made of a status code, a list of messages and a typed data payload.
 */
using System.Collections.Generic;

namespace ElnoLix.CommonModels.Results
{
    public class ApiCoreResultModel<T>
    {
        public int StatusCode { get; set; }
        public List<string> Messages { get; set; }
        public T Data { get; set; }
    }
}
