/*
 * Serves HTTP requests inside the app. The constructor registers the URL prefixes and starts the
 * HttpListener. Run then answers requests on a thread-pool thread: it passes each request to the
 * supplied async responder and writes back the bytes that the responder returns. Stop ends the
 * loop and releases the listener.
 */
using System;
using System.Net;
using System.Threading;
using System.Threading.Tasks;

namespace NorroTec.Core.Helpers
{
    public class WebServer
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly Func<HttpListenerRequest, Task<Byte[]>> _responderMethod;

        public WebServer(string[] prefixes, Func<HttpListenerRequest, Task<Byte[]>> method)
        {
            if (!HttpListener.IsSupported)
                throw new NotSupportedException(
                    "Needs Windows XP SP2, Server 2003 or later.");

      
            if (prefixes == null || prefixes.Length == 0)
                throw new ArgumentException("prefixes");

       
            if (method == null)
                throw new ArgumentException("method");

            foreach (string s in prefixes)
                _listener.Prefixes.Add(s);

            _responderMethod = method;
            // Listening begins here, before Run is called.
            _listener.Start();
        }

        /// <summary>
        /// Same as the main constructor with the arguments in the other order, so the prefixes can
        /// be listed inline.
        /// </summary>
        public WebServer(Func<HttpListenerRequest, Task<Byte[]>> method, params string[] prefixes) : this(prefixes, method) { }

        public void Run()
        {
            ThreadPool.QueueUserWorkItem(async (o) =>
            {
                try
                {
                    while (_listener.IsListening)
                    {
                        // Blocks until a request arrives. After Stop it throws, and the outer
                        // catch then ends the loop.
                        HttpListenerContext ctx = _listener.GetContext();
                        try
                        {
                            var rstRespose = _responderMethod.Invoke(ctx.Request);

                            var buf = await rstRespose;

                            // Setting the length before writing makes the response go out with a
                            // Content-Length header rather than chunked.
                            ctx.Response.ContentLength64 = buf.Length;
                            ctx.Response.OutputStream.Write(buf, 0, buf.Length);

                        }
                        catch (Exception)
                        {
                            // A failed request is answered with 500 and the loop continues.
                            try { ctx.Response.StatusCode = 500; } catch (InvalidOperationException) { }
                        }
                        finally
                        {
                            // Closing the output stream completes the response for this request,
                            // whether it succeeded or failed.
                            ctx.Response.OutputStream.Close();
                        }
                    }
                }
                catch (Exception)
                {
                    // we will ignore this as this usually happens when we stop the listener
                }
            });
        }

        public bool IsRunning()
        {
            return _listener.IsListening;
        }

        public void Stop()
        {
            _listener.Stop();
            // A closed listener cannot be restarted, so a stopped WebServer must be replaced by a
            // new instance.
            _listener.Close();
        }
    }
}
