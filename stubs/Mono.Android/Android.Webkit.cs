// Stand-in for Mono.Android's Android.Webkit (WebView, WebSettings, WebViewClient, WebChromeClient, IDownloadListener,
// IWebResourceRequest, WebResourceResponse, MimeTypeMap). There is no browser engine: LoadUrl fetches the page with HttpClient
// (with the headers given) and keeps it in Text; a reply that is a file rather than a page goes to the download listener.
//
// Hook for a host (the text screen, tests): WebView.Navigate(url) follows a link as a tap would: it asks the WebViewClient's
// ShouldOverrideUrlLoading(view, url) first and loads the URL only when that returns false. Url, RequestHeaders and Text
// tell what was loaded.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Text.RegularExpressions;
using Android.Content;
using Android.Runtime;
using Android.Views;

namespace Android.Webkit
{
    public class WebSettings : Java.Lang.Object
    {
        public enum LayoutAlgorithm
        {
            Normal = 0,
        }

        internal WebSettings() { }

        public int TextZoom { get; set; } = 100;
        public bool AllowFileAccess { get; set; }
        public bool AllowContentAccess { get; set; } = true;
        public bool AllowUniversalAccessFromFileURLs { get; set; }
        public bool BlockNetworkImage { get; set; }
        public bool BlockNetworkLoads { get; set; }
        public bool DomStorageEnabled { get; set; }
        public bool JavaScriptEnabled { get; set; }
        public bool BuiltInZoomControls { get; set; }
        public bool DisplayZoomControls { get; set; } = true;
        public bool LoadWithOverviewMode { get; set; }
        public bool UseWideViewPort { get; set; }
        public string UserAgentString { get; set; } = "Mozilla/5.0 (Linux; Android 13) AppleWebKit/537.36 (KHTML, like Gecko) Version/4.0 Mobile Safari/537.36";

        // No cache, location, layout or windows to set up.
        public void SetAppCacheEnabled(bool flag) { }
        public void SetGeolocationEnabled(bool flag) { }
        public void SetLayoutAlgorithm(LayoutAlgorithm l) { }
        public void SetSupportMultipleWindows(bool support) { }
    }

    public interface IDownloadListener : IJavaObject
    {
        void OnDownloadStart(string url, string userAgent, string contentDisposition, string mimetype, long contentLength);
    }

    public interface IWebResourceRequest : IJavaObject
    {
        Android.Net.Uri Url { get; }
        string Method { get; }
        bool IsForMainFrame { get; }
        IDictionary<string, string> RequestHeaders { get; }
    }

    internal sealed class WebResourceRequest : Java.Lang.Object, IWebResourceRequest
    {
        internal WebResourceRequest(string url, IDictionary<string, string> headers)
        {
            Url = Android.Net.Uri.Parse(url);
            RequestHeaders = headers;
        }

        public Android.Net.Uri Url { get; }
        public string Method => "GET";
        public bool IsForMainFrame => true;
        public IDictionary<string, string> RequestHeaders { get; }
    }

    public class WebResourceResponse : Java.Lang.Object
    {
        public WebResourceResponse(string mimeType, string encoding, Stream data)
        {
            MimeType = mimeType;
            Encoding = encoding;
            Data = data;
        }

        public string MimeType { get; }
        public string Encoding { get; }
        public Stream Data { get; }
    }

    public class WebViewClient : Java.Lang.Object
    {
        public virtual bool ShouldOverrideUrlLoading(WebView view, string url) => false;

        public virtual void OnPageFinished(WebView view, string url) { }

        public virtual WebResourceResponse ShouldInterceptRequest(WebView view, IWebResourceRequest request) => null;
    }

    public class WebChromeClient : Java.Lang.Object
    {
        public virtual bool OnCreateWindow(WebView view, bool isDialog, bool isUserGesture, Android.OS.Message resultMsg) => false;

        public virtual void OnCloseWindow(WebView window) { }
    }

    public class WebView : ViewGroup
    {
        static readonly HttpClient http = new HttpClient();
        static readonly Regex attachment = new Regex(@"^\s*attachment", RegexOptions.IgnoreCase);

