/*
 * Repeating timer built on Device.StartTimer that can be stopped and restarted. Each Start
 * replaces the running TimerHolder with a new one. Stop switches the old holder off, so its
 * platform timer ends on its next tick.
 */
using System;
using Xamarin.Forms;

namespace NorroTec.Core.Base
{
    public class Timer
    {
        private double _interval;
        private Action _callBack;

        private TimerHolder timer { get; set; }


        /// <summary>
        /// Changing the interval or callback while running restarts the timer with the new values.
        /// The constructor sets both while Enabled is false, so a new Timer does not run until
        /// Start is called.
        /// </summary>
        public double Interval { get { return _interval; } set { _interval = value; if (Enabled) Start(); } }
        public Action CallBack { get { return _callBack; } set { _callBack = value; if (Enabled) Start(); } }

        public Timer(double interval, Action callBack)
        {
            Interval = interval;
            CallBack = callBack;
        }

        public bool Enabled { get { return timer != null; } }

        public void Start()
        {
            Stop();
            timer = new TimerHolder(Interval, CallBack);
        }

        public void Stop()
        {
            if (timer != null)
            {
                timer.Stop();
                timer = null;
            }
        }

        class TimerHolder
        {
            public bool Enabled { get; set; }

            public TimerHolder(double interval, Action callBack)
            {
                Enabled = true;
                Device.StartTimer(TimeSpan.FromMilliseconds(interval), () =>
                {
                    // Returning false ends the platform timer. After Stop the callback is skipped,
                    // and the repeat ends at the next tick, up to one interval later.
                    if (Enabled) callBack();
                    return Enabled;
                });
            }

            public void Stop()
            {
                Enabled = false;
            }
        }
    }
}
