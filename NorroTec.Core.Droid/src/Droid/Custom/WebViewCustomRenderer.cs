/*
 * Renders the shared custom web view on Android: after the base renderer creates the native view,
 * it applies fixed settings, attaches a download listener, a chrome client and a web view client,
 * and loads the element's Url with an Authorization header built from its Ticket. The three nested
 * handlers each keep the element and ticket passed in at setup and route links by similar rules. A
 * monitored callback substring raises OnCallback, office and PDF links are fetched through
 * Download with the ticket, and links to another host may open in the external browser. Close
 * pages or closed windows make the element's delegate close the page.
 */
using Android.Content;
using Android.Webkit;
using Android.Widget;
using NorroTec.Core.Custom;
using NorroTec.Core.Droid.Base;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http.Headers;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(WebViewCustom), typeof(NorroTec.Core.Droid.Custom.WebViewCustomRenderer))]
namespace NorroTec.Core.Droid.Custom
{
    /// <summary>
    /// Android renderer registered by the assembly attribute for every WebViewCustom, so the shared
    /// element gets this native setup instead of the plain web view renderer's.
    /// </summary>
    public class WebViewCustomRenderer : WebViewRenderer
    {

        public WebViewCustomRenderer(Context context) : base(context)
        {
        }

        /// <summary>
        /// Configures the native view only once the base call has created Control and the new
        /// element is a WebViewCustom; for any other element, or while Control is still null, it
        /// leaves the base setup untouched.
        /// </summary>
        protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.WebView> e)
        {
            base.OnElementChanged(e);

            if (Control != null && e.NewElement is WebViewCustom)
            {
                WebViewCustom webView = (WebViewCustom)e.NewElement;

                // Clears the cache, including disk files, so a new element never starts from pages
                // or resources cached by an earlier one.
                Control.ClearCache(true);

                // Headers go only with this first LoadUrl; pages reached later by navigation do
                // not carry them, which is why the handlers below receive the ticket and pass it
                // to Download themselves.
                var headers = new Dictionary<string, string>();
                if (!string.IsNullOrEmpty(webView.Ticket))
                    headers.Add("Authorization", new AuthenticationHeaderValue("ValberioToken", webView.Ticket).ToString());

                // TextZoom is a percentage and is only overridden when the element sets one;
                // otherwise the platform default stays.
                if (webView.TextZoomAndroid.HasValue)
                    Control.Settings.TextZoom = webView.TextZoomAndroid.Value;
                Control.Settings.AllowFileAccess = true;
                Control.Settings.AllowContentAccess = true;
                Control.Settings.SetAppCacheEnabled(true);
                Control.Settings.BlockNetworkImage = false;
                Control.Settings.BlockNetworkLoads = false;
                Control.Settings.DomStorageEnabled = true;
                Control.Settings.SetGeolocationEnabled(true);
                Control.Settings.JavaScriptEnabled = true;
                // Pinch zoom stays active while the on-screen zoom buttons are hidden.
                Control.Settings.BuiltInZoomControls = true;
                Control.Settings.DisplayZoomControls = false;
                Control.Settings.LoadWithOverviewMode = true;
                // The element decides UseWideViewPort, while LoadWithOverviewMode above is always
                // on.
                Control.Settings.UseWideViewPort = webView.UseWideViewPort;
                Control.Settings.SetLayoutAlgorithm(WebSettings.LayoutAlgorithm.Normal);
                // With multiple windows turned off, target blank links and window.open do not open
                // a second native window; link handling falls to the web view client and chrome
                // client set below.
                Control.Settings.SetSupportMultipleWindows(false);
                // The listener keeps this Control so that, when ForceViewer is set, Download can
                // be handed the view to show the file in.
                Control.SetDownloadListener(new MyDownloadListener(webView, webView.Ticket, Control));
                Android.Webkit.WebView.SetWebContentsDebuggingEnabled(true);
                Control.SetWebChromeClient(new WebChromeClientCustom(webView, webView.Ticket));
                Control.SetWebViewClient(new WebViewClientCustom(webView, webView.Ticket));
                // Loads the element's Url with the header dictionary, which is empty when there is
                // no Ticket.
                Control.LoadUrl(webView.Url, headers);
            }
        }

        /// <summary>
        /// Handles responses the web view cannot display itself, for example a link that answers
        /// with a file attachment.
        /// </summary>
        public class MyDownloadListener : Java.Lang.Object, IDownloadListener
        {
            private WebViewCustom custom;
            private string ticket;
            private Android.Webkit.WebView view;

            public MyDownloadListener(WebViewCustom custom, string ticket, Android.Webkit.WebView view)
            {
                this.custom = custom;
                this.ticket = ticket;
                this.view = view;
            }

