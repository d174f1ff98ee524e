using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Collections.Generic;
using System.Threading.Tasks;
using NorroTec.Core.Enum;
using NorroTec.Core.Resource;

namespace NorroTec.Core.Base
{
    public class UploadServer : CallServer
    {
        HttpClient httpClientUpload = null;

        /// <summary>
        /// Process Multipart Form Data, supports file upload and string parameters
        /// <para>This function supports uploading single file and multiple files with post parameters</para>
        /// </summary>
        /// <param name="ticket">Authentication ticket</param>
        /// <param name="method">Service method to call</param>
        /// <param name="postParameters">Post parameters dictionary containing both string and file parameters</param>
        public async Task<string> PostMultipartFormData(string ticket, string method, Dictionary<string, object> postParameters)
        {
            // With an instance set, the URL gets "/instance/" between host and service; with none,
            // host and service are joined directly.
            string isInstance = string.IsNullOrEmpty(server.Instance) ? "" : string.Format("/{0}/", server.Instance);
            string url = string.Format("{0}{1}{2}/{3}/{4}", new object[] { server.Http, isInstance, serviceUrl, controller, method });

            // The field holds the client while the upload runs so Cancel can cancel it; the using
            // block disposes it when the upload ends.
            using (httpClientUpload = new HttpClient())
            {   // Add header authenticationHeaderValue
                var multiPartFormContent = new MultipartFormDataContent();
                // The ticket goes in an Authorization header with the custom "ValberioToken"
                // scheme.
                var authenticationHeaderValue = new AuthenticationHeaderValue("ValberioToken", ticket);
                httpClientUpload.DefaultRequestHeaders.Authorization = authenticationHeaderValue;
                // The long timeout lets large uploads finish; Cancel is the way to stop one
                // sooner.
                httpClientUpload.Timeout = TimeSpan.FromMinutes(99);
                foreach (string key in postParameters.Keys)
                {
                    if (postParameters[key] is FileParameter)
                    {
                        FileParameter parameter = postParameters[key] as FileParameter;
                        // Every file part gets the form name "file" no matter what its dictionary
                        // key is; ContentType is never sent.
                        multiPartFormContent.Add(new ByteArrayContent(parameter.File, 0, parameter.File.Length), "file", parameter.FileName);
                    }
                    else
                    {
                        // Any value that is not a file is sent as text using ToString, so a null
                        // value throws here.
                        multiPartFormContent.Add(new StringContent(postParameters[key].ToString()), key);
                    }
                }

                HttpResponseMessage response = await httpClientUpload.PostAsync(url, multiPartFormContent);
                // EnsureSuccessStatusCode throws on a non-success status, so the else branch with
                // ExceptionBase is never reached.
                response.EnsureSuccessStatusCode();

                if (response.IsSuccessStatusCode)
                {
                    // Reading .Result blocks the thread until the body has been read.
                    string responseString = response.Content.ReadAsStringAsync().Result;

                    return responseString;
                }
                else
                {
                    throw new ExceptionBase(
                        string.Format(AppResource.ConnectionErrorWithRequestStatus, Environment.NewLine, (int) response.StatusCode)
                        );
                }
            }
        }

        public void Cancel()
        {
            // Running is only set here; nothing in this class reads it.
            Running = false;

            try
            {
                if (httpClientUpload != null)
                {
                    httpClientUpload.CancelPendingRequests();
                    // Disposing here, then again when the using block ends, just repeats disposal
                    // of an already-disposed client, which HttpClient allows.
                    httpClientUpload.Dispose();
                    httpClientUpload = null;
                }
            }
            catch
            {
            }
        }

        public bool Running = true;

        /// <summary>
        /// FileParameter class for uploaded file
        /// </summary>
        public class FileParameter
        {
            /// <summary>
            /// File bytes
            /// </summary>
            public byte[] File { get; set; }

            /// <summary>
            /// File string name
            /// </summary>
            public string FileName { get; set; }

            /// <summary>
            /// Content type
            /// </summary>
            /// <remarks>Default octect/stream, for images would be: Image\JPG, Image\GIF and so on</remarks>
            public string ContentType { get; set; }


            /// <summary>
            /// InitFunction   
            /// </summary>
            /// <param name="file"></param>
            public FileParameter(byte[] file) : this(file, null) { }


            /// <summary>
            /// InitFunction   
            /// </summary>
            /// <param name="file"></param>
            /// <param name="filename"></param>
            public FileParameter(byte[] file, string filename) : this(file, filename, null) { }


            /// <summary>
            /// InitFunction   
            /// </summary>
            /// <param name="file"></param>
            /// <param name="filename"></param>
            /// <param name="contenttype"></param>
            public FileParameter(byte[] file, string filename, string contenttype)
            {
                File = file;
                FileName = filename;
                ContentType = contenttype;
            }
        }
    }
}
