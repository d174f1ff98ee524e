/*
 * Uploads a video file to the "PublishVideo" controller in chunks, then confirms the upload with
 * title, description and keywords. SendVideo posts each chunk as multipart form data. The first
 * successful reply gives a file guid that later chunks send back, and that PublishVideoConfirm
 * expects. Progress is written to ContentPageBase.LoadingText, and the inherited Running flag lets
 * the loop stop between chunks.
 */
using System;
using System.Collections.Generic;
using System.Json;
using System.Threading.Tasks;
using NorroTec.Core.Base;
using NorroTec.Core.Definitions;
using NorroTec.Core.Model;

namespace NorroTec.Core.Api
{
    public class ApiPublishVideo : UploadServer
    {
        public ApiPublishVideo(Server server)
        {
            controller = "PublishVideo";
            this.server = server;
            offlineAccess = false;
        }

        public async Task<PublishVideoResult> SendVideo(string ticket, string filePath)
        {
            offlineAccess = false;
            PublishVideoResult ret = null;
            // Chunk size in megabytes: 10 × 1048576 = 10485760 bytes per read.
            int size = 10;
            // Setting Running to false elsewhere makes the loop return null at the start of the
            // next chunk. The using block still disposes the stream on that early return.
            Running = true;
            try
            {
                using (System.IO.FileStream fileStream = new System.IO.FileStream(filePath, System.IO.FileMode.Open, System.IO.FileAccess.Read))
                {
                    string fileGuid = string.Empty;
                    int accumulated = 0;

                    int count = 0;
                    int c = 0;

                    string fileName = System.IO.Path.GetFileName(filePath);
                    // A .mov file is sent under an .mp4 name. The whole name is lower-cased first,
                    // so "Clip.MOV" becomes "clip.mp4".
                    if (System.IO.Path.GetExtension(filePath).ToLower() == ".mov")
                    {
                        fileName = fileName.ToLower().Replace(".mov", ".mp4");
                    }

                    ContentPageBase.LoadingText = "Preparando Upload";
                    do
                    {
                        if (!Running)
                        {
                            return null;
                        }

                        byte[] buffer = new byte[size * 1048576];
                        // Starts empty each pass and is grown to exactly the bytes read. The last
                        // chunk is therefore sent at its true, possibly shorter, length.
                        byte[] totalbuffer = new byte[0];

                        count = fileStream.Read(buffer, 0, buffer.Length);
                        if (count != 0)
                        {
                            Array.Resize(ref totalbuffer, totalbuffer.Length + count);
                            Array.Copy(buffer, 0, totalbuffer, totalbuffer.Length - count, count);

                            Dictionary<string, object> pars = new Dictionary<string, object>();
                            // The first chunk goes with IsChunck false and an empty fileGuid.
                            // Every later chunk goes with true and the guid taken from the
                            // server's last successful reply.
                            pars.Add("IsChunck", c > 0);
                            pars.Add("fileGuid", fileGuid);
                            pars.Add("file", new UploadServer.FileParameter(totalbuffer, fileName, "video/mp4"));

                            string result = await PostMultipartFormData(ticket, "PublishVideoReceive", pars);

                            if (!string.IsNullOrEmpty(result) && !result.Equals("null"))
                            {
                                ret = JSONSerializer<PublishVideoResult>.DeSerialize(result);
                                if (ret.Success)
                                {
                                    fileGuid = ret.FileGuid;
                                }
                                else
                                {
                                    // A failed reply, like any other exception here, is caught
                                    // below and turned into a failed PublishVideoResult rather
                                    // than escaping.
                                    throw new Exception(ret.ErrorMessage);
                                }

                                c += 1;
                                accumulated += count;

                                // Percent sent, using integer division on the byte counts. For a
                                // 25 MB file after 10 MB: 100 − (15 × 100 / 25) = 40.
                                ContentPageBase.LoadingText = $"Enviando {100 - (((fileStream.Length - accumulated) * 100) / fileStream.Length)}%";
                            }
                            else
                            {
                                throw new Exception("Erro ao enviar o Vídeo." );
                            }
                        }
                    } while (count > 0);

                    fileStream.Close();
                    fileStream.Dispose();
                }
            }
            catch (Exception ex)
            {
                // Covers read errors, a missing file and server failures alike. The exception
                // message becomes ErrorMessage and FileGuid is null.
                ret = new PublishVideoResult()
                {
                    Success = false,
                    ErrorMessage = ex.Message,
                    FileGuid = null
                };
            }

            // For a zero-length file the first read returns 0, no chunk is posted and null is
            // returned.
            return ret;
        }

        /// <summary>
        /// fileGuid should be the value from a successful SendVideo. The result is false when the
        /// reply is empty.
        /// </summary>
        public bool PublishVideoConfirm(string ticket, string title, string description, string keywords, string fileGuid)
        {
            offlineAccess = false;

            Dictionary<string, string> pars = new Dictionary<string, string>();
            pars.Add("title", title);
            pars.Add("description", description);
            pars.Add("keywords", keywords);
            pars.Add("fileGuid", fileGuid);

            string ret = Execute("PublishVideoConfirm", pars, ticket);
            return string.IsNullOrEmpty(ret) ? false : Core.Base.Utility.ValBool(JsonValue.Parse(ret).ToString(), false);
        }

        public bool UserPublishVideo(string ticket)
        {
            bool ret = false;
            // This check runs with offlineAccess set to true, unlike the upload and confirm calls.
            offlineAccess = true;

            string retother = Execute("UserPublishVideo", null, ticket);
            if (!string.IsNullOrEmpty(retother))
            {
                ret = Base.Utility.ValBool(JsonValue.Parse(retother).ToString(), false);
            }

            return ret;
        }
    }
}
