/*
 * Wraps one process-wide Quartz scheduler held in the static _scheduler. The scheduling methods
 * create it on demand through InitJobs and build a job of type T carrying the caller's object
 * under "page". They attach a simple, daily-interval or cron trigger, schedule the pair and start
 * the scheduler. ModifyJobTime, RemoveJob, PauseJob, ResumeJob and GetJobState look up a job and
 * its trigger by name and group, with the trigger name defaulting to the job name. They read
 * _scheduler directly, so InitJobs, StartJobs or a scheduling call must run first.
 */
using ZenvaLio.pages;
using Quartz;
using System;
using System.Linq;

namespace ZenvaLio.Quartz
{
    public class QuartzHelper
    {
        /// <summary>
        /// Groups used when a caller names none.
        /// </summary>
        private const string JOB_GROUP_NAME = "JOB_GROUP_NAME";
        private const string TRIGGER_GROUP_NAME = "TRIGGER_GROUP_NAME";
        /// <summary>
        /// Shared by every call; null until InitJobs or StartJobs creates it, and replaced only by
        /// RestartJobs.
        /// </summary>
        private static IScheduler _scheduler;
        private static QuartzHelper instance = new QuartzHelper();

        public static QuartzHelper Instance
        {
            get
            {
                if (QuartzHelper.instance == null)
                    QuartzHelper.instance = new QuartzHelper();
                return QuartzHelper.instance;
            }
        }

        private QuartzHelper()
        {
        }

