// Stand-in for the FluentScheduler library (its 5.x API shape), which no package registry here serves.
// Only what the program calls: IJob, Registry.Schedule<T>().ToRunEvery(n).Hours(), and JobManager,
// which runs each registered job on a timer at its interval until Stop().
using System;
using System.Collections.Generic;
using System.Threading;

namespace FluentScheduler
{
    public interface IJob
    {
        void Execute();
    }

    public class Schedule
    {
        internal Func<IJob> CreateJob;
        internal int Every;
        internal TimeSpan Interval;

        public Schedule ToRunEvery(int interval)
        {
            Every = interval;
            return this;
        }

        public void Hours()
        {
            Interval = TimeSpan.FromHours(Every);
        }
    }

    public class Registry
    {
        internal readonly List<Schedule> Schedules = new List<Schedule>();

        public Schedule Schedule<T>() where T : IJob, new()
        {
            var schedule = new Schedule { CreateJob = () => new T() };
            Schedules.Add(schedule);
            return schedule;
        }
    }

    public static class JobManager
    {
        private static readonly List<Timer> timers = new List<Timer>();

        public static void Initialize(Registry registry)
        {
            lock (timers)
            {
                foreach (Schedule schedule in registry.Schedules)
                {
                    if (schedule.Interval <= TimeSpan.Zero)
                        continue;
                    Schedule s = schedule;
                    timers.Add(new Timer(_ => Run(s), null, s.Interval, s.Interval));
                }
            }
        }

        public static void Stop()
        {
            lock (timers)
            {
                foreach (Timer timer in timers)
                    timer.Dispose();
                timers.Clear();
            }
        }

        private static void Run(Schedule schedule)
        {
            // A job that throws is dropped silently in this stub, whereas FluentScheduler raises
            // its JobManager.JobException event.
            try
            {
                schedule.CreateJob().Execute();
            }
            catch (Exception)
            {
            }
        }
    }
}
