/*
 * Holds one job's schedule and works out when the job should next run. The kind of schedule is
 * taken from which fields are set: an Interval in seconds repeats from the last run, a DaysOfWeek
 * mask picks a clock time on chosen weekdays, and with neither the job runs once at Start. The
 * scheduler sets LastRun each time it queues the job, and sets Invalid when the job cannot be
 * created, which stops any further runs. An End date cancels any next run that would fall after
 * it.
 */
using System;
using System.Linq;

namespace SolriVex.Jobs
{
    [Serializable]
    public class JobSchedule
    {
        /// <summary>
        /// Unknown is only the starting value in GetFrequencyType; the tests there cover every
        /// case, so each schedule resolves to one of the other three.
        /// </summary>
        private enum FrequencyType
        {
            Interval = 0,
            DaysOfWeek = 1,
            RunOnce = 2,
            Unknown = 3
        }

        public JobSchedule(int jobId, string className, DateTime start, int logLimit, bool runOnStart, DateTime? end = null, int? interval = null, string daysOfWeek = null, DateTime? timeOfDay = null, string details = null)
        {
            JobId = jobId;
            ClassName = className;
            Start = start;
            LogLimit = logLimit;
            RunOnStartFlag = runOnStart;
            End = end;
            // A zero or negative interval is raised to 1 second so that each next run moves
            // forward; null stays null and means the schedule is not interval based.
            Interval = interval != null && interval.Value <= 0 ? 1 : interval;
            DaysOfWeek = daysOfWeek;
            TimeOfDay = timeOfDay;
            Details = details;
            Invalid = false;
        }

        public int JobId { get; private set; }
        public string ClassName { get; private set; }
        public DateTime Start { get; private set; }
        public DateTime? End { get; private set; }
        public int? Interval { get; private set; }
        public string DaysOfWeek { get; private set; }
        public DateTime? TimeOfDay { get; private set; }
        public int LogLimit { get; private set; }
        public string Details { get; private set; }
        public bool RunOnStartFlag { get; private set; }
        /// <summary>
        /// Readable only inside this class; the scheduler sets it when it queues the job, and it
        /// drives the interval and run-once cases.
        /// </summary>
        public DateTime? LastRun { private get; set; }
        /// <summary>
        /// Once true, GetNextRunTime returns null, so the scheduler never picks this schedule
        /// again.
        /// </summary>
        public bool Invalid { get; set; }

        /// <summary>
        /// Decides whether to queue a job as soon as the scheduler starts; jobs that are not
        /// flagged, or whose Start is still ahead, are left to the timer.
        /// </summary>
        public bool RunOnStart(DateTime now)
        {
            if (RunOnStartFlag == false || Start > now)
                return false;
            
            // If there is no next run after the scheduler was (re)started then either job has already run, or is a One-Off in the past
            if (GetNextRunTime(now).HasValue == false)
            {
                // A one-off with no next run still runs at startup unless its End has passed;
                // repeating schedules with no next run do not.
                if (GetFrequencyType() == FrequencyType.RunOnce)
                {
                    if (End != null)
                        return End.Value > now;
                    return true; // RunOnce
                }
                else
                {
                    return false;
                }
            }
            
            return true;
        }