        IDownloadListener downloadListener;
        string lastLink;

        public WebView(Context context) : base(context) { }

        public WebSettings Settings { get; } = new WebSettings();

        public WebViewClient WebViewClient { get; private set; }

        WebChromeClient webChromeClient;

        // The URL of the page shown.
        public string Url { get; private set; }

        // The extra headers that the page shown was asked with.
        public IDictionary<string, string> RequestHeaders { get; private set; } = new Dictionary<string, string>();

        // The page shown, as text (null when it could not be read).
        public string Text { get; private set; }

        public static void SetWebContentsDebuggingEnabled(bool enabled) { }

        public void ClearCache(bool includeDiskFiles) { }

        public void SetDownloadListener(IDownloadListener listener) => downloadListener = listener;

        public void SetWebViewClient(WebViewClient client) => WebViewClient = client;

        // Pages open no windows here, so the chrome client is never called.
        public void SetWebChromeClient(WebChromeClient client) => webChromeClient = client;

        public HitTestResult GetHitTestResult() => new HitTestResult(lastLink);

        public sealed class HitTestResult : Java.Lang.Object
        {
            internal HitTestResult(string extra)
            {
                Extra = extra;
            }

            // The URL of the link last followed.
            public string Extra { get; }
        }

        public void LoadUrl(string url) => LoadUrl(url, null);

        public void LoadUrl(string url, IDictionary<string, string> additionalHttpHeaders)
        {
            var headers = new Dictionary<string, string>(additionalHttpHeaders ?? new Dictionary<string, string>());
            string text = null;
            var intercepted = WebViewClient?.ShouldInterceptRequest(this, new WebResourceRequest(url, headers));
            if (intercepted != null)
            {
                text = ReadText(intercepted.Data, intercepted.Encoding);
            }
            else if (url.StartsWith("http://", StringComparison.OrdinalIgnoreCase) || url.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
            {
                if (!Settings.BlockNetworkLoads && !Fetch(url, headers, out text))
                    return; // a download: the page shown stays
            }
            else if (url.StartsWith("file://", StringComparison.OrdinalIgnoreCase))
            {
                var path = Android.Net.Uri.Parse(url).Path;
                text = File.Exists(path) ? File.ReadAllText(path) : null;
            }
            Url = url;
            RequestHeaders = headers;
            Text = text;
            WebViewClient?.OnPageFinished(this, url);
        }

        // Loads the page shown again, with the headers it was loaded with.
        public void Reload()
        {
            if (Url != null) LoadUrl(Url, RequestHeaders);
        }

        // Shows the given page text as if loaded from baseUrl ("about:blank" when none).
        public void LoadDataWithBaseURL(string baseUrl, string data, string mimeType, string encoding, string historyUrl)
        {
            Url = baseUrl ?? "about:blank";
            RequestHeaders = new Dictionary<string, string>();
            Text = data;
            WebViewClient?.OnPageFinished(this, Url);
        }

        // Follows a link (relative links are taken against the page shown); false when the WebViewClient took it over,
        // true when the WebView loaded it (or handed a file to the download listener).
        public bool Navigate(string url)
        {
            if (Url != null && Android.Net.Uri.Parse(url).Scheme == null && System.Uri.TryCreate(Url, UriKind.Absolute, out var current))
                url = new System.Uri(current, url).ToString();
            lastLink = url;
            if (WebViewClient != null && WebViewClient.ShouldOverrideUrlLoading(this, url))
                return false;
            LoadUrl(url);
            return true;
        }

        // Reads a page into text; returns false when the reply is a file, which goes to the download listener instead.
        bool Fetch(string url, IDictionary<string, string> headers, out string text)
        {
            text = null;
            var request = new HttpRequestMessage(HttpMethod.Get, url);
            foreach (var header in headers)
                request.Headers.TryAddWithoutValidation(header.Key, header.Value);
            request.Headers.TryAddWithoutValidation("User-Agent", Settings.UserAgentString);
            HttpResponseMessage response;
            try
            {
                response = http.Send(request, HttpCompletionOption.ResponseHeadersRead);
            }
            catch (HttpRequestException)
            {
                return true; // no page: Text stays null
            }
            using (response)
            {
                var mimeType = response.Content.Headers.ContentType?.MediaType ?? "text/html";
                var disposition = response.Content.Headers.ContentDisposition?.ToString();
                if (response.IsSuccessStatusCode && ((disposition != null && attachment.IsMatch(disposition)) || !IsPage(mimeType)))
                {
                    downloadListener?.OnDownloadStart(url, Settings.UserAgentString, disposition, mimeType, response.Content.Headers.ContentLength ?? -1);
                    return false;
                }
                text = ReadText(response.Content.ReadAsStream(), response.Content.Headers.ContentType?.CharSet);
                return true;
            }
        }

        static bool IsPage(string mimeType) =>
            mimeType.StartsWith("text/", StringComparison.OrdinalIgnoreCase) || mimeType.Contains("html") || mimeType.Contains("xml") ||
            mimeType.Contains("json") || mimeType.Contains("javascript");

        static string ReadText(Stream stream, string charset)
        {
            if (stream == null)
                return null;
            Encoding encoding = Encoding.UTF8;
            try
            {
                if (!string.IsNullOrEmpty(charset))
                    encoding = Encoding.GetEncoding(charset.Trim('"'));
            }
            catch (ArgumentException) { }
            using (var reader = new StreamReader(stream, encoding))
                return reader.ReadToEnd();
        }
    }

