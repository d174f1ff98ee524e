/*
 * Calls on the "PublishVideo" controller: a chunked upload of a video file, confirming its
 * metadata, checking whether the user may publish, and fetching a video's details. VideoConfirm
 * takes the fileGuid that a successful SendVideo returns.
 */
using System;
using System.IO;
using System.Json;
using System.Threading.Tasks;
using System.Collections.Generic;
using NorroTec.Core;
using NorroTec.Core.Base;
using NorroTec.Core.Model;
using NorroTec.Model;

namespace NorroTec.Api
{
    public class ApiVideo : UploadServer
    {
		public ApiVideo(Server server) : base()
		{
			this.controller = "PublishVideo";
			this.server = server;
			offlineAccess = false;
		}

		/// <summary>
		/// Reads the file in chunks of up to 10 × 1048576 = 10,485,760 bytes and posts each one to
		/// VideoReceive. The first post has IsChunck false and an empty fileGuid. Each later post
		/// sends the fileGuid from the previous success. Setting Running to false elsewhere makes
		/// the next iteration return null. An empty or "null" response, success false, or an IO
		/// error is caught and returned as Success false with its message. An empty file posts
		/// nothing and returns null.
		/// </summary>
		public async Task<VideoResult> SendVideo(String ticket, String filePath)
		{

			VideoResult videoResult = null;
			//Envia em chunks de 10 MB
			Int32 size = 10;
			
			Running = true;
			try {
				using (var fileStream = new FileStream(filePath, FileMode.Open, FileAccess.Read))
				{
					string fileGuid = string.Empty;
					int accumulated = 0;
					int count = 0;
					int part = 0;
					string fileName = System.IO.Path.GetFileName(filePath);
					// A .mov file is renamed to .mp4 for the upload, and the content type is
					// always video/mp4.
					if (System.IO.Path.GetExtension(filePath).ToLower() == ".mov")
					{
						fileName = fileName.ToLower().Replace(".mov", ".mp4");
					}

					NorroTec.Core.Base.ContentPageBase.LoadingText = "Preparando Upload";

					do
					{
						if (!Running)
						{
							return null;
						}

						byte[] data = new byte[size * 1048576];

						//Buffer de leitura
						byte[] content = new byte[0];

						count = fileStream.Read(data, 0, data.Length);
						if (count != 0)
						{
							// Buffer de leitura
							Array.Resize(ref content, content.Length + count);

							// Adicionando conteudo no buffer
							Array.Copy(data, 0, content, content.Length - count, count);

							//Parâmetros de envio
							Dictionary<string, object> dicParams = new Dictionary<string, object>();
							dicParams.Add("IsChunck", part > 0);
							dicParams.Add("fileGuid", fileGuid);
							dicParams.Add("file", new NorroTec.Core.Base.UploadServer.FileParameter(content, fileName, @"video/mp4"));

							string json = await PostMultipartFormData(ticket, @"VideoReceive", dicParams);
							if (!String.IsNullOrEmpty(json) && !json.Equals(@"null"))
							{
								JsonValue jValue = JsonValue.Parse(json);
								videoResult = new VideoResult()
								{
									Success = Utility.ValJson<Boolean>(jValue, @"success", false),
									ErrorMessage = Utility.ValJson<String>(jValue, @"errorMessage", string.Empty),
									FileGuid = Utility.ValJson<String>(jValue, @"fileGuid", string.Empty)
								};

								if (videoResult.Success)
								{
									//Atualiza GUID
									fileGuid = videoResult.FileGuid;
								}
								else
								{
									throw new Exception(videoResult.ErrorMessage);
								}

								part++;
								accumulated += count;
								// Integer progress over bytes sent. For a 25 MB file, 100 −
								// (15×100/25) = 40% after the first chunk, 80% after the second
								// and 100% after the third.
								NorroTec.Core.Base.ContentPageBase.LoadingText = String.Format("Enviando {0}%", 100 - (((fileStream.Length - accumulated) * 100) / fileStream.Length));
							}
							else
							{
								throw new Exception("Erro ao enviar o Vídeo.");
							}
						}
					} while (count > 0);

					fileStream.Close();
					fileStream.Dispose();
				}
			}
			catch (Exception ex)
			{
				videoResult = new VideoResult()
				{
					Success = false,
					ErrorMessage = ex.Message,
					FileGuid = null
				};
			}
			return videoResult;
		}

		/// <summary>
		/// Sends the title, description, keywords and fileGuid. The reply is read as a boolean from
		/// its JSON text, and an empty reply gives false.
		/// </summary>
		public Boolean VideoConfirm(String ticket, String title, String description, String keywords, String fileGuid)
		{
			Dictionary<String, String> dic = new Dictionary<string, string>();
			dic.Add(@"title", title);
			dic.Add(@"description", description);
			dic.Add(@"keywords", keywords);
			dic.Add(@"fileGuid", fileGuid);

			String json = Execute(@"VideoConfirm", dic, ticket, waitOffline: false);
			if (!String.IsNullOrEmpty(json))
			{
				JsonValue j = JsonValue.Parse(json);
				return (Utility.ValBool(j.ToString(), false));
			}

			return false;
        }

		public Boolean UserPublishVideo(String ticket)
		{
			Boolean result = false;
			// This sets the instance field, so offline access stays on for later calls on the same
			// ApiVideo.
			offlineAccess = true;

			String json = Execute(@"UserPublishVideo", null, ticket, waitOffline: false);
			if (!String.IsNullOrEmpty(json))
			{
				JsonValue j = JsonValue.Parse(json);
				result = Utility.ValBool(j.ToString(), false);
			}

			return result;
		}

		/// <summary>
		/// Returns null when the response is empty or the literal "null". Otherwise the JSON is
		/// deserialized into VideoDetail.
		/// </summary>
		public VideoDetail GetVideoDetail(String ticket, int documentId)
        {

			var dic = new Dictionary<String, String>
			{
				{ "documentId", documentId.ToString() }
			};

			String json = Execute(@"GetVideoDetail", dic, ticket, waitOffline: false);
			if (!String.IsNullOrEmpty(json) && json != "null")
            {
				return JSONSerializer<VideoDetail>.DeSerialize(json);
			}			
			
			return null;
        }		
	}
}
