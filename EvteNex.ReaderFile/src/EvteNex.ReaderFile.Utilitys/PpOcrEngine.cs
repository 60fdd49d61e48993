/*
 * Runs OCR on a page bitmap in two ONNX passes: a detection model turns the scaled page into a
 * probability map, connected regions of that map become padded text boxes in page coordinates, and
 * each box is cropped, run through the recognition model and CTC-decoded against a dictionary
 * file. The recognised lines are grouped into rows and joined in reading order. Native sessions,
 * tensor names and the dictionary are loaded lazily by EnsureLoaded from the first complete model
 * folder FindModelDir finds. Reset releases them, guarded by the sync lock, which Recognize holds
 * for a whole page. Download fetches the profile's files from mirrors into the cache folder and
 * then resets, so the next page reloads from disk.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Net;
using System.Runtime.InteropServices;
using System.Text;
using EvteNex.Common;
using EvteNex.ReaderFile.Utilitys.Ort;

namespace EvteNex.ReaderFile.Utilitys
{
    /// <summary>扫描页 OCR 的唯一入口：按 <see cref="PpOcrProfile"/> 参数化的 PP-OCR 引擎。
    /// 一个类同时服务 PP-OCRv5（V5，默认）、PP-OCRv6·full（V6）、PP-OCRv6·tiny（V6Tiny）三档 —— 差别完全由 <see cref="PpOcrProfile"/> 的数据表达，引擎代码不写死任何“版本 if”。
    /// 模型缺失时所有方法返回空串 / 是否可用=false，由上层回退到“无文字层”而不是报错。</summary>
    public sealed class PpOcrEngine
    {
        /// <summary>det 概率图二值化阈值（PP-OCR det 采用 0.3）。</summary>
        private const float DetThresh = 0.3f;
        /// <summary>det 文本框外扩比例（PaddleOCR unclip_ratio）；rec 模型对轮廓边缘很敏感，外扩能避免裁掉首尾字符。</summary>
        private const float UnclipRatio = 1.6f;
        /// <summary>rec 识别高度（模型固定输入）；两代 rec 都是 3×48×W。</summary>
        private const int RecHeight = 48;
        /// <summary>rec 识别最大宽度（超宽文本框按原比例缩小以防爆显存；宽度本身可变）。</summary>
        private const int RecMaxWidth = 2000;

        /// <summary>全套（det/rec/dict）的读取手柄与模型构成参数。</summary>
        private readonly PpOcrProfile profile;

        /// <summary>
        /// Folder set through Configure; FindModelDir tries it first but uses it only if it holds
        /// every model file.
        /// </summary>
        private string modelDir;
        /// <summary>
        /// Tensor names read from the loaded sessions; only the first input and first output name
        /// of each are passed to Run.
        /// </summary>
        private string[] detInputs;
        private string[] detOutputs;
        private string[] recInputs;
        private string[] recOutputs;
        /// <summary>
        /// One entry per line of the dictionary file, where line i is recognition class i+1; null
        /// means not loaded, and EnsureLoaded treats that as a reason to reload.
        /// </summary>
        private string[] dict;
        /// <summary>
        /// Cleared at the start of each Recognize and by Reset; set by load failures, page failures
        /// and single-box failures.
        /// </summary>
        private string lastError;
        /// <summary>
        /// Guards the sessions and dictionary; Recognize holds it for the whole page, so Unload,
        /// Configure and the reset after Download wait until the page is finished.
        /// </summary>
        private readonly object sync = new object();
        /// <summary>
        /// Native session handles; IntPtr.Zero means not loaded, and Reset releases them and sets
        /// them back to zero.
        /// </summary>
        private IntPtr detSession = IntPtr.Zero;
        private IntPtr recSession = IntPtr.Zero;

        /// <summary>
        /// The constructor is private, so callers reach engines only through these three shared
        /// instances or For, and each profile's sessions are loaded at most once at a time.
        /// </summary>
        public static readonly PpOcrEngine V5 = new PpOcrEngine(PpOcrProfiles.V5);
        public static readonly PpOcrEngine V6 = new PpOcrEngine(PpOcrProfiles.V6);
        public static readonly PpOcrEngine V6Tiny = new PpOcrEngine(PpOcrProfiles.V6Tiny);

        /// <summary>OCR 页面下拉的枚举 → 运行时引擎实例。</summary>
        public static PpOcrEngine For(PdfOcrEngineKind kind)
        {
            // Any kind other than the two v6 values, including unknown ones, maps to V5.
            if (kind == PdfOcrEngineKind.PpOcr6) return V6;
            if (kind == PdfOcrEngineKind.PpOcr6Tiny) return V6Tiny;
            return V5;
        }

        private PpOcrEngine(PpOcrProfile profile)
        {
            this.profile = profile;
        }

        public PpOcrProfile Profile { get { return profile; } }

        /// <summary>同 <see cref="PpOcrProfile.Id"/>。</summary>
        public string Id { get { return profile.Id; } }

        /// <summary>显示名称（菜单/提示文案）。</summary>
        public string EngineName { get { return profile.DisplayName; } }

        /// <summary>最近一次加载/识别报错（诊断用；不抛出异常，只记一行原因）。</summary>
        public string LastError { get { return lastError; } }

        /// <summary>模型文件名（查找模型目录时三档各自检查各自的集合）。</summary>
        public string[] ModelFiles { get { return profile.ModelFiles; } }

        /// <summary>备用镜像根（含仓库层级）。</summary>
        public string[] Mirrors { get { return profile.Mirrors; } }

        /// <summary>备用镜像根（扁平：文件名直接挂在根后面）。</summary>
        public string[] FlatMirrors { get { return profile.FlatMirrors; } }

        /// <summary>缓存后缀（取自本档参数）。</summary>
        public string CacheSuffix { get { return profile.CacheSuffix; } }

        /// <summary>模型缓存目录。</summary>
        public string ModelRoot
        {
            // Each profile gets its own folder under Models\ocr in the configuration directory, so
            // the three engines never share or overwrite each other's cached files.
            get { return Path.Combine(FilePath.EvteNexConfig, "Models", "ocr", profile.FolderName); }
        }

        public void Configure(string dir)
        {
            lock (sync)
            {
                // An empty dir is ignored and the old folder is kept; the same folder given in
                // different letter case keeps the loaded sessions; any other folder resets them so
                // the next load starts from the new location.
                if (string.IsNullOrEmpty(dir)) return;
                if (string.Equals(dir, modelDir, StringComparison.OrdinalIgnoreCase)) return;
                modelDir = dir;
                Reset();
            }
        }

        /// <summary>释放已加载的模型。</summary>
        public void Unload()
        {
            lock (sync) { Reset(); }
        }

        //==== 模型下载 ====//

        /// <summary>磁盘缓存里已落盘的识别模型字节数（这一档自己的模型文件）。</summary>
        public long GetDownloadedBytes()
        {
            // Adds up the sizes of this profile's model files that exist in the cache folder; a
            // missing file adds nothing, and an error on one file only leaves that file out.
            long bytes = 0L;
            try
            {
                string dir = ModelRoot;
                if (!Directory.Exists(dir)) return 0L;
                foreach (string name in ModelFiles)
                {
                    string file = Path.Combine(dir, name);
                    try { if (File.Exists(file)) bytes += new FileInfo(file).Length; } catch { }
                }
            }
            catch { }
            return bytes;
        }

        /// <summary>从镜像下载本档模型到磁盘缓存。
        /// 主地址 404/不通时依次尝试各备用镜像（仓库 / 扁平），别把功能整个判成不可用。
        /// 某个地址下载失败时，正在下的临时文件会被删掉，绝不留下半截文件被当成完好模型用。</summary>
        public void Download(Action<int, int, string> progress)
        {
            string dir = ModelRoot;
            Directory.CreateDirectory(dir);
            int idx = 0;
            int total = profile.RemoteFiles.Length;
            // Each RemoteFiles entry is a pair: [0] is the path under a repository-style mirror
            // and [1] is the local file name, which is also the name used on flat mirrors.
            foreach (string[] f in profile.RemoteFiles)
            {
                idx++;
                string remote = f[0];
                string local = Path.Combine(dir, f[1]);
                try
                {
                    // A non-empty file already on disk is kept as is; a zero-length file is
                    // downloaded again, and an error during the check also falls through to a
                    // download.
                    if (File.Exists(local) && new FileInfo(local).Length > 0L)
                    {
                        if (progress != null) progress(idx, total, f[1] + "：已存在，跳过");
                        continue;
                    }
                }
                catch { }

                Exception last = null;
                bool got = false;
                // Repository mirrors are tried first with the remote path, then flat mirrors with
                // the bare file name; a '/' is inserted only when the root does not already end
                // with one.
                var urls = new List<string>();
                foreach (string m in profile.Mirrors)
                    urls.Add(m.EndsWith("/", StringComparison.Ordinal) ? m + remote : m + "/" + remote);
                foreach (string m in profile.FlatMirrors)
                    urls.Add(m.EndsWith("/", StringComparison.Ordinal) ? m + f[1] : m + "/" + f[1]);
                foreach (string url in urls)
                {
                    try
                    {
                        // An unparsable mirror root throws here, before any download, and is
                        // handled like a failed download, so the loop moves on to the next
                        // address.
                        if (progress != null) progress(idx, total, f[1] + "：从 " + new Uri(url).Host + " 下载…");
                        DownloadTo(url, local);
                        got = true;
                        break;
                    }
                    catch (Exception ex)
                    {
                        last = ex;
                        try { if (File.Exists(local + ".part")) File.Delete(local + ".part"); } catch { }
                    }
                }
                // The first file that no address can supply stops the loop with an exception;
                // files finished earlier stay in the cache, and later files are not attempted.
                if (!got)
                {
                    throw new InvalidOperationException("下载 " + f[1] + " 失败：" + (last == null ? "未知原因" : last.Message));
                }
                if (progress != null) progress(idx, total, f[1] + "：完成");
            }
            lock (sync) { Reset(); }    // 重下后强制下一轮识别重载新模型（否则会一直用旧缓存）
            lastError = null;
        }

        /// <summary>下载到 .part 再改名替换目标文件。</summary>
        private static void DownloadTo(string url, string localPath)
        {
            // The download goes to a .part file first, so the target name is only replaced after
            // DownloadFile has returned without an exception.
            string part = localPath + ".part";
            using (var client = new WebClient())
            {
                client.Headers[HttpRequestHeader.UserAgent] = "Mozilla/5.0 (Windows NT 10.0; Win64; x64) EvteNexReader";
                client.DownloadFile(url, part);
            }
            if (File.Exists(localPath)) File.Delete(localPath);
            File.Move(part, localPath);
        }

        /// <summary>依次在配置目录、程序目录下的 Lib\ocr、ocr 与模型缓存目录中查找齐全的本档模型。</summary>
        public string FindModelDir()
        {
            // Candidates in order: the configured folder, Lib\ocr and ocr under the program
            // folder, then the cache. The first one that contains every name in ModelFiles wins.
            // Any exception makes the result null.
            try
            {
                var candidates = new List<string>();
                if (!string.IsNullOrEmpty(modelDir)) candidates.Add(modelDir);
                string exe = AppDomain.CurrentDomain.BaseDirectory;
                candidates.Add(Path.Combine(exe, "Lib", "ocr", profile.FolderName));
                candidates.Add(Path.Combine(exe, "ocr", profile.FolderName));
                try { candidates.Add(ModelRoot); } catch { }
                foreach (string d in candidates)
                {
                    if (string.IsNullOrEmpty(d) || !Directory.Exists(d)) continue;
                    bool ok = true;
                    foreach (var f in ModelFiles)
                    {
                        if (!File.Exists(Path.Combine(d, f))) { ok = false; break; }
                    }
                    if (ok) return d;
                }
            }
            catch { }
            return null;
        }

        /// <summary>
        /// Only checks that the files are present and does not open them, so a damaged file passes
        /// here and fails later in EnsureLoaded.
        /// </summary>
        public bool IsAvailable(out string why)
        {
            why = null;
            string dir = FindModelDir();
            if (dir == null)
            {
                why = "没有找到 " + profile.DisplayName + " 模型（" + string.Join(" / ", ModelFiles) + "）；可到【工具 → 模型管理 → PDF OCR 模型】下载（约 " + profile.DownloadMb + "MB）";
                return false;
            }
            return true;
        }

        /// <summary>诊断用：模型是不是找到了、在哪儿。</summary>
        public string Describe()
        {
            string dir = FindModelDir();
            return dir == null ? "模型未就绪" : ("模型目录：" + dir);
        }

        //==== 引擎加载/卸载 ====//

        private void Reset()
        {
            // All shown callers hold sync. Clearing dict is enough to make EnsureLoaded load
            // again; the name arrays are left as they are and overwritten by the next load.
            try { if (detSession != IntPtr.Zero) { OrtApi.ReleaseSession(detSession); detSession = IntPtr.Zero; } } catch { }
            try { if (recSession != IntPtr.Zero) { OrtApi.ReleaseSession(recSession); recSession = IntPtr.Zero; } } catch { }
            dict = null;
            lastError = null;
        }

        private bool EnsureLoaded(out string why)
        {
            why = null;
            lock (sync)
            {
                // Already loaded: both sessions and the dictionary are present, so the files are
                // neither looked up nor read again.
                if (detSession != IntPtr.Zero && recSession != IntPtr.Zero && dict != null) return true;
                string dir = FindModelDir();
                if (dir == null)
                {
                    why = "没有找到 " + profile.DisplayName + " 模型";
                    lastError = why;
                    return false;
                }
                try
                {
                    // Uses one core fewer than the machine has, kept between 1 and 4: 8 cores give
                    // 4, 3 give 2, and 1 gives 0, which becomes 1.
                    int threads = Math.Max(1, Math.Min(4, Environment.ProcessorCount - 1));
                    detSession = OrtApi.LoadModel(Path.Combine(dir, profile.DetFile), threads);
                    detInputs = OrtApi.GetNames(detSession, true);
                    detOutputs = OrtApi.GetNames(detSession, false);
                    recSession = OrtApi.LoadModel(Path.Combine(dir, profile.RecFile), threads);
                    recInputs = OrtApi.GetNames(recSession, true);
                    recOutputs = OrtApi.GetNames(recSession, false);
                    dict = File.ReadAllLines(Path.Combine(dir, profile.DictFile), System.Text.Encoding.UTF8);
                    return true;
                }
                catch (Exception ex)
                {
                    why = "加载 " + profile.DisplayName + " 模型失败：" + ex.Message;
                    // Releases whichever session was already created, so a failed load never
                    // leaves one model half loaded; lastError is set after Reset because Reset
                    // clears it.
                    Reset();
                    lastError = why;
                    return false;
                }
            }
        }

        /// <summary>对一整页做 OCR。返回识别出的文本（多行、阅读顺序）；失败返回空串（不抛异常）。</summary>
        public string Recognize(Bitmap page)
        {
            lastError = null;
            if (page == null) return string.Empty;
            string why;
            // 识别全程持有 sync：Unload / Configure / Download 要等这一页识别完才能释放会话
            System.Threading.Monitor.Enter(sync);
            if (!EnsureLoaded(out why)) { System.Threading.Monitor.Exit(sync); return string.Empty; }
            try
            {
                float[] prob;
                int w, h;
                float scale;
                // Pipeline: detect on the scaled page, turn the map into page-space boxes, then
                // recognise each box and drop boxes that decode to nothing.
                if (!RunDetect(page, out prob, out w, out h, out scale)) return string.Empty;
                var boxes = FindBoxes(prob, w, h, scale, page.Width, page.Height);
                if (boxes.Count == 0) return string.Empty;

                var lines = new List<TextLine>();
                foreach (var b in boxes)
                {
                    string t = RecognizeBox(page, b);
                    if (string.IsNullOrEmpty(t)) continue;
                    lines.Add(new TextLine { Text = t, Box = b });
                }
                if (lines.Count == 0) return string.Empty;

                // 阅读顺序：先从上到下，再每行从左到右。
                lines.Sort((a, b) => a.Box.Top.CompareTo(b.Box.Top));
                var rows = new List<List<TextLine>>();
                foreach (var l in lines)
                {
                    bool placed = false;
                    foreach (var r in rows)
                    {
                        var head = r[0];
                        int overlap = Math.Min(head.Box.Bottom, l.Box.Bottom) - Math.Max(head.Box.Top, l.Box.Top);
                        int minH = Math.Min(head.Box.Height, l.Box.Height);
                        if (minH > 0 && overlap > minH * 0.5)
                        {
                            r.Add(l);
                            placed = true;
                            break;
                        }
                    }
                    if (!placed) rows.Add(new List<TextLine> { l });
                }
                rows.Sort((a, b) => a[0].Box.Top.CompareTo(b[0].Box.Top));

                var sb = new StringBuilder();
                foreach (var r in rows)
                {
                    // Within a row, pieces are ordered left to right and joined with no separator
                    // between them.
                    r.Sort((a, b) => a.Box.Left.CompareTo(b.Box.Left));
                    var line = new StringBuilder();
                    foreach (var l in r) line.Append(l.Text);
                    string joined = line.ToString();
                    if (IsPageNumber(joined)) continue;
                    sb.AppendLine(joined);
                }
                return sb.ToString();
            }
            catch (Exception ex)
            {
                lastError = profile.DisplayName + " 识别失败：" + ex.Message;
                return string.Empty;
            }
            finally { System.Threading.Monitor.Exit(sync); }
        }

        /// <summary>整行只有页码（纯数字 / "- 12 -" 之类）时跳过——它会被混进阅读顺序里当正文。</summary>
        private static bool IsPageNumber(string text)
        {
            // Blank text counts as a page number. Otherwise, after trimming, up to 6 characters
            // made only of digits, '-', '—', '·', '.' and spaces qualify: "- 12 -" is dropped,
            // while "12a" or any longer line is kept.
            if (string.IsNullOrWhiteSpace(text)) return true;
            string t = text.Trim();
            if (t.Length > 6) return false;
            foreach (char c in t)
            {
                if (!char.IsDigit(c) && c != '-' && c != '—' && c != '·' && c != '.' && c != ' ') return false;
            }
            return true;
        }

        //==== 检测 ====//

        /// <summary>跑一次 det 模型；prob 为 det 输出的概率图（row-major，长 detW*detH）。</summary>
        private bool RunDetect(Bitmap page, out float[] prob, out int detW, out int detH, out float scale)
        {
            prob = null; detW = 0; detH = 0; scale = 1f;
            int maxSide = Math.Max(page.Width, page.Height);
            // 长边超过 DetLimitSide 时按比例缩小。
            scale = maxSide > profile.DetLimitSide ? (float)profile.DetLimitSide / maxSide : 1f;
            detW = Math.Max(32, (int)(page.Width * scale));
            detH = Math.Max(32, (int)(page.Height * scale));
            // 向下取整到 32 的倍数（det 网络要求）
            detW = (detW / 32) * 32; if (detW < 32) detW = 32;
            detH = (detH / 32) * 32; if (detH < 32) detH = 32;
            float[] input = BuildDetInput(page, detW, detH);
            long[] shape = new long[] { 1, 3, detH, detW };
            IntPtr input1 = OrtApi.CreateFloatTensor(input, shape);
            IntPtr[] outputs = new IntPtr[1];
            try
            {
                OrtApi.Run(detSession, new[] { detInputs[0] }, new[] { input1 }, new[] { detOutputs[0] }, outputs);
                if (outputs[0] == IntPtr.Zero) return false;
                long[] os = OrtApi.GetShape(outputs[0]);
                long n = 1; foreach (long d in os) n *= d;
                if (n <= 0 || n > int.MaxValue) return false;
                prob = OrtApi.ReadFloats(outputs[0], 0, (int)n);
                // 按输出形状回填宽高
                if (os.Length == 4) { detH = (int)os[2]; detW = (int)os[3]; }
                return prob != null && prob.Length > 0;
            }
            finally
            {
                // Both native tensors are released even when Run throws, and the output only if
                // Run filled it in.
                OrtApi.ReleaseValue(input1);
                if (outputs[0] != IntPtr.Zero) OrtApi.ReleaseValue(outputs[0]);
            }
        }

        /// <summary>把整页缩放到 detW×detH 并按 PaddleOCR det 预处理（RGB + 均值/方差）打包成 NCHW float。</summary>
        private float[] BuildDetInput(Bitmap page, int detW, int detH)
        {
            // Planar layout: the whole R plane, then G, then B, each detW*detH long. Mean and std
            // come from the profile in that R, G, B order.
            var data = new float[3 * detW * detH];
            var mean = profile.DetMean;
            var std = profile.DetStd;
            using (var scaled = new Bitmap(detW, detH, PixelFormat.Format24bppRgb))
            {
                using (var g = Graphics.FromImage(scaled))
                {
                    g.InterpolationMode = InterpolationMode.HighQualityBilinear;
                    g.PixelOffsetMode = PixelOffsetMode.HighQuality;
                    g.DrawImage(page, new Rectangle(0, 0, detW, detH));
                }
                var bd = scaled.LockBits(new Rectangle(0, 0, detW, detH), ImageLockMode.ReadOnly, PixelFormat.Format24bppRgb);
                try
                {
                    int stride = bd.Stride;
                    var rowBuf = new byte[stride];
                    for (int y = 0; y < detH; y++)
                    {
                        // Rows are copied one at a time because the bitmap stride can include
                        // padding bytes; a 24bpp row stores each pixel as B, G, R, which is why
                        // the bytes are read in reverse.
                        Marshal.Copy(IntPtr.Add(bd.Scan0, y * stride), rowBuf, 0, stride);
                        for (int x = 0; x < detW; x++)
                        {
                            float b = rowBuf[x * 3] / 255f;
                            float gr = rowBuf[x * 3 + 1] / 255f;
                            float r = rowBuf[x * 3 + 2] / 255f;
                            int idx = y * detW + x;
                            // 第 0 通道 = R
                            data[idx] = (r - mean[0]) / std[0];
                            data[detW * detH + idx] = (gr - mean[1]) / std[1];
                            data[2 * detW * detH + idx] = (b - mean[2]) / std[2];
                        }
                    }
                }
                finally { scaled.UnlockBits(bd); }
            }
            return data;
        }

        /// <summary>从概率图找文本框（阈值二化 → 4 邻域连通域 → 最小包围框；轴向框）。返回整页原图坐标。</summary>
        private List<Rectangle> FindBoxes(float[] prob, int w, int h, float scale, int pageW, int pageH)
        {
            var boxes = new List<Rectangle>();
            var mask = new bool[prob.Length];
            // Pixels with a probability of at least 0.3 are foreground. Each unvisited foreground
            // pixel, scanned in row-major order, starts a depth-first fill that grows a bounding
            // box.
            for (int i = 0; i < prob.Length; i++) mask[i] = prob[i] >= DetThresh;
            var seen = new bool[prob.Length];
            // The explicit stack holds at most 1,048,576 entries. When it is full, a neighbour is
            // still marked seen but is not pushed, so it adds nothing to the box and its own
            // neighbours are not explored from it.
            var stack = new int[Math.Min(prob.Length, 1 << 20)];

            for (int start = 0; start < mask.Length; start++)
            {
                if (!mask[start] || seen[start]) continue;
                int top = 0;
                stack[top++] = start;
                seen[start] = true;
                int minX = int.MaxValue, maxX = -1, minY = int.MaxValue, maxY = -1;
                while (top > 0)
                {
                    int cur = stack[--top];
                    int cy = cur / w;
                    int cx = cur % w;
                    if (cx < minX) minX = cx;
                    if (cx > maxX) maxX = cx;
                    if (cy < minY) minY = cy;
                    if (cy > maxY) maxY = cy;
                    // 4 邻域：左、右、上、下。
                    if (cx > 0) { int n = cur - 1; if (mask[n] && !seen[n]) { seen[n] = true; if (top < stack.Length) stack[top++] = n; } }
                    if (cx + 1 < w) { int n = cur + 1; if (mask[n] && !seen[n]) { seen[n] = true; if (top < stack.Length) stack[top++] = n; } }
                    if (cy > 0) { int n = cur - w; if (mask[n] && !seen[n]) { seen[n] = true; if (top < stack.Length) stack[top++] = n; } }
                    if (cy + 1 < h) { int n = cur + w; if (mask[n] && !seen[n]) { seen[n] = true; if (top < stack.Length) stack[top++] = n; } }
                }
                int bw = maxX - minX + 1, bh = maxY - minY + 1;
                // Components under 3 map pixels in width or height are treated as noise.
                if (bw < 3 || bh < 3) continue;
                // PaddleOCR DB 的 unclip 简化版：按面积/周长外扩，rec 对轮廓边缘很敏感。
                float area = bw * bh;
                float perimeter = 2f * (bw + bh);
                // The margin is area×1.6/perimeter: a 100×10 component gives round(1600/220) = 7,
                // so it grows to 114×24 before clamping to the map.
                int pad = (int)Math.Round(area * UnclipRatio / Math.Max(1f, perimeter));
                int x0 = Math.Max(0, minX - pad);
                int y0 = Math.Max(0, minY - pad);
                int x1 = Math.Min(w - 1, maxX + pad);
                int y1 = Math.Min(h - 1, maxY + pad);
                // X and Y are scaled separately because rounding to multiples of 32 changes the
                // aspect ratio; a 1920-wide page with a 960-wide map gives sx = 2.
                float sx = (float)pageW / w, sy = (float)pageH / h;
                int rx = (int)(x0 * sx), ry = (int)(y0 * sy);
                int rw = (int)((x1 - x0 + 1) * sx), rh = (int)((y1 - y0 + 1) * sy);
                // Boxes under 8 page pixels on either side are dropped; the rest are clipped to
                // the page edge.
                if (rw < 8 || rh < 8) continue;
                if (rx + rw > pageW) rw = pageW - rx;
                if (ry + rh > pageH) rh = pageH - ry;
                if (rw <= 0 || rh <= 0) continue;
                boxes.Add(new Rectangle(rx, ry, rw, rh));
            }
            return boxes;
        }

        //==== 识别 ====//

        /// <summary>把整页里“方框”这一块裁出来归一化成 rec 输入，跑 rec 模型 + CTC 解码得到文字。</summary>
        private string RecognizeBox(Bitmap page, Rectangle box)
        {
            try
            {
                // 等比：定高 48；超宽按比例缩小（模型可动宽）。
                float ratio = (float)RecHeight / Math.Max(1, box.Height);
                int recW = (int)Math.Round(box.Width * ratio);
                if (recW < 8) recW = 8;
                if (recW > RecMaxWidth)
                {
                    ratio = (float)RecMaxWidth / box.Width;
                    recW = RecMaxWidth;
                }
                int recH = RecHeight;
                // 裁剪 + 归一化：(x / 255 - 0.5) / 0.5，NCHW。
                var data = new float[3 * recW * recH];
                using (var crop = new Bitmap(recW, recH, PixelFormat.Format24bppRgb))
                {
                    using (var g = Graphics.FromImage(crop))
                    {
                        g.InterpolationMode = InterpolationMode.HighQualityBilinear;
                        g.PixelOffsetMode = PixelOffsetMode.HighQuality;
                        // Only the box region of the page is drawn, stretched to recW×recH.
                        g.DrawImage(page, new Rectangle(0, 0, recW, recH), box, GraphicsUnit.Pixel);
                    }
                    var bd = crop.LockBits(new Rectangle(0, 0, recW, recH), ImageLockMode.ReadOnly, PixelFormat.Format24bppRgb);
                    try
                    {
                        int stride = bd.Stride;
                        var rowBuf = new byte[stride];
                        for (int y = 0; y < recH; y++)
                        {
                            Marshal.Copy(IntPtr.Add(bd.Scan0, y * stride), rowBuf, 0, stride);
                            for (int x = 0; x < recW; x++)
                            {
                                float b = rowBuf[x * 3] / 255f;
                                float gr = rowBuf[x * 3 + 1] / 255f;
                                float r = rowBuf[x * 3 + 2] / 255f;
                                int idx = y * recW + x;
                                // Maps each channel from 0..255 to -1..1, using a fixed mean and
                                // scale of 0.5 instead of the profile's detection values.
                                data[idx] = ((r - 0.5f) / 0.5f);                   // R → 第 0 通道
                                data[recW * recH + idx] = ((gr - 0.5f) / 0.5f);     // G → 第 1 通道
                                data[2 * recW * recH + idx] = ((b - 0.5f) / 0.5f);  // B → 第 2 通道
                            }
                        }
                    }
                    finally { crop.UnlockBits(bd); }
                }
                IntPtr input1 = OrtApi.CreateFloatTensor(data, new long[] { 1, 3, recH, recW });
                IntPtr[] outputs = new IntPtr[1];
                try
                {
                    OrtApi.Run(recSession, new[] { recInputs[0] }, new[] { input1 }, new[] { recOutputs[0] }, outputs);
                    if (outputs[0] == IntPtr.Zero) return string.Empty;
                    long[] os = OrtApi.GetShape(outputs[0]);
                    // rec 输出形状 [1,T,classNum]
                    if (os.Length != 3) return string.Empty;
                    int steps = (int)os[1], recCls = (int)os[2];
                    var logits = OrtApi.ReadFloats(outputs[0], 0, steps * recCls);
                    return CtcDecode(logits, steps, recCls);
                }
                finally
                {
                    OrtApi.ReleaseValue(input1);
                    if (outputs[0] != IntPtr.Zero) OrtApi.ReleaseValue(outputs[0]);
                }
            }
            catch (Exception ex)
            {
                lastError = profile.DisplayName + " 单行识别失败：" + ex.Message;
                return string.Empty;
            }
        }

        /// <summary>CTC 贪心解码：每步 argmax，跳过 blank（下标 0），相邻重复只算一次。标准 PP-OCR 字典下标 i 的符号对应 classIdx=i+1；类别数可能比字典多一(末尾 ' ')。</summary>
        private string CtcDecode(float[] logits, int steps, int classes)
        {
            // Reads steps×classes scores row by row. Example: argmaxes 0,5,5,0,5,7 produce
            // dict[4], dict[4], dict[6], because the blank between the two runs of 5 resets prev.
            if (logits == null || dict == null || steps <= 0 || classes <= 0) return string.Empty;
            var sb = new StringBuilder();
            int prev = -1;
            for (int t = 0; t < steps; t++)
            {
                int best = 0;
                float bestV = logits[t * classes];
                for (int c = 1; c < classes; c++)
                {
                    float v = logits[t * classes + c];
                    if (v > bestV) { bestV = v; best = c; }
                }
                if (best == 0 || best == prev) { prev = best; continue; }
                prev = best;
                int di = best - 1;
                if (di >= 0 && di < dict.Length) sb.Append(dict[di]);
                else if (di == dict.Length) sb.Append(' ');
            }
            return sb.ToString();
        }

        /// <summary>一条识别文本框（在阅读顺序整理前的原始坐标）。</summary>
        private sealed class TextLine
        {
            /// <summary>
            /// Text is the decoded string and Box is its padded rectangle in page pixels, which the
            /// row grouping and left-to-right ordering both use.
            /// </summary>
            public string Text;
            public Rectangle Box;
        }
    }
}
