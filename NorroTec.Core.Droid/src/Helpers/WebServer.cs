/*
 * Small HTTP server over HttpListener. The constructor registers the prefixes and starts listening
 * at once. Run then loops on a thread-pool thread, passing each request to the responder delegate
 * and writing the returned bytes as the response body. Stop stops and closes the listener, which
 * ends that loop.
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
        private readonly Func<HttpListenerRequest, Task<byte[]>> _responderMethod;

        /// <summary>
        /// Needs at least one prefix and a non-null responder. Listening starts here, so requests
        /// can queue before Run is called.
        /// </summary>
        public WebServer(string[] prefixes, Func<HttpListenerRequest, Task<byte[]>> method)
        {
            if (!HttpListener.IsSupported)
                throw new NotSupportedException(
                    "Needs Windows XP SP2, Server 2003 or later.");

            // URI prefixes are required,
            // for example "http://localhost:8080/index/".
            if (prefixes == null ||
                prefixes.Length == 0)
                throw new ArgumentException("prefixes");

            // A responder method is required
            if (method == null)
                throw new ArgumentException("method");

            foreach (string s in prefixes)
                _listener.Prefixes.Add(s);

            _responderMethod = method;
            _listener.Start();
        }

        /// <summary>
        /// Same as the main constructor, with the arguments in the other order so prefixes can be
        /// passed as a params list.
        /// </summary>
        public WebServer(Func<HttpListenerRequest, Task<byte[]>> method, params string[] prefixes) : this(prefixes, method)
        {
        }

        public void Run()
        {
            ThreadPool.QueueUserWorkItem(async (o) =>
            {

                try
                {
                    // GetContext blocks until a request arrives, and the responder is awaited
                    // before the next GetContext, so requests are served one at a time.
                    while (_listener.IsListening)
                    {
                        var ctx = _listener.GetContext();
                        // Any error from the responder is swallowed, including a null result
                        // failing at data.Length. The finally block still closes the output
                        // stream, so the client gets a response with no body or only part of one.
                        try
                        {
                            var dataProcess = _responderMethod(ctx.Request);
                            var data = await dataProcess;
                            ctx.Response.ContentLength64 = data.Length;
                            ctx.Response.OutputStream.Write(data, 0, data.Length);
                        }
                        catch (Exception)
                        {
                        }
                        finally
                        {
                            ctx.Response.OutputStream.Close();
                        }
                    }
                }
                catch (Exception)
                {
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
            _listener.Close();
        }
    }
}
