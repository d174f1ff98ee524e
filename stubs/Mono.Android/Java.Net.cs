// Stand-in for Mono.Android's Java.Net (URL, HttpURLConnection, MalformedURLException): real HTTP through HttpClient.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;

namespace Java.Net
{
    public class MalformedURLException : Java.IO.IOException
    {
        public MalformedURLException(string message) : base(message) { }
    }

    public enum HttpStatus
    {
        Ok = 200,
        NotFound = 404,
        InternalError = 500,
    }

    public sealed class URL : Java.Lang.Object
    {
        readonly System.Uri uri;

        public URL(string spec)
        {
            if (spec == null || !System.Uri.TryCreate(spec, UriKind.Absolute, out uri))
                throw new MalformedURLException("no protocol: " + spec);
            switch (uri.Scheme)
            {
                case "http":
                case "https":
                case "file":
                case "ftp":
                case "jar":
                    break;
                default:
                    throw new MalformedURLException("unknown protocol: " + uri.Scheme);
            }
        }

        public string Host => uri.Host;

        // null when the URL has no query, as in Java.
        public string Query => uri.Query.Length == 0 ? null : uri.Query.Substring(1);

        public URLConnection OpenConnection()
        {
            // Only http and https get a connection here; Java also opens file, ftp and jar URLs.
            if (uri.Scheme == "http" || uri.Scheme == "https")
                return new HttpURLConnection(this);
            throw new Java.IO.IOException("no connection for protocol " + uri.Scheme);
        }

        internal System.Uri Uri => uri;

        public override string ToString() => uri.OriginalString;
    }

    public abstract class URLConnection : Java.Lang.Object
    {
        protected URLConnection(URL url)
        {
            Url = url;
        }

        public URL Url { get; }

        public abstract void Connect();
    }

    public class HttpURLConnection : URLConnection
    {
        static readonly HttpClient client = new HttpClient();

        readonly List<KeyValuePair<string, string>> headers = new List<KeyValuePair<string, string>>();
        HttpResponseMessage response;

        internal HttpURLConnection(URL url) : base(url) { }

        /// <summary>
        /// Any string is accepted here, even after Connect, while Java's setRequestMethod throws
        /// ProtocolException for a method HTTP does not allow or once the connection is made.
        /// </summary>
        public string RequestMethod { get; set; } = "GET";

        /// <summary>
        /// After Connect a header is still stored but never sent, whereas Java's setRequestProperty
        /// throws IllegalStateException once connected.
        /// </summary>
        public void SetRequestProperty(string key, string value)
        {
            headers.RemoveAll(h => string.Equals(h.Key, key, StringComparison.OrdinalIgnoreCase));
            headers.Add(new KeyValuePair<string, string>(key, value));
        }

        public override void Connect()
        {
            if (response != null)
                return;
            var request = new HttpRequestMessage(new HttpMethod(RequestMethod), Url.Uri);
            foreach (var header in headers)
                request.Headers.TryAddWithoutValidation(header.Key, header.Value);
            try
            {
                response = client.Send(request, HttpCompletionOption.ResponseHeadersRead);
            }
            catch (HttpRequestException e)
            {
                throw new Java.IO.IOException(e.Message, e);
            }
        }

        public HttpStatus ResponseCode
        {
            get
            {
                Connect();
                return (HttpStatus)(int)response.StatusCode;
            }
        }

        // -1 when the server sent no length.
        public int ContentLength
        {
            get
            {
                Connect();
                var length = response.Content.Headers.ContentLength;
                return length.HasValue && length.Value <= int.MaxValue ? (int)length.Value : -1;
            }
        }

        // As in Java, an error status has no input stream.
        public Stream InputStream
        {
            get
            {
                var code = (int)ResponseCode;
                if (code == 404 || code == 410)
                    throw new Java.IO.FileNotFoundException(Url.ToString());
                if (code >= 400)
                    throw new Java.IO.IOException($"Server returned HTTP response code: {code} for URL: {Url}");
                return response.Content.ReadAsStream();
            }
        }
    }
}
