/*
 * Tests the QuartzHelper singleton with CountJob, which only counts its runs in a static field
 * updated by Interlocked: a cron job must fire and then be removable, and a scheduler that has
 * been initialised and restarted must still accept new jobs.
 */
using System.Threading;
using System.Threading.Tasks;
using Quartz;
using Xunit;
using ZenvaLio.Quartz;

namespace ZenvaLio.Tests
{
    public class CountJob : IJob
    {
        public static int Count;

        public Task Execute(IJobExecutionContext context)
        {
            Interlocked.Increment(ref Count);
            return Task.CompletedTask;
        }
    }

    public class TimerTests
    {
        [Fact]
        public void CronJobFiresAndIsRemoved()
        {
            var state = QuartzHelper.Instance.StartJobExecuteByCron<CountJob>(null, "0/1 * * * * ?", "timerTest1");
            Assert.Equal(TriggerState.Normal, state);
            // The cron fires every second; the loop polls up to 40 × 100 ms = 4 s for the first
            // run.
            for (int i = 0; i < 40 && Volatile.Read(ref CountJob.Count) == 0; i++)
            {
                Thread.Sleep(100);
            }
            Assert.True(CountJob.Count > 0);

            // After removal the job reports None, both from RemoveJob and from a later
            // GetJobState.
            Assert.Equal(TriggerState.None, QuartzHelper.Instance.RemoveJob("timerTest1"));
            Assert.Equal(TriggerState.None, QuartzHelper.Instance.GetJobState("timerTest1"));
        }

        [Fact]
        public void RestartedSchedulerTakesNewJobs()
        {
            QuartzHelper.Instance.InitJobs();
            QuartzHelper.Instance.RestartJobs();
            Assert.Equal(TriggerState.Normal, QuartzHelper.Instance.StartJobExecuteByCron<CountJob>(null, "0 0 0 * * ?", "timerTest2"));
            QuartzHelper.Instance.RemoveJob("timerTest2");
        }
    }
}
