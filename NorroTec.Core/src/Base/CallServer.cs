/*
 * Sends requests to a configured server's REST API and can cache their JSON answers in a local
 * SQLite table for offline use. The synchronous Execute builds the path from the instance,
 * serviceUrl, controller and method. It shares one static HttpClient, retries up to three times
 * with growing timeouts, and stores or reads cached responses when offlineAccess is on.
 * ExecutePostAsync is a separate async path that creates a new client for each attempt and never
 * touches the cache. GetParameters builds GET query strings, and CloseConnection disposes the
 * shared client so the next Execute creates a new one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using NorroTec.Core;
using NorroTec.Core.Base;
using NorroTec.Core.Model;
using NorroTec.Core.Resource;
using SQLite;
using Xamarin.Essentials;

namespace NorroTec.Core.Base
{
    /// <summary>
    /// Subclasses set controller, server and the offline flags before calling Execute or
    /// ExecutePostAsync, because both read them to build the URL.
    /// </summary>
    public class CallServer
    {
        /// <summary>
        /// Static, so every CallServer instance and subclass uses this one client until
        /// CloseConnection disposes it or Execute replaces it.
        /// </summary>
        protected static System.Net.Http.HttpClient httpClient;
        /// <summary>
        /// When true, successful Execute responses are saved to SQLite, and without internet
        /// Execute answers from that cache instead of throwing.
        /// </summary>
        protected bool offlineAccess { get; set; }
        /// <summary>
        /// Only matters offline: when true, a cache miss returns null instead of throwing
        /// NotConnected.
        /// </summary>
        protected bool ignoreOfflineResponse { get; set; }
        /// <summary>
        /// Path segment after serviceUrl, e.g. controller "Course" gives "api/Course/{method}".
        /// </summary>
        protected string controller { get; set; }
        protected string serviceUrl = "api";
        /// <summary>
        /// Supplies the Http and Https base addresses and the optional Instance path prefix.
        /// </summary>
        protected Model.Server server { get; set; }

        /// <summary>
        /// Plain http, with the ticket when given.
        /// </summary>
        protected string Execute(string method, Dictionary<string, string> parameters, string ticket = null)
        {
            // Sends a GET over the server's Http address, with no JSON body.
            return Execute(method, parameters, ticket, false);
        }

        /// <summary>
        /// Returns the response body, or null on 404 or on an offline cache miss when
        /// ignoreOfflineResponse is set; other failures end in ExceptionBase.
        /// </summary>
        protected string Execute(string method, Dictionary<string, string> parameters, string ticket, bool isHttps, bool isPost = false, string jsonparameters = null)
        {
            int nTry = 0;
            int maxTry = 2;
            // Indexed by nTry, so attempts 0, 1 and 2 get 45, 80 and 120 seconds; maxTry 2 allows
            // three attempts in all.
            int[] timeout = new int[] { 45, 80, 120 };

            if(httpClient != null) {

                // If the shared client was built for another address, e.g. Https while this call
                // wants Http, it is disposed so the block below rebuilds it for this call.
                if(httpClient.BaseAddress != new Uri(isHttps ? this.server.Https : this.server.Http)){
                    CloseConnection();
                }

            }

            if (httpClient == null)
            {
                httpClient = new HttpClient { Timeout = TimeSpan.FromSeconds(timeout[nTry])};

                httpClient.BaseAddress = new Uri(isHttps ? this.server.Https : this.server.Http);
                // These defaults are set only when the client is created, so later calls reuse
                // them.
                httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json", 0));

            }

            // The Authorization header goes with each request, not on the shared client: calls on
            // other threads use the same client at the same time.
            AuthenticationHeaderValue authorization = string.IsNullOrEmpty(ticket) ? null : new AuthenticationHeaderValue("PerformaToken", ticket);


            // Without internet no request is sent; the else branch answers from the cache or
            // throws.
            if (Connectivity.NetworkAccess == NetworkAccess.Internet)
            {

                // http request
                while (nTry <= maxTry)
                {
                    try
                    {
                       // With Instance "x" and controller "Course", the path becomes
                       // "/x/api/Course/GetX"; with no Instance it is "api/Course/GetX", relative
                       // to BaseAddress.
                       var applicationInstance = string.IsNullOrEmpty(this.server.Instance) ? "" : $"/{this.server.Instance}/";
                        HttpResponseMessage response;
                        if (isPost)
                        {
                            // A JSON body takes precedence over the form parameters, and with
                            // neither the POST has no content.
                            var content = jsonparameters == null ? (
                                            (parameters == null) ? null : new FormUrlEncodedContent(parameters)
                                        ) : (HttpContent)new StringContent(jsonparameters, Encoding.UTF8, "application/json");
                            // A new HttpRequestMessage is built on every attempt, because a
                            // request message cannot be sent twice.
                            response = httpClient.SendAsync(new HttpRequestMessage(HttpMethod.Post, $"{applicationInstance}{serviceUrl}/{controller}/{method}") { Content = content, Headers = { Authorization = authorization } }).Result;
                        }
                        else
                        {

                            response = httpClient.SendAsync(new HttpRequestMessage(HttpMethod.Get, $"{applicationInstance}{serviceUrl}/{controller}/{method}{GetParameters(parameters)}") { Headers = { Authorization = authorization } }).Result;
                            
                        }


                        if (response.IsSuccessStatusCode)
                        {
                            string JSon = response.Content.ReadAsStringAsync().Result;

                            // Only successful bodies are cached, so a failed or 404 call never
                            // overwrites a stored entry.
                            if (offlineAccess)
                            {
                                ServerResponse serverResponse = new ServerResponse();
                                // The cache key is the controller, the method, its parameters and
                                // the ticket, e.g. "Course/GetX|a=1;b=2|ticket", so each user and
                                // controller has its own entry. The key depends on dictionary order.
                                serverResponse.MethodAndParameters = controller + "/" + method + "|" + (parameters == null ? "" : String.Join(";", parameters.Select(x => x.Key + "=" + x.Value).ToArray())) + "|" + ticket;
                                serverResponse.Result = JSon;
                                
                                SaveReturn(serverResponse);
                            }
                            return JSon;
                        }
                        else
                        {
                            // A 404 returns null at once, without retrying or throwing.
                            if (response.StatusCode == HttpStatusCode.NotFound)
                                return null;
                            else
                            {
                                // Other error statuses retry after one second on the same client,
                                // so the first timeout stays in force; after the third attempt
                                // they throw with the numeric status.
                                if (nTry < maxTry)
                                {
                                    nTry++;

                                    // Shows the retry count on the loading screen through a static
                                    // property shared by all pages.
                                    ContentPageBase.LoadingText = Utility.GetTryWaitText(nTry);
                                    Task.Delay(1000).Wait();

                                    continue;
                                }
                                else
                                    throw new ExceptionBase(string.Format(AppResource.ConnectionErrorWithRequestStatus, Environment.NewLine, (int)response.StatusCode));
                            }
                        }
                    }
                    catch (ExceptionBase ex)
                    {
                        // Rethrows the final status error, which would otherwise be caught by the
                        // general handler below and retried.
                        throw ex;
                    }
                    catch (System.InvalidOperationException ex) {
                        // HttpClient.Timeout cannot be changed once a client has sent a request,
                        // so a retry replaces the client to use the next, longer timeout.
                        if (nTry < maxTry)
                        {
                            nTry++;

                            CloseConnection();
                            httpClient = new HttpClient { Timeout = TimeSpan.FromSeconds(timeout[nTry])};

                            httpClient.BaseAddress = new Uri(isHttps ? this.server.Https : this.server.Http);
                            httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json", 0));

                            if (!string.IsNullOrEmpty(ticket))
                            {
                                AuthenticationHeaderValue authenticationHeaderValue = new AuthenticationHeaderValue("PerformaToken", ticket);
                                httpClient.DefaultRequestHeaders.Authorization = authenticationHeaderValue;
                            }
                            else
                            {
                                httpClient.DefaultRequestHeaders.Authorization = null;
                            }

                            ContentPageBase.LoadingText = Utility.GetTryWaitText(nTry);
                            Task.Delay(1000).Wait();
                            continue;
                        }
                        else
                            throw new ExceptionBase(AppResource.ConnectionError, ex);
                    }
                    catch (Exception ex)
                    {
                        // Timeouts surface here as TaskCanceledException and network faults as
                        // HttpRequestException; both rebuild the client and retry like the branch
                        // above.
                        if (nTry < maxTry)
                        {
                            nTry++;

                            CloseConnection();
                            httpClient = new HttpClient { Timeout = TimeSpan.FromSeconds(timeout[nTry]) };

                            httpClient.BaseAddress = new Uri(isHttps ? this.server.Https : this.server.Http);
                            httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json", 0));

                            if (!string.IsNullOrEmpty(ticket))
                            {
                                AuthenticationHeaderValue authenticationHeaderValue = new AuthenticationHeaderValue("PerformaToken", ticket);
                                httpClient.DefaultRequestHeaders.Authorization = authenticationHeaderValue;
                            }
                            else
                            {
                                httpClient.DefaultRequestHeaders.Authorization = null;
                            }
                            ContentPageBase.LoadingText = Utility.GetTryWaitText(nTry);
                            Task.Delay(1000).Wait();
                            continue;
                        }
                        else
                            throw new ExceptionBase(AppResource.ConnectionError, ex);
                    }                    
                }

            }
            else
            {
                // The lookup key is built exactly as when saving, so a hit needs the same
                // controller, method, parameter order and ticket.
                if (offlineAccess)
                {
                    ServerResponse serverResponse = new ServerResponse();
                    serverResponse.MethodAndParameters = controller + "/" + method + "|" + (parameters == null ? "" : String.Join(";", parameters.Select(x => x.Key + "=" + x.Value).ToArray())) + "|" + ticket;

                    string JSon = GetReturn(serverResponse);
                    // A cache miss throws unless ignoreOfflineResponse is set, in which case the
                    // caller gets null.
                    if (JSon == null && !this.ignoreOfflineResponse)
                        throw new ExceptionBase(AppResource.NotConnected);

                    return JSon;
                }
                else
                    throw new ExceptionBase(AppResource.NotConnected);
            }

            return null;
        }

        /// <summary>
        /// Replaces any earlier entry for the same key, so the cache holds only the latest body for
        /// each call.
        /// </summary>
        private void SaveReturn(ServerResponse response)
        {

            // Each call opens and closes its own connection to PerformaDB.db3 in the personal
            // documents folder; true stores DateTime values as ticks.
            using (SQLiteConnection conn = new SQLiteConnection(System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "PerformaDB.db3"), true))
            {
                // Creates the table if it does not exist yet, so the first save or lookup also
                // works on a fresh install.
                conn.CreateTable<ServerResponse>();

                // Delete matches on the MethodAndParameters primary key; without it, Insert would
                // fail on a key that is already stored.
                conn.Delete(response);
                conn.Insert(response);
            }
        }

        /// <summary>
        /// Returns the cached body for the key in response, or null when nothing matches.
        /// </summary>
        private string GetReturn(ServerResponse response)
        {
            using (SQLiteConnection conn = new SQLiteConnection(System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "PerformaDB.db3"), true))
            {
                conn.CreateTable<ServerResponse>();

                // An empty table returns null before any scan.
                if (conn.Table<ServerResponse>().Count() == 0)
                    return null;

                foreach (ServerResponse item in conn.Table<ServerResponse>())
                {
                    // Compares upper-cased keys, so the match ignores case in the method, the
                    // parameter values and the ticket alike; the first match wins.
                    if (item.MethodAndParameters.ToUpper() == response.MethodAndParameters.ToUpper())
                        return item.Result;
                }

                return null;
            }
        }

        /// <summary>
        /// Builds a query string from the dictionary, e.g. {a:"1", b:"x y"} gives "?a=1&amp;b=x+y";
        /// null gives "", and an empty dictionary gives just "?".
        /// </summary>
        protected string GetParameters(Dictionary<string, string> parameters)
        {

            StringBuilder parameterResult = new StringBuilder();
            int i = 0;
            if (parameters != null)
            {
                parameterResult.Append("?");
                foreach (string key in parameters.Keys)
                {
                    // Only values are URL-encoded; keys are inserted as they are, in the
                    // dictionary's enumeration order.
                    parameterResult.Append(String.Format("{0}{1}={2}", (i > 0 ? "&" : ""), key, System.Web.HttpUtility.UrlEncode(parameters[key])));
                    i++;
                }
            }

            return parameterResult.ToString();
        }

        /// <summary>
        /// Static, so it drops the client shared by all instances; the next Execute creates a new
        /// one.
        /// </summary>
        public static void CloseConnection()
        {
            if (httpClient != null)
            {
                httpClient.Dispose();
                httpClient = null;
            }

        }

        /// <summary>
        /// Posts parameter as serialized JSON and returns the body, or null on 404; it does not
        /// read or write the offline cache or update LoadingText.
        /// </summary>
        protected async Task<string> ExecutePostAsync(string ticket, string method, object parameter = null)
        {
            int nTry = 0;
            int maxTry = 2;
            int[] timeout = new int[] { 45, 80, 120 };

            if (Connectivity.NetworkAccess == NetworkAccess.Internet)
            {


                // http request
                while (nTry <= maxTry)
                {

                    // Each attempt uses its own client, so its timeout can be set freely and the
                    // ticket header is not shared with other calls.
                    using(var clientHttpPost = new HttpClient())
                    {
                        clientHttpPost.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json", 0));


                        if (!string.IsNullOrEmpty(ticket))
                        {
                            AuthenticationHeaderValue authenticationHeaderValue = new AuthenticationHeaderValue("PerformaToken", ticket);
                            clientHttpPost.DefaultRequestHeaders.Authorization = authenticationHeaderValue;
                        }
                        else
                        {
                            clientHttpPost.DefaultRequestHeaders.Authorization = null;
                        }


                        var content = parameter == null ? null : new StringContent(Newtonsoft.Json.JsonConvert.SerializeObject(parameter), Encoding.UTF8, "application/json");
                        // Prefers Https and uses Http only when the Https address is empty.
                        var baseUrl = string.IsNullOrEmpty(this.server.Https) ? this.server.Http : this.server.Https;
                        var url = $"{baseUrl}{(string.IsNullOrEmpty(this.server.Instance) ? "/" : $"/{this.server.Instance}/")}{serviceUrl}/{controller}/{method}";

                        var request = new HttpRequestMessage()
                        {
                            RequestUri = new Uri(url),
                            Method = HttpMethod.Post,
                            Content = content
                        };

                        // The timeout grows with each attempt as in Execute: 45, 80, then 120
                        // seconds.
                        clientHttpPost.Timeout = TimeSpan.FromSeconds(timeout[nTry]);

                        try
                        {
                            var response = await clientHttpPost.SendAsync(request);



                            if (response.IsSuccessStatusCode)
                            {
                                return await response.Content.ReadAsStringAsync();
                            }
                            else
                            {
                                if (response.StatusCode == HttpStatusCode.NotFound)
                                    return null;
                                else
                                {
                                    // Error statuses other than 404 retry after one second, and
                                    // the third failure throws with the numeric status.
                                    if (nTry < maxTry)
                                    {
                                        nTry++;


                                        Task.Delay(1000).Wait();

                                        continue;
                                    }
                                    else
                                        throw new ExceptionBase(string.Format(AppResource.ConnectionErrorWithRequestStatus, Environment.NewLine, (int)response.StatusCode));
                                }
                            }
                        }
                        catch (ExceptionBase ex)
                        {
                            throw ex;
                        }
                        catch (Exception ex)
                        {
                            // Timeouts and network faults retry up to the same limit, then are
                            // wrapped in ExceptionBase with ConnectionError.
                            if (nTry < maxTry)
                            {
                                nTry++;

                                Task.Delay(1000).Wait();
                                continue;
                            }
                            else
                                throw new ExceptionBase(AppResource.ConnectionError, ex);
                        }
                    }

                }

    }


            return null;
        }

        


    }
}
