/*
 * Adds an attached AnimatedProgress property to ProgressBar. Setting it to a percentage steps the
 * bar upward on a timer until the bar reaches that value.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace NorroTec.Core.Extension
{
    public static class AnimatedProgressExtension
    {
        static void ProgressBarProgressChanged(ProgressBar progressBar, double progress)
        {
            ViewExtensions.CancelAnimations(progressBar);

            Device.StartTimer(new TimeSpan(0, 0, 0, 0, 1), () =>
            {
                if (progressBar.Progress >= (progress / 100))
                    return false;

                // Each tick adds 0.01 and then 4%, so 0.50 becomes 0.5304. A target below the
                // current progress stops the timer at once, so the bar never moves down.
                progressBar.ProgressTo((progressBar.Progress + 0.01) * 1.04, 1, Easing.SinIn);

                return true;
            });
        }

        public static BindableProperty AnimatedProgressProperty = BindableProperty.CreateAttached("AnimatedProgress", typeof(double), typeof(ProgressBar), (double)0, BindingMode.OneWay, null, (b, o, n) => ProgressBarProgressChanged((ProgressBar)b, (double)n), null, null, null);
    }
}
