/*
 * Calls the PublishVideo controller on a given server to upload and confirm videos, check whether
 * a user may publish, and read video details. SendVideo reads the file in 10 MB chunks and posts
 * each one as multipart data. The first response's file identifier is sent back with every later
 * chunk, and progress goes to ContentPageBase.LoadingText. After a successful upload, VideoConfirm
 * attaches the title, description and keywords to that identifier.
 */
using System;
using System.Collections.Generic;
using System.Json;
using System.Threading.Tasks;
using NorroTec.Core.Base;
using IOPath = System.IO.Path;
using System.IO;
using NorroTec.Core.Model;
using NorroTec.Model;

namespace NorroTec.Api
{
    public class ApiVideo : UploadServer
    {
        public ApiVideo(Server server)
        {
            // All calls on this instance go to this controller, and offlineAccess starts false
            // until UserPublishVideo sets it.
            this.controller = "PublishVideo";
            this.server = server;
            this.offlineAccess = false;
        }

        /// <summary>
        /// Método para fazer o upload do vídeo.
        /// </summary>
        /// <param name="ticket"> Ticket do usuário. </param>
        /// <param name="filePath"> Caminho completo do arquivo de vídeo. </param>
        public async Task<VideoResult> SendVideo(string ticket, string filePath)
        {
            VideoResult result = null;
            // Chunk size in megabytes, multiplied by 1048576 below, so each chunk holds 10,485,760
            // bytes.
            int megaByte = 10;
            this.Running = true;

            try
            {
                using (FileStream fileStream = new FileStream(filePath, FileMode.Open, FileAccess.Read))
                {
                    string fileGuid = string.Empty;
                    int accumulated = 0;
                    int count = 0;
                    int order = 0;
                    string fileName = IOPath.GetFileName(filePath);

                    //  Alterar a extensão caso o arquivo seja 'mov'
                    if (IOPath.GetExtension(filePath).ToLower() == ".mov")
                    {
                        // The whole name is lowercased here, so "Clip.MOV" becomes "clip.mp4".
                        fileName = fileName.ToLower().Replace(".mov", ".mp4");
                    }

                    ContentPageBase.LoadingText = "Preparando Upload";

                    do
                    {
                        // Checked before each chunk, so clearing Running stops the upload and
                        // returns null instead of a VideoResult.
                        if (!this.Running)
                        {
                            return null;
                        }

                        //  O Chunck é enviado em partes de 10 megabytes.
                        byte[] bytesFile = new byte[megaByte * 1048576];
                        byte[] bytesFileTemp = new byte[0];
                        // The final read can return fewer bytes than the buffer, and a read of 0
                        // ends the loop.
                        count = fileStream.Read(bytesFile, 0, bytesFile.Length);

                        if (count != 0)
                        {
                            // The array is sized to exactly count bytes, so a short final chunk
                            // sends no unused buffer bytes.
                            Array.Resize(ref bytesFileTemp, bytesFileTemp.Length + count);
                            Array.Copy(bytesFile, 0, bytesFileTemp, bytesFileTemp.Length - count, count);
                       
                            Dictionary<string, object> parameters = new Dictionary<string, object>();
                            // The first chunk goes out with IsChunck false and an empty fileGuid,
                            // and later chunks carry the identifier the server returned.
                            parameters.Add("IsChunck", order > 0);
                            parameters.Add("fileGuid", fileGuid);
                            parameters.Add("file", new FileParameter(bytesFileTemp, fileName, "video/mp4"));

                            string resultSend = await this.PostMultipartFormData(ticket, "VideoReceive", parameters);

                            // An empty response or the literal "null" counts as a failure, and the
                            // exception goes to the catch below.
                            if (!string.IsNullOrEmpty(resultSend) && !resultSend.Equals("null"))
                            {
                                JsonValue resultApi = JsonValue.Parse(resultSend);

                                result = new VideoResult
                                {
                                    Success = Utility.ValJson<bool>(resultApi, "success", false),
                                    ErrorMessage = Utility.ValJson<string>(resultApi, "errorMessage", string.Empty),
                                    FileGuid = Utility.ValJson<string>(resultApi, "fileGuid", string.Empty)
                                };

                                if (result.Success)
                                {
                                    fileGuid = result.FileGuid;
                                }
                                else
                                {
                                    // A server-side failure also ends in the catch, which turns it
                                    // into a failed VideoResult with this message.
                                    throw new Exception(result.ErrorMessage);
                                }

                                order++;

                                //  Soma a quantidade de bytes que foi lida do arquivo.
                                accumulated += count;

                                // For a 25 MB file, after the first 10 MB chunk: (25 − 10) × 100 /
                                // 25 = 60 in integer math, so "Enviando 40%" is shown.
                                ContentPageBase.LoadingText = "Enviando " + (100 - ((fileStream.Length - accumulated) * 100 / fileStream.Length)) + "%";
                            }
                            else
                            {
                                throw new Exception("Erro ao enviar o Vídeo.");
                            }
                        }
                    }
                    while (count > 0);

                    fileStream.Close();
                    fileStream.Dispose();
                }
            }
            catch (Exception ex)
            {
                // Every exception, including file-open errors, comes back as Success false with a
                // null FileGuid instead of being rethrown.
                result = new VideoResult
                {
                    Success = false,
                    ErrorMessage = ex.Message,
                    FileGuid = null
                };
            }

            // Holds the last chunk's response, or null for an empty file, because the first read
            // returns 0 and nothing is posted.
            return result;
        }

        /// <summary>
        /// Confirma o envio de um vídeo.
        /// </summary>
        /// <param name="ticket"> Ticket do usuário. </param>
        /// <param name="title"> Título. </param>
        /// <param name="description"> Descrição. </param>
        /// <param name="keywords"> Palavras-chave. </param>
        /// <param name="fileGuid"> Identificador do arquivo enviado. </param>
        public bool VideoConfirm(string ticket, string title, string description, string keywords, string fileGuid)
        {
            Dictionary<string, string> parameters = new Dictionary<string, string>
            {
                { "title", title },
                { "description", description },
                { "keywords", keywords },
                { "fileGuid", fileGuid }
            };

            string resultSend = this.Execute("VideoConfirm", parameters, ticket, false, false);
           
            // Returns false when the response is empty; otherwise the parsed JSON text goes
            // through Utility.ValBool with false as the default.
            return !string.IsNullOrEmpty(resultSend) && Utility.ValBool(JsonValue.Parse(resultSend).ToString(), false);
        }

        /// <summary>
        /// Confirma se o usuário pode publicar vídeos.
        /// </summary>
        public bool UserPublishVideo(string ticket)
        {
            bool result = false;
            // This stays set on the instance and affects any later calls made through it.
            this.offlineAccess = true;

            string resultSend = this.Execute("UserPublishVideo", null, ticket, false, false);

            if (!string.IsNullOrEmpty(resultSend))
            {
                result = Utility.ValBool(JsonValue.Parse(resultSend).ToString(), false);
            }

            return result;
        }

        /// <summary>
        /// Retorna os detalhes do documento
        /// </summary>
        public VideoDetail GetVideoDetail(string ticket, int documentId)
        {
            Dictionary<string, string> parameters = new Dictionary<string, string>
            {
                { "documentId", documentId.ToString() }
            };

            string resultSend = this.Execute("GetVideoDetail", parameters, ticket, false, false);

            // The literal "null" response means no details, and null is returned.
            if (!string.IsNullOrEmpty(resultSend) && resultSend != "null")
            {
                return JSONSerializer<VideoDetail>.DeSerialize(resultSend);
            }
            
            return null;
        }
    }
}
