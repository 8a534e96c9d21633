/*
 * Defines a job as one parameterless synchronous Run call with no result.
 */
namespace CyneTro.Scheduler
{
    internal interface IScheduledJob
    {
        void Run();
    }
}
