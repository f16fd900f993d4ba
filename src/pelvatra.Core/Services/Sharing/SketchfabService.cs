/*
 * Publishes a scanned model to Sketchfab and then adjusts it there. TryShareAsync turns the PLY
 * mesh into OBJ, zips it with its texture in a scratch folder, and posts the archive bytes as a
 * hand-built multipart form; the uid in the JSON reply names the model for all later calls.
 * SetShadelessFlag and SetCategory take that uid and poll the status endpoint until processing
 * reports SUCCEEDED or FAILED, then send their settings request. The scratch folder is used by the
 * export step, and the failure path writes the unsent archive to a timestamped sibling folder and
 * returns that path.
 */
namespace pelvatra.Core.Services.Sharing
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.IO.Compression;
    using System.Net;
    using System.Text;
    using System.Threading.Tasks;
    using pelvatra.Core.Services.Auth;
    using pelvatra.Core.Services.DataBundles;
    using MvvmCross.Platform;
    using MvvmCross.Platform.Platform;
    using MvvmCross.Plugins.File;
    using Newtonsoft.Json;
    using System.Net.Http;
    using pelvatra.Core.Services.Network;
    using System.Net.Http.Headers;
    using pelvatra.Core.Services.ZIP;

    public class SketchfabService : ISketchfabService
    {
        private const string SKETCHFAB_FOLDER = "Sketchfab";
        /// <summary>
        /// Read again on every access, so setting the PELVATRA_SKETCHFAB_SERVER environment
        /// variable redirects every v1 and v2 API call; when it is unset the public API host is
        /// used.
        /// </summary>
        private static string SKETCHFAB_API => Environment.GetEnvironmentVariable("PELVATRA_SKETCHFAB_SERVER") ?? "https://api.sketchfab.com";
        private static string SKETCHFAB_URL_V2 => SKETCHFAB_API + "/v2/models";
        private static string SKETCHFAB_URL_V1 => SKETCHFAB_API + "/v1/models";
        /// <summary>
        /// Public model page prefix; unlike the API URLs it ignores the environment override.
        /// </summary>
        private const string MODELS_URL = "https://sketchfab.com/models/";

        private IMvxFileStore fileStore;
        private ILicenseService licenseService;
        private IZipService zipService;
        private IMvxJsonConverter jsonConverter;
        private Encoding encoding = Encoding.UTF8;

        /// <summary>
        /// Sent with every upload as one space-separated "tags" field, e.g. two entries become "A
        /// B".
        /// </summary>
        private IList<string> availableTags = new List<string>();

        public SketchfabService(IMvxFileStore fileStore, IZipService zipService, IMvxJsonConverter jsonConverter, ILicenseService licenseService)
        {
            this.fileStore = fileStore;
            this.zipService = zipService;
            this.jsonConverter = jsonConverter;
            this.licenseService = licenseService;

            availableTags.Add("pelvaTra");
            availableTags.Add("RealSense");
        }

        /// <summary>
        /// Result cases: (uid, "") on success; (empty, null) when the archive could not be built;
        /// (empty, path of a saved Export.zip) when the archive was built but the upload failed.
        /// Callers can tell the last two apart by whether Item2 is null.
        /// </summary>
        public async Task<Tuple<string, string>> TryShareAsync(Tuple<string, string> modelAndTexture, string modelName, string modelDescription, string token, bool isPrivate)
        {
            byte[] modelFileData = null; 

            try
            {
                // Item1 is the source PLY mesh path and Item2 the texture path.
                modelFileData = await CreateObjInZipAsync(modelAndTexture.Item1, modelAndTexture.Item2);

                HttpWebResponse httpResponse = await SendModelToPublishAsync(modelName, modelDescription, token, isPrivate, modelFileData);
                using(var responseReader = new System.IO.StreamReader(httpResponse.GetResponseStream()))
                {
                    string responseText = responseReader.ReadToEnd();

                    // Success is judged by the body containing "uid", not by status code; an HTTP
                    // error status normally surfaces as a WebException from GetResponseAsync and
                    // lands in the catch below.
                    if (responseText.Contains("uid"))
                    {
                        Mvx.Trace("Received response from Sketchfab: {0}", responseText);
                        var uidJson = jsonConverter.DeserializeObject<SketchfabUidJson>(responseText);

                        return Tuple.Create(uidJson.uid, "");
                    }
                    else
                    {
                        Mvx.Warning("Received error response from Sketchfab: {0}", responseText);
                        // Thrown so the catch block runs; modelFileData is already set here, so
                        // the archive gets saved.
                        throw new Exception("Received error response from Sketchfab");
                    }
                }
            }
            catch (Exception ex)
            {
                // Still null means the failure happened while building the archive, so there are
                // no bytes to keep.
                if (modelFileData == null)
                {
                    Mvx.Error("Exception during sharing to Sketchfab: {0}", ex);
                    return Tuple.Create(string.Empty, (string)null);
                }

                string exPath = fileStore.NativePath(SKETCHFAB_FOLDER);
                // The failure folder is the scratch folder's native path plus "_failed_" and a
                // timestamp to the second, so it sits beside the scratch folder and each failed
                // attempt gets its own folder.
                string failedPath = string.Format("{0}_failed_{1}", exPath, DateTime.Now.ToString("MM-dd-yyyy-HH-mm-ss"));
                fileStore.EnsureFolderExists(fileStore.NativePath(failedPath));

                string failedZipFile = System.IO.Path.Combine(failedPath, "Export.zip") ;
                using(var stream = fileStore.OpenWrite(failedZipFile))
                {
                    stream.Write(modelFileData, 0, modelFileData.Length);
                }

                Mvx.Error("Exception during sharing to Sketchfab: {0}", ex);

                return Tuple.Create(string.Empty, failedZipFile);
            }
        }

        /// <summary>
        /// Declared async void, so it returns to the caller at its first await and its outcome
        /// cannot be awaited. After processing succeeds, the shadeless request is repeated every 5
        /// seconds until it returns true, with no attempt limit.
        /// </summary>
        public async void SetShadelessFlag(string uidModel, string token)
        {
            var isProcessed = await WaitWhenModelIsProcessed(uidModel, token);
            if (isProcessed)
            {
                var flagSetted = await SendShadelessFlagRequestAsync(uidModel, token);
                while (!flagSetted)
                {
                    await Task.Delay(5000);
                    flagSetted = await SendShadelessFlagRequestAsync(uidModel, token);
                }
            }
            else
                Mvx.Warning("Couldn't set shadeless for skechtfab model {0} because processing failed", uidModel);
        }

        /// <summary>
        /// Also async void; after processing succeeds it sends one category request and ignores its
        /// bool result.
        /// </summary>
        public async void SetCategory(string uidModel, string token)
        {
            var isProcessed = await WaitWhenModelIsProcessed(uidModel, token);
            if (isProcessed)
            {
                await SendSetCategoriesRequestAsync(uidModel, token);
            }
            else
                Mvx.Warning("Couldn't set shadeless for skechtfab model {0} because processing failed", uidModel);
        }

        /// <summary>
        /// Plain concatenation, e.g. uid "abc" yields MODELS_URL followed by "abc".
        /// </summary>
        public string GetModelUrl(string modelUid)
        {
            return String.Format("{0}{1}", MODELS_URL, modelUid);
        }

        /// <summary>
        /// Runs on the thread pool because conversion, copying and zipping are blocking file work.
        /// The scratch folder is emptied first because the archive takes every file listed in it,
        /// so leftovers from an earlier export would otherwise be uploaded too.
        /// </summary>
        private async Task<byte[]> CreateObjInZipAsync(string srcPlyModelPath, string srcTexturePath)
        {
            return await Task.Run(() =>
            {
                string sketchPath = fileStore.NativePath(SKETCHFAB_FOLDER);
                // The OBJ takes the bundle's mesh file name with its extension changed to .obj;
                // the texture keeps the bundle's texture file name.
                string sketchModelFile = Path.Combine(sketchPath, Path.ChangeExtension(BundleFileUtility.fileName[BundleFile.MODEL_MESH_PLY], "obj"));
                string sketchTextureFile = Path.Combine(sketchPath, BundleFileUtility.fileName[BundleFile.MODEL_TEXTURE]);
                string sketchExportFile = Path.Combine(sketchPath, "Exports.zip");
                
                if (fileStore.FolderExists(sketchPath))
                    fileStore.DeleteFolder(sketchPath, true);
                
                fileStore.EnsureFolderExists(sketchPath);

                ConvertModelToObj(srcPlyModelPath, sketchModelFile);
                // The copy result is not checked; only a missing OBJ or a missing archive stops
                // the export.
                fileStore.TryCopy(srcTexturePath, sketchTextureFile, overwrite: true);

                if (!fileStore.Exists(sketchModelFile))
                    throw new Exception(string.Format("OBJ doesn't exist: {0}", sketchModelFile));

                // The folder listing is taken before the archive exists, so the archive holds the
                // OBJ, the texture and any other file the conversion leaves in the folder.
                zipService.CreateArchive(sketchExportFile, fileStore.GetFilesIn(sketchPath));

                if (!fileStore.Exists(sketchExportFile))
                    throw new Exception(string.Format("Archive file doesn't exist: {0}", sketchExportFile));

                byte[] modelFileData = null;

                using (Stream readStreamModel = fileStore.OpenRead(sketchExportFile))
                {
                    // The whole archive is held in memory; the scratch folder is then removed so
                    // only these bytes remain. If an exception is thrown earlier the folder stays
                    // until the next call clears it.
                    modelFileData = new byte[readStreamModel.Length];
                    readStreamModel.Read(modelFileData, 0, modelFileData.Length);
                }

                fileStore.DeleteFolder(sketchPath, true);
                
                return modelFileData;
            });
        }

        private void ConvertModelToObj(string srcPlyModelPath, string objFile)
        {
            SharedLibrary.ModelSavingMethods.ConvertModelToObjForced(srcPlyModelPath, objFile);
        }

        /// <summary>
        /// Each value becomes one form field: the byte[] becomes the file part and everything else
        /// is formatted as text, so isPrivate is sent as "True" or "False".
        /// </summary>
        private async Task<HttpWebResponse> SendModelToPublishAsync(string modelName, string modelDescription, string token, bool isPrivate, byte[] modelFileData)
        {
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            parameters.Add("token", token);
            parameters.Add("name", modelName);
            parameters.Add("description", modelDescription);
            parameters.Add("private", isPrivate);
            parameters.Add("modelFile", modelFileData);
            parameters.Add("tags", String.Join(" ", availableTags));
            parameters.Add("source", "pelvatra");

            return await MultipartFormDataPostAsync(SKETCHFAB_URL_V2, parameters);
        }

        /// <summary>
        /// The boundary is ten dashes plus the GUID's 32 hex digits; the content-type header
        /// carries it bare, while the body prefixes each delimiter with "--".
        /// </summary>
        public Task<HttpWebResponse> MultipartFormDataPostAsync(string postUrl, Dictionary<string, object> postParameters)
        {
            string formDataBoundary = String.Format("----------{0:N}", Guid.NewGuid());
            string contentType = "multipart/form-data; boundary=" + formDataBoundary;

            byte[] formData = GetMultipartFormData(postParameters, formDataBoundary);

            return PostFormAsync(postUrl, contentType, formData);
        }

        /// <summary>
        /// Builds a new request with its own empty cookie container on every call and writes the
        /// whole form before asking for the response.
        /// </summary>
        private async Task<HttpWebResponse> PostFormAsync(string postUrl, string contentType, byte[] formData)
        {
            HttpWebRequest request = WebRequest.Create(postUrl) as HttpWebRequest;

            // WebRequest.Create returns other request types for non-HTTP schemes such as file
            // URIs.
            if(request == null) throw new NullReferenceException("request is not a http request");

            request.Method = "POST";
            request.ContentType = contentType;
            request.CookieContainer = new CookieContainer();

            using (Stream requestStream = await request.GetRequestStreamAsync())
                requestStream.Write(formData, 0, formData.Length);

            var response = await request.GetResponseAsync();
            return response as HttpWebResponse;
        }

        /// <summary>
        /// Layout for fields token=T then name=N with boundary B: "--B\r\nContent-Disposition:
        /// form-data;name=\"token\"\r\n\r\nT", then "\r\n--B\r\n...name=\"name\"\r\n\r\nN", then
        /// footer "\r\n--B--\r\n". Values do not end with CRLF, so the separator is written before
        /// every part except the first.
        /// </summary>
        private byte[] GetMultipartFormData(Dictionary<string, object> postParameters, string boundary)
        {
            Stream formDataStream = new System.IO.MemoryStream();
            bool needsCRLF = false;

            foreach (var param in postParameters)
            {
                // Add a CRLF to allow multiple parameters to be added.
                // Skip it on the first parameter, add it to subsequent parameters.
                if (needsCRLF)
                    formDataStream.Write(encoding.GetBytes("\r\n"), 0, encoding.GetByteCount("\r\n"));

                needsCRLF = true;

                // Any byte[] value is labelled Model.zip with type application/zip, whatever its
                // key.
                if (param.Value is byte[])
                {
                    byte[] fileData = (byte[])param.Value;

                    // Add just the first part of this param, since we will write the file data directly to the Stream
                    string header = string.Format("--{0}\r\nContent-Disposition: form-data; name=\"{1}\";filename=\"Model.zip\"\r\nContent-Type: {2}\r\n\r\n", 
                        boundary, 
                        param.Key,
                        "application/zip");
                    formDataStream.Write(encoding.GetBytes(header), 0, encoding.GetByteCount(header));

                    formDataStream.Write(fileData, 0, fileData.Length);
                }
                else
                {
                    // string.Format uses ToString for non-string values, and a null value becomes
                    // an empty field.
                    string postData = string.Format("--{0}\r\nContent-Disposition: form-data;name=\"{1}\"\r\n\r\n{2}",
                        boundary,
                        param.Key,
                        param.Value);
                    formDataStream.Write(encoding.GetBytes(postData), 0, encoding.GetByteCount(postData));
                }
            }

            // Add the end of the request.  Start with a newline
            string footer = "\r\n--" + boundary + "--\r\n";
            formDataStream.Write(encoding.GetBytes(footer), 0, encoding.GetByteCount(footer));

            // Dump the Stream into a byte[]
            formDataStream.Position = 0;
            byte[] formData = new byte[formDataStream.Length];
            formDataStream.Read(formData, 0, formData.Length);

            return formData;
        }

        /// <summary>
        /// Only FAILED and SUCCEEDED end the loop. Every other value, including the empty string
        /// CheckModelStatusAsync returns on errors, waits 5 seconds and polls again, with no limit
        /// on attempts.
        /// </summary>
        private async Task<bool> WaitWhenModelIsProcessed(string uidModel, string token) 
        {
            while (true)
            {
                var status = await CheckModelStatusAsync (uidModel, token);
                switch (status)
                {
                    case "FAILED":
                        Mvx.Error("Sketchfab - model processing failed. Model: {0}", uidModel);
                        return false;

                    case "SUCCEEDED":
                        return true;

                    case "PENDING":
                    case "STARTED":
                    case "PROCESSING":
                    case "UPLOADING":
                    default:
                        Mvx.Trace("Skecthfab - got status {0} for model {1}. Will retry.", status, uidModel);
                        await Task.Delay (5000);
                        break;
                }
            }
        }

        /// <summary>
        /// Never throws: a non-OK status, a missing "processing" key or any exception all yield an
        /// empty string, which the polling loop treats as keep waiting.
        /// </summary>
        private async Task<string> CheckModelStatusAsync(string uidModel, string token)
        {
            try
            {
                string url = String.Format("{0}/{1}/status?token={2}", SKETCHFAB_URL_V2, uidModel, token);
                // A fresh client is resolved from the network service on each poll and disposed
                // when the method exits.
                using var client = Mvx.Resolve<INetworkService>().GetNewHttpClient(false);
                using var request = new HttpRequestMessage(HttpMethod.Get, url);

                using HttpResponseMessage response = await client.SendAsync(request);

                string responseContent = await response.Content.ReadAsStringAsync();
                if(response.StatusCode == HttpStatusCode.OK)
                {
                    Mvx.Trace("Sketchfab - received model ({0}) status: {1}", uidModel, responseContent);
                    var responseJson = jsonConverter.DeserializeObject<Dictionary<string, object>>(responseContent);
                    // The value's ToString is what the caller compares against the status names.
                    if(responseJson.ContainsKey("processing"))
                        return responseJson["processing"].ToString();
                    else
                        return string.Empty;
                }
                else
                {
                    Mvx.Warning("Sketchfab - check model ({2}) status response failed. StatusCode: {0}, Content: {1}", response.StatusCode, responseContent, uidModel);
                    return string.Empty;
                }
            }
            catch(Exception ex)
            {
                Mvx.Warning("Exception during checking status of the sketchfab model {0}: {1}", uidModel, ex);
                return string.Empty;
            }
        }

        /// <summary>
        /// Targets the v1 options endpoint, where the token travels in the form body rather than
        /// the query string, and the shading option is one form field holding a JSON string.
        /// </summary>
        private async Task<bool> SendShadelessFlagRequestAsync(string uidModel, string token)
        {
            try
            {
                string url = String.Format("{0}/{1}/options/shading", SKETCHFAB_URL_V1, uidModel);
                Dictionary<string, object> parameters = new Dictionary<string, object>();
                parameters.Add("token", token);
                parameters.Add("value", "{\"type\":\"shadeless\"}");

                // Reuses the hand-built multipart post; disposing the response releases its
                // connection on each retry.
                using var response = await MultipartFormDataPostAsync(url, parameters);

                // An error status usually throws from GetResponseAsync and reaches the catch; both
                // paths return false, which makes SetShadelessFlag try again.
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    Mvx.Trace("Sketchfab - successfully set shading flag for model: {0}", uidModel);
                    return true;
                }
                else
                {
                    Mvx.Warning("Skecthfab - failed shadeless flag response for model {0}, code: {1}, description: {2}", uidModel, response.StatusCode, response.StatusDescription);
                    return false;
                }          
            }
            catch(Exception ex)
            {
                Mvx.Error("Exception during sending shadeless flag request for model {0}: {1}", uidModel, ex);
                return false;
            }
        }

        /// <summary>
        /// Sends a PATCH to the v2 model resource with the token in the query string and the
        /// category id as a multipart text field; returns false on any non-OK status or exception
        /// instead of throwing.
        /// </summary>
        public async Task<bool> SendSetCategoriesRequestAsync(string uidModel, string token)
        {
            try
            {
                string url = string.Format("{0}/{1}?token={2}", SKETCHFAB_URL_V2, uidModel, token);
                using HttpRequestMessage request = new HttpRequestMessage(new HttpMethod("PATCH"), url);

                Dictionary<string, string> parameters = new Dictionary<string, string>();
                parameters.Add("categories", "b908aaeed5f2490682c5d5136ea85921");

                // Unlike the upload path, HttpClient's MultipartFormDataContent generates its own
                // boundary and part headers.
                MultipartFormDataContent requestContent = new MultipartFormDataContent();
                foreach (var param in parameters)
                {
                    requestContent.Add(new StringContent(param.Value), param.Key);
                }
                request.Content = requestContent;

                // A new HttpClient is created and disposed here, not taken from the network
                // service used for status polling.
                using var client = new HttpClient();

                using HttpResponseMessage response = await client.SendAsync(request);

                if (response.StatusCode == HttpStatusCode.OK)
                {
                    Mvx.Trace("Sketchfab - successfully set category for model: {0}", uidModel);
                    return true;
                }
                else
                {
                    Mvx.Warning("Skecthfab - failed set category response for model {0}, code: {1}", uidModel, response.StatusCode);
                    return false;
                }
            }
            catch(Exception ex)
            {
                Mvx.Error("Exception during sending set categories request for the model {0}: {1}", uidModel, ex);
                return false;
            }
        }
    }
}
