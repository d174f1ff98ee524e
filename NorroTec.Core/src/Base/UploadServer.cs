/*
 * Posts a multipart form, including file bytes, to a server method and returns the reply body, and
 * lets another caller abort that upload. PostMultipartFormData builds the address from the
 * inherited server and controller and keeps its HttpClient in a field while the request runs.
 * Cancel uses that field to cancel pending requests and dispose the client. Running is written in
 * this class only by Cancel.
 */
using NorroTec.Core.Resource;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;

namespace NorroTec.Core.Base
{
    public class UploadServer : CallServer
    {
        /// <summary>
        /// Shared with Cancel. It holds the client of the latest upload, and Cancel clears it.
        /// </summary>
        HttpClient httpClientUpload;
        public bool Running = true;

        public async Task<string> PostMultipartFormData(string ticket, string method, Dictionary<string, object> postParameters)
        {
            // The address is Http, then "/Instance/" when an instance is set, then serviceUrl,
            // controller and method. With no instance, nothing is inserted between Http and
            // serviceUrl.
            string uri = string.Format("{0}{1}{2}/{3}/{4}", server.Http, string.IsNullOrEmpty(server.Instance) ? "" : string.Format("/{0}/", server.Instance), serviceUrl, controller, method);

            // The using disposes the client when the request ends. Cancel may dispose it earlier,
            // which ends the awaited PostAsync with a cancellation exception.
            using (httpClientUpload = new HttpClient())
            {
                var multipartFormDataContent = new MultipartFormDataContent();

                var authenticationHeaderValue = new AuthenticationHeaderValue("ValberioToken", ticket);
                httpClientUpload.DefaultRequestHeaders.Authorization = authenticationHeaderValue;

                // Aumenta o tempo maximo para que o aplicativo possa enviar 99 minutos por padrão
                httpClientUpload.Timeout = TimeSpan.FromMinutes(99);

                foreach (string key in postParameters.Keys)
                {
                    // Each FileParameter is added under the form name "file" with its FileName,
                    // whatever its dictionary key, and its ContentType is not sent. Every other
                    // value is sent as its ToString text under its own key.
                    if (postParameters[key] is FileParameter)
                    {
                        FileParameter file = (postParameters[key] as FileParameter);
                        multipartFormDataContent.Add(new ByteArrayContent(file.File, 0, file.File.Length), "file", file.FileName);
                    }
                    else
                    {
                        multipartFormDataContent.Add(new StringContent(postParameters[key].ToString()), key);
                    }
                }
                var response = await httpClientUpload.PostAsync(uri, multipartFormDataContent);
                // EnsureSuccessStatusCode throws HttpRequestException for a non-success status, so
                // only successful replies reach the body read.
                if (response.EnsureSuccessStatusCode().IsSuccessStatusCode)
                {
                    return response.Content.ReadAsStringAsync().Result;
                }
                else
                {
                    throw new ExceptionBase(string.Format(AppResource.ConnectionErrorWithRequestStatus, Environment.NewLine, (int)response.StatusCode));
                }
            }
        }

        /// <summary>
        /// Stops the current upload: sets Running to false, cancels and disposes the client, and
        /// clears the field so a second call does nothing. Errors raised while cancelling are
        /// swallowed.
        /// </summary>
        public void Cancel()
        {
            Running = false;
            try
            {
                if (httpClientUpload != null)
                {
                    httpClientUpload.CancelPendingRequests();
                    httpClientUpload.Dispose();
                    httpClientUpload = null;
                }
            }
            catch { }
        }
        #region Class FileParameter

        /// <summary>
        /// File bytes plus an optional name and content type. The shorter constructors pass null
        /// for the values they omit.
        /// </summary>
        public class FileParameter
        {
            public byte[] File { get; set; }
            public string FileName { get; set; }
            public string ContentType { get; set; }
            public FileParameter(byte[] file) : this(file, null) { }
            public FileParameter(byte[] file, string filename) : this(file, filename, null) { }

            public FileParameter(byte[] file, string filename, string contenttype)
            {
                File = file;
                FileName = filename;
                ContentType = contenttype;
            }
        }
        #endregion
    }
}
