using Brilatec.QUAVIBEX.Model;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace EvteNex.ReaderFile.FileForms
{
    /// <summary>
    /// 极简 RTF 阅读器：把 RTF 拆成正文文本再切章。\par / \line / \tab 等转成对应空白；\'xx 十六进制字节用文档指定的代码页
    /// （\ansicpgNNN，默认 936 GBK）解码；\uN 转 Unicode 字符；{\*…} 目标组、\fonttbl/\colortbl/\stylesheet/\info/\pict
    /// 等整个跳过。文本中的 &amp; &lt; &gt; 先转义再切章。
    /// </summary>
    public class RtfFile : IFileForm
    {
        public List<Chapter> Read(string path, StringBuilder sb)
        {
            string raw = Encoding.GetEncoding(28591).GetString(File.ReadAllBytes(path));
            string text = RtfToText(raw);
            return HtmlChapterSplitter.Split(Escape(text), sb);
        }

        private static string Escape(string text)
        {
            if (string.IsNullOrEmpty(text)) return string.Empty;
            return text.Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;");
        }

        private static string RtfToText(string rtf)
        {
            StringBuilder output = new StringBuilder(rtf.Length / 2);
            // 控制码 \' 给出的字节暂存在这里，等到组结束或输出其他文字时再按当前代码页解码
            List<byte> pending = new List<byte>();
            Encoding ansi = Encoding.GetEncoding(936);
            int depth = 0;
            int skipDepth = -1;   // 正在跳过的组深度（目标组 / 字体表等）；<0 表示不跳
            int i = 0;
            while (i < rtf.Length)
            {
                char c = rtf[i];
                if (c == '{') { depth++; i++; continue; }
                if (c == '}')
                {
                    Flush(pending, output, ansi);
                    depth--;
                    if (skipDepth >= 0 && depth < skipDepth) skipDepth = -1;
                    i++;
                    continue;
                }
                if (c == '\\')
                {
                    i++;
                    if (i >= rtf.Length) break;
                    char ctrl = rtf[i];
                    if (ctrl == '\\' || ctrl == '{' || ctrl == '}')
                    {
                        Flush(pending, output, ansi);
                        output.Append(ctrl);
                        i++;
                        continue;
                    }
                    if (ctrl == '\'')
                    {
                        // \'xx：单字节十六进制字符，按当前代码页解码
                        if (i + 2 < rtf.Length)
                        {
                            int code;
                            if (skipDepth < 0 && int.TryParse(rtf.Substring(i + 1, 2), System.Globalization.NumberStyles.HexNumber, null, out code))
                                pending.Add((byte)code);
                            i += 3;
                        }
                        else
                        {
                            i++;
                        }
                        continue;
                    }
                    // 控制字：\word 或 \wordN
                    if (!char.IsLetter(ctrl))
                    {
                        // \* 目标标记：所在的组整个跳过
                        if (ctrl == '*' && skipDepth < 0) skipDepth = depth;
                        i++;
                        continue;
                    }
                    int wordStart = i;
                    while (i < rtf.Length && char.IsLetter(rtf[i])) i++;
                    string word = rtf.Substring(wordStart, i - wordStart);
                    int numEnd = i;
                    if (i < rtf.Length && (rtf[i] == '-' || char.IsDigit(rtf[i])))
                    {
                        if (rtf[i] == '-') i++;
                        while (i < rtf.Length && char.IsDigit(rtf[i])) i++;
                    }
                    int number = 0;
                    if (i > numEnd) int.TryParse(rtf.Substring(numEnd, i - numEnd), out number);
                    if (i < rtf.Length && rtf[i] == ' ') i++; // 控制字结束的那个空格是分隔符，吃掉

                    if (skipDepth >= 0) continue;
                    switch (word)
                    {
                        case "par":
                        case "line":
                        case "sect":
                        case "page":
                        case "row":
                            Flush(pending, output, ansi);
                            output.Append('\n');
                            break;
                        case "tab":
                            Flush(pending, output, ansi);
                            output.Append('\t');
                            break;
                        case "u":
                            // \u<n> 是 Unicode（带符号 16 位整数补码），紧跟一个替代字符（?）或一个 \'xx，跳过
                            Flush(pending, output, ansi);
                            output.Append((char)(short)number);
                            if (i < rtf.Length)
                            {
                                if (rtf[i] == '?') i++;
                                else if (rtf[i] == '\\' && i + 1 < rtf.Length && rtf[i + 1] == '\'') i += 4;
                            }
                            break;
                        case "ansicpg":
                            ansi = GetEncoding(number);
                            break;
                        case "fonttbl":
                        case "colortbl":
                        case "stylesheet":
                        case "info":
                        case "pict":
                        case "header":
                        case "footer":
                        case "generator":
                            skipDepth = depth;
                            break;
                        default:
                            break;
                    }
                    continue;
                }
                if (skipDepth >= 0) { i++; continue; }
                // 正文字符
                Flush(pending, output, ansi);
                if (c == '\r' || c == '\n') { i++; continue; }
                output.Append(c);
                i++;
            }
            Flush(pending, output, ansi);
            return output.ToString();
        }

        private static void Flush(List<byte> pending, StringBuilder output, Encoding ansi)
        {
            if (pending.Count == 0) return;
            output.Append(ansi.GetString(pending.ToArray()));
            pending.Clear();
        }

        private static Encoding GetEncoding(int codePage)
        {
            try { return Encoding.GetEncoding(codePage <= 0 ? 936 : codePage); }
            catch { return Encoding.GetEncoding(936); }
        }

        public void Write(Book book) { }
    }
}
