/*
 * Extracts a whole zip archive into a folder with SharpZipLib's FastZip, applying no file filter.
 */
using ICSharpCode.SharpZipLib.Zip;

namespace ReaderFile.Utilitys
{
    public static class ClassZip
    {
        /// <summary>把 zip 解压到文件夹（没有时创建）。</summary>
        public static void UnZip(string zipFile, string folder)
        {
            new FastZip().ExtractZip(zipFile, folder, null);
        }
    }
}
