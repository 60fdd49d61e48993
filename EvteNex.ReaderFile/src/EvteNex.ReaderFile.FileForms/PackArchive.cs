using System;
using System.Collections.Generic;
using System.IO;
using EvteNex.Common;
using ReaderFile.Utilitys;

namespace EvteNex.ReaderFile.FileForms
{
    /// <summary>
    /// 压缩包图书的解压与清理
    /// </summary>
    public static class PackArchive
    {
        /// <summary>解压到临时目录，返回其中有读取器的文件。</summary>
        public static List<string> ExtractToTemp(string path, out string tempDir)
        {
            // 不放在 Temp 下：EpubFile、DocxFile 打开时会清空 EvteNexConfig/Temp
            tempDir = Path.Combine(FilePath.EvteNexConfig, "PackTemp", Guid.NewGuid().ToString("N"));
            ClassZip.UnZip(path, tempDir);
            List<string> files = new List<string>();
            foreach (string file in Directory.GetFiles(tempDir, "*", SearchOption.AllDirectories))
            {
                if (IFileFormFactory.CreateIFileForm(file) != null) files.Add(file);
            }
            files.Sort(StringComparer.OrdinalIgnoreCase);
            return files;
        }

        public static void Cleanup(string tempDir)
        {
            if (string.IsNullOrEmpty(tempDir)) return;
            try { Directory.Delete(tempDir, true); } catch { }
        }
    }
}
