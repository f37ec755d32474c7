/*
 * Quartz job that passes its own job name to the play method of the TimerListPage stored under
 * "page"; a missing or differently typed page throws and is only logged.
 */
using ZenvaLio.pages;
using Quartz;
using System;

namespace ZenvaLio.Quartz
{
    internal class PlayJob : IJob
    {
        public System.Threading.Tasks.Task Execute(IJobExecutionContext context)
        {
            string name = context.JobDetail.Key.Name;
            try
            {
                (context.JobDetail.JobDataMap.Get("page") as TimerListPage).play(name);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
            return System.Threading.Tasks.Task.CompletedTask;
        }
    }
}
