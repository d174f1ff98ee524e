/*
 * Downloads one file over HTTP with an Authorization header built from a ticket, saves it under
 * the app's personal folder and then opens it. It runs as an AsyncTask: OnPreExecute shows a
 * cancelable progress dialog, RunInBackground streams the response to disk and returns a status
 * code, and OnPostExecute turns that code into a toast. On success it either hands the file to an
 * external app through a FileProvider URI or loads it into a given WebView's bundled PDF viewer.
 * The saved path passes from the background step to the completion step through fullPath, and
 * cancelling the dialog cancels the task through ProgressDialogCancel.
 */
using Android.App;
using System;
using System.Net.Http.Headers;
using System.IO;
using Android.Webkit;
using Xamarin.Forms;
using Android.OS;
using Environment = System.Environment;
using Uri = Android.Net.Uri;
using File = System.IO.File;
using AndroidX.Core.Content;
using MimeTypeMap = Android.Webkit.MimeTypeMap;
using Xamarin.Essentials;
using Android.Widget;
using Android.Content;
using File2 = Java.IO.File;
using Android.Content.Res;

namespace NorroTec.Core.Droid.Base
{
    /// <summary>
    /// The int result is a status code: 0 for success, -2 for a URL or I/O error, -3 for a non-200
    /// response and -4 for a cancel while reading.
    /// </summary>
    public class Download : AsyncTask<string, int, int>
    {
        ProgressDialog mProgressDialog;
        Context context;
        string urlDownload;
        string fileName;
        /// <summary>
        /// Set in RunInBackground once the output file is known and read in OnPostExecute; it stays
        /// null if the task stops before that point.
        /// </summary>
        string fullPath;
        string ticket;
        /// <summary>
        /// When set, a finished download is shown inside this WebView instead of in an external
        /// app.
        /// </summary>
        Android.Webkit.WebView view;

        public Download(Context context, string url, string filename, string ticket, Android.Webkit.WebView view)
        {
            this.context = context;
            this.urlDownload = url;
            // Percent escapes and spaces become underscores. "%20" is replaced first so that it
            // becomes a single underscore: "my%20file.pdf" gives "my_file.pdf", and "a b%c.pdf"
            // gives "a_b_c.pdf".
            this.fileName = filename.Replace("%20", "_").Replace("%", "_").Replace(" ", "_");
            this.ticket = ticket;
            this.view = view;
        }
        #region METODOS SOBRESCRITOS
        protected override void OnPreExecute()
        {
            this.mProgressDialog = new ProgressDialog(this.context);
            this.mProgressDialog.SetMessage(string.Format("Baixando '{0}'", this.fileName));
            this.mProgressDialog.SetCancelable(true);
            // A null number format hides the byte counter and leaves only the percentage bar.
            this.mProgressDialog.SetProgressNumberFormat(null);
            this.mProgressDialog.Progress = 0;
            this.mProgressDialog.SetProgressStyle(ProgressDialogStyle.Horizontal);
            // Cancelling the dialog calls Cancel(true) on this task, which the read loop polls
            // through IsCancelled.
            this.mProgressDialog.SetOnCancelListener(new ProgressDialogCancel(this.context, this));
            this.mProgressDialog.Show();
        }

