/*
 * Runs registered callbacks from one shared 500 ms timer, each no more often than its own period.
 * AddTask registers a handler and returns the handle that RemoveTask takes; each tick copies the
 * list under the lock and runs due handlers on the timer thread outside it.
 */
using System;
using System.Threading;
using Fiddler;

namespace App.Interop
{
	internal class PeriodicTaskScheduler
    {
        private const int TimerPeriodMs = 500;

        private System.Threading.Timer _timer;

        private System.Collections.Generic.List<ScheduledTask> _tasks = new System.Collections.Generic.List<ScheduledTask>();

        internal PeriodicTaskScheduler()
        {
            // First tick after 500 ms and every 500 ms after, so shorter periods effectively round
            // up to the tick.
            this._timer = new System.Threading.Timer(this.OnTimerTick, null, TimerPeriodMs, TimerPeriodMs);
        }

        private void OnTimerTick(object state)
        {
            // Once the application is closing, the timer disposes itself and runs no more
            // handlers.
            if (FiddlerApplication.isClosing)
            {
                _timer.Dispose();
                return;
            }
            ScheduledTask[] snapshot;
            // Handlers run without the lock held; a task removed mid-tick can still run from this
            // snapshot.
            lock (_tasks )
            {
                snapshot = new ScheduledTask[_tasks.Count];
                _tasks.CopyTo(snapshot);
            }
            foreach (ScheduledTask task in snapshot)
            {
                // Due once strictly more than PeriodMs has passed; period 1000 with a last run at
                // 5000 runs on the first tick after 6000.
                if (Utilities.GetTickCount() > task.LastRunTick + task.PeriodMs)
                {
                    // Out of reach while the handler runs, so a later tick does not start it again.
                    task.LastRunTick = ulong.MaxValue - task.PeriodMs;
                    task.Handler();
                    task.LastRunTick = Utilities.GetTickCount();
                }
            }
        }

        internal ScheduledTask AddTask(SimpleEventHandler handler, uint periodMs)
        {
            ScheduledTask oTask = new ScheduledTask(handler, periodMs);
            lock (_tasks)
            {
                _tasks.Add(oTask);
            }
            return oTask;
        }

        internal void RemoveTask(ScheduledTask task)
        {
            if (task == null)
                return;
            lock (_tasks)
            {
                _tasks.Remove(task);
            }
        }

        internal class ScheduledTask
        {
            public ulong LastRunTick;
            public uint PeriodMs;
            public SimpleEventHandler Handler;

            public ScheduledTask(SimpleEventHandler oTask, uint iPeriod)
            {
                // Starting from creation time makes the first run wait a full period.
                this.LastRunTick = Utilities.GetTickCount();
                this.PeriodMs = iPeriod;
                this.Handler = oTask;
            }
        }
    }
}
