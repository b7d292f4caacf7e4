/*
 * Tests of the service API calls (export/print fetch, import upload, diagnostic upload) against a
 * loopback server standing in for the service's API host.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using Xunit;

namespace Desktop.Tests
{
    public class ApiTests
    {
        /// <summary>
        /// Host's local API address uses port 10000 when the local-server setting is on, so a
        /// listener on any other port would receive none of these calls.
        /// </summary>
        private const int ApiPort = 10000;
        /// <summary>
        /// Limit for every wait on a callback: a call that never answers fails its done.Wait
        /// assertion after 20 seconds instead of hanging the run.
        /// </summary>
        private static readonly TimeSpan Timeout = TimeSpan.FromSeconds(20);

        /// <summary>
        /// xUnit builds a new instance for each test, so this runs before every test. The setting
        /// has to be on before Host is first read. DeviceVersion has to be initialised because the
        /// header assertions compare against DeviceVersion.Instance().
        /// </summary>
        public ApiTests()
        {
            TestHost.UseLocalServer();
            DeviceVersion.Init("1.0", 1, "10.0", "Test Machine");
        }

        /// <summary>
        /// Runs ConvertToFileType for document D1 with token1 and blocks until the completed
        /// callback fires. The failure callback throws, so a call that ends there never sets done,
        /// and the wait assertion fails instead.
        /// </summary>
        private static DownloadDataCompletedEventArgs Export(string filetype, string secretPath,
            Dictionary<string, string> extraArgs)
        {
            // Written by the callback on another thread and read only after Wait returns, once
            // done is set.
            DownloadDataCompletedEventArgs result = null;
            using (var done = new ManualResetEventSlim())
            {
                // Each Export waits for its own answer, so consecutive calls reach the server in
                // call order.
                Api.ConvertToFileType("token1", filetype, "D1", secretPath, extraArgs,
                    (sender, e) => { result = e; done.Set(); },
                    (success, message) => { throw new Exception(message); });
                Assert.True(done.Wait(Timeout));
            }
            return result;
        }

        /// <summary>
        /// Returns the error message, which is null on success, and passes the response bytes out
        /// through response.
        /// </summary>
        private static string Import(string filePath, string folderId, out byte[] response)
        {
            byte[] bytes = null;
            string message = null;
            using (var done = new ManualResetEventSlim())
            {
                // One callback carries both outcomes: the bytes and the error text.
                Api.ImportFile("token1", filePath, folderId, (result, error) =>
                {
                    bytes = result;
                    message = error;
                    done.Set();
                });
                Assert.True(done.Wait(Timeout));
            }
            response = bytes;
            return message;
        }

        /// <summary>
        /// A GUID-based name keeps runs from colliding. Callers delete the file in a finally block.
        /// </summary>
        private static string TempFile(string text)
        {
            var path = Path.Combine(Path.GetTempPath(), "api-test-" + Guid.NewGuid().ToString("N") + ".txt");
            File.WriteAllText(path, text);
            return path;
        }

        // Export fetch: tex maps to latex, other types stay; s comes first, extra arguments join
        // with &; the bearer and device headers go along; the bytes reach completedCallback.
        [Fact]
        public void ExportFetchesTheConvertedFileWithSecretArgumentsAndHeaders()
        {
            using (var server = new LocalServer(ApiPort, request => Encoding.UTF8.GetBytes("converted")))
            {
                // Export waits for completion before returning, so the tex request is always
                // Requests[0] and the pdf request Requests[1].
                var tex = Export("tex", "abc", new Dictionary<string, string> { { "table_id", "T1" } });
                var pdf = Export("pdf", null, new Dictionary<string, string> { { "auto_print", "1" } });

                Assert.Null(tex.Error);
                Assert.Equal("converted", Encoding.UTF8.GetString(tex.Result));
                Assert.Equal(2, server.Requests.Count);
                // For example, filetype tex becomes latex in the path, the secret abc leads as
                // s=abc, and table_id joins after an ampersand.
                Assert.Equal("/2/latex/D1?s=abc&table_id=T1", server.Requests[0].Url.PathAndQuery);
                // With a null secretPath there is no s argument, so auto_print comes first and
                // needs no ampersand.
                Assert.Equal("/2/pdf/D1?auto_print=1", server.Requests[1].Url.PathAndQuery);
                Assert.Equal("Bearer token1", server.Requests[0].Headers["Authorization"]);
                Assert.Equal(DeviceVersion.Instance().GetDeviceVersion(),
                    server.Requests[0].Headers["X-Jaltetra-Device-Version"]);
            }
        }

        // A document export with no table id (the page leaves it out) still fetches the file, with
        // no separator after the secret argument.
        [Fact]
        public void ExportWithoutTableIdStillFetches()
        {
            using (var server = new LocalServer(ApiPort, request => Encoding.UTF8.GetBytes("converted")))
            {
                // A null table_id value stands for the page leaving the table id out.
                var e = Export("docx", "sec2", new Dictionary<string, string> { { "table_id", null } });

                Assert.Null(e.Error);
                // Checking the path and the query separately shows that nothing, not even a
                // trailing ampersand, follows s=sec2.
                Assert.Equal("/2/docx/D1", server.Requests[0].Url.AbsolutePath);
                Assert.Equal("?s=sec2", server.Requests[0].Url.Query);
            }
        }

        // Import refuses an empty, relative or non-file path before any request.
        [Fact]
        public void ImportRefusesNonLocalPathsWithoutARequest()
        {
            // The server exists only so that any request that slipped through would be recorded.
            using (var server = new LocalServer(ApiPort, request => new byte[0]))
            {
                byte[] response;
                Assert.StartsWith("Empty file path", Import("", null, out response));
                Assert.Null(response);
                Assert.StartsWith("Invalid file name", Import("report.docx", null, out response));
                Assert.Null(response);
                // A URL built on Host.WebBaseUrl is absolute but not a file path, so it hits the
                // non-local check.
                Assert.StartsWith("Cannot import non-local file",
                    Import(Host.WebBaseUrl + "/report.docx", null, out response));
                Assert.Null(response);
                // No recorded request proves that all three refusals happen before anything is
                // sent.
                Assert.Empty(server.Requests);
            }
        }

        // Import posts the local file to upload-new-document with the folder, source and api
        // arguments and hands back the response bytes.
        [Fact]
        public void ImportUploadsTheLocalFile()
        {
            var path = TempFile("file contents");
            try
            {
                using (var server = new LocalServer(ApiPort, request => Encoding.UTF8.GetBytes("{\"id\":\"D9\"}")))
                {
                    byte[] response;
                    var message = Import(path, "F1", out response);

                    Assert.Null(message);
                    Assert.Equal("{\"id\":\"D9\"}", Encoding.UTF8.GetString(response));
                    var request = Assert.Single(server.Requests);
                    Assert.Equal("POST", request.Method);
                    // The source argument is sent empty, and api=2 is appended after the folder
                    // id.
                    Assert.Equal("/2/upload-new-document?folder_id=F1&source=&api=2", request.Url.PathAndQuery);
                    Assert.StartsWith("multipart/form-data", request.Headers["Content-Type"]);
                    // The file text appears inside the multipart body, so the file itself was
                    // uploaded and not just its name.
                    Assert.Contains("file contents", Encoding.UTF8.GetString(request.Body));
                    Assert.Equal("Bearer token1", request.Headers["Authorization"]);
                }
            }
            finally
            {
                File.Delete(path);
            }
        }

        // The diagnostic upload posts the file to win-diagnostic and reports success as null.
        [Fact]
        public void DiagnosticUploadPostsTheFile()
        {
            var path = TempFile("diagnostic data");
            try
            {
                using (var server = new LocalServer(ApiPort, request => new byte[0]))
                using (var done = new ManualResetEventSlim())
                {
                    // Starts as a non-null value so that Assert.Null proves the callback ran and
                    // passed null.
                    string message = "not called";
                    Api.UploadDiagnostic("token1", path, error => { message = error; done.Set(); });

                    Assert.True(done.Wait(Timeout));
                    Assert.Null(message);
                    var request = Assert.Single(server.Requests);
                    Assert.Equal("POST", request.Method);
                    Assert.Equal("/2/win-diagnostic?api=2", request.Url.PathAndQuery);
                    Assert.Contains("diagnostic data", Encoding.UTF8.GetString(request.Body));
                }
            }
            finally
            {
                File.Delete(path);
            }
        }

        // A failing server reaches each call's callback as an error.
        [Fact]
        public void ServerFailuresReachTheCallbacks()
        {
            var path = TempFile("file contents");
            try
            {
                // Answering null makes the listener reply 404 to every request, so all three calls
                // below see a failure.
                using (new LocalServer(ApiPort, request => null))
                using (var done = new ManualResetEventSlim())
                {
                    byte[] response;
                    // An import failure gives this fixed message and no response bytes.
                    Assert.Equal("Failure uploading to Jaltetra", Import(path, null, out response));
                    Assert.Null(response);

                    // Null extra arguments are accepted here too; the error reaches the completed
                    // callback's event args.
                    Assert.NotNull(Export("pdf", null, null).Error);

                    string message = null;
                    Api.UploadDiagnostic("token1", path, error => { message = error; done.Set(); });
                    Assert.True(done.Wait(Timeout));
                    Assert.Equal("Failure uploading to Jaltetra", message);
                }
            }
            finally
            {
                File.Delete(path);
            }
        }
    }
}
