/*
 * Wraps HTTP calls to a server's api/{controller}/{method} endpoints for subclasses, which set
 * ControllerName and can replace ServerSettings. Private GET, POST, credential-based GET and
 * credential-based POST senders, plus a public multipart upload, each build the URL from
 * ServerSettings, attach a ValberioToken authorization header taken from
 * Settings.AuthenticationToken, and run the same retry loop. That loop makes up to four attempts
 * with growing timeouts. A 404 becomes null and a 401 becomes an immediate BaseException.
 * Protected wrappers turn the raw body into a plain string, a typed object or a list with
 * Newtonsoft.Json, using new T() or an empty list when the body is empty. Between attempts a
 * "LoadingText" message goes out through MessagingCenter so a listening screen can update its
 * waiting text.
 */
using NorroTec.Core.Exceptions;
using NorroTec.Core.Helpers;
using NorroTec.Core.Interfaces;
using NorroTec.Core.Model;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace NorroTec.Core.Base
{
    /// <summary>
    /// Subclasses must set ControllerName before calling any sender. A null name interpolates as
    /// empty and gives a URL such as .../api//GetUser.
    /// </summary>
    public class ApiBase
    {
        protected bool offlineAccess { get; set; } = false;

        private bool _authorizationIsRequired = true;

        /// <summary>
        /// Only the two GET senders read this. When it is false they send no ValberioToken header,
        /// even if a token is stored. The POST senders add the header whenever a token exists, and
        /// the multipart upload always adds it.
        /// </summary>
        protected bool AuthorizationIsRequired
        {
            get
            {
                return _authorizationIsRequired;
            }
            set
            {
                _authorizationIsRequired = value;
            }
        }

        private Server _server;

        /// <summary>
        /// On first read this is built from Settings.ServerURL and Settings.ServerInstance and then
        /// cached. Later changes to those settings are not picked up until the setter is given a
        /// new Server or null, and null makes the next read rebuild it.
        /// </summary>
        protected Server ServerSettings
        {
            get
            {
                if (_server == null)
                {
                    this._server = new Server
                    {
                        Http = Settings.ServerURL,
                        Instance = Settings.ServerInstance
                    };
                }

                return this._server;
            }
            set
            {
                _server = value;
            }
        }

        protected string ControllerName { get; set; }

        #region CALL GET

        /// <summary>
        /// The client and URL are built once and reused by every attempt. The loop below either
        /// returns the body, returns null on 404, or throws a BaseException or WebException.
        /// </summary>
        async Task<string> ExecuteGetAsync(string method, Dictionary<string, string> parameter = null)
        {
            using (var httpClient = new HttpClient())
            {
                httpClient.DefaultRequestHeaders.Authorization = AuthorizationIsRequired && !string.IsNullOrEmpty(NorroTec.Core.Helpers.Settings.AuthenticationToken) ? new System.Net.Http.Headers.AuthenticationHeaderValue("ValberioToken", NorroTec.Core.Helpers.Settings.AuthenticationToken) : null;

                // With Http "H" and an empty Instance, method "M" on controller "C" with no
                // parameters gives "H/api/C/M". With Instance "I" it gives "H/I/api/C/M". The
                // query string from GetParameters is appended last.
                string url = $"{ServerSettings.Http}{(string.IsNullOrEmpty(ServerSettings.Instance) ? "/" : "/" + ServerSettings.Instance + "/")}api/{ControllerName}/{method}{GetParameters(parameter)}";

                int tries = 0;
                int triesTotal = 3;
                // One timeout in seconds for each attempt, indexed by tries. The four entries
                // match the four attempts that tries values 0 to 3 allow, so the index never runs
                // past the array.
                int[] timeOut = { 45, 80, 120, 180 };

                // The client's own timeout is switched off so that the per-attempt
                // CancellationTokenSource below is the only limit. This lets each attempt have its
                // own length on a client that is reused.
                httpClient.Timeout = System.Threading.Timeout.InfiniteTimeSpan;

                // tries runs 0, 1, 2, 3, so there are at most four attempts. Retries happen only
                // while tries is below triesTotal, so the fourth failure throws instead of
                // looping.
                while (tries <= triesTotal)
                {
                    // The token cancels this attempt after timeOut[tries] seconds, for example 45
                    // seconds on the first try and 180 on the fourth. The cancellation exception
                    // lands in the general catch and counts as a retryable failure.
                    var cts = new CancellationTokenSource(TimeSpan.FromSeconds(timeOut[tries]));

                    try
                    {
                        var response = await httpClient.GetAsync(url, cts.Token);

                        if (response.IsSuccessStatusCode)
                        {
                            return await response.Content.ReadAsStringAsync();
                        }
                        else if ((int)response.StatusCode == 404)
                        {
                            // A 404 ends the call at once without retry. The Item and List
                            // wrappers turn this null into new T() or an empty list, and the
                            // Simple wrapper returns null.
                            return null;
                        }
                        else if ((int)response.StatusCode == 401)
                        {
                            // A 401 is never retried. Because it is a BaseException, the first
                            // catch below rethrows it rather than letting the general catch retry
                            // it.
                            throw new BaseException("Acesso nao autorizado");
                           
                        }
                        else if (tries < triesTotal)
                        {
                            // Subscribers to "LoadingText" receive the text for the attempt that
                            // just failed, indexed 0 to 2.
                            MessagingCenter.Send<object, string>(this, "LoadingText", UtilityBase.GetTryWaitText(tries));

                            // Wait blocks the calling thread for the full second instead of
                            // yielding, so the pause holds whatever thread is running this
                            // continuation.
                            Task.Delay(1000).Wait();

                            tries++;

                            continue;
                        }
                        else
                        {
                            // Reached on the fourth attempt when the status is neither success,
                            // 404 nor 401. The numeric status code is placed after a line break in
                            // the message.
                            throw new BaseException($"Erro de Conexao {Environment.NewLine} {(int)response.StatusCode}");
                        }
                    }
                    catch (BaseException e)
                    {
                        // This catch must come before catch (Exception). Without it, the 401 and
                        // final-status BaseExceptions thrown inside the try would be caught there
                        // and retried.
                        throw e;
                    }
                    catch (WebException e)
                    {
                        // A WebException leaves at once with no retry and no wrapping, so callers
                        // can see it as well as BaseException.
                        throw e;
                    }
                    catch (Exception ex)
                    {
                        // Any other failure, including the timeout cancellation, is retried while
                        // attempts remain. After the fourth attempt it is wrapped in a
                        // BaseException with the original as the inner exception.
                        if (tries < triesTotal)
                        {
                            MessagingCenter.Send<object, string>(this, "LoadingText", UtilityBase.GetTryWaitText(tries));

                            Task.Delay(1000).Wait();

                            tries++;

                            continue;
                        }

                        throw new BaseException("Erro de Conexao", ex);
                    }
                }
            }

            return null;
        }

        protected async Task<string> ExecuteGetSimpleAsync(string method, Dictionary<string, string> parameter = null)
        {
            var responseSimple = await ExecuteGetAsync(method, parameter);

            // The body is parsed without a target type and turned back into text. A JSON string
            // body "\"abc\"" gives abc, and a body of true gives "True".
            return !string.IsNullOrEmpty(responseSimple) ? JsonConvert.DeserializeObject(responseSimple).ToString() : null;
        }

        protected async Task<T> ExecuteGetItemAsync<T>(string method, Dictionary<string, string> parameter = null) where T : new()
        {
            var response = await ExecuteGetAsync(method, parameter);

            // An empty body or a 404 gives a freshly constructed T, not null, which is why T needs
            // a parameterless constructor.
            return string.IsNullOrEmpty(response) ? new T() : JsonConvert.DeserializeObject<T>(response);
        }

        protected async Task<List<T>> ExecuteGetListAsync<T>(string method, Dictionary<string, string> parameter = null)
        {
            var response = await ExecuteGetAsync(method, parameter);

            // An empty body or a 404 gives an empty list, so callers never receive null from an
            // empty answer.
            return string.IsNullOrEmpty(response) ? new List<T>() : JsonConvert.DeserializeObject<List<T>>(response);
        }

        /// <summary>
        /// Null parameters give an empty string. A non-null dictionary always starts with "?", even
        /// when empty, and pairs follow in the dictionary's key order.
        /// </summary>
        string GetParameters(Dictionary<string, string> parameters)
        {
            var data = new StringBuilder();

            int i = 0;

            if (parameters != null)
            {
                data.Append("?");

                foreach (var key in parameters.Keys)
                {
                    // Only values are URL-encoded; keys go out as given. For example, { a: "x y",
                    // b: "1" } becomes "?a=x+y&b=1".
                    data.Append($"{(i > 0 ? "&" : "")}{key}={System.Net.WebUtility.UrlEncode(parameters[key])}");

                    i++;
                }
            }

            return data.ToString();
        }

        #endregion

        #region CALL POST

        /// <summary>
        /// Unlike the GET sender, a new client and request are made for every attempt. A request
        /// message cannot be sent twice, so the body and message have to be rebuilt on each loop.
        /// </summary>
        async Task<string> ExecutePostAsync(string method, object parameter = null)
        {
            int tries = 0;
            int triesTotal = 3;
            int[] timeOut = { 45, 80, 120, 180 };

            // With no network connection, no request is made and the method drops straight to
            // return null. Callers cannot tell this apart from a 404.
            if (Plugin.Connectivity.CrossConnectivity.Current.IsConnected)
            {
                while (tries <= triesTotal)
                {
                    using (var httpClient = new HttpClient())
                    {
                        // The token header is added whenever a token is stored, regardless of
                        // AuthorizationIsRequired.
                        httpClient.DefaultRequestHeaders.Authorization = string.IsNullOrEmpty(NorroTec.Core.Helpers.Settings.AuthenticationToken) ? null : new System.Net.Http.Headers.AuthenticationHeaderValue("ValberioToken", NorroTec.Core.Helpers.Settings.AuthenticationToken);

                        // The parameter object is serialized to a JSON body. A null parameter
                        // sends a POST with no content.
                        var content = parameter == null ? null : new StringContent(JsonConvert.SerializeObject(parameter), Encoding.UTF8, "application/json");

                        string url = $"{ServerSettings.Http}{(string.IsNullOrEmpty(ServerSettings.Instance) ? "/" : "/" + ServerSettings.Instance + "/")}api/{ControllerName}/{method}";

                        var message = new HttpRequestMessage
                        {
                            RequestUri = new Uri(url),
                            Method = HttpMethod.Post,
                            Content = content
                        };

                        // Here the attempt length is set through the client timeout, which is
                        // possible because each attempt has its own client. Expiry raises a
                        // cancellation that the general catch retries.
                        httpClient.Timeout = TimeSpan.FromSeconds(timeOut[tries]);

                        try
                        {
                            var response = await httpClient.SendAsync(message);

                            if (response.IsSuccessStatusCode)
                            {
                                return await response.Content.ReadAsStringAsync();
                            }
                            else if ((int)response.StatusCode == 404)
                            {
                                return null;
                            }
                            else if ((int)response.StatusCode == 401)
                            {
                                throw new BaseException("Acesso nao autorizado");
                            }
                            else if (tries < triesTotal)
                            {
                                MessagingCenter.Send<object, string>(this, "LoadingText", UtilityBase.GetTryWaitText(tries));

                                Task.Delay(1000).Wait();

                                tries++;

                                continue;
                            }
                            else
                            {
                                throw new BaseException($"Erro de Conexao {Environment.NewLine} {(int)response.StatusCode}");
                            }
                        }
                        catch (BaseException e)
                        {
                            throw e;
                        }
                        catch (Exception ex)
                        {
                            // This sender has no separate WebException catch, so every failure
                            // other than BaseException is retried up to the fourth attempt.
                            if (tries < triesTotal)
                            {
                                MessagingCenter.Send<object, string>(this, "LoadingText", UtilityBase.GetTryWaitText(tries));

                                Task.Delay(1000).Wait();

                                tries++;

                                continue;
                            }

                            throw new BaseException("Erro de Conexao", ex);
                        }
                    }
                }
            }

            // Reached only when the connectivity check failed.
            return null;
        }


        protected async Task<string> ExecutePostSimpleAsync(string method, object parameters = null)
        {
            var response = await ExecutePostAsync(method, parameters);

            // Same text conversion as ExecuteGetSimpleAsync, so "\"abc\"" comes back as abc.
            return string.IsNullOrEmpty(response) ? null : JsonConvert.DeserializeObject(response).ToString();
        }

        protected async Task<T> ExecutePostItemAsync<T>(string method, object parameters = null) where T : new()
        {
            var response = await ExecutePostAsync(method, parameters);

            // An empty body, a 404 or being offline all give new T().
            return string.IsNullOrEmpty(response) ? new T() : JsonConvert.DeserializeObject<T>(response);
        }

        protected async Task<List<T>> ExecutePostListAsync<T>(string method, object parameters = null)
        {
            var response = await ExecutePostAsync(method, parameters);

            // An empty body, a 404 or being offline all give an empty list.
            return String.IsNullOrEmpty(response) ? new List<T>() : JsonConvert.DeserializeObject<List<T>>(response);
        }

        #endregion

        #region CALL GET AUTH

        /// <summary>
        /// The handler's NetworkCredential answers an HTTP authentication challenge from the
        /// server, on top of the optional token header. Handler, client and URL are made once and
        /// reused by all four attempts, with per-attempt cancellation as in the plain GET.
        /// </summary>
        async Task<string> ExecuteGetAuthAsync(string method, string user, string password, Dictionary<string, string> parameter = null)
        {
            using (var handler = new System.Net.Http.HttpClientHandler())
            {
                handler.Credentials = new System.Net.NetworkCredential(user, password);

                using (var httpClient = new HttpClient(handler))
                {
                    httpClient.DefaultRequestHeaders.Authorization = AuthorizationIsRequired && !string.IsNullOrEmpty(NorroTec.Core.Helpers.Settings.AuthenticationToken) ? new System.Net.Http.Headers.AuthenticationHeaderValue("ValberioToken", NorroTec.Core.Helpers.Settings.AuthenticationToken) : null;

                    string url = $"{ServerSettings.Http}{(string.IsNullOrEmpty(ServerSettings.Instance) ? "/" : "/" + ServerSettings.Instance + "/")}api/{ControllerName}/{method}{GetParameters(parameter)}";

                    int tries = 0;
                    int triesTotal = 3;
                    int[] timeOut = { 45, 80, 120, 180 };

                    httpClient.Timeout = System.Threading.Timeout.InfiniteTimeSpan;

                    while (tries <= triesTotal)
                    {
                        var cts = new CancellationTokenSource(TimeSpan.FromSeconds(timeOut[tries]));

                        try
                        {
                            var response = await httpClient.GetAsync(url, cts.Token);

                            if (response.IsSuccessStatusCode)
                            {
                                return await response.Content.ReadAsStringAsync();
                            }
                            else if ((int)response.StatusCode == 404)
                            {
                                return null;
                            }
                            else if ((int)response.StatusCode == 401)
                            {
                                throw new BaseException("Acesso nao autorizado");
                            }
                            else if (tries < triesTotal)
                            {
                                MessagingCenter.Send<object, string>(this, "LoadingText", UtilityBase.GetTryWaitText(tries));

                                Task.Delay(1000).Wait();

                                tries++;

                                continue;
                            }
                            else
                            {
                                throw new BaseException($"Erro de Conexao {Environment.NewLine} {(int)response.StatusCode}");
                            }
                        }
                        catch (BaseException e)
                        {
                            throw e;
                        }
                        catch (WebException e)
                        {
                            throw e;
                        }
                        catch (Exception ex)
                        {
                            if (tries < triesTotal)
                            {
                                MessagingCenter.Send<object, string>(this, "LoadingText", UtilityBase.GetTryWaitText(tries));

                                Task.Delay(1000).Wait();

                                tries++;

                                continue;
                            }

                            throw new BaseException("Erro de Conexao", ex);
                        }
                    }
                }
            }

            return null;
        }

        protected async Task<string> ExecuteGetAuthSimpleAsync(string method, string user, string password, Dictionary<string, string> parameter = null)
        {
            var responseSimple = await ExecuteGetAuthAsync(method, user, password, parameter);

            // Same conversion as ExecuteGetSimpleAsync, applied to the credential-based GET.
            return !string.IsNullOrEmpty(responseSimple) ? JsonConvert.DeserializeObject(responseSimple).ToString() : null;
        }

        protected async Task<T> ExecuteGetAuthItemAsync<T>(string method, string user, string password, Dictionary<string, string> parameter = null) where T : new()
        {
            var response = await ExecuteGetAuthAsync(method, user, password, parameter);

            // An empty body or a 404 gives new T(), as in ExecuteGetItemAsync.
            return string.IsNullOrEmpty(response) ? new T() : JsonConvert.DeserializeObject<T>(response);
        }

        #endregion

        #region CALL POST AUTH

        /// <summary>
        /// Unlike ExecutePostAsync, there is no connectivity check here, so an offline device goes
        /// through the retry loop and ends in an exception rather than null.
        /// </summary>
        async Task<string> ExecutePostAuthAsync(string method, string user, string password, object parameter = null)
        {
            int tries = 0;
            int triesTotal = 3;
            int[] timeOut = { 45, 80, 120, 180 };

            while (tries <= triesTotal)
            {
                // A new handler with the same credentials is built for every attempt, together
                // with a new client and message, so each attempt is sent fresh.
                using (var handler = new System.Net.Http.HttpClientHandler())
                {
                    handler.Credentials = new System.Net.NetworkCredential(user, password);

                    using (var httpClient = new HttpClient(handler))
                    {
                        httpClient.DefaultRequestHeaders.Authorization = string.IsNullOrEmpty(NorroTec.Core.Helpers.Settings.AuthenticationToken) ? null : new System.Net.Http.Headers.AuthenticationHeaderValue("ValberioToken", NorroTec.Core.Helpers.Settings.AuthenticationToken);

                        var content = parameter == null ? null : new StringContent(JsonConvert.SerializeObject(parameter), Encoding.UTF8, "application/json");

                        string url = $"{ServerSettings.Http}{(string.IsNullOrEmpty(ServerSettings.Instance) ? "/" : "/" + ServerSettings.Instance + "/")}api/{ControllerName}/{method}";

                        var message = new HttpRequestMessage
                        {
                            RequestUri = new Uri(url),
                            Method = HttpMethod.Post,
                            Content = content
                        };

                        httpClient.Timeout = TimeSpan.FromSeconds(timeOut[tries]);

                        try
                        {
                            var response = await httpClient.SendAsync(message);

                            if (response.IsSuccessStatusCode)
                            {
                                return await response.Content.ReadAsStringAsync();
                            }
                            else if ((int)response.StatusCode == 404)
                            {
                                return null;
                            }
                            else if ((int)response.StatusCode == 401)
                            {
                                throw new BaseException("Acesso nao autorizado");
                            }
                            else if (tries < triesTotal)
                            {
                                MessagingCenter.Send<object, string>(this, "LoadingText", UtilityBase.GetTryWaitText(tries));

                                Task.Delay(1000).Wait();

                                tries++;

                                continue;
                            }
                            else
                            {
                                throw new BaseException($"Erro de Conexao {Environment.NewLine} {(int)response.StatusCode}");
                            }
                        }
                        catch (BaseException e)
                        {
                            throw e;
                        }
                        catch (HttpRequestException e)
                        {
                            // HttpRequestException is rethrown on the first attempt. Connection
                            // failures that surface as this type are not retried here, whereas the
                            // plain POST sender retries them.
                            throw e;
                        }
                        catch (Exception ex)
                        {
                            if (tries < triesTotal)
                            {
                                MessagingCenter.Send<object, string>(this, "LoadingText", UtilityBase.GetTryWaitText(tries));

                                Task.Delay(1000).Wait();

                                tries++;

                                continue;
                            }

                            throw new BaseException("Erro de Conexao", ex);
                        }
                    }
                }
            }

            return null;
        }

        protected async Task<string> ExecutePostAuthSimpleAsync(string method, string user, string password, object parameters = null)
        {
            var responseSimple = await ExecutePostAuthAsync(method, user, password, parameters);

            // The body is converted to text as in ExecutePostSimpleAsync. An empty body or a 404
            // gives null.
            return string.IsNullOrEmpty(responseSimple) ? null : JsonConvert.DeserializeObject(responseSimple).ToString();
        }

        #endregion

        /// <summary>
        /// This sender is public, unlike the others. It always sets the token header, even when the
        /// stored token is empty, and ignores AuthorizationIsRequired.
        /// </summary>
        public async Task<string> ExecuteMultipartFormDataAsync(string method, object parameter, Dictionary<string, object> fileParameters)
        {
            using (var httpClient = new HttpClient())
            {
                string url = $"{ServerSettings.Http}{(string.IsNullOrEmpty(ServerSettings.Instance) ? "/" : "/" + ServerSettings.Instance + "/")}api/{ControllerName}/{method}";

                httpClient.DefaultRequestHeaders.Authorization =  new System.Net.Http.Headers.AuthenticationHeaderValue("ValberioToken", NorroTec.Core.Helpers.Settings.AuthenticationToken);

                httpClient.Timeout = System.Threading.Timeout.InfiniteTimeSpan;

                int tries = 0;
                int triesTotal = 3;
                int[] timeOut = { 45, 80, 120, 180 };

                while (tries <= triesTotal)
                {
                    // This timeout is built with FromMinutes, so the attempts last 45, 80, 120 and
                    // 180 minutes instead of seconds.
                    var cts = new CancellationTokenSource(TimeSpan.FromMinutes(timeOut[tries]));

                    // The form is rebuilt on each attempt, so every file is read again before each
                    // retry.
                    var form = new MultipartFormDataContent();

                    if (parameter != null)
                    {
                        var content = new StringContent(JsonConvert.SerializeObject(parameter), Encoding.UTF8, "application/json");

                        // The whole parameter object travels as a single JSON part named "data".
                        form.Add(content, "data");
                    }

                    if (fileParameters != null)
                    {
                        foreach (var key in fileParameters.Keys)
                        {
                            // Values that are not FileParameter are skipped. The dictionary keys
                            // are not used, and every file is added under the part name "file"
                            // with its own file name.
                            if (fileParameters[key] is FileParameter)
                            {
                                var fileParameter = fileParameters[key] as FileParameter;

                                // The platform file service reads the whole file into memory
                                // before it is attached.
                                byte[] dataFile = DependencyService.Get<IFileService>().FileByte(fileParameter.FilePath);

                                form.Add(new ByteArrayContent(dataFile, 0, dataFile.Length), "file", fileParameter.FileName);
                            }
                        }
                    }

                    try
                    {
                        HttpResponseMessage response = await httpClient.PostAsync(url, form, cts.Token);

                        if (response.IsSuccessStatusCode)
                        {
                            return await response.Content.ReadAsStringAsync();
                        }
                        else if ((int)response.StatusCode == 404)
                        {
                            return null;
                        }
                        else if ((int)response.StatusCode == 401)
                        {
                            throw new BaseException("Acesso nao autorizado");
                        }
                        else if (tries < triesTotal)
                        {
                            MessagingCenter.Send<object, string>(this, "LoadingText", UtilityBase.GetTryWaitText(tries));

                            Task.Delay(1000).Wait();

                            tries++;

                            continue;
                        }
                        else
                        {
                            throw new BaseException($"Erro de Conexao {Environment.NewLine} {(int)response.StatusCode}");
                        }
                    }
                    catch (BaseException e)
                    {
                        throw e;
                    }
                    catch (Exception ex)
                    {
                        if (tries < triesTotal)
                        {
                            MessagingCenter.Send<object, string>(this, "LoadingText", UtilityBase.GetTryWaitText(tries));

                            Task.Delay(1000).Wait();

                            tries++;

                            continue;
                        }

                        throw new BaseException("Erro de Conexao", ex);
                    }
                }
            }

            return null;
        }
    }
}
