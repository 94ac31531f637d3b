/*
 * Drives WebServiceConnector through every client call against the service run by
 * ServiceStubFixture, which xUnit shares across all tests of this class. Sign-in comes first in
 * most tests: a code is requested for Phone, read back from the line the fixture recorded for that
 * number, and verified with a movie id to obtain a token. That token then feeds the movie,
 * feedback, log, projector and upload-token calls. Uploads bypass the connector and post a
 * multipart form through FormUpload, using the key from the upload-token reply. Status 1 means
 * success, and each negative code checked here belongs to one refused case.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using FFME.WsObject;
using Newtonsoft.Json;
using Xunit;

namespace FFME.Tests
{
    /// <summary>
    /// Each job of the client against the service stand-in, through WebServiceConnector.
    /// </summary>
    public class WebServiceConnectorTests : IClassFixture<ServiceStubFixture>
    {
        /// <summary>
        /// Every sign-in uses this number; a different one is refused at code request.
        /// </summary>
        private const string Phone = "09120000001";
        private readonly ServiceStubFixture stub;
        private readonly WebServiceConnector ws = WebServiceConnector.getInstance();

        public WebServiceConnectorTests(ServiceStubFixture stub)
        {
            this.stub = stub;
        }

        /// <summary>
        /// Asserts the request succeeded, then returns the last space-separated word of the
        /// recorded line that starts with "SMS to " plus Phone.
        /// </summary>
        private async Task<string> GetCode()
        {
            Assert.Equal(1, (await ws.GetCodeService(new GetCodeRequest { PhoneNumber = Phone })).Code);
            return stub.TakeLine("SMS to " + Phone + ": ").Split(' ').Last();
        }

        /// <summary>
        /// Requests a fresh code on each call and verifies it against movie 4711, the movie the
        /// service knows, so later calls hold a valid token.
        /// </summary>
        private async Task<string> SignIn()
        {
            return (await ws.VerifyCodeService(new VerifyCodeRequest { PhoneNumber = Phone, Code = await GetCode(), MovieId = "4711" })).Token;
        }

        [Fact]
        public async Task SignIn_TakesThePrintedCodeOnce()
        {
            // An unregistered number gets -4 and no code is issued.
            Assert.Equal(-4, (await ws.GetCodeService(new GetCodeRequest { PhoneNumber = "09000000000" })).Code);

            string code = await GetCode();
            // A wrong code gets -2; the right code with unknown movie "0" gets -6 yet stays
            // usable, as the next request succeeds with it.
            Assert.Equal(-2, (await ws.VerifyCodeService(new VerifyCodeRequest { PhoneNumber = Phone, Code = "wrong" })).Code);
            Assert.Equal(-6, (await ws.VerifyCodeService(new VerifyCodeRequest { PhoneNumber = Phone, Code = code, MovieId = "0" })).Code);

            VerifyCodeResponse signedIn = await ws.VerifyCodeService(new VerifyCodeRequest { PhoneNumber = Phone, Code = code, MovieId = "4711" });
            Assert.Equal(1, signedIn.Code);
            Assert.NotEmpty(signedIn.Token);
            Assert.Equal("Sara Ahmadi", signedIn.Name);
            // Once a sign-in succeeds the same code gets -2, so each code signs in only once.
            Assert.Equal(-2, (await ws.VerifyCodeService(new VerifyCodeRequest { PhoneNumber = Phone, Code = code })).Code);
        }

        [Fact]
        public async Task GetMovie_GivesTheNameOfAKnownMovieOnly()
        {
            string token = await SignIn();
            Assert.Equal("The Long Road", (await ws.GetMovieService(new GetMoviesRequest { Token = token, MovieId = "4711" })).MovieName);

            // An unknown movie gets -6 and an empty name, not null.
            GetMoviesResponse unknown = await ws.GetMovieService(new GetMoviesRequest { Token = token, MovieId = "0" });
            Assert.Equal(-6, unknown.Code);
            Assert.Equal("", unknown.MovieName);
            // A token the service never issued gets -9.
            Assert.Equal(-9, (await ws.GetMovieService(new GetMoviesRequest { Token = "none", MovieId = "4711" })).Code);
        }

        [Fact]
        public async Task FeedBack_AsPollPageFillsItIsAcceptedWhenSignedIn()
        {
            var poll = new FeedBackRequest
            {
                Token = await SignIn(),
                Description = "Evening screening",
                Location = "Cinema hall",
                NumberOfContacts = "120",
                MovieId = "4711",
                country = "Iran (Islamic Republic of)",
                State = "فارس",
                City = "شیراز",
                Town = "شیراز",
                TotalTicketPricesEkhtiyari = "250",
                TotalTicketPricesEjbari = "1500",
                UnitCurrency = "﷼",
                TicketType = "Test",
                FileList = "",
                IsPreviousFeedback = true
            };
            // Only FileList and Token change below, so each failure is tied to one field.
            Assert.Equal(1, (await ws.FeedBackService(poll)).Code);

            // "999-" names no stored upload, so the request gets -2 with a valid token.
            poll.FileList = "999-";
            Assert.Equal(-2, (await ws.FeedBackService(poll)).Code);
            // With both FileList and Token bad the reply is -9, so the token check is reported
            // first.
            poll.Token = null;
            Assert.Equal(-9, (await ws.FeedBackService(poll)).Code);
        }

        [Fact]
        public async Task Logs_AreStoredAndReadBack()
        {
            string token = await SignIn();
            Assert.Equal(1, (await ws.SetLogService(new SetLogRequest { Token = token, MovieId = "4711", Event = "END", Type = "1", Description = "poll=true" })).Code);
            // Response is JSON text, so fields are checked by substring rather than parsed.
            string logs = (await ws.GetLogService(new GetLogRequest { Token = token, Type = "1", Count = 1 })).Response;
            Assert.Contains("\"Event\":\"END\"", logs);
            Assert.Contains("\"Description\":\"poll=true\"", logs);

            // The projector call reports its status as the string in Response, not in Code.
            Assert.Equal("1", (await ws.SetProjectorService(new SetProjectorRequest { Token = token, ProjectorCode = "P-1" })).Response);
            Assert.Equal("-9", (await ws.SetProjectorService(new SetProjectorRequest { Token = "none", ProjectorCode = "P-1" })).Response);
        }

        [Fact]
        public async Task Upload_StoresTheFileOnceForItsKey()
        {
            ServiceResponse tokenReply = await ws.GetUploadTokenService(new GetUploadTokenRequest { Token = await SignIn(), Title = "notes.txt", Description = "Hall photo" });
            Assert.Equal(1, tokenReply.Code);
            // Data comes back untyped, so it is turned to text and parsed as GetUploadTokenData to
            // reach the key.
            string key = JsonConvert.DeserializeObject<GetUploadTokenData>(tokenReply.Data.ToString()).UploadKey;

            var progress = new RecordingProgress();
            ServiceResponse uploaded = Upload(key, progress);
            Assert.Equal(1, uploaded.Code);
            UploadFileData record = JsonConvert.DeserializeObject<UploadFileData>(uploaded.Data.ToString());
            Assert.True(record.ID > 0);
            Assert.Equal("notes.txt", record.PicName);
            Assert.Equal("Hall photo", record.Descryption);
            // A 200000-byte file yields several progress reports, ending at 100.
            Assert.True(progress.Values.Count > 1);
            Assert.Equal(100, progress.Values.Last());

            // A used key gets -16 and an unknown key -13.
            Assert.Equal(-16, Upload(key, new RecordingProgress()).Code);
            Assert.Equal(-13, Upload("none", new RecordingProgress()).Code);
        }

        /// <summary>
        /// Posts one 200000-byte zero-filled file under the field "fileToUpload" to
        /// ServiceUploadUri plus the upload path, passing the key as "UploadKey" and feeding
        /// progress to the recorder. The response and reader are disposed after the body is read
        /// and parsed as ServiceResponse.
        /// </summary>
        private ServiceResponse Upload(string key, RecordingProgress progress)
        {
            var postParameters = new Dictionary<string, object>
            {
                { "fileToUpload", new FormUpload.FileParameter(new byte[200000], "notes.txt", "text/plain") }
            };
            using (HttpWebResponse response = FormUpload.MultipartFormPost(ws.ServiceUploadUri + WsMethod.UploadFileFeedack2, "Someone", postParameters, "UploadKey", key, progress))
            using (var reader = new StreamReader(response.GetResponseStream()))
                return JsonConvert.DeserializeObject<ServiceResponse>(reader.ReadToEnd());
        }
    }
}