        /// <summary>
        /// Returns null when the schedule is invalid, has no further run, or its next run would
        /// fall after End.
        /// </summary>
        public DateTime? GetNextRunTime(DateTime now)
        {
            var nextRun = new DateTime?();

            if (Invalid == false) // Stop requests for next time if job invalid
            {
                var freqType = GetFrequencyType();

                // If a regularly occurring interval
                if (freqType == FrequencyType.Interval)
                {
                    if (LastRun != null && Start <= now)
                    {
                        var lastRun = LastRun.Value;
                        // For example, Interval 60 and LastRun 10:00:00 give 10:01:00. Before the
                        // first run, or while Start is ahead, Start itself is used even if it is
                        // past, and the timer then fires at once.
                        nextRun = lastRun.AddSeconds((double)Interval);
                    }
                    else
                    {
                        nextRun = Start;
                    }
                }

                // If a scheduled time on specific days
                if (freqType == FrequencyType.DaysOfWeek)
                {
                    if (Start <= now)
                    {
                        // Searches from now once Start has passed and otherwise from Start, so the
                        // first run always comes strictly after Start.
                        nextRun = GetTimeToNextDayOfWeek(now);
                    }
                    else
                    {
                        nextRun = GetTimeToNextDayOfWeek(Start);
                    }
                }

                // This is effectively not a repeating job but a one-off that can be pushed straight onto the dispatch queue
                // it will only reject if the Scheduler started after/or if the end date has elapsed
                if (freqType == FrequencyType.RunOnce)
                {
                    // Offers Start until the job has run once; after that it is offered again only
                    // while Start is still ahead of now.
                    if (LastRun == null || (LastRun != null && Start > now))
                        nextRun = Start; 
                    else
                        nextRun = null;
                }

                // end date - ignore if End is in the past
                if (nextRun != null)
                {
                    if (End != null)
                    {
                        // A run that falls exactly at End is still allowed; only a run strictly
                        // after End is dropped.
                        if (End < nextRun)
                            nextRun = null;
                    }
                }
            }

            return nextRun;
        }

        private FrequencyType GetFrequencyType()
        {
            var ret = FrequencyType.Unknown;

            // Interval takes precedence, so a schedule with both an interval and weekdays repeats
            // by interval.
            if (Interval != null)
                ret = FrequencyType.Interval;
            else if (DaysOfWeek != null && string.IsNullOrWhiteSpace(DaysOfWeek) == false)
                ret = FrequencyType.DaysOfWeek;
            else if (Interval == null && (DaysOfWeek == null || string.IsNullOrWhiteSpace(DaysOfWeek)))
                ret = FrequencyType.RunOnce;

            return ret;
        }

        /// <summary>
        /// Reads DaysOfWeek as a mask running from Monday at index 0 to Sunday at index 6, with 'Y'
        /// marking a run day. Only the clock part of TimeOfDay is used, and it defaults to
        /// midnight. Returns null when no day is marked.
        /// </summary>
        private DateTime? GetTimeToNextDayOfWeek(DateTime from)
        {
            DateTime? nextRun = new DateTime?();
            DateTime time = TimeOfDay != null ? TimeOfDay.Value : new DateTime(1901, 1, 1, 0, 0, 0);

            // Turns Sunday-first numbering into Monday-first: Sunday 0 becomes 6 and Monday 1
            // becomes 0.
            int dayFrom = (int)from.DayOfWeek == 0 ? 6 : (int)from.DayOfWeek - 1;

            for (int i = dayFrom; i < 7; i++)
            {
                if (DaysOfWeek[i] == 'Y')
                {
                    var days = i - dayFrom;
                    // A marked day later this week always qualifies; today qualifies only while
                    // its run time is still ahead.
                    if (days > 0 || (days == 0 && time.TimeOfDay > from.TimeOfDay))
                    {
                        nextRun = from.Date.AddDays(days).Add(time.TimeOfDay);
                        break;
                    }                        
                }
            }

            if (nextRun == null) // wasn't found on this week so wrap
            {
                for (int i = 0; i <= dayFrom; i++)
                {
                    if (DaysOfWeek[i] == 'Y')
                    {
                        // For example, from a Wednesday (dayFrom 2) with only Monday marked, the
                        // first loop finds nothing, and here i 0 gives 7 - 2 + 0 = 5 days, next
                        // Monday. Today's own slot, where i equals dayFrom, gives 7 days, a week
                        // later.
                        var days = 7 - dayFrom + i;
                        if (days > 0 || (days == 0 && time.TimeOfDay > from.TimeOfDay))
                        {
                            nextRun = from.Date.AddDays(days).Add(time.TimeOfDay);
                            break;
                        }
                    }
                }
            }
            
            return nextRun;
        }
    }
}
