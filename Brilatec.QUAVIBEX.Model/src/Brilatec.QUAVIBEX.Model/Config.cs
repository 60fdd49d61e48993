/*
 * Builds the SQLite connection string for the application database under FilePath.EvteNexConfig,
 * hands out new connections, and copies the live database into a snapshot file. Each read of
 * Connection returns a new, unopened connection that the caller must open and dispose.
 */
using System.IO;
using System.Data;
using System.Data.SQLite;
using EvteNex.Common;

namespace Brilatec.QUAVIBEX.Model
{
    /// <summary>
    /// 配置文件的读写
    /// </summary>
    public class Config
    {
        /// <summary>
        /// A null or empty destination does nothing. An existing file is deleted first, so the
        /// backup writes into a new database. BackupDatabase with -1 pages copies every page of
        /// "main" into the target's "main" in one step.
        /// </summary>
        public static void SnapshotDatabase(string destinationFile) 
        {
            if (string.IsNullOrEmpty(destinationFile))
                return;

            // 检查目标文件是否已经存在，如果存在则先删除它，以确保备份操作能成功。
            if (File.Exists(destinationFile))
            {
                File.Delete(destinationFile);
            }

            //最新数据
            using (SQLiteConnection live = new SQLiteConnection(DataSource))
            using (SQLiteConnection file = new SQLiteConnection($"Data Source={destinationFile};Version=3;"))
            {
                live.Open();
                file.Open();
                live.BackupDatabase(file, "main", "main", -1, null, 0);
            }
        }

        public static string DatabaseFile = "";

        public static IDbConnection Connection
        {
            get { return new SQLiteConnection(DataSource); }
        }

        /// <summary>
        /// Reading this property creates the config directory if it is missing. FailIfMissing=false
        /// lets SQLite create QUAVIBEX.DB on the first open, and the connection uses WAL journaling
        /// with pooling.
        /// </summary>
        public static string DataSource
        {
            get
            {
                if (!Directory.Exists(FilePath.EvteNexConfig))
                    Directory.CreateDirectory(FilePath.EvteNexConfig);
                return $"data source={FilePath.EvteNexConfig + "/QUAVIBEX.DB"};Version=3;Pooling=true;FailIfMissing=false;BinaryGUID=False;Journal Mode=WAL";
            }
        }
    }
}
