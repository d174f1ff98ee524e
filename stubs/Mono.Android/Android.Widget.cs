// Stand-in for Mono.Android's Android.Widget (TextView, EditText, Button, CompoundButton, RadioButton, ImageView, ProgressBar,
// Toast): plain views holding what is set; Toast.Show prints "[toast] text".
using System;
using Android.Content;
using Android.Graphics;
using Android.Text;
using Android.Text.Method;
using Android.Views;

namespace Android.Widget
{
    public class TextView : View
    {
        string text = "";
        Java.Lang.ICharSequence formatted;

        public TextView(Context context) : base(context) { }

        public string Text
        {
            get => text;
            set
            {
                text = value ?? "";
                formatted = null;
            }
        }

        // Styled text (Html.FromHtml); Text then reads its plain characters.
        public Java.Lang.ICharSequence TextFormatted
        {
            get => formatted ?? new SpannedString(text);
            set
            {
                text = value?.ToString() ?? "";
                formatted = value;
            }
        }

        public TextUtils.TruncateAt? Ellipsize { get; set; }

        public int MaxLines { get; private set; } = int.MaxValue;

        public void SetMaxLines(int maxLines) => MaxLines = maxLines;

        public bool LinksClickable { get; set; } = true;

        public IMovementMethod MovementMethod { get; set; }

        public GravityFlags Gravity { get; set; }
    }

    public class EditText : TextView
    {
        public EditText(Context context) : base(context) { }
    }

    public class Button : TextView
    {
        public Button(Context context) : base(context) { }
    }

    public abstract class CompoundButton : Button
    {
        bool isChecked;

        protected CompoundButton(Context context) : base(context) { }

        // Raised when Checked changes value.
        public event EventHandler<CheckedChangeEventArgs> CheckedChange;

        public bool Checked
        {
            get => isChecked;
            set
            {
                if (isChecked == value)
                    return;
                isChecked = value;
                CheckedChange?.Invoke(this, new CheckedChangeEventArgs(value));
            }
        }

        public class CheckedChangeEventArgs : EventArgs
        {
            public CheckedChangeEventArgs(bool isChecked)
            {
                IsChecked = isChecked;
            }

            public bool IsChecked { get; }
        }
    }

    public class RadioButton : CompoundButton
    {
        public RadioButton(Context context) : base(context) { }
    }

    public class ImageView : View
    {
        public ImageView(Context context) : base(context) { }

        public ColorFilter ColorFilter { get; private set; }

        public void SetColorFilter(ColorFilter cf) => ColorFilter = cf;

        public void ClearColorFilter() => ColorFilter = null;
    }

    public class ProgressBar : View
    {
        public ProgressBar(Context context) : base(context) { }

        /// <summary>
        /// Any value is stored as given here, unlike Android's ProgressBar, which clamps progress
        /// to its range (0 to 100 by default).
        /// </summary>
        public int Progress { get; set; }
    }

    public enum ToastLength
    {
        Short = 0,
        Long = 1,
    }

    public class Toast : Java.Lang.Object
    {
        Toast(string text, ToastLength duration)
        {
            Text = text;
            Duration = duration;
        }

        public string Text { get; }

        public ToastLength Duration { get; }

        /// <summary>
        /// The context is ignored here, whereas Android uses it to build the toast's view.
        /// </summary>
        public static Toast MakeText(Context context, string text, ToastLength duration) => new Toast(text, duration);

        public void Show() => Console.WriteLine("[toast] " + Text);
    }
}
