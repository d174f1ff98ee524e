/*
 * Gives subclasses protected helpers that call a REST server over HTTP and return the response
 * body. Subclasses set ControllerName and then call the GET, POST, credential-based and multipart
 * helpers. Each helper builds the URL from ServerSettings, attaches the stored token and runs up
 * to four attempts with growing time limits, sending retry text through MessagingCenter. A 404
 * becomes null, a 401 becomes an immediate BaseException, and any other failure is retried and
 * finally turned into a BaseException. The Simple, Item and List wrappers turn the body into text,
 * a T or a List<T>, and give an empty result when the body is null or empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using NorroTec.Core.Helpers;
using NorroTec.Core.Exceptions;
using Xamarin.Essentials;
using Xamarin.Forms;
using Newtonsoft.Json;
using NorroTec.Core.Interfaces;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using NorroTec.Core.Model;

namespace NorroTec.Core.Base
{
    /// <summary>
    /// Holds per-instance state only: the cached server address, the token flag and the controller
    /// segment. Every request method reads these when it builds its URL and headers.
    /// </summary>
    public class ApiBase
    {
        /// <summary>
        /// Cache behind ServerSettings. Null means it is rebuilt from Settings on the next read.
        /// </summary>
        private Server _server;

        protected bool offlineAccess { get; set; }

        /// <summary>
        /// When false, the plain and credential-based GET helpers send no token header. The POST
        /// and multipart helpers do not read this flag.
        /// </summary>
        private bool _authorizationIsRequired = true;
        protected bool AuthorizationIsRequired
        {
            get { return _authorizationIsRequired; }
            set { _authorizationIsRequired = value; }
        }

        /// <summary>
        /// Built from Settings.ServerURL and Settings.ServerInstance on the first read and then
        /// kept. Later changes to those settings are not seen until this value is replaced or set
        /// to null.
        /// </summary>
        protected Server ServerSettings
        {
            get
            {
                if (_server == null) {
                    _server = new Server {
                        Http = Settings.ServerURL,
                        Instance = Settings.ServerInstance
                    };
                }
                return _server;
            }
            set
            {
                _server = value;
            }
        }

        /// <summary>
        /// Path segment placed between "api/" and the method name in every URL. For Http H,
        /// Instance I, controller C and method m the URL is H/I/api/C/m, or H/api/C/m when Instance
        /// is null or empty.
        /// </summary>
        protected string ControllerName { get; set; }

        #region Get
        /// <summary>
        /// Sends a GET and returns the raw body on success, or null on 404. A 401 throws at once.
        /// Any other status is retried, and so is any exception other than BaseException and
        /// WebException; on the last attempt it becomes a BaseException. The token header is added
        /// only when AuthorizationIsRequired is true and a token is stored.
        /// </summary>
        private async Task<string> ExecuteGetAsync(string method, Dictionary<string, string> parameter = null)
        {
            using (HttpClient httpClient = new HttpClient()) {
                // add authentication token of client
                httpClient.DefaultRequestHeaders.Authorization = !_authorizationIsRequired || string.IsNullOrEmpty(Settings.AuthenticationToken)
                    ? null
                    : new AuthenticationHeaderValue("ValberioToken", Settings.AuthenticationToken);

                // sets URL
                string url = $"{ServerSettings.Http}{(String.IsNullOrEmpty(ServerSettings.Instance) ? "/" : $@"/{ServerSettings.Instance}/")}api/{ControllerName}/{method}{GetParameters(parameter)}";

                // sets retries data
                int tries = 0;
                int triesTotal = 3;
                int[] timeOut = new int[] { 45, 80, 120, 180 };
                // Runs with tries = 0..3, so four attempts in all. timeOut is indexed by tries, so
                // it must keep at least triesTotal + 1 entries. The limits go 45 s, 80 s, 120 s,
                // then 180 s.
                // Each attempt is bounded by its own token, as the client timeout cannot change
                // after the first request.
                httpClient.Timeout = System.Threading.Timeout.InfiniteTimeSpan;
                while (tries <= triesTotal) {
                    // makes call to API
                    try {
                        HttpResponseMessage response;
                        // When the token's time limit passes, GetAsync throws an
                        // OperationCanceledException, which falls to the general catch and is
                        // retried. The source is disposed right after the call. GetAsync buffers
                        // the whole body by default before it completes, so reading Content
                        // afterwards does not depend on the token.
                        using (CancellationTokenSource cts = new CancellationTokenSource(TimeSpan.FromSeconds(timeOut[tries]))) {
                            response = await httpClient.GetAsync(url, cts.Token);
                        }
                        if (response.IsSuccessStatusCode) {
                            return await response.Content.ReadAsStringAsync();
                        }
                        else {
                            if (response.StatusCode == HttpStatusCode.NotFound) {
                                // Not found is treated as an empty result. The wrappers map it to
                                // null, new T() or an empty list.
                                return null;
                            }
                            else if (response.StatusCode == HttpStatusCode.Unauthorized) {
                                // Thrown inside the try, but the BaseException catch below
                                // rethrows it, so an unauthorized answer is never retried.
                                throw new BaseException("Acesso nao autorizado");
                            }
                            else {
                                if (tries < triesTotal) {
                                    // Before the pause, subscribers of "LoadingText" get the text
                                    // UtilityBase.GetTryWaitText returns for the attempt that just
                                    // failed, which is 0, 1 or 2 here.
                                    MessagingCenter.Send((object)this, "LoadingText", UtilityBase.GetTryWaitText(tries));
                                    // Blocks the calling thread for one second before the next
                                    // attempt.
                                    Task.Delay(1000).Wait();
                                    tries++;
                                    continue;
                                }
                                else {
                                    // Reached on the fourth failed status. The message carries the
                                    // numeric status code, for example 500.
                                    throw new BaseException($"Erro de Conexao {Environment.NewLine} {(int)response.StatusCode}");
                                }
                            }
                        }
                    }
                    catch (BaseException ex) {
                        // Keeps this method's own errors, the 401 and final-attempt exceptions,
                        // out of the retrying catch further down.
                        throw ex;
                    }
                    catch (WebException ex) {
                        // A WebException is passed up without a retry.
                        throw ex;
                    }
                    catch (Exception ex) {
                        // Other exceptions, including time-outs and connection failures, take the
                        // same retry path as a failed status. After the fourth one, the original
                        // exception is kept as the inner exception.
                        if (tries < triesTotal) {
                            MessagingCenter.Send((object)this, "LoadingText", UtilityBase.GetTryWaitText(tries));
                            Task.Delay(1000).Wait();
                            tries++;
                            continue;
                        }
                        else {
                            throw new BaseException("Erro de Conexao", ex);
                        }
                    }
                }
            }
            // it never fails
            return null;
        }

        /// <summary>
        /// Parses the body as JSON and turns it back into text. A quoted JSON string comes back
        /// without its quotes, while objects and arrays come back as formatted JSON. A 404 or an
        /// empty body gives null.
        /// </summary>
        protected async Task<string> ExecuteGetSimpleAsync(string method, Dictionary<string, string> parameter = null)
        {
            string content = await ExecuteGetAsync(method, parameter);
            return String.IsNullOrEmpty(content) ? null : JsonConvert.DeserializeObject(content).ToString();
        }

        /// <summary>
        /// Deserializes the body into T. A 404 or an empty body gives a fresh new T() instead of
        /// null, which is why T needs a parameterless constructor.
        /// </summary>
        protected async Task<T> ExecuteGetItemAsync<T>(string method, Dictionary<string, string> parameter = null) where T : new()
        {
            string content = await ExecuteGetAsync(method, parameter);
            return String.IsNullOrEmpty(content) ? new T() : JsonConvert.DeserializeObject<T>(content);
        }

        /// <summary>
        /// Deserializes a JSON array into List&lt;T&gt;. A 404 or an empty body gives an empty
        /// list, so callers can enumerate it without a null check.
        /// </summary>
        protected async Task<List<T>> ExecuteGetListAsync<T>(string method, Dictionary<string, string> parameter = null)
        {
            string content = await ExecuteGetAsync(method, parameter);
            return String.IsNullOrEmpty(content) ? new List<T>() : JsonConvert.DeserializeObject<List<T>>(content);
        }
        #endregion

        #region Post
        /// <summary>
        /// Builds the query string for the GET helpers. Null gives an empty string and an empty
        /// dictionary gives just "?". { a: "1 2", b: "x" } gives "?a=1+2&amp;b=x", in the
        /// dictionary's enumeration order. Only the values are URL-encoded; the keys are appended
        /// as they are.
        /// </summary>
        private string GetParameters(Dictionary<string, string> parameters)
        {
            StringBuilder stringBuilder = new StringBuilder();
            // Counts the pairs already written, so that only the first pair goes without a leading
            // "&".
            int increase = 0;
            if (parameters != null) {
                stringBuilder.Append("?");
                foreach (var item in parameters.Keys) {
                    stringBuilder.Append($"{(increase > 0 ? "&" : "")}{item}={WebUtility.UrlEncode(parameters[item])}");
                    increase++;
                }
            }
            return stringBuilder.ToString();
        }

        /// <summary>
        /// Sends the parameter as a JSON body and returns the raw body. It follows the GET rules
        /// for status and retries, except that only BaseException skips the retry. Connectivity is
        /// checked first: without internet access no request is made and null is returned. The
        /// token header is sent whenever one is stored, whatever AuthorizationIsRequired says.
        /// </summary>
        private async Task<string> ExecutePostAsync(string method, object parameter = null)
        {
            // sets retries data
            int tries = 0;
            int triesTotal = 3;
            int[] timeOut = new int[] { 45, 80, 120, 180 };

            // Check if connection is up
            if (Connectivity.NetworkAccess == NetworkAccess.Internet) {
                while (tries <= triesTotal) {

                    // A new client and request are made on each attempt, so Timeout can take the
                    // next entry of timeOut. A request message also cannot be sent twice by
                    // HttpClient.
                    using (HttpClient httpClient = new HttpClient()) {
                        // add authentication token of client
                        httpClient.DefaultRequestHeaders.Authorization = String.IsNullOrEmpty(Settings.AuthenticationToken)
                            ? null
                            : new AuthenticationHeaderValue("ValberioToken", Settings.AuthenticationToken);

                        // create JSON content
                        StringContent contentString = parameter == null ? null : new StringContent(JsonConvert.SerializeObject(parameter), Encoding.UTF8, "application/json");

                        // sets URL
                        string url = $"{ServerSettings.Http}{(String.IsNullOrEmpty(ServerSettings.Instance) ? "/" : $@"/{ServerSettings.Instance}/")}api/{ControllerName}/{method}";

                        // A null parameter gives a POST with no body.
                        HttpRequestMessage httpRequestMessage = new HttpRequestMessage() {
                            RequestUri = new Uri(url),
                            Method = HttpMethod.Post,
                            Content = contentString
                        };

                        httpClient.Timeout = TimeSpan.FromSeconds(timeOut[tries]);

                        // makes call to API
                        try {
                            // When Timeout passes, SendAsync throws a TaskCanceledException, which
                            // reaches the retrying catch.
                            HttpResponseMessage response = await httpClient.SendAsync(httpRequestMessage);
                            if (response.IsSuccessStatusCode) {
                                return await response.Content.ReadAsStringAsync();
                            }
                            else {
                                if (response.StatusCode == HttpStatusCode.NotFound) {
                                    return null;
                                }
                                else if (response.StatusCode == HttpStatusCode.Unauthorized) {
                                    throw new BaseException("Acesso nao autorizado");
                                }
                                else {
                                    if (tries < triesTotal) {
                                        MessagingCenter.Send((object)this, "LoadingText", UtilityBase.GetTryWaitText(tries));
                                        Task.Delay(1000).Wait();
                                        tries++;
                                        continue;
                                    }
                                    else {
                                        throw new BaseException($"Erro de Conexao {Environment.NewLine} {(int)response.StatusCode}");
                                    }
                                }
                            }
                        }
                        catch (BaseException ex) {
                            // Lets the 401 and final-attempt errors pass without being retried.
                            throw ex;
                        }
                        catch (Exception ex) {
                            // Any other exception, including a network failure, is retried. After
                            // the fourth attempt it becomes the inner exception of a
                            // BaseException.
                            if (tries < triesTotal) {
                                MessagingCenter.Send((object)this, "LoadingText", UtilityBase.GetTryWaitText(tries));
                                Task.Delay(1000).Wait();
                                tries++;
                                continue;
                            }
                            else {
                                throw new BaseException("Erro de Conexao", ex);
                            }
                        }
                    }
                }
            }
            // Reached only when there is no internet access. Inside the loop every attempt
            // returns, throws or retries, and the fourth attempt has no retry branch.
            return null;
        }

        /// <summary>
        /// Same conversion as ExecuteGetSimpleAsync, applied to the POST body.
        /// </summary>
        protected async Task<string> ExecutePostSimpleAsync(string method, object parameters = null)
        {
            string content = await ExecutePostAsync(method, parameters);
            return String.IsNullOrEmpty(content) ? null : JsonConvert.DeserializeObject(content).ToString();
        }

        /// <summary>
        /// A 404, no internet access or an empty body gives new T().
        /// </summary>
        protected async Task<T> ExecutePostItemAsync<T>(string method, object parameters = null) where T : new()
        {
            string content = await ExecutePostAsync(method, parameters);
            return String.IsNullOrEmpty(content) ? new T() : JsonConvert.DeserializeObject<T>(content);
        }

        /// <summary>
        /// A 404, no internet access or an empty body gives an empty list.
        /// </summary>
        protected async Task<List<T>> ExecutePostListAsync<T>(string method, object parameters = null)
        {
            string content = await ExecutePostAsync(method, parameters);
            return String.IsNullOrEmpty(content) ? new List<T>() : JsonConvert.DeserializeObject<List<T>>(content);
        }
        #endregion

        #region Get with auth
        /// <summary>
        /// Same GET flow as ExecuteGetAsync, but the handler carries a NetworkCredential for user
        /// and password, which it offers when the server answers with an authentication challenge.
        /// The token header still follows the AuthorizationIsRequired rule. One client serves all
        /// four attempts, each bounded by its own token.
        /// </summary>
        private async Task<string> ExecuteGetAuthAsync(string method, string user, string password, Dictionary<string, string> parameter = null)
        {
            using (HttpClientHandler handler = new HttpClientHandler() { Credentials = new NetworkCredential(user, password) })
            using (HttpClient httpClient = new HttpClient(handler)) {

                // add authentication token of client
                httpClient.DefaultRequestHeaders.Authorization = !_authorizationIsRequired || String.IsNullOrEmpty(Settings.AuthenticationToken)
                    ? null
                    : new AuthenticationHeaderValue("ValberioToken", Settings.AuthenticationToken);

                // sets URL
                string url = $"{ServerSettings.Http}{(String.IsNullOrEmpty(ServerSettings.Instance) ? "/" : $@"/{ServerSettings.Instance}/")}api/{ControllerName}/{method}{GetParameters(parameter)}";

                // sets retries data
                int tries = 0;
                int triesTotal = 3;
                int[] timeOut = new int[] { 45, 80, 120, 180 };
                // Turns off the client's own limit, so the token made for each attempt is the only
                // bound.
                httpClient.Timeout = System.Threading.Timeout.InfiniteTimeSpan;
                while (tries <= triesTotal) {
                    // makes call to API
                    try {
                        HttpResponseMessage response;
                        using (CancellationTokenSource cts = new CancellationTokenSource(TimeSpan.FromSeconds(timeOut[tries]))) {
                            response = await httpClient.GetAsync(url, cts.Token);
                        }
                        if (response.IsSuccessStatusCode) {
                            return await response.Content.ReadAsStringAsync();
                        }
                        else {
                            if (response.StatusCode == HttpStatusCode.NotFound) {
                                return null;
                            }
                            else if (response.StatusCode == HttpStatusCode.Unauthorized) {
                                // No retry on 401, which also covers credentials the server
                                // rejects.
                                throw new BaseException("Acesso nao autorizado");
                            }
                            else {
                                if (tries < triesTotal) {
                                    MessagingCenter.Send((object)this, "LoadingText", UtilityBase.GetTryWaitText(tries));
                                    Task.Delay(1000).Wait();
                                    tries++;
                                    continue;
                                }
                                else {
                                    throw new BaseException($"Erro de Conexao {Environment.NewLine} {(int)response.StatusCode}");
                                }
                            }
                        }
                    }
                    catch (BaseException ex) {
                        throw ex;
                    }
                    catch (WebException ex) {
                        // A WebException ends the call without a retry, as in the plain GET.
                        throw ex;
                    }
                    catch (Exception ex) {
                        // Time-outs and other exceptions are retried until the fourth attempt,
                        // then wrapped in a BaseException.
                        if (tries < triesTotal) {
                            MessagingCenter.Send((object)this, "LoadingText", UtilityBase.GetTryWaitText(tries));
                            Task.Delay(1000).Wait();
                            tries++;
                            continue;
                        }
                        else {
                            throw new BaseException("Erro de Conexao", ex);
                        }
                    }
                }
            }
            // it never fails
            return null;
        }

        /// <summary>
        /// Credential-based variant of ExecuteGetSimpleAsync, with the same null result for a 404
        /// or an empty body.
        /// </summary>
        protected async Task<string> ExecuteGetAuthSimpleAsync(string method, string user, string password, Dictionary<string, string> parameter = null)
        {
            string content = await ExecuteGetAuthAsync(method, user, password, parameter);
            return String.IsNullOrEmpty(content) ? null : JsonConvert.DeserializeObject(content).ToString();
        }

        /// <summary>
        /// Gives new T() on a 404 or an empty body.
        /// </summary>
        protected async Task<T> ExecuteGetAuthItemAsync<T>(string method, string user, string password, Dictionary<string, string> parameter = null) where T : new()
        {
            string content = await ExecuteGetAuthAsync(method, user, password, parameter);
            return String.IsNullOrEmpty(content) ? new T() : JsonConvert.DeserializeObject<T>(content);
        }
        #endregion

        #region Post with auth
        /// <summary>
        /// POST with a JSON body and a NetworkCredential, like ExecutePostAsync but with no
        /// connectivity check before the loop. A new handler and client on each attempt let each
        /// attempt take its own Timeout. HttpRequestException, like BaseException, is passed up at
        /// once, so only other exceptions such as time-outs get further attempts.
        /// </summary>
        private async Task<string> ExecutePostAuthAsync(string method, string user, string password, object parameter = null)
        {
            // sets retries data
            int tries = 0;
            int triesTotal = 3;
            int[] timeOut = new int[] { 45, 80, 120, 180 };

            // tries connection 4 times
            while (tries <= triesTotal) {
                using (HttpClientHandler handler = new HttpClientHandler() { Credentials = new NetworkCredential(user, password) })
                using (HttpClient httpClient = new HttpClient(handler)) {

                    // add authentication token of client
                    httpClient.DefaultRequestHeaders.Authorization = String.IsNullOrEmpty(Settings.AuthenticationToken)
                        ? null
                        : new AuthenticationHeaderValue("ValberioToken", Settings.AuthenticationToken);

                    // create JSON content
                    StringContent contentString = parameter == null ? null : new StringContent(JsonConvert.SerializeObject(parameter), Encoding.UTF8, "application/json");

                    // sets URL
                    string url = $"{ServerSettings.Http}{(String.IsNullOrEmpty(ServerSettings.Instance) ? "/" : $@"/{ServerSettings.Instance}/")}api/{ControllerName}/{method}";

                    HttpRequestMessage httpRequestMessage = new HttpRequestMessage() {
                        RequestUri = new Uri(url),
                        Method = HttpMethod.Post,
                        Content = contentString
                    };

                    httpClient.Timeout = TimeSpan.FromSeconds(timeOut[tries]);

                    // makes call to API
                    try {
                        // A time-out shows up as a TaskCanceledException, which is not an
                        // HttpRequestException and so reaches the retrying catch.
                        HttpResponseMessage response = await httpClient.SendAsync(httpRequestMessage);
                        if (response.IsSuccessStatusCode) {
                            return await response.Content.ReadAsStringAsync();
                        }
                        else {
                            if (response.StatusCode == HttpStatusCode.NotFound) {
                                return null;
                            }
                            else if (response.StatusCode == HttpStatusCode.Unauthorized) {
                                throw new BaseException("Acesso nao autorizado");
                            }
                            else {
                                if (tries < triesTotal) {
                                    MessagingCenter.Send((object)this, "LoadingText", UtilityBase.GetTryWaitText(tries));
                                    Task.Delay(1000).Wait();
                                    tries++;
                                    continue;
                                }
                                else {
                                    throw new BaseException($"Erro de Conexao {Environment.NewLine} {(int)response.StatusCode}");
                                }
                            }
                        }
                    }
                    catch (BaseException ex) {
                        throw ex;
                    }
                    catch (HttpRequestException ex) {
                        // Connection-level failures end the call here without a retry.
                        throw ex;
                    }
                    catch (Exception ex) {
                        if (tries < triesTotal) {
                            MessagingCenter.Send((object)this, "LoadingText", UtilityBase.GetTryWaitText(tries));
                            Task.Delay(1000).Wait();
                            tries++;
                            continue;
                        }
                        else {
                            throw new BaseException("Erro de Conexao", ex);
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Credential-based variant of ExecutePostSimpleAsync. A 404 or an empty body gives null.
        /// </summary>
        protected async Task<string> ExecutePostAuthSimpleAsync(string method, string user, string password, object parameters = null)
        {
            string content = await ExecutePostAuthAsync(method, user, password, parameters);
            return String.IsNullOrEmpty(content) ? null : JsonConvert.DeserializeObject(content).ToString();
        }
        #endregion

        #region Multipart
        /// <summary>
        /// Posts a multipart form and returns the raw body under the same status and retry rules as
        /// ExecutePostAsync. The form holds an optional JSON part named "data" and one part named
        /// "file" for each FileParameter value, carrying that file's bytes and FileName. Dictionary
        /// keys are not sent, and values of other types are skipped. The form is built once and the
        /// same instance is posted on every attempt.
        /// </summary>
        public async Task<string> ExecuteMultipartFormDataAsync(string method, object parameter, Dictionary<string, object> fileParameters)
        {
            using (HttpClient httpClient = new HttpClient()) {
                // sets URL
                string url = $"{ServerSettings.Http}{(String.IsNullOrEmpty(ServerSettings.Instance) ? "/" : $@"/{ServerSettings.Instance}/")}api/{ControllerName}/{method}";

                MultipartFormDataContent form = new MultipartFormDataContent();

                // add authentication token of client
                httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("ValberioToken", Settings.AuthenticationToken);

                // increase timeout of request
                httpClient.Timeout = System.Threading.Timeout.InfiniteTimeSpan;

                // create JSON content
                if (parameter != null) {
                    StringContent contentString = new StringContent(JsonConvert.SerializeObject(parameter), Encoding.UTF8, "application/json");
                    form.Add(contentString, "data");
                }

                // create file content
                if (fileParameters != null) {
                    foreach (var item in fileParameters.Keys) {

                        // Only FileParameter values become parts. Any other value in the
                        // dictionary is left out without an error.
                        if (fileParameters[item] is FileParameter) {
                            FileParameter fileParameter = fileParameters[item] as FileParameter;
                            // The bytes come from the IFileService registered with
                            // DependencyService, and each whole file is read into memory before
                            // the first attempt.
                            var byteContentFile = DependencyService.Get<IFileService>().FileByte(fileParameter.FilePath);
                            form.Add(new ByteArrayContent(byteContentFile, 0, byteContentFile.Length), "file", fileParameter.FileName);
                        }
                    }
                }

                // sets retries data
                int tries = 0;
                int triesTotal = 3;
                int[] timeOut = new int[] { 45, 80, 120, 180 };
                while (tries <= triesTotal) {
                    // makes call to API
                    try {
                        HttpResponseMessage response;
                        // The client limit is infinite, so each attempt is bounded only by this
                        // token.
                        using (CancellationTokenSource cts = new CancellationTokenSource(TimeSpan.FromMinutes(timeOut[tries]))) {
                            response = await httpClient.PostAsync(url, form, cts.Token);
                        }
                        var data = response;
                        if (data.IsSuccessStatusCode) {
                            return await response.Content.ReadAsStringAsync();
                        }
                        else {
                            if (data.StatusCode == HttpStatusCode.NotFound) {
                                return null;
                            }
                            else if (response.StatusCode == HttpStatusCode.Unauthorized) {
                                // An unauthorized answer ends the upload at once.
                                throw new BaseException("Acesso nao autorizado");
                            }
                            else {
                                if (tries < triesTotal) {
                                    MessagingCenter.Send((object)this, "LoadingText", UtilityBase.GetTryWaitText(tries));
                                    Task.Delay(1000).Wait();
                                    tries++;
                                    continue;
                                }
                                else {
                                    throw new BaseException($"Erro de Conexao {Environment.NewLine} {(int)response.StatusCode}");
                                }
                            }
                        }
                    }
                    catch (BaseException ex) {
                        // Keeps the unauthorized and final-attempt errors from being retried.
                        throw ex;
                    }
                    catch (Exception ex) {
                        // Other exceptions get the same one-second pause and progress message as a
                        // failed status, up to the fourth attempt.
                        if (tries < triesTotal) {
                            MessagingCenter.Send((object)this, "LoadingText", UtilityBase.GetTryWaitText(tries));
                            Task.Delay(1000).Wait();
                            tries++;
                            continue;
                        }
                        else {
                            throw new BaseException("Erro de Conexao", ex);
                        }
                    }
                }
            }
            // it never fails
            return null;
        }
        #endregion
    }
}