        protected override int RunInBackground(params string[] TParams)
        {
            try
            {
                Java.Net.URL url = new Java.Net.URL(this.urlDownload);
                Java.Net.HttpURLConnection conn = (Java.Net.HttpURLConnection)url.OpenConnection();
                conn.RequestMethod = "GET";
                // AuthenticationHeaderValue formats the header as the scheme name, a space, then
                // the ticket.
                conn.SetRequestProperty("Authorization", new AuthenticationHeaderValue("ValberioToken", ticket).ToString());
                conn.Connect();

                var responseCode = (int)conn.ResponseCode;

                // Any status other than 200, even another 2xx code, ends the task with -3 before
                // any file is created.
                if (responseCode != 200)
                {
                    return -3;
                }

                // The file is written to the folder returned for SpecialFolder.Personal, which is
                // created first if it is absent. An existing file with the same name is
                // overwritten.
                string sdCardDir = Environment.GetFolderPath(Environment.SpecialFolder.Personal);

                if (!Directory.Exists(sdCardDir))
                    Directory.CreateDirectory(sdCardDir);

                File2 outputFile = new File2(sdCardDir, this.fileName);
                this.fullPath = outputFile.AbsolutePath;

                Java.IO.FileOutputStream fos = new Java.IO.FileOutputStream(outputFile);
                Stream input = conn.InputStream;

                int fileLength = conn.ContentLength;
                int total = 0;

                // Reads in 1 KB chunks until Read returns 0. It checks for cancellation before
                // each write, so a cancel stops the task within one chunk.
                byte[] buffer = new byte[1024];
                int bufferLength = input.Read(buffer, 0, buffer.Length);
                while (bufferLength > 0)
                {
                    if (IsCancelled)
                    {
                        return -4;
                    }
                    fos.Write(buffer, 0, bufferLength);
                    total += bufferLength;
                    // Progress is the percentage of ContentLength received so far; for example,
                    // 512 of 2048 bytes gives 25.
                    this.OnProgressUpdate((int)(100.0 * total / fileLength));
                    bufferLength = input.Read(buffer, 0, buffer.Length);
                }
                fos.Close();

                return 0;
            }
            catch (Java.Net.MalformedURLException ex)
            {
                // Only URL and I/O errors are caught. Their message is toasted on the main thread
                // because this code runs in the background, and the task then falls through to -2.
                Device.BeginInvokeOnMainThread(() =>
                {
                    Toast.MakeText(this.context, ex.Message, ToastLength.Long).Show();
                });
            }
            catch (Java.IO.IOException ex)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    Toast.MakeText(this.context, ex.Message, ToastLength.Long).Show();
                });
            }

            return -2;
        }

        protected override void OnProgressUpdate(params int[] values)
        {
            mProgressDialog.Progress = values[0];
        }

        protected override void OnPostExecute(int result)
        {
            string msg = "";
            // Cancellation is checked first, so a cancelled task reports that it was cancelled
            // whatever code it returned.
            if (IsCancelled || result == -4)
            {
                msg = "Cancelado!";
            }
            else if (result == -3)
            {
                msg = "Conteúdo não disponível para download";
            }
            else if (result == -2)
            {
                msg = "Um erro ocorreu durante o download";
            }
            else if (result == -1)
            {
                msg = "Não foi possível criar o arquivo no diretório padrão de download";
            }

            // Any failure or cancellation dismisses the dialog, shows the message and skips the
            // open step.
            if (IsCancelled || result < 0)
            {
                this.mProgressDialog.Dismiss();
                Toast.MakeText(this.context, msg, ToastLength.Long).Show();
                return;
            }

            msg = string.Format("Arquivo '{0}' carregado!", this.fullPath);
            if (view == null)
            {

                try
                {

                    MimeTypeMap mime = MimeTypeMap.Singleton;
                    // The extension is the text after the last dot, so "report.pdf" gives "pdf".
                    // With no dot, it falls back to the extension MimeTypeMap extracts from the
                    // full path.
                    string extension = fileName.LastIndexOf(".") == -1 ? "" : fileName.Substring(fileName.LastIndexOf(".") + 1);
                    string mimeType = mime.GetMimeTypeFromExtension((extension == null || extension.Trim().Equals("")) ? MimeTypeMap.GetFileExtensionFromUrl(this.fullPath) : extension.Trim());

                    Android.Content.Intent i = new Android.Content.Intent();
                    i.SetFlags(ActivityFlags.NewTask);
                    i.SetFlags(ActivityFlags.GrantReadUriPermission);
                    i.SetAction(Intent.ActionView);
                    var file2 = new Java.IO.File(this.fullPath);
                    // A content URI from the app's FileProvider lets the receiving app read a file
                    // in private storage. GetUriForFile needs a provider registered under the
                    // package name plus ".fileprovider".
                    Android.Net.Uri apkURI = AndroidX.Core.Content.FileProvider.GetUriForFile(
                                  this.context,
                                  context.PackageName + ".fileprovider",
                                  file2);

                    i.SetDataAndType(apkURI, mimeType);
                    this.context.StartActivity(i);
                }
                catch (System.Exception err)
                {
                    // If no app handles the intent or the URI cannot be built, the error message
                    // replaces the success message in the toast.
                    msg = err.Message;
                }
            }
            else
            {
                // File URLs need universal access so the bundled pdf.js viewer page can read the
                // downloaded file named in its file query parameter.
                view.Settings.AllowUniversalAccessFromFileURLs = true;
                view.LoadUrl(string.Format("file:///android_asset/pdfjs/web/viewer.html?file={0}", new Java.IO.File(this.fullPath).AbsolutePath));
            }

            this.mProgressDialog.Dismiss();
            Toast.MakeText(this.context, msg, ToastLength.Long).Show();
        }
        #endregion

        /// <summary>
        /// Cancel listener for the progress dialog. It holds the task and cancels it with
        /// interruption allowed.
        /// </summary>
        public class ProgressDialogCancel : Java.Lang.Object, IDialogInterfaceOnCancelListener
        {
            Context _context;

            private readonly Download _activity;

            public ProgressDialogCancel(Context context, Download activity)
            {

                this._context = context;

                this._activity = activity;

            }

            public void OnCancel(IDialogInterface dialog)
            {

                this._activity.Cancel(true);

            }
        }
    }
}
