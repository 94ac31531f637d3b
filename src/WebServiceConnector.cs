/*
 * Sends requests to a web service and turns its JSON replies into typed response objects. Each
 * typed method passes its request to CallService, which serializes it to JSON. PostService then
 * flattens that JSON into form fields and posts them to ServiceUri plus the WsMethod name, and the
 * reply body is deserialized into the response type. Base addresses come from settings, with test
 * mode choosing the test endpoints. File uploads take a separate, blocking path through FormUpload
 * to ServiceUploadUri, reporting progress and showing errors in a message box.
 */
using FFME.Properties;
using FFME.WsObject;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web;
using System.Windows;
using System.Net;

namespace FFME
{
    public class WebServiceConnector
    {
        /// <summary>
        /// One HttpClient is shared by all instances and all calls for the life of the process.
        /// </summary>
        private static readonly HttpClient client = new HttpClient();

        private static WebServiceConnector WsConnector;

        public String ServiceUri { get; set; }

        public String ServiceUploadUri { get; set; }

        public HttpVerb HttpMethod { get; set; }

        /// <summary>
        /// Returns one shared connector, created on the first call; the public constructor still
        /// allows separate instances.
        /// </summary>
        public static WebServiceConnector getInstance() {
            if (WsConnector == null)
                WsConnector = new WebServiceConnector();
            return WsConnector;
        }

        public WebServiceConnector() {
            // Addresses are read once here, so changing the test-mode setting later does not
            // affect an instance already built.
            if (Settings.Default.usedTestMode)
            {
                ServiceUri = Settings.Default.apiTest;
                ServiceUploadUri = Settings.Default.apiUploadTest;
            }
            else
            {
                ServiceUri = Settings.Default.ApiURI;
                ServiceUploadUri = Settings.Default.ApiUploadURI;
            }
            HttpMethod = HttpVerb.POST;
        }

        async Task<string> PostService(string request, WsMethod wsMethod)
        {
            // The request's JSON is read back as key/value strings and null values are dropped, so
            // unset fields are not sent; e.g. {"Phone":"5","Code":null} posts only Phone=5.
            Dictionary<string, string> values = JsonConvert.DeserializeObject<Dictionary<string, string>>(request);
            values = values.Where(f => f.Value != null).ToDictionary(x => x.Key, x => x.Value);
            var content = new FormUrlEncodedContent(values);
            // The enum name is appended directly to ServiceUri, so ServiceUri must already end
            // with any separator it needs.
            var responseMessage = await client.PostAsync(ServiceUri + wsMethod.ToString(), content);
            var response = await responseMessage.Content.ReadAsStringAsync();
            return response;
        }


        /// <summary>
        /// No exception is caught here or in PostService, so network and JSON errors surface
        /// through the returned task to the caller.
        /// </summary>
        private async Task<TResponse> CallService<TRequest, TResponse>(TRequest tRequest, WsMethod wsMethod)
        {
            string request = JsonConvert.SerializeObject(tRequest);
            var response = await PostService(request, wsMethod);
            TResponse responseObj = JsonConvert.DeserializeObject<TResponse>(response);
            return responseObj;
        }

        public async Task<GetCodeResponse> GetCodeService(GetCodeRequest getCodeRequest)
        {
              return await CallService<GetCodeRequest, GetCodeResponse>(getCodeRequest, WsMethod.GetCode2);

        }

        public async Task<VerifyCodeResponse> VerifyCodeService(VerifyCodeRequest verifyCodeRequest)
        {
            return await CallService<VerifyCodeRequest, VerifyCodeResponse>(verifyCodeRequest, WsMethod.VerifyCode);

        }

        public async Task<SetProjectorResponse> SetProjectorService(SetProjectorRequest setProjectorRequest)
        {
            return await CallService<SetProjectorRequest, SetProjectorResponse>(setProjectorRequest, WsMethod.SetProjector);

        }

        public async Task<FeedBackResponse> FeedBackService(FeedBackRequest feedBackRequest)
        {
            return await CallService<FeedBackRequest, FeedBackResponse>(feedBackRequest, WsMethod.FeedBack2);
        }

        public async Task<SetLogResponse> SetLogService(SetLogRequest setLogRequest)
        {
            return await CallService<SetLogRequest, SetLogResponse>(setLogRequest, WsMethod.SetLog);
        }

        public async Task<GetLogResponse> GetLogService(GetLogRequest getLogRequest)
        {
            return await CallService<GetLogRequest, GetLogResponse>(getLogRequest, WsMethod.GetLog);
        }

        public async Task<GetMoviesResponse> GetMovieService(GetMoviesRequest getMoviesRequest)
        {
            return await CallService<GetMoviesRequest, GetMoviesResponse>(getMoviesRequest, WsMethod.GetMovies);
        }

        public async Task<ServiceResponse> GetUploadTokenService(GetUploadTokenRequest getUploadTokenRequest)
        {
            return await CallService<GetUploadTokenRequest, ServiceResponse>(getUploadTokenRequest, WsMethod.GetUploadToken);
        }

        /// <summary>
        /// Unlike the other calls this one blocks: it reads the file at FileLink into memory, posts
        /// it as a multipart form with the UploadKey field, and returns the parsed reply, or null
        /// after showing a message if any step fails.
        /// </summary>
        public ServiceResponse UploadFileService(UploadFileRequest uploadFileRequest, IProgress<int> uploadProgress, String contentType)
        {
            ServiceResponse response = null ;
            try
            {
            var url = ServiceUploadUri + WsMethod.UploadFileFeedack2.ToString();
            WebClient webClient = new WebClient();
            var fileBytes = webClient.DownloadData(uploadFileRequest.FileLink);
            webClient.Dispose();
            Dictionary<String, object> postParameters = new Dictionary<String, object>();
            // The file name sent with the part is the last segment of FileLink.
            postParameters.Add("fileToUpload", new FormUpload.FileParameter(fileBytes, Path.GetFileName(uploadFileRequest.FileLink), contentType));
            String formDataBoundary = "Someone";
            HttpWebResponse webResponse = null;
            try
            {
                // A failed post shows its message and returns null at once, before any response is
                // read.
                webResponse = FormUpload.MultipartFormPost(url, formDataBoundary, postParameters, "UploadKey", uploadFileRequest.UploadKey, uploadProgress);
            }
            catch (Exception ex)
            {
                MessageHandler.ShowMessageBox(ex.Message, "", "", MessageBoxImage.Asterisk);
                return null;
            }
            StreamReader sr = new StreamReader(webResponse.GetResponseStream());
            String result = sr.ReadToEnd();
            webResponse.Close();
            response = JsonConvert.DeserializeObject<ServiceResponse>(result);
            }
            catch (Exception ex)
            {
                MessageHandler.ShowMessageBox(ex.Message, "", "", MessageBoxImage.Asterisk);
            }
            return response;
        }

    }
}
