/*
 * Gives the EvteNexConfig folder under the user's personal folder, rebuilt on every read. The
 * folder is not created here; TraceLog creates it before writing.
 */
using System;
using System.IO;

namespace EvteNex.Common
{
    /// <summary>
    /// 程序用到的文件夹
    /// </summary>
    public static class FilePath
    {
        /// <summary>配置、数据库、日志与临时文件所在的文件夹（个人文件夹下的 EvteNexConfig）</summary>
        public static string EvteNexConfig
        {
            get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "EvteNexConfig"); }
        }
    }
}