            /// <summary>
            /// Runs the host check first, then the extension check. A file that passes neither
            /// check is left unhandled.
            /// </summary>
            public void OnDownloadStart(string url, string userAgent, string contentDisposition, string mimetype, long contentLength)
            {
                var urlDown = new Java.Net.URL(url);
                var urlCustom = new Java.Net.URL(custom.Url);
                // Hosts are compared case-insensitively, so a download on the element's own host
                // is never sent out of the app, whatever the letter case.
                if (custom.OpenBrowserWithDifferentDomainLink && !urlCustom.Host.ToLower().Equals(urlDown.Host.ToLower()))
                {
                    Device.OpenUri(new System.Uri(url));
                    return;
                }

                var extensions = new HashSet<string>()
                {
                    ".doc", "docx",
                    ".xls", "xlsx",
                    ".ppt", "pptx",
                    ".pdf"
                };

                // The file name is everything after the last slash, lowercased here so the
                // extension check below ignores case; with no slash, LastIndexOf gives -1 and the
                // whole url is used.
                string fileName = url.Substring(url.LastIndexOf("/") + 1).ToLower();
                // The extension is the last four characters: "report.docx" gives "docx" and
                // "report.doc" gives ".doc", which is why the set lists both forms. Names shorter
                // than four characters give an empty string and are skipped.
                string extendsionFile = (!string.IsNullOrEmpty(fileName) && fileName.Length >= 4) ? fileName.Substring(fileName.Length - 4) : "";

                if (!string.IsNullOrEmpty(extendsionFile) && extensions.Contains(extendsionFile))
                {
                    var intent = new Android.Content.Intent(Android.Content.Intent.ActionView, Android.Net.Uri.Parse(url));
                    try
                    {
                        new Download
                        (
                            Forms.Context,
                            url,
                            custom.ForceViewer ? string.Format("{0}{1}", new Guid(), extendsionFile) : fileName,
                            ticket,
                            custom.ForceViewer ? this.view : null
                        ).Execute();
                    }
                    catch (Java.Lang.Exception err)
                    {
                        // If starting the download throws a Java exception, a short toast names
                        // the extension in upper case, for example "DOCX".
                        Toast.MakeText(Forms.Context, "No Application Available to View " + extendsionFile.ToUpper(), ToastLength.Short).Show();
                    }
                    return;
                }
            }
        }

        /// <summary>
        /// Decides which navigations stay inside the web view and reports close and finish events
        /// to the element's delegate.
        /// </summary>
        public class WebViewClientCustom : WebViewClient
        {
            private WebViewCustom custom;
            private string ticket;

