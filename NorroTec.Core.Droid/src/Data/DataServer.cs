/*
 * Keeps one server's connection details (id, pin, http and https addresses, instance) in app
 * settings and looks them up on the backend. GetServer(pin) resolves a pin through the inherited
 * Execute call. ValidatePIN persists a match with Save. GetServer() reads the stored values back
 * and also publishes them to Helpers.Settings as the active URL, instance and pin. GetListServer
 * separately downloads an XML list of servers from Client.server, retrying with growing timeouts.
 * Delete clears every stored value.
 */
using Plugin.Settings;
using System;
using System.Collections.Generic;
using System.Data;
using System.Json;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using NorroTec.Core.Base;
using NorroTec.Core.Helpers;
using NorroTec.Core.Model;
using NorroTec.Core.Resource;

namespace NorroTec.Core.Data
{
    public class DataServer : CallServer, IDisposable
    {
        public DataServer()
        {
            // Sets the inherited call settings before any Execute: both addresses point at
            // Client.server, the controller is "Pin", and offline access is on.
            server = new Model.Server { Http = Client.server, Https = Client.server, Instance = "" };
            controller = "Pin";
            offlineAccess = true;
        }
        /// <summary>
        /// Prefix for every settings key in this class, so Id is stored under "Server.Id" and Https
        /// under "Server.Https".
        /// </summary>
        private string Sufix = "Server";

