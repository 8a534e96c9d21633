/*
 * Declares generating a custom data report string for an organization's date range.
 */
using System;

namespace ElnoLix.BL.Managers.Contracts
{
    public interface IReportManager
    {
        string GenerateCustomDataReport(DateTime startDate, DateTime endDate, int organizationId);
    }
}