            public WebViewClientCustom(WebViewCustom custom, string ticket)
            {
                this.custom = custom;
                this.ticket = ticket;
            }

#pragma warning disable CS0672 // Membro não declarado como substituição de método substituto obsoleto
            /// <summary>
            /// Checks run in a fixed order and the first match wins, so a callback URL is never
            /// treated as a document even if it ends in ".pdf". Returning true cancels loading in
            /// the web view; the final false lets the page load.
            /// </summary>
            public override bool ShouldOverrideUrlLoading(Android.Webkit.WebView view, string url)
#pragma warning restore CS0672 // Membro não declarado como substituição de método substituto obsoleto
            {
                var extensions = new HashSet<string>()
                {
                    ".doc", "docx",
                    ".xls", "xlsx",
                    ".ppt", "pptx",
                    ".pdf"
                };

                // Unlike the download listener, the name is not lowercased here, so "REPORT.PDF"
                // yields ".PDF" and is not in the set.
                string fileName = url.Substring(url.LastIndexOf("/") + 1);
                string extendsionFile = (!string.IsNullOrEmpty(fileName) && fileName.Length >= 4) ? fileName.Substring(fileName.Length - 4) : "";

                System.Uri uri = new System.Uri(url);

                // Any url containing the monitoring substring is consumed: only its query string,
                // including the leading "?", goes to OnCallback.
                if (!string.IsNullOrEmpty(custom.UrlMonitoringCallback) && url.Contains(custom.UrlMonitoringCallback))
                {
                    custom.OnCallback?.Invoke(this, uri.Query);
                    return true;
                }
                else if (!string.IsNullOrEmpty(extendsionFile) && extensions.Contains(extendsionFile))
                {
                    var intent = new Android.Content.Intent(Android.Content.Intent.ActionView, Android.Net.Uri.Parse(url));
                    try
                    {
                        new Download(
                            Forms.Context,
                            url,
                            fileName,
                            ticket,
                            null
                        ).Execute();
                    }
                    catch (Java.Lang.Exception err)
                    {
                        Toast.MakeText(Forms.Context, "No Application Available to View " + extendsionFile.ToUpper(), ToastLength.Short).Show();
                    }

                    // After a document download the delegate is asked to close the page, so the
                    // view does not stay on the link that started it.
                    if (custom.delegateWebViewCustom != null)
                        custom.delegateWebViewCustom.OnClosePage();

                    return true;
                }
                else if (!string.IsNullOrEmpty(extendsionFile) && ".pdf".Contains(extendsionFile))
                {
                    new Download(
                            Forms.Context,
                            url,
                            fileName,
                            ticket,
                            view
                    ).Execute();
                    return true;
                }
                else if (uri.Segments.LastOrDefault() == "NewsArticleRedirect.ashx" && !string.IsNullOrEmpty(uri.Query))
                {
                    // The query is passed without its leading "?": "?id=5" becomes "id=5".
                    custom.delegateWebViewCustom.OnOpenObject(NorroTec.Core.Enum.TypeOpenObjectOrigin.News, uri.Query.Substring(1));
                    return true;
                }
                else if (uri.Segments.LastOrDefault() == "LibraryDocView.aspx" && !string.IsNullOrEmpty(uri.Query))
                {
                    custom.delegateWebViewCustom.OnOpenObject(NorroTec.Core.Enum.TypeOpenObjectOrigin.Library, uri.Query.Substring(1));
                    return true;
                }
                else if (custom.OpenBrowserWithDifferentDomainLink)
                {
                    // Only reached when no earlier branch matched; same-host links fall through
                    // and load normally.
                    Java.Net.URL urlDown = new Java.Net.URL(url);
                    Java.Net.URL urlCustom = new Java.Net.URL(custom.Url);
                    if (!urlCustom.Host.ToLower().Equals(urlDown.Host.ToLower()))
                    {
                        Device.OpenUri(new System.Uri(url));
                        return true;
                    }
                }

                // Matching a close page is case-insensitive and exact on the full url; the
                // delegate closes the page, yet the method still returns false, so the load itself
                // goes ahead.
                if (custom.PagesToClose != null && custom.PagesToClose.Length != 0 && custom.PagesToClose.Any(it => it.ToLower().Equals(url.ToLower())))
                {
                    if (custom.delegateWebViewCustom != null)
                        custom.delegateWebViewCustom.OnClosePage();
                }

                return false;
            }

#pragma warning disable CS0672 // Membro não declarado como substituição de método substituto obsoleto
            /// <summary>
            /// Fires the close check for blank pages and the known close pages, then always reports
            /// OnFinishWebPage and clears the cache again.
            /// </summary>
            public override void OnPageFinished(Android.Webkit.WebView view, string url)
#pragma warning restore CS0672 // Membro não declarado como substituição de método substituto obsoleto
            {
                if (url != null && !string.IsNullOrEmpty(url))
                {
                    var urlCurrent = new System.Uri(url);
                    // Segments always holds at least the root "/" for an absolute url, so the last
                    // segment is the page name, for example "close.html".
                    string lastSegment = urlCurrent.Segments[urlCurrent.Segments.Length - 1];
                    if
                    (
                        //Controle de PAGE ABERTA COM LINK EM BRANCO - ENVIA COMANDO PARA FECHAR
                        url == "about:blank" ||

                        //Controle de PAGES ESPECIFICAS trata redirecionamento-----------------------
                        (
                            urlCurrent.Query == "" &&
                            (lastSegment.Equals("closeiframe.aspx", StringComparison.OrdinalIgnoreCase) ||
                            lastSegment.Equals("closeframe.aspx", StringComparison.OrdinalIgnoreCase) ||
                            lastSegment.Equals("close.html", StringComparison.OrdinalIgnoreCase)))
                  )
                    {
                        if (custom != null)
                            if (custom.delegateWebViewCustom != null)
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    custom.delegateWebViewCustom.OnClosePage();
                                });
                    }
                }

                if (custom.delegateWebViewCustom != null)
                    custom.delegateWebViewCustom.OnFinishWebPage();