        /// <summary>
        /// These five properties read and write settings directly with no caching. Each one reads
        /// null when it was never saved or after Delete.
        /// </summary>
        private string Id
        {
            get
            {
                return Helpers.Settings.AppSettings.GetValueOrDefault(Sufix + ".Id", null);
            }
            set
            {
                Helpers.Settings.AppSettings.AddOrUpdateValue(Sufix + ".Id", value);
            }
        }
        private string Pin
        {
            get
            {
                return Helpers.Settings.AppSettings.GetValueOrDefault(Sufix + ".Pin", null);
            }
            set
            {
                Helpers.Settings.AppSettings.AddOrUpdateValue(Sufix + ".Pin", value);
            }
        }
        private string Http
        {
            get
            {
                return Helpers.Settings.AppSettings.GetValueOrDefault(Sufix + ".Http", null);
            }
            set
            {
                Helpers.Settings.AppSettings.AddOrUpdateValue(Sufix + ".Http", value);
            }
        }
        private string Https
        {
            get
            {
                return Helpers.Settings.AppSettings.GetValueOrDefault(Sufix + ".Https", null);
            }
            set
            {
                Helpers.Settings.AppSettings.AddOrUpdateValue(Sufix + ".Https", value);
            }
        }
        private string Instance
        {
            get
            {
                return Helpers.Settings.AppSettings.GetValueOrDefault(Sufix + ".Instance", null);
            }
            set
            {
                Helpers.Settings.AppSettings.AddOrUpdateValue(Sufix + ".Instance", value);
            }
        }
        /// <summary>
        /// Always returns a new object, even when nothing is stored; in that case every field is
        /// null.
        /// </summary>
        public Model.Server GetServer()
        {
            Helpers.Settings.ServerInstance = Instance;
            // The https address is preferred; the plain http one is used only when https is null or
            // empty.
            Helpers.Settings.ServerURL = string.IsNullOrEmpty(Https) ? Http : Https;
            Helpers.Settings.ServerPin = Pin;
            return new Model.Server { Id = Id, Pin = Pin, Http = Http, Https = Https, Instance = Instance };
        }
        /// <summary>
        /// Sends the stored pin to the backend again, so a successful check rewrites the saved
        /// values with the server's current answer.
        /// </summary>
        public bool ValidatePIN()
        {
            var server = this.GetServer();
            return server != null && ValidatePIN(server.Pin);
        }
        /// <summary>
        /// When the backend knows no server for the pin, this returns false and the stored values
        /// stay as they were.
        /// </summary>
        public bool ValidatePIN(string pin)
        {
            var server = GetServer(pin);
            if (server != null)
            {
                Save(server);
                return true;
            }
            return false;
        }
        public Model.Server GetServer(string pin)
        {
            Model.Server item = null;
            Dictionary<string, string> param = new Dictionary<string, string>();
            param.Add("code", pin);
            // Execute runs the "GetPin" action with the pin as the "code" parameter. An empty
            // reply or the literal text "null" means the pin matched nothing.
            var data = this.Execute("GetPin", param);
            if (!string.IsNullOrEmpty(data) && data != "null")
            {
                JsonValue obj = JsonValue.Parse(data);
                // A field missing from the JSON is requested with an empty string as its fallback.
                item = new Model.Server()
                {
                    Id = Utility.ValJson<string>(obj, "id", string.Empty)
                    ,
                    Pin = Utility.ValJson<string>(obj, "pin", string.Empty)
                    ,
                    Http = Utility.ValJson<string>(obj, "http", string.Empty)
                    ,
                    Https = Utility.ValJson<string>(obj, "https", string.Empty)
                    ,
                    Instance = Utility.ValJson<string>(obj, "instance", string.Empty)
                };
            }
            return item;
        }
        /// <summary>
        /// Makes up to three attempts to fetch "mobile-hub.xml" and shows progress text through
        /// ContentPageBase.LoadingText. It returns the parsed list on the first success status and
        /// throws ExceptionBase once every attempt has failed.
        /// </summary>
        public List<Model.Server> GetListServer()
        {
            List<Model.Server> items = new List<Model.Server>();
            using (var httpClient = new HttpClient())
            {
                httpClient.BaseAddress = new Uri(Client.server);

                httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("text/xml"));

                int retryCount = 0;
                const int retryMax = 2;
                // The timeout grows with each attempt: attempt 0 gets 30 seconds, retry 1 gets 60,
                // and retry 2 gets 120, so the worst case is about 210 seconds plus two 1-second
                // pauses.
                int[] timeOutSequence = new int[retryMax + 1] { 30, 60, 120 };
                ContentPageBase.LoadingText = AppResource.PinValidating;
                // The client timeout is switched off so that only the per-attempt cancellation
                // token decides when a request is abandoned.
                httpClient.Timeout = System.Threading.Timeout.InfiniteTimeSpan;
                while (retryCount <= retryMax)
                {
                    var timeoutSource = new System.Threading.CancellationTokenSource(TimeSpan.FromSeconds(timeOutSequence[retryCount]));
                    try
                    {
                        // Blocks the calling thread until the response arrives or the token
                        // cancels.
                        var response = httpClient.GetAsync("mobile-hub.xml", timeoutSource.Token).Result;
                        if (response.IsSuccessStatusCode)
                        {
                            var reader = new System.IO.StringReader(response.Content.ReadAsStringAsync().Result);
                            DataSet ds = new DataSet();
                            ds.ReadXml(reader);
                            // Every "server" element becomes one row, and its id, pin, http, https
                            // and instance values are copied as strings.
                            var table = ds.Tables["server"];
                            foreach (DataRow item in table.Rows)
                            {
                                items.Add(new Model.Server()
                                {
                                    Id = item["id"].ToString()
                                    ,
                                    Pin = item["pin"].ToString()
                                    ,
                                    Http = item["http"].ToString()
                                    ,
                                    Https = item["https"].ToString()
                                    ,
                                    Instance = item["instance"].ToString()
                                });
                            }
                            return items;
                        }
                        else
                        {
                            #region [ RETRY ]
                            // A non-success status is retried while attempts remain, after showing
                            // the try-again text and waiting one second.
                            if (retryCount < retryMax)
                            {
                                retryCount++;
                                ContentPageBase.LoadingText = Utility.GetTryWaitText(retryCount);
                                Task.Delay(1000).Wait();
                                continue;
                            }
                            #endregion [ RETRY ]

                            // On the final attempt the status number goes into the message; for
                            // example, a 503 reply yields the connection error text ending in 503.
                            var value = string.Format(AppResource.ConnectionErrorWithRequestStatus, Environment.NewLine, (int)response.StatusCode);
                            throw new ExceptionBase(value);
                        }
                    }
                    catch (ExceptionBase ex)
                    {
                        // Rethrows the error built above so it leaves at once instead of falling
                        // into the generic handler below and being retried.
                        throw ex;
                    }
                    catch (Exception ex)
                    {
                        #region [ RETRY ]
                        // Any other failure, such as a cancelled request or unreadable XML, is
                        // retried the same way; on the last attempt it is wrapped with its message
                        // kept.
                        if (retryCount < retryMax)
                        {
                            retryCount++;
                            ContentPageBase.LoadingText = Utility.GetTryWaitText(retryCount);
                            Task.Delay(1000).Wait();
                            continue;
                        }
                        #endregion [ RETRY ]
                        throw new ExceptionBase(ex.Message, ex);
                    }
                }
            }
            return items;
        }
        /// <summary>
        /// Overwrites all five keys, including empty strings that GetServer(pin) used as fallbacks.
        /// </summary>
        public void Save(Model.Server item)
        {
            this.Id = item.Id;
            this.Pin = item.Pin;
            this.Http = item.Http;
            this.Https = item.Https;
            this.Instance = item.Instance;
        }
        /// <summary>
        /// Writing null clears each key, so GetServer() afterwards returns an object whose fields
        /// are all null.
        /// </summary>
        public void Delete()
        {
            this.Id = null;
            this.Pin = null;
            this.Http = null;
            this.Https = null;
            this.Instance = null;
        }


        /// <summary>
        /// There is nothing to release; this lets callers wrap the class in a using block.
        /// </summary>
        public void Dispose()
        {

        }
    }
}
