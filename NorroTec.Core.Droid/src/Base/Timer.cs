using System;
using Xamarin.Forms;

namespace NorroTec.Core.Base
{
    /// <summary>
    /// Тэймер обёртка под Xamarin.Forms
    /// </summary>
    public class Timer
    {
        private double _interval;

        /// <summary>
        /// Тэймер обёртка под Xamarin.Forms
        /// </summary>
        public double Interval
        {
            get { return _interval; }
            set
            {
                // Setting the interval on a running timer restarts it, so the next tick comes one
                // full new interval later.
                _interval = value;
                if (Enabled)
                {
                    Start();
                }
            }
        }

        private Action _callBack;

        /// <summary>
        /// Тэймер обёртка под Xamarin.Forms
        /// </summary>
        public Action CallBack
        {
            get { return _callBack; }
            set
            {
                _callBack = value;
                if (Enabled)
                {
                    Start();
                }
            }
        }

        /// <summary>
        /// Тэймер обёртка под Xamarin.Forms
        /// </summary>
        /// <param name="interval">интервал вызова функции в милисекундах</param>
        /// <param name="callBack">функция, которая вызывается любой интервал</param>
        public Timer(double interval, Action callBack)
        {
            // Enabled is still false here, so neither setter starts the timer; the caller has to
            // call Start.
            Interval = interval;
            CallBack = callBack;
        }

        /// <summary>
        /// Включен ли таймер
        /// </summary>
        public bool Enabled
        {
            get { return timer != null; }
        }


        /// <summary>
        /// Запуск таймера
        /// </summary>
        public void Start()
        {
            Stop();
            // Each start makes a new holder so a stopped holder's Device timer can never come back
            // to life.
            timer = new TimerHolder(Interval, CallBack);
        }


        /// <summary>
        /// Остановка таймера
        /// </summary>
        public void Stop()
        {
            if (timer != null)
            {
                timer.Stop();
                timer = null;
            }
        }

        TimerHolder timer;

        class TimerHolder
        {
            public TimerHolder(double interval, Action callBack)
            {
                Enabled = true;

                // Device.StartTimer keeps repeating while the callback returns true; returning
                // Enabled ends it after Stop.
                Device.StartTimer(TimeSpan.FromMilliseconds(interval), () => {
                    // The check runs before the callback, so once Stop is called no further ticks
                    // run the callback.
                    if (Enabled)
                        callBack();
                    return Enabled;
                });
            }

            public bool Enabled
            {
                get; set;
            }

            public void Stop()
            {
                Enabled = false;
            }
        }
    }
}