    public class MimeTypeMap : Java.Lang.Object
    {
        static readonly Dictionary<string, string> types = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            ["pdf"] = "application/pdf",
            ["doc"] = "application/msword",
            ["docx"] = "application/vnd.openxmlformats-officedocument.wordprocessingml.document",
            ["xls"] = "application/vnd.ms-excel",
            ["xlsx"] = "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet",
            ["ppt"] = "application/vnd.ms-powerpoint",
            ["pptx"] = "application/vnd.openxmlformats-officedocument.presentationml.presentation",
            ["txt"] = "text/plain",
            ["csv"] = "text/csv",
            ["htm"] = "text/html",
            ["html"] = "text/html",
            ["xml"] = "text/xml",
            ["json"] = "application/json",
            ["zip"] = "application/zip",
            ["jpg"] = "image/jpeg",
            ["jpeg"] = "image/jpeg",
            ["png"] = "image/png",
            ["gif"] = "image/gif",
            ["bmp"] = "image/bmp",
            ["mp3"] = "audio/mpeg",
            ["m3u"] = "audio/x-mpegurl",
            ["m4a"] = "audio/mp4",
            ["wav"] = "audio/wav",
            ["mp4"] = "video/mp4",
            ["mp4v"] = "video/mp4",
            ["m4v"] = "video/x-m4v",
            ["mpg"] = "video/mpeg",
            ["mpeg"] = "video/mpeg",
            ["avi"] = "video/x-msvideo",
            ["mov"] = "video/quicktime",
            ["3gp"] = "video/3gpp",
        };

        static readonly Regex fileName = new Regex(@"^[a-zA-Z_0-9.\-()%]+$");

        MimeTypeMap() { }

        public static MimeTypeMap Singleton { get; } = new MimeTypeMap();

        public string GetMimeTypeFromExtension(string extension) =>
            extension != null && types.TryGetValue(extension, out var type) ? type : null;

        // The extension of the file that a URL names, without its query and fragment; "" when there is none.
        public static string GetFileExtensionFromUrl(string url)
        {
            if (string.IsNullOrEmpty(url))
                return "";
            int cut = url.IndexOf('#');
            if (cut >= 0) url = url.Substring(0, cut);
            cut = url.IndexOf('?');
            if (cut >= 0) url = url.Substring(0, cut);
            var name = url.Substring(url.LastIndexOf('/') + 1);
            int dot = name.LastIndexOf('.');
            if (name.Length == 0 || dot < 0 || !fileName.IsMatch(name))
                return "";
            return name.Substring(dot + 1);
        }
    }
}
