/*
 * Uploads a video file in 10 MB pieces and confirms its publication. SendVideo reads the file in
 * order and posts each piece as multipart form data. It carries forward the file guid from each
 * successful reply, so every later piece is sent with the guid the server last returned, and it
 * updates the progress text between pieces. The Running flag is checked before each piece, so
 * clearing it stops the upload. PublishVideoConfirm takes a fileGuid, such as the one SendVideo
 * returns, together with the title, description and keywords.
 */
using NorroTec.Core.Base;
using NorroTec.Core.Model;
using System;
using System.Collections.Generic;
using System.IO;
using System.Json;
using System.Threading.Tasks;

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

            PublishVideoResult result = null;
            // Chunk size in megabytes; the buffer below is 10 × 1048576 = 10,485,760 bytes.
            var CHUNK_SIZE = 10; // 10 MB
            Running = true;

            try
            {
                using (FileStream stream = new FileStream(filePath, FileMode.Open, FileAccess.Read))
                {
                    // initial parameters
                    string fileGuid = string.Empty;
                    int accumulated = 0, count = 0, sequence = 0;
                    var fileName = Path.GetFileName(filePath);

                    // Only the name sent with each piece changes: it is lower-cased and .mov is
                    // replaced by .mp4, so Clip.MOV becomes clip.mp4. The bytes are sent as read.
                    if (Path.GetExtension(filePath).ToLower() == ".mov")
                        fileName = fileName.ToLower().Replace(".mov", ".mp4");

                    // run
                    NorroTec.Core.Base.ContentPageBase.LoadingText = "Preparando Upload";
                    do
                    {
                        // before upload next part, verify if user cancelled task
                        if (!Running)
                            return null;

                        // create chunck
                        var chunk = new Byte[(CHUNK_SIZE * 1048576)];
                        var readed = new Byte[0];
                        count = stream.Read(chunk, 0, chunk.Length);
                        if (count != 0)
                        {
                            // readed ends up holding exactly the count bytes just read, so the
                            // last, shorter piece is not padded with the buffer's unused tail.
                            Array.Resize(ref readed, readed.Length + count);
                            Array.Copy(chunk, 0, readed, readed.Length - count, count);

                            // parameters
                            var parameters = new Dictionary<string, object>();
                            // The first piece goes out with IsChunck false and an empty fileGuid;
                            // every later piece is flagged true and carries the guid from the
                            // previous reply.
                            parameters.Add("IsChunck", (sequence > 0));
                            parameters.Add("fileGuid", fileGuid);
                            parameters.Add("file", new FileParameter(readed
                                                                    , fileName
                                                                    , "video/mp4"));

                            // upload
                            var response = await PostMultipartFormData(ticket, "PublishVideoReceive", parameters);
                            if (!string.IsNullOrEmpty(response) && !response.Equals("null"))
                            {
                                result = JSONSerializer<PublishVideoResult>.DeSerialize(response);
                                // An unsuccessful reply throws its error message, which the catch
                                // block turns into the returned failure result.
                                if (result.Success)
                                    fileGuid = result.FileGuid;
                                else
                                    throw new Exception(result.ErrorMessage);

                                // next part of archieve
                                sequence++;
                                accumulated += count;
                                // Integer division: for a 30 MB file, after one 10 MB piece this
                                // gives 100 - (20×100/30) = 100 - 66 = 34.
                                NorroTec.Core.Base.ContentPageBase.LoadingText = string.Format("Enviando {0}%", 100 - ((stream.Length - accumulated) * 100 / stream.Length));
                            }
                            else
                                throw new Exception("Erro ao enviar o Vídeo.");
                        }

                    } while (count > 0);

                    stream.Close();
                    stream.Dispose();
                }
            }
            catch (Exception e)
            {
                result = new PublishVideoResult()
                {
                    Success = false,
                    ErrorMessage = e.Message,
                    FileGuid = null
                };
            }

            // On success this is the reply to the last piece; an empty file never enters the
            // upload branch, so null is returned.
            return result;
        }

        public bool PublishVideoConfirm(string ticket, string title, string description, string keywords, string fileGuid)
        {
            offlineAccess = false;

            var parameters = new Dictionary<string, string>();
            parameters.Add("title", title);
            parameters.Add("description", description);
            parameters.Add("keywords", keywords);
            parameters.Add("fileGuid", fileGuid);

            var result = Execute("PublishVideoConfirm", parameters, ticket);
            // True only when the reply is non-empty and ValBool reads it as true after it has been
            // parsed as JSON and turned back into text.
            return (!string.IsNullOrEmpty(result) && Utility.ValBool(JsonValue.Parse(result).ToString(), false));
        }

        public bool UserPublishVideo(string ticket)
        {
            var ok = false;
            // The only method in this class that switches offlineAccess on.
            offlineAccess = true;

            var result = Execute("UserPublishVideo", null, ticket);
            if (!string.IsNullOrEmpty(result))
                ok = Utility.ValBool(JsonValue.Parse(result).ToString(), false);

            return ok;
        }
    }
}
