/*
 * Wraps a call result with a success flag and error text.
 */
namespace ElnoLix.CommonModels.Results
{
    public class ResultModel<T>
    {
        public T Model { get; set; }

        public bool IsCallSuccess { get; set; }

        public string CallError { get; set; }
    }
}