                // Clearing after each finished page keeps no cached copy of pages that were loaded
                // with the ticket.
                view.ClearCache(true);
            }

            /// <summary>
            /// Android calls this on a background thread for every resource request, including
            /// frames, so a close page loaded inside an iframe is also seen here. The request
            /// itself is never altered.
            /// </summary>
            public override WebResourceResponse ShouldInterceptRequest(Android.Webkit.WebView view, IWebResourceRequest request)
            {
                if (request.Url != null)
                {
                    string lastSegment = request.Url.LastPathSegment;
                    // Same rule as in OnPageFinished: the page name must match and the query must
                    // be empty.
                    if (!string.IsNullOrEmpty(lastSegment) && string.IsNullOrEmpty(request.Url.Query))
                    {
                        if (lastSegment.Equals("closeiframe.aspx", StringComparison.OrdinalIgnoreCase) ||
                            lastSegment.Equals("closeframe.aspx", StringComparison.OrdinalIgnoreCase) ||
                            lastSegment.Equals("close.html", StringComparison.OrdinalIgnoreCase))
                        {
                            if (custom != null)
                                if (custom.delegateWebViewCustom != null)
                                    Device.BeginInvokeOnMainThread(() =>
                                    {
                                        custom.delegateWebViewCustom.OnClosePage();
                                    });
                        }

                    }
                }

                return base.ShouldInterceptRequest(view, request);
            }
        }

        /// <summary>
        /// Handles requests to open new windows and window close events from the page.
        /// </summary>
        public class WebChromeClientCustom : WebChromeClient
        {
            private WebViewCustom custom;
            private string ticket;

            public WebChromeClientCustom(WebViewCustom custom, string ticket)
            {
                this.custom = custom;
                this.ticket = ticket;
            }

            /// <summary>
            /// The url of the link that asked for a new window is read from the hit test result. If
            /// there is none, nothing is handled and the base result is returned.
            /// </summary>
            public override bool OnCreateWindow(Android.Webkit.WebView view, bool isDialog, bool isUserGesture, Android.OS.Message resultMsg)
            {
                try
                {
                    string url = view.GetHitTestResult().Extra;
                    if (!string.IsNullOrEmpty(url))
                    {
                        var urlDropBox = new Java.Net.URL(url);
                        var urlCustom = new Java.Net.URL(custom.Url);

                        string fileName = url.Substring(url.LastIndexOf("/") + 1);
                        // A monitored callback wins over every other rule, as in
                        // ShouldOverrideUrlLoading, but here the query is read from the Java URL,
                        // which has no leading "?".
                        if (!string.IsNullOrEmpty(custom.UrlMonitoringCallback) && url.Contains(custom.UrlMonitoringCallback))
                        {
                            custom.OnCallback?.Invoke(this, urlDropBox.Query);
                            return true;
                        }
                        else if (urlCustom.Host.Equals(urlDropBox.Host) && fileName.Contains("Download.aspx"))
                        {
                            // Downloaded here with the ticket in the Authorization header, so it is not
                            // put in a URL that the browser would keep.
                            new Download(Forms.Context, url, fileName, ticket, null).Execute();
                            return true;
                        }

                        var extensions = new HashSet<string>()
                        {
                            ".doc", "docx",
                            ".xls", "xlsx",
                            ".ppt", "pptx",
                            ".pdf"
                        };

                        // Same four-character extension rule as in the other handlers; any other
                        // link opens in the external browser instead of a new window.
                        string extendsionFile = (!string.IsNullOrEmpty(fileName) && fileName.Length >= 4) ? fileName.Substring(fileName.Length - 4) : "";
                        if (!string.IsNullOrEmpty(extendsionFile) && extensions.Contains(extendsionFile))
                        {
                            var intent = new Android.Content.Intent(Android.Content.Intent.ActionView, Android.Net.Uri.Parse(url));
                            try
                            {
                                new Download(
                                    Forms.Context,
                                    url,
                                    fileName,
                                    ticket,
                                    null
                                ).Execute();

                            }
                            catch (Java.Lang.Exception err)
                            {
                                // A Java exception while starting the download shows a short toast
                                // naming the extension in upper case.
                                Toast.MakeText(Forms.Context, "No Application Available to View " + extendsionFile.ToUpper(), ToastLength.Short).Show();
                            }
                        }
                        else
                        {
                            Device.OpenUri(new System.Uri(url));
                        }
                    }
                }
                catch (Java.Lang.Exception err)
                {
                    // Any other Java exception in this method, such as a malformed url passed to
                    // Java.Net.URL, shows a long toast and falls through to the base result.
                    Toast.MakeText(Forms.Context, "No Application Available.", ToastLength.Long).Show();
                }

                // Paths that end here, including the download and browser cases, return the base
                // result rather than true.
                return base.OnCreateWindow(view, isDialog, isUserGesture, resultMsg);
            }

            /// <summary>
            /// When the page closes its own window, the base handling runs first and then the
            /// delegate, if set, is asked to close the page.
            /// </summary>
            public override void OnCloseWindow(Android.Webkit.WebView window)
            {
                base.OnCloseWindow(window);
                if (custom.delegateWebViewCustom != null)
                    custom.delegateWebViewCustom.OnClosePage();
            }
        }
    }
}
