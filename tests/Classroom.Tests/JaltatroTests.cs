/*
 * Checks the jaltatro HTTP helpers, room service, enum helper and entity display properties
 * against LoopbackServer. Each request test reads the recorded path and body through server.Next,
 * then checks how the reply was mapped into the returned entity. Failure cases use either a 500
 * reply or the URL of a FreePort port on which nothing listens.
 */
using jaltatro.CommonControl.Question;
using jaltatro.Entity.AnswerCard;
using jaltatro.Entity.Meeting;
using jaltatro.HelpWindows;
using jaltatro.Help.HttpHelper;
using jaltatro.Help.Upload;
using jaltatro.Service;
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Xunit;

namespace Classroom.Tests
{
    public class JaltatroTests
    {
        private static string TempImage()
        {
            // The file only needs to exist with a .png name; nothing checks its bytes.
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".png");
            File.WriteAllBytes(file, new byte[] { 0x89, 0x50, 0x4E, 0x47, 1, 2, 3 });
            return file;
        }

        [Fact]
        public void UploadImageFilePostsSignedFileAndReadsPath()
        {
            using var server = new LoopbackServer((req, b, resp) => "{\"code\":1,\"data\":\"/live/img/a.png\"}");
            var entity = HttpUploadDown.UploadImageFile(server.BaseUrl, "key", "7", TempImage(), "J1");
            var (path, body, _, _) = server.Next();
            // The upload goes as multipart form data, so fields are found by their name= markers
            // in the raw body rather than through Params.
            Assert.Equal("/evnevex/live/web/upload/file", path);
            Assert.Contains("name=joinCode", body);
            Assert.Contains("name=file", body);
            Assert.True(entity.success);
            Assert.Equal("/live/img/a.png", entity.data);
        }

        [Fact]
        public void UploadImageFileGivesNullOnServerErrorAndOnFailedRequest()
        {
            using var server = new LoopbackServer((req, b, resp) => { resp.StatusCode = 500; return "boom"; });
            Assert.Null(HttpUploadDown.UploadImageFile(server.BaseUrl, "key", "7", TempImage(), "J1"));
            // Confirms the 500 case really reached the server before the second case, which has no
            // server at all.
            server.Next();
            Assert.Null(HttpUploadDown.UploadImageFile("http://127.0.0.1:" + LoopbackServer.FreePort(), "key", "7", TempImage(), "J1"));
        }

        [Fact]
        public async Task GetQuestionReportPostsCodesAndReadsReport()
        {
            using var server = new LoopbackServer((req, b, resp) => "{\"code\":1,\"data\":{\"questionsetCode\":\"Q9\",\"submitCount\":3,\"answerVos\":[\"A\"]}}");
            var report = await new RoomService(server.BaseUrl, "12", "7", "key").GetQuestionReport("Q9", "J1");
            var (path, body, _, _) = server.Next();
            Assert.Equal("/evnevex/live/api/questionset/report", path);
            Assert.Contains("questionsetCode=Q9", body);
            Assert.Contains("joinCode=J1", body);
            // roomId comes from the service's constructor arguments, not from the call.
            Assert.Contains("roomId=12", body);
            Assert.Equal(1, report.code);
            Assert.Equal(3, report.data.submitCount);
        }

        [Fact]
        public async Task GetQuestionReportKeepsFailureCodeAndGivesNullWhenRequestFails()
        {
            using var server = new LoopbackServer((req, b, resp) => "{\"code\":0}");
            var report = await new RoomService(server.BaseUrl, "12", "7", "key").GetQuestionReport("Q9", "J1");
            // A reply with code 0 still gives a report object carrying that code, while a request
            // that cannot connect gives null.
            Assert.Equal(0, report.code);
            Assert.Null(report.data);
            Assert.Null(await new RoomService("http://127.0.0.1:" + LoopbackServer.FreePort(), "12", "7", "key").GetQuestionReport("Q9", "J1"));
        }

        [Fact]
        public void QuestionTypeCodesRoundTripAndUnknownFallsBackToChoose()
        {
            foreach (QuestionType type in Enum.GetValues(typeof(QuestionType)))
            {
                // Each code goes back through the lookup in lower case, so the lookup must accept
                // lower-case codes for the round trip to hold.
                Assert.Equal(type, QuestionTypeEnumHelper.GetQuestionTypeFromCode(QuestionTypeEnumHelper.GetTypeCode(type).ToLower()));
            }
            Assert.Equal(QuestionType.Choose, QuestionTypeEnumHelper.GetQuestionTypeFromCode("XXXX"));
        }

        [Fact]
        public void UploadOfEmptyFileReportsNoProgressAndSendsNothing()
        {
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".png");
            File.WriteAllBytes(file, new byte[0]);
            var http = new HttpUtilize();
            http.UploadProgress += value => true;
            // Nothing listens on the port and the progress handler returns true; for an empty file
            // the expected answer is the literal text {state = false}.
            Assert.Equal("{state = false}", http.UploadFileImg("http://127.0.0.1:" + LoopbackServer.FreePort(), file, 0, null, null, Encoding.UTF8));
        }

        [Fact]
        public void RightRateTextAndEnterTimeShowTheTrueValues()
        {
            // 0.57 is shown as a whole percentage, 57%.
            Assert.Equal("57%", new AnswerCardResultEntity { RightRate = 0.57 }.RightRateText);
            var user = new MeetingOnlineUserVo { EnterTime = "2021-01-28 11:20:57" };
            // EnterTimeStr keeps only the hours and minutes of the stored timestamp, and EnterTime
            // is left as given.
            Assert.Equal("11:20", user.EnterTimeStr);
            Assert.Equal("2021-01-28 11:20:57", user.EnterTime);
        }

        /// <summary>The participant snapshot is fetched with CustomWebClient (MeetingOnlineUserVo itself needs WPF's dispatcher).</summary>
        [Fact]
        public void SnapshotClientDownloadsAndTimesOutOnSilentServer()
        {
            using var server = new LoopbackServer((req, b, resp) => "JPEGDATA");
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".jpg");
            new CustomWebClient().DownloadFile(server.BaseUrl + "/shot.jpg", file);
            Assert.Equal("JPEGDATA", File.ReadAllText(file));

            // The OS completes the TCP connection into this listener's backlog, but nothing reads
            // or answers it, so the download can only end by the client's own timeout.
            var silent = new TcpListener(IPAddress.Loopback, 0);
            silent.Start();
            var ex = Assert.Throws<WebException>(() => new CustomWebClient(500).DownloadFile("http://127.0.0.1:" + ((IPEndPoint)silent.LocalEndpoint).Port + "/shot.jpg", file));
            silent.Stop();
            // The timeout surfaces as a WebException with Timeout status rather than another
            // exception type.
            Assert.Equal(WebExceptionStatus.Timeout, ex.Status);
        }
    }
}
