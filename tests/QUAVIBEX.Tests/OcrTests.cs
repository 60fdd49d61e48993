/*
 * Checks OCR of image-only pages with the PP-OCRv5 models and the model-handling code around it.
 * The static constructor runs once. It copies the model files shipped in the test output's
 * "models" folder into a temp folder, under the names the V5 profile expects, and it also creates
 * an empty folder. The instance constructor runs before every test and points the shared static
 * PpOcrEngine.V5 back at the copied models. This matters because a test may reconfigure it. The
 * tests cover direct recognition, OCR of a scanned PDF and its cache, the fallback between
 * profiles, and model download across mirrors.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using EvteNex.Common;
using EvteNex.ReaderFile.Utilitys;
using Xunit;

namespace QUAVIBEX.Tests
{
    /// <summary>OCR of scanned pages with the PP-OCRv5 models that the RapidOcrNet package ships (copied under the V5 profile's names).</summary>
    public class OcrTests
    {
        private const string Line = "Hello OCR 2026";
        /// <summary>
        /// Both folders sit inside ReaderTests.Dir, a per-run temp folder, so runs do not share
        /// model files.
        /// </summary>
        private static readonly string Models = Path.Combine(ReaderTests.Dir, "ppocrv5");
        private static readonly string Empty = Path.Combine(ReaderTests.Dir, "no-models");

        static OcrTests()
        {
            string shipped = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "models");
            Directory.CreateDirectory(Models);
            Directory.CreateDirectory(Empty);
            // The third argument is true, so files left from an earlier copy are overwritten
            // rather than raising an error.
            File.Copy(Path.Combine(shipped, "ch_PP-OCRv5_mobile_det.onnx"), Path.Combine(Models, PpOcrProfiles.V5.DetFile), true);
            File.Copy(Path.Combine(shipped, "latin_PP-OCRv5_rec_mobile_infer.onnx"), Path.Combine(Models, PpOcrProfiles.V5.RecFile), true);
            File.Copy(Path.Combine(shipped, "ppocrv5_latin_dict.txt"), Path.Combine(Models, PpOcrProfiles.V5.DictFile), true);
        }

        public OcrTests()
        {
            Directory.CreateDirectory(FilePath.EvteNexConfig);
            // xUnit makes a new instance for each test, so this call undoes the Configure(Empty)
            // left by the fallback test.
            PpOcrEngine.V5.Configure(Models);
        }

        [Fact]
        public void RecognizesADrawnLine()
        {
            Assert.True(PpOcrEngine.V5.IsAvailable(out _));
            // Describe reports the configured model folder after a fixed prefix.
            Assert.Equal("模型目录：" + Models, PpOcrEngine.V5.Describe());
            using (var page = new Bitmap(640, 80))
            using (var g = Graphics.FromImage(page))
            using (var font = new Font(FontFamily.GenericSansSerif, 28))
            {
                g.Clear(Color.White);
                g.DrawString(Line, font, Brushes.Black, 16, 14);
                // The text is trimmed, so whitespace around the recognized line does not affect
                // the comparison.
                Assert.Equal(Line, PpOcrEngine.V5.Recognize(page).Trim());

                // Unload from another thread waits for the page in hand instead of freeing its sessions
                var stop = new CancellationTokenSource();
                // Calls Unload about every 5 ms while twenty recognitions run. All of them must
                // still return the line, which shows that sessions in use are not torn down under
                // a running Recognize.
                var unloader = Task.Run(() => { while (!stop.IsCancellationRequested) { PpOcrEngine.V5.Unload(); Thread.Sleep(5); } });
                var texts = Enumerable.Range(0, 20).Select(i => PpOcrEngine.V5.Recognize(page).Trim()).ToList();
                stop.Cancel();
                unloader.Wait();
                Assert.All(texts, t => Assert.Equal(Line, t));
            }
            // Releases the loaded models once the test is done with them.
            PpOcrEngine.V5.Unload();
        }

        [Fact]
        public void ScannedPdfRecognizedThenContinuedFromCache()
        {
            // The page holds only a PNG and has no text layer, so reading it has to go through
            // OCR.
            string path = ReaderTests.ScannedPdf("scanned.pdf", Line);
            Assert.Equal(Line, ReaderTests.Read(path).Single().Text.Trim());
            Assert.Contains("OCR 进度 1/1", File.ReadAllText(Path.Combine(FilePath.EvteNexConfig, "log.txt")));

            // Deletes the cache written by the read above, so ReadAllPages must recognize the page
            // again and report progress.
            File.Delete(path + PpOcrProfiles.V5.CacheSuffix);
            var progress = new List<string>();
            int needOcr;
            bool available;
            // The callback receives (current, total), and needOcr returns how many pages had to be
            // recognized; here that is one page, reported once as "1/1".
            var pages = PdfBookText.ReadAllPages(path, (cur, total) => progress.Add(cur + "/" + total), CancellationToken.None, out needOcr, out available);
            Assert.Equal(Line, pages.Single().Trim());
            Assert.Equal(new[] { "1/1" }, progress);
            Assert.Equal(1, needOcr);

            // a later call takes the recognized pages from the cache beside the PDF
            File.WriteAllText(path + PpOcrProfiles.V5.CacheSuffix, "\f0\nfrom the cache", Encoding.UTF8);
            Assert.Equal("from the cache", ReaderTests.Read(path).Single().Text.Trim());
        }

        [Fact]
        public void FallsBackToAnotherProfileAndSaysWhyNoneIsThere()
        {
            // With V5 pointed at a folder that has no models, the resolver must look for another
            // profile.
            PpOcrEngine.V5.Configure(Empty);
            string tiny = Path.Combine(ReaderTests.Dir, "tiny");
            Directory.CreateDirectory(tiny);
            // Each placeholder file contains only "x". That is enough for the profile to count as
            // present, but its sessions cannot load.
            foreach (string name in PpOcrProfiles.V6Tiny.ModelFiles) File.WriteAllText(Path.Combine(tiny, name), "x");
            PpOcrEngine.V6Tiny.Configure(tiny);
            try
            {
                PdfOcrEngineKind kind;
                string error;
                // Resolution succeeds with the V6 tiny profile. The error text still explains why
                // V5 was skipped and that it switched.
                Assert.True(LocalPdfOcr.TryResolveEngine(out kind, out error));
                Assert.Equal(PdfOcrEngineKind.PpOcr6Tiny, kind);
                Assert.StartsWith("没有找到 PP-OCRv5（中文） 模型", error);
                Assert.EndsWith("改用PP-OCRv6 轻量（中文）", error);
                using (var page = new Bitmap(8, 8))
                    Assert.Equal(string.Empty, PpOcrEngine.V6Tiny.Recognize(page));
                Assert.StartsWith("加载 PP-OCRv6 轻量（中文） 模型失败：", PpOcrEngine.V6Tiny.LastError);
            }
            finally
            {
                // Points V6Tiny at the empty folder so that neither profile is available for the
                // checks that follow.
                PpOcrEngine.V6Tiny.Configure(Empty);
            }
            PdfOcrEngineKind none;
            string why;
            // With neither PP-OCR profile usable, resolution falls through to the Windows OCR
            // check and fails with its reason.
            Assert.False(LocalPdfOcr.TryResolveEngine(out none, out why));
            Assert.EndsWith("当前系统没有 Windows.Media.Ocr（需要 Windows 10/11）", why);
            // The class is looked up by name through reflection, and Describe is invoked as a
            // static method with no arguments.
            var microsoft = typeof(LocalPdfOcr).Assembly.GetType("EvteNex.ReaderFile.Utilitys.MicrosoftPdfOcr");
            Assert.Equal("微软本地 OCR：不可用（当前系统没有 Windows.Media.Ocr（需要 Windows 10/11））", microsoft.GetMethod("Describe").Invoke(null, null));
        }

        [Fact]
        public void DownloadFallsThroughToTheNextMirrorAndLeavesNoHalfFile()
        {
            // Port 0 lets the OS pick a free loopback port, and the root URL is built from that
            // port.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            string root = "http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port + "/";
            var requests = new List<string>();
            var serving = new Thread(() =>
            {
                // Serves exactly six connections, the same number of requests asserted below.
                for (int n = 0; n < 6; n++)
                {
                    TcpClient client;
                    // listener.Stop in the finally block makes Accept throw a SocketException,
                    // which ends this thread.
                    try { client = listener.AcceptTcpClient(); } catch (SocketException) { return; }
                    using (client)
                    using (var stream = client.GetStream())
                    {
                        // The second space-separated token of the request line, e.g. "GET /flat/x
                        // HTTP/1.1", is the path.
                        string url = new StreamReader(stream).ReadLine().Split(' ')[1];
                        requests.Add(url);
                        string body = "model " + Path.GetFileName(url);
                        // the first mirror sends part of the file, then a broken chunk
                        string reply = url.StartsWith("/broken/")
                            ? "HTTP/1.1 200 OK\r\nTransfer-Encoding: chunked\r\nConnection: close\r\n\r\n5\r\nmodel\r\nzz\r\n"
                            : "HTTP/1.1 200 OK\r\nContent-Length: " + body.Length + "\r\nConnection: close\r\n\r\n" + body;
                        // Content-Length is the body's character count, which equals its UTF-8
                        // byte count only while model file names are ASCII.
                        byte[] bytes = Encoding.UTF8.GetBytes(reply);
                        stream.Write(bytes, 0, bytes.Length);
                    }
                }
            });
            // A background thread cannot keep the test process alive if fewer than six requests
            // arrive.
            serving.IsBackground = true;
            serving.Start();

            var profile = PpOcrProfiles.V6Tiny;
            // The profile is shared static state, so the original mirror lists are saved here and
            // restored in finally.
            string[] mirrors = profile.Mirrors, flat = profile.FlatMirrors;
            profile.Mirrors = new[] { root + "broken/" };
            profile.FlatMirrors = new[] { root + "flat" };
            try
            {
                var steps = new List<string>();
                PpOcrEngine.V6Tiny.Download((i, total, what) => steps.Add(what));
                string dir = PpOcrEngine.V6Tiny.ModelRoot;
                foreach (string name in profile.ModelFiles)
                    Assert.Equal("model " + name, File.ReadAllText(Path.Combine(dir, name)));
                // No leftover "*.part" file means the partial data from the broken mirror was
                // discarded.
                Assert.Empty(Directory.GetFiles(dir, "*.part"));
                // Counts only the completed bodies, e.g. "model " plus each file name, so bytes
                // from the broken attempt are not included.
                Assert.Equal(profile.ModelFiles.Sum(n => ("model " + n).Length), PpOcrEngine.V6Tiny.GetDownloadedBytes());
                Assert.Equal(6, requests.Count);
                Assert.Contains(profile.ModelFiles[0] + "：完成", steps);
            }
            finally
            {
                profile.Mirrors = mirrors;
                profile.FlatMirrors = flat;
                listener.Stop();
                // Removes the downloaded model folder so later runs start without V6 tiny models.
                if (Directory.Exists(PpOcrEngine.V6Tiny.ModelRoot)) Directory.Delete(PpOcrEngine.V6Tiny.ModelRoot, true);
            }
        }
    }
}
