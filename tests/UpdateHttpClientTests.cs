/*
 * Tests UpdateHttpClient against Samples.Server. request posts its parameter string as the body.
 * It returns the text after the three header bytes only when the header is "SN\0", otherwise null.
 * requestZip extracts the zip into the client's folder and reports progress through the worker it
 * is given. It returns 0 on success and a distinct negative code for each failure.
 */
using System.ComponentModel;
using System.IO;
using System.Text;
using Xunit;

namespace obberio.Tests
{
    public class UpdateHttpClientTests
    {
        /// <summary>
        /// 256 characters whose last one differs, so a reply cut short or read one byte off would
        /// not match.
        /// </summary>
        private static readonly string Key = new string('k', 255) + "!";

        [Fact]
        public void RequestReturnsKeyOrNull()
        {
            UpdateHttpClient client = new UpdateHttpClient(Samples.NewFolder());
            string posted = null;
            using (new Samples.Server(body =>
            {
                posted = body;
                return Samples.Reply(body == "area=3&cmd=key" ? "SN\0" : "NG\0", Encoding.ASCII.GetBytes(Key));
            }))
            {
                Assert.Equal(Key, client.request("area=3&cmd=key"));
                Assert.Equal("area=3&cmd=key", posted);
                // Any header other than "SN\0" makes request return null.
                Assert.Null(client.request("area=3&cmd=other"));
            }
            Samples.NoServer();
            // With no listener, request returns null rather than throwing.
            Assert.Null(client.request("area=3&cmd=key"));
        }

        [Fact]
        public void RequestZipExtractsPackageAndReportsProgress()
        {
            string dir = Samples.NewFolder();
            UpdateHttpClient client = new UpdateHttpClient(dir);
            BackgroundWorker worker = new BackgroundWorker { WorkerReportsProgress = true };
            int progress = 0;
            worker.ProgressChanged += (s, e) => progress = e.ProgressPercentage;
            byte[] hex = Encoding.ASCII.GetBytes(Samples.Hex);
            using (new Samples.Server(body => Samples.Reply("SN\0", Samples.Zip("Green_10.hex", hex))))
            {
                // Success returns 0, and the extracted file matches the zipped bytes exactly.
                Assert.Equal(0, client.requestZip("area=0&cmd=zip", worker));
            }
            Assert.Equal(hex, File.ReadAllBytes(Path.Combine(dir, "Green_10.hex")));
            Assert.Equal(100, progress);
        }

        [Fact]
        public void RequestZipReportsEachFailure()
        {
            UpdateHttpClient client = new UpdateHttpClient(Samples.NewFolder());
            BackgroundWorker worker = new BackgroundWorker { WorkerReportsProgress = true };
            // An entry whose path climbs out of the target folder.
            byte[] escaping = Samples.Zip("../x", new byte[] { 1 });
            // The reply depends on the body's ending. "auth" gets header "SN\x02" with no body,
            // "ng" gets "NG\0", and anything else gets "SN\0" with the escaping zip.
            using (new Samples.Server(body => body.EndsWith("auth") ? Samples.Reply("SN\x02", new byte[0])
                : body.EndsWith("ng") ? Samples.Reply("NG\0", escaping) : Samples.Reply("SN\0", escaping)))
            {
                // Those three replies give -4, -2 and -3 in turn.
                Assert.Equal(-4, client.requestZip("area=0&cmd=auth", worker));
                Assert.Equal(-2, client.requestZip("area=0&cmd=ng", worker));
                Assert.Equal(-3, client.requestZip("area=0&cmd=zip", worker));
            }
            Samples.NoServer();
            // With no listener, requestZip returns -1.
            Assert.Equal(-1, client.requestZip("area=0&cmd=zip", worker));
        }
    }
}
