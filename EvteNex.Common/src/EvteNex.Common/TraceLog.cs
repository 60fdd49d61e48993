/*
 * Appends one line per message to log.txt in the config folder, using UTF-8. Each line is a local
 * timestamp, a tab, then the text. The folder is created first if needed. A lock keeps writers in
 * this process from interleaving, and any exception while writing is swallowed, so a logging
 * failure loses the line instead of reaching the caller.
 */
using System;
using System.IO;
using System.Text;

namespace EvteNex.Common
{
    /// <summary>
    /// 运行日志：追加到 EvteNexConfig/log.txt
    /// </summary>
    public static class TraceLog
    {
        private static readonly object sync = new object();

        public static void Write(string message)
        {
            try
            {
                lock (sync)
                {
                    Directory.CreateDirectory(FilePath.EvteNexConfig);
                    File.AppendAllText(Path.Combine(FilePath.EvteNexConfig, "log.txt"), DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "\t" + message + Environment.NewLine, Encoding.UTF8);
                }
            }
            catch
            {
            }
        }

        public static void WriteException(string message, Exception ex)
        {
            // A null exception leaves only the message followed by the full-width colon.
            Write(message + "：" + (ex == null ? "" : ex.ToString()));
        }
    }
}