        public void StartJobExecuteInterval<T>(
          TimerListPage page,
          int seconds,
          string jobName = null,
          string jobGroupName = JOB_GROUP_NAME,
          string triggerName = null,
          string triggerGroupName = TRIGGER_GROUP_NAME)
          where T : IJob
        {
            try
            {
                // A zero interval becomes a single fire, 1 second with repeat count 0; any other
                // value repeats every `seconds` with an effectively unlimited count.
                int repeatCount = int.MaxValue;
                if (seconds == 0)
                {
                    seconds = 1;
                    repeatCount = 0;
                }
                this.InitJobs();
                // 未给任务名时生成一个，触发器名也随之而定
                jobName = jobName ?? Guid.NewGuid().ToString("N");
                IJobDetail jobDetail = JobBuilder.Create<T>().WithIdentity(jobName, jobGroupName).Build();
                // Jobs read this entry back with JobDataMap.Get("page"). Scheduling a job key that
                // already exists makes ScheduleJob throw, and the empty catch swallows it.
                jobDetail.JobDataMap.Add("page", page);
                ITrigger trigger = SimpleScheduleTriggerBuilderExtensions.WithSimpleSchedule(TriggerBuilder.Create().StartNow().WithIdentity(triggerName ?? jobName, triggerGroupName), x => x.WithIntervalInSeconds(seconds).WithRepeatCount(repeatCount)).Build();
                QuartzHelper._scheduler.ScheduleJob(jobDetail, trigger).Wait();
                QuartzHelper._scheduler.Start();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Fires every `minutes` between startTime and endTime on the given days. Zero fires once a
        /// day, at startTime (the repeat count counts all fires, so it must stay unlimited).
        /// </summary>
        public void StartJobExecuteWithDailyTimeIntervalSchedule<T>(
          TimerListPage page,
          int minutes,
          TimeOfDay startTime,
          TimeOfDay endTime,
          System.Collections.Generic.IReadOnlyCollection<DayOfWeek> days,
          string jobName = null,
          string jobGroupName = JOB_GROUP_NAME,
          string triggerName = null,
          string triggerGroupName = TRIGGER_GROUP_NAME)
          where T : IJob
        {
            try
            {
                int repeatCount = int.MaxValue;
                if (minutes == 0)
                {
                    // 24*60-1 = 1439 minutes: after an 08:00 start the next slot would be 07:59 on
                    // the following day, past any endTime, so each day ends after one fire.
                    minutes = 24 * 60 - 1;
                }
                this.InitJobs();
                jobName = jobName ?? Guid.NewGuid().ToString("N");
                IJobDetail jobDetail = JobBuilder.Create<T>().WithIdentity(jobName, jobGroupName).Build();
                jobDetail.JobDataMap.Add("page", page);
                // The days collection limits which weekdays fire; StartNow only sets when the
                // trigger becomes active.
                ITrigger trigger = DailyTimeIntervalTriggerBuilderExtensions.WithDailyTimeIntervalSchedule(TriggerBuilder.Create().StartNow().WithIdentity(triggerName ?? jobName, triggerGroupName), w => w.WithIntervalInMinutes(minutes).StartingDailyAt(startTime).EndingDailyAt(endTime).OnDaysOfTheWeek(days).WithRepeatCount(repeatCount)).Build();
                QuartzHelper._scheduler.ScheduleJob(jobDetail, trigger).Wait();
                QuartzHelper._scheduler.Start();
            }
            catch
            {
            }
        }

        public TriggerState StartJobExecuteByCron<T>(
          object page,
          string cronExpression,
          string jobName,
          object para = null,
          DateTime? startTime = null,
          DateTime? endTime = null,
          string jobGroupName = JOB_GROUP_NAME,
          string triggerName = null,
          string triggerGroupName = TRIGGER_GROUP_NAME)
          where T : IJob
        {
            try
            {
                this.InitJobs();
                IJobDetail jobDetail = JobBuilder.Create<T>().WithIdentity(jobName, jobGroupName).Build();
                // Unlike the other builders, this job also gets para under "Runner" through Put,
                // which replaces any earlier value, while Add is used for "page".
                jobDetail.JobDataMap.Put("Runner", para);
                jobDetail.JobDataMap.Add("page", page);
                // The four branches cover no bound, start only, end only and both, each bound
                // converted by CronHelper.DateTime2DateTimeOffset. An invalid cronExpression
                // throws while building, and the method returns None.
                ITrigger trigger = !startTime.HasValue && !endTime.HasValue ? CronScheduleTriggerBuilderExtensions.WithCronSchedule(TriggerBuilder.Create().WithIdentity(triggerName ?? jobName, triggerGroupName), cronExpression).Build() : (startTime.HasValue && !endTime.HasValue ? CronScheduleTriggerBuilderExtensions.WithCronSchedule(TriggerBuilder.Create().WithIdentity(triggerName ?? jobName, triggerGroupName).StartAt(CronHelper.DateTime2DateTimeOffset(startTime.Value)), cronExpression).Build() : (!startTime.HasValue && endTime.HasValue ? CronScheduleTriggerBuilderExtensions.WithCronSchedule(TriggerBuilder.Create().WithIdentity(triggerName ?? jobName, triggerGroupName).EndAt(CronHelper.DateTime2DateTimeOffset(endTime.Value)), cronExpression).Build() : CronScheduleTriggerBuilderExtensions.WithCronSchedule(TriggerBuilder.Create().WithIdentity(triggerName ?? jobName, triggerGroupName).StartAt(CronHelper.DateTime2DateTimeOffset(startTime.Value)).EndAt(CronHelper.DateTime2DateTimeOffset(endTime.Value)), cronExpression).Build()));
                QuartzHelper._scheduler.ScheduleJob(jobDetail, trigger).Wait();
                QuartzHelper._scheduler.Start();
                // The state is read right after scheduling; any failure above falls through to
                // None.
                return QuartzHelper._scheduler.GetTriggerState(trigger.Key).Result;
            }
            catch
            {
            }
            return TriggerState.None;
        }

        public TriggerState StartJobExecuteOnce<T>(
          object page,
          string cronExpression,
          string jobName,
          object para = null,
          DateTime? startTime = null,
          DateTime? endTime = null,
          string jobGroupName = JOB_GROUP_NAME,
          string triggerName = null,
          string triggerGroupName = TRIGGER_GROUP_NAME)
          where T : IJob
        {
            try
            {
                int repeatCount = 0;
                this.InitJobs();
                IJobDetail jobDetail = JobBuilder.Create<T>().WithIdentity(jobName, jobGroupName).Build();
                jobDetail.JobDataMap.Add("page", page);
                // Repeat count 0 means exactly one fire, straight away, so the 1-second interval
                // never takes effect; the trigger has no identity, so Quartz generates its key.
                ITrigger trigger = SimpleScheduleTriggerBuilderExtensions.WithSimpleSchedule(TriggerBuilder.Create().StartNow(), x => x.WithIntervalInSeconds(1).WithRepeatCount(repeatCount)).Build();
                QuartzHelper._scheduler.ScheduleJob(jobDetail, trigger).Wait();
                QuartzHelper._scheduler.Start();
                return QuartzHelper._scheduler.GetTriggerState(trigger.Key).Result;
            }
            catch
            {
            }
            return TriggerState.None;
        }

        public TriggerState ModifyJobTime(
          string cronExpression,
          string jobName,
          string jobGroupName = JOB_GROUP_NAME,
          string triggerName = null,
          string triggerGroupName = TRIGGER_GROUP_NAME)
        {
            IJobDetail jobDetail = QuartzHelper._scheduler.GetJobDetail(new JobKey(jobName, jobGroupName)).Result;
            ITrigger trigger = QuartzHelper._scheduler.GetTrigger(new TriggerKey(triggerName ?? jobName, triggerGroupName)).Result;
            // Both the job and its trigger must exist; otherwise nothing changes and None is
            // returned.
            if (jobDetail == null || trigger == null)
                return TriggerState.None;
            // The job detail is fetched before unscheduling, because Quartz deletes a non-durable
            // job with its last trigger. ScheduleJob then adds it back with a cron trigger under
            // the same key, which drops any earlier start or end bound.
            QuartzHelper._scheduler.UnscheduleJob(trigger.Key).Wait();
            trigger = CronScheduleTriggerBuilderExtensions.WithCronSchedule(TriggerBuilder.Create().WithIdentity(trigger.Key.Name, trigger.Key.Group), cronExpression).Build();
            QuartzHelper._scheduler.ScheduleJob(jobDetail, trigger).Wait();
            return QuartzHelper._scheduler.GetTriggerState(trigger.Key).Result;
        }

        public TriggerState RemoveJob(
          string jobName,
          string jobGroupName = JOB_GROUP_NAME,
          string triggerName = null,
          string triggerGroupName = TRIGGER_GROUP_NAME)
        {
            IJobDetail jobDetail = QuartzHelper._scheduler.GetJobDetail(new JobKey(jobName, jobGroupName)).Result;
            ITrigger trigger = QuartzHelper._scheduler.GetTrigger(new TriggerKey(triggerName ?? jobName, triggerGroupName)).Result;
            if (jobDetail == null || trigger == null)
                return TriggerState.None;
            QuartzHelper._scheduler.UnscheduleJob(trigger.Key).Wait();
            // Once removed, the trigger key no longer exists, so the state returned is None.
            QuartzHelper._scheduler.DeleteJob(jobDetail.Key).Wait();
            return QuartzHelper._scheduler.GetTriggerState(trigger.Key).Result;
        }

        public TriggerState PauseJob(
          string jobName,
          string jobGroupName = JOB_GROUP_NAME,
          string triggerName = null,
          string triggerGroupName = TRIGGER_GROUP_NAME)
        {
            IJobDetail jobDetail = QuartzHelper._scheduler.GetJobDetail(new JobKey(jobName, jobGroupName)).Result;
            ITrigger trigger = QuartzHelper._scheduler.GetTrigger(new TriggerKey(triggerName ?? jobName, triggerGroupName)).Result;
            if (jobDetail == null || trigger == null)
                return TriggerState.None;
            // Pausing by job key pauses all of the job's triggers; the state is then read from the
            // trigger found above.
            QuartzHelper._scheduler.PauseJob(jobDetail.Key);
            return QuartzHelper._scheduler.GetTriggerState(trigger.Key).Result;
        }

        public TriggerState ResumeJob(
          string jobName,
          string jobGroupName = JOB_GROUP_NAME,
          string triggerName = null,
          string triggerGroupName = TRIGGER_GROUP_NAME)
        {
            IJobDetail jobDetail = QuartzHelper._scheduler.GetJobDetail(new JobKey(jobName, jobGroupName)).Result;
            ITrigger trigger = QuartzHelper._scheduler.GetTrigger(new TriggerKey(triggerName ?? jobName, triggerGroupName)).Result;
            if (jobDetail == null || trigger == null)
                return TriggerState.None;
            QuartzHelper._scheduler.ResumeJob(jobDetail.Key);
            return QuartzHelper._scheduler.GetTriggerState(trigger.Key).Result;
        }

        public TriggerState GetJobState(
          string jobName,
          string jobGroupName = JOB_GROUP_NAME,
          string triggerName = null,
          string triggerGroupName = TRIGGER_GROUP_NAME)
        {
            IJobDetail jobDetail = QuartzHelper._scheduler.GetJobDetail(new JobKey(jobName, jobGroupName)).Result;
            ITrigger trigger = QuartzHelper._scheduler.GetTrigger(new TriggerKey(triggerName ?? jobName, triggerGroupName)).Result;
            if (jobDetail == null || trigger == null)
                return TriggerState.None;
            return QuartzHelper._scheduler.GetTriggerState(trigger.Key).Result;
        }

        public void InitJobs()
        {
            // Creates the scheduler only once; StdSchedulerFactory hands it back in standby, so
            // callers still call Start.
            if (QuartzHelper._scheduler != null)
                return;
            QuartzHelper._scheduler = new global::Quartz.Impl.StdSchedulerFactory().GetScheduler().Result;
        }

        /// <summary>
        /// Starts the shared scheduler, creating it first when no call has done so yet.
        /// </summary>
        public void StartJobs()
        {
            if (QuartzHelper._scheduler != null)
            {
                QuartzHelper._scheduler.Start();
            }
            else
            {
                QuartzHelper._scheduler = new global::Quartz.Impl.StdSchedulerFactory().GetScheduler().Result;
                QuartzHelper._scheduler.Start();
            }
        }

        public void StandbyJobs()
        {
            try
            {
                // Does nothing without a scheduler or when it is already in standby; standby stops
                // firing but keeps the jobs, and Start resumes them.
                if (QuartzHelper._scheduler == null || QuartzHelper._scheduler.InStandbyMode)
                    return;
                QuartzHelper._scheduler.Standby();
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }

        public void StopJobs()
        {
            try
            {
                if (QuartzHelper._scheduler == null)
                    return;
                // Shutdown(false) does not wait for running jobs; the field then still holds the
                // shut-down instance, and RestartJobs is the method that replaces it.
                QuartzHelper._scheduler.Shutdown(false);
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }

        public void RestartJobs()
        {
            // 关闭后的调度器不能再启动，换一个新的
            QuartzHelper._scheduler.Shutdown().Wait();
            // Clearing the field lets InitJobs ask the factory for a new scheduler, which is
            // started here; with no scheduler yet, the Shutdown call above throws.
            QuartzHelper._scheduler = null;
            this.InitJobs();
            QuartzHelper._scheduler.Start();
        }

        public DateTime[] GetNextRunTime(
          string cronExpression,
          DateTime? startTime,
          DateTime? endTime,
          int number = 1)
        {
            try
            {
                // Builds the same four trigger shapes as StartJobExecuteByCron, but with no
                // identity and never scheduled, only as a template for computing times.
                ITrigger trigger = !startTime.HasValue && !endTime.HasValue ? CronScheduleTriggerBuilderExtensions.WithCronSchedule(TriggerBuilder.Create(), cronExpression).Build() : (startTime.HasValue && !endTime.HasValue ? CronScheduleTriggerBuilderExtensions.WithCronSchedule(TriggerBuilder.Create().StartAt(CronHelper.DateTime2DateTimeOffset(startTime.Value)), cronExpression).Build() : (!startTime.HasValue && endTime.HasValue ? CronScheduleTriggerBuilderExtensions.WithCronSchedule(TriggerBuilder.Create().EndAt(CronHelper.DateTime2DateTimeOffset(endTime.Value)), cronExpression).Build() : CronScheduleTriggerBuilderExtensions.WithCronSchedule(TriggerBuilder.Create().StartAt(CronHelper.DateTime2DateTimeOffset(startTime.Value)).EndAt(CronHelper.DateTime2DateTimeOffset(endTime.Value)), cronExpression).Build()));
                // With a null calendar, ComputeFireTimes returns up to `number` UTC times, and
                // fewer when EndAt cuts the series.
                System.Collections.Generic.IList<DateTimeOffset> fireTimesUtc = TriggerUtils.ComputeFireTimes(trigger as global::Quartz.Spi.IOperableTrigger, null, number).ToList();
                if (fireTimesUtc != null && fireTimesUtc.Count > 0)
                    return fireTimesUtc.Select(p => TimeZoneInfo.ConvertTimeFromUtc(p.DateTime, TimeZoneInfo.Local)).ToArray();
            }
            catch (Exception)
            {
            }
            // Null, not an empty array, covers both no fire times and an invalid expression.
            return null;
        }
    }
}
