/*
 * Records client heartbeats (sender IP, client version and uptime) against a user profile. It
 * returns them as unexecuted queries, either all rows or rows filtered by date range, organisation
 * and user.
 */
using System;

namespace ElnoLix.BL.Managers
{
    using ElnoLix.DL.Entities;
    using System.Linq;

    public class HeartbeatManager : BaseManager
    {
        public void AddLog( string userId, string clientIP, string clientVersion, DateTime upTime)
        {
            // userId is matched against the profile's Email; with no match the heartbeat is still
            // saved, but with no linked profile.
            var user = DbContext.UserProfiles.FirstOrDefault(u => u.Email == userId);
            DbContext.Heartbeats.Add(new Heartbeat
            {
                UserProfile = user,
                ClientIP = clientIP,
                ClientVersion = clientVersion,
                ApplicationUptime = upTime,
                CreatedDate = DateTime.UtcNow
            });
            DbContext.SaveChanges();
        }

        public IQueryable<Heartbeat> GetAll()
        {
            return DbContext.Heartbeats;
        }

        public IQueryable<Heartbeat> GetFilteredHeartbeats(Guid? selectedUserId, int? selectedAccountId, DateTime startDate, DateTime endDate)
        {
            // CreatedDate is written in UTC, so the bounds are converted first; both ends of the
            // range are inclusive. A null account or user id turns that filter off.
            startDate = startDate.ToUniversalTime();
            endDate = endDate.ToUniversalTime();

            var heartbeats = DbContext.Heartbeats
                .Where(heartbeat =>
                    heartbeat.CreatedDate >= startDate
                    && heartbeat.CreatedDate <= endDate
                    && (!selectedAccountId.HasValue || heartbeat.UserProfile.OrganizationId == selectedAccountId)
                    && (!selectedUserId.HasValue || heartbeat.UserProfile.Id == selectedUserId));
            // The query runs only when the caller enumerates it.
            return heartbeats;
        }
    }
}
