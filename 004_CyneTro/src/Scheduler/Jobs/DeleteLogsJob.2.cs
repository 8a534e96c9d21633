namespace CyneTro.Scheduler.Jobs
{
}
