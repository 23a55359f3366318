/*
 * Tracks failed logins for each user in the re_login_attempt count and re_login_attempt_time
 * columns of the resources table, and turns counts from 10 to 15 into lockout messages. Counts
 * above 15 are capped at 15 before any lookup. TooManyFailedLogins locks on the count alone, while
 * UserStillLockedOutFromPreviousFailedAttempts also needs the last attempt to be recent enough.
 * Both read the row again on each call, and all writes go through a stored procedure.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using SolriVex.Sql;
using Dapper;

namespace SolriVex.PracticeManagement.ApplicationService.Security
{
    public class FailedLoginStatus
    {
        public int LoginAttempt { get; set; }
        public DateTime? LoginAttemptTime { get; set; }
    }

    public class FailedLoginsTracker
    {
        private const int MinLockedLimit = 10;
        private const int MaxLockedLimit = 15;

        /// <summary>
        /// Maps a failed-attempt count to lockout minutes: 10→1, 11→2, 12→5, 13→10, 14→60, 15→60.
        /// </summary>
        private readonly Dictionary<int, int> _failedAttemptTimeOuts = new Dictionary<int, int>();

        public FailedLoginsTracker()
        {
            _failedAttemptTimeOuts.Add(MinLockedLimit, 1);
            _failedAttemptTimeOuts.Add(MinLockedLimit + 1, 2);
            _failedAttemptTimeOuts.Add(MinLockedLimit + 2, 5);
            // MinLockedLimit serves here as the value of 10 minutes.
            _failedAttemptTimeOuts.Add(MinLockedLimit + 3, MinLockedLimit);
            _failedAttemptTimeOuts.Add(MinLockedLimit + 4, 60);
            _failedAttemptTimeOuts.Add(MaxLockedLimit, 60);
        }

        public bool UserStillLockedOutFromPreviousFailedAttempts(string lmUserId, out string lockedOutErrorMessage)
        {
            var failedLoginStatus = GetLoginAttemptFromResources(lmUserId);

            if (failedLoginStatus.LoginAttemptTime != null)
            {
                // Whole minutes since the last recorded attempt, truncated, so 2 minutes 50
                // seconds counts as 2.
                var minutesLockedOutFor = (int) (DateTime.Now - failedLoginStatus.LoginAttemptTime.Value).TotalMinutes;

                if (failedLoginStatus.LoginAttempt > MaxLockedLimit)
                    failedLoginStatus.LoginAttempt = MaxLockedLimit;

                // A count of 10 never locks here. For example, a count of 12 with the last attempt
                // 4 minutes ago gives 4 <= 5, so the user is locked for 5 minutes; at 6 minutes
                // the user is not locked.
                if (_failedAttemptTimeOuts.ContainsKey(failedLoginStatus.LoginAttempt) &&
                    failedLoginStatus.LoginAttempt > MinLockedLimit &&
                    minutesLockedOutFor <= _failedAttemptTimeOuts[failedLoginStatus.LoginAttempt])
                {
                    lockedOutErrorMessage = "Your login has been temporarily suspended, please wait at least " +
                                            _failedAttemptTimeOuts[failedLoginStatus.LoginAttempt] + " minutes to try again.";
                    return true;
                }
            }
            else
            {
                // With no time recorded, as after ClearLoginAttemptFromResources or for a user ID
                // with no row, a count of 1 and the current time are written and the user is not
                // locked.
                UpdateLoginAttempts(lmUserId, 1, DateTime.Now);
            }

            lockedOutErrorMessage = null;
            return false;
        }

        internal FailedLoginStatus GetLoginAttemptFromResources(string lmUserId)
        {
            using (var sqlConnection = SqlManager.CreateConnection(true))
            {
                // ISNULL turns a missing count into 0; only the first matching row is used, and no
                // row yields a status with count 0 and no time.
                var resources = sqlConnection.Query<FailedLoginStatus>(
                    @"SELECT ISNULL(re_login_attempt,0) as LoginAttempt, re_login_attempt_time as LoginAttemptTime FROM resources WHERE re_res_no = @userId",
                    new { userId = lmUserId },
                    null, 
                    true, 
                    SqlManager.CommandTimeoutStandard).ToList();
            
                if (resources.Count > 0)
                    return resources[0];
            }
            
            return new FailedLoginStatus();
        }

        public  void UpdateLoginAttempts(string lmUserId, int loginAttempt, DateTime? loginAttemptTime)
        {
            SqlHelper.ExecuteNonQuery("usp_re_UpdateFailedLoginAttempt", new Dictionary<string, object>{{"p_re_res_no", lmUserId}, {"p_re_login_attempt", loginAttempt }, {"p_re_login_attempt_time", loginAttemptTime}}, "Error Updating Login Attempts");
        }

        public void ClearLoginAttemptFromResources(string lmUserId)
        {
            UpdateLoginAttempts(lmUserId,0, null);
        }

        public bool TooManyFailedLogins(string lmUserId, out string lockedOutErrorMessage)
        {
            var failedLoginStatus = GetLoginAttemptFromResources(lmUserId);

            if (failedLoginStatus.LoginAttempt > MaxLockedLimit)
                failedLoginStatus.LoginAttempt = MaxLockedLimit;

            // The time of the last attempt is not consulted here, so a count of 10 or more locks
            // the user however long ago that attempt was.
            if (failedLoginStatus.LoginAttempt >= MinLockedLimit)
            {
                if (failedLoginStatus.LoginAttempt == MinLockedLimit)
                    lockedOutErrorMessage = "Your login has been temporarily suspended, please wait at least 1 minute to try again.";
                else
                    lockedOutErrorMessage = "Your login has been temporarily suspended, please wait at least " +
                                            _failedAttemptTimeOuts[failedLoginStatus.LoginAttempt] +
                                            " minutes to try again.";
                return true;
            }

            lockedOutErrorMessage = null;
            return false;
        }
    }
}
