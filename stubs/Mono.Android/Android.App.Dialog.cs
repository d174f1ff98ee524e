// Stand-in for Mono.Android's Android.App.Dialog and ProgressDialog: Show prints "[dialog] message"; Cancel (as the user's back
// key would) calls the cancel listener when the dialog is cancelable.
using System;
using Android.Content;

namespace Android.App
{
    public enum ProgressDialogStyle
    {
        Spinner = 0,
        Horizontal = 1,
    }

    public class Dialog : Java.Lang.Object, IDialogInterface
    {
        IDialogInterfaceOnCancelListener cancelListener;
        bool cancelable = true;

        public Dialog(Context context) { }

        public void SetCancelable(bool flag) => cancelable = flag;

        public void SetOnCancelListener(IDialogInterfaceOnCancelListener listener) => cancelListener = listener;

        public virtual void Show() { }

        public void Dismiss() { }

        /// <summary>
        /// Android's Dialog.cancel ignores setCancelable, which only governs the back key and
        /// outside touches. In this stub, a dialog made non-cancelable ignores Cancel and does not
        /// call its listener.
        /// </summary>
        public void Cancel()
        {
            if (!cancelable)
                return;
            cancelListener?.OnCancel(this);
            Dismiss();
        }
    }

    public class AlertDialog : Dialog
    {
        public AlertDialog(Context context) : base(context) { }

        public string Message { get; private set; }

        public void SetMessage(string message) => Message = message;
    }

    public class ProgressDialog : AlertDialog
    {
        public ProgressDialog(Context context) : base(context) { }

        public int Progress { get; set; }

        public void SetProgressStyle(ProgressDialogStyle style) { }

        public void SetProgressNumberFormat(string format) { }

        public override void Show() => Console.WriteLine("[dialog] " + Message);
    }
}
