/*
 * Turns a space-separated timing setup into a Quartz cron expression, and works out the next local
 * fire time of a cron expression. GenerateCronTiming returns the expression in Result.msg on
 * success and an error message there on failure; GetNextRun takes such an expression.
 */
using System;
using Quartz;

namespace Helpers
{
    public class ServiceTimerHelper
    {
        /// <summary>
        /// Reads tokens by position: 0 daily flag, 1 monthly flag, 2 day of month, 3 "at" flag, 4
        /// hour, 5 minute, 6 hourly repeat flag, 7 hour step, 8 minute repeat flag, 9 minute step.
        /// Fewer than 10 tokens or a flag other than True/False throws and ends in msg. Later
        /// matches override earlier ones. "True False 1 True 8 30 False 0 False 0" gives a daily
        /// 8:30 schedule.
        /// </summary>
        public static Classes.Result GenerateCronTiming(string TimingSetup)
        {            
            var res = new Classes.Result(false);
            try
            {
                string[] Setup = TimingSetup.Split(' ');
                int tHour = 0, tMinute = 0, tMonthDay = 1, tAddHour = 0, tAddMinute = 0;
                // A failed TryParse sets the out value to 0, so a non-numeric day overrides the
                // starting value of 1.
                Int32.TryParse(Setup[2], out tMonthDay);
                Int32.TryParse(Setup[4], out tHour);
                Int32.TryParse(Setup[5], out tMinute);
                Int32.TryParse(Setup[7], out tAddHour);
                Int32.TryParse(Setup[9], out tAddMinute);
                // Restricts firing to the year 2099, so a setup with no flag set still builds a
                // trigger.
                CronScheduleBuilder whenTrigger = CronScheduleBuilder.CronSchedule("* * * ? * * 2099");
                //Timing
                if (Boolean.Parse(Setup[0]))//DayleTrigger
                {
                    if (Boolean.Parse(Setup[3])) //At
                    {
                        whenTrigger = CronScheduleBuilder.DailyAtHourAndMinute(tHour, tMinute);
                    }
                    if (Boolean.Parse(Setup[6]))//Addition Hour
                    {
                        // A step of 4 gives "0 0 0/4 * * ? *": on the hour, every 4 hours from
                        // midnight.
                        whenTrigger = CronScheduleBuilder.CronSchedule(string.Format("0 0 0/{0} * * ? *", tAddHour.ToString()));
                    }
                    if (Boolean.Parse(Setup[8]))//Addition Minute
                    {
                        whenTrigger = CronScheduleBuilder.CronSchedule(string.Format("0 0/{0} * * * ? *", tAddMinute.ToString()));
                    }
                }
                if (Boolean.Parse(Setup[1]))//MonthlyTrigger
                {
                    if (Boolean.Parse(Setup[3])) //At
                    {
                        Int32.TryParse(Setup[2], out tMonthDay);
                        whenTrigger = CronScheduleBuilder.MonthlyOnDayAndHourAndMinute(tMonthDay, tHour, tMinute);
                    }
                    if (Boolean.Parse(Setup[6]))//Addition Hour
                    {
                        // With step 3 and day 15 this is "0 0 0/3 15 * ? *": every 3 hours on the
                        // 15th of each month.
                        whenTrigger = CronScheduleBuilder.CronSchedule(string.Format("0 0 0/{0} {1} * ? *", tAddHour.ToString(), tMonthDay.ToString()));
                    }
                }                

                ICronTrigger autogenerateTrigger = (ICronTrigger)TriggerBuilder.Create().WithSchedule(whenTrigger).Build();
                var NextRun = autogenerateTrigger.GetNextFireTimeUtc();
                string cronTime = autogenerateTrigger.CronExpressionString;

                if (!CronExpression.IsValidExpression(cronTime))
                    throw new Exception("Hibás időzítést állított be, kérem javítsa!");

                // On success msg carries the cron expression itself rather than a message.
                res.msg = cronTime;
                res.succes = true;
            }
            catch (Exception exc)
            {
                res.msg = exc.Message;
            }
            return res;
        }

        /// <summary>
        /// Evaluates the expression in the local time zone and returns the next fire time after now
        /// as local time; an expression with no later fire time makes .Value throw.
        /// </summary>
        public static DateTime GetNextRun(string cronExpression)
        {
            CronExpression cron = new CronExpression(cronExpression);
            cron.TimeZone = TimeZoneInfo.Local;

            DateTimeOffset? nextRunTime = cron.GetNextValidTimeAfter(DateTimeOffset.Now);
            return nextRunTime.Value.LocalDateTime;
        }
    }
}
