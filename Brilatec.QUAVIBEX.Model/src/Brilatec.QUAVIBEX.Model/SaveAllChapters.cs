/*
 * Records a job that saves a book's chapters to SavePath. Only Id, SaveIndex, SavePath and Book_Id
 * are stored. The book object, running flag, cancellation source and reset event are in-memory
 * only and are null or false after a reload.
 */
using PetaPoco;
using System.Threading;

namespace Brilatec.QUAVIBEX.Model
{
    [TableName("SaveAllChapters")]
    [PrimaryKey("Id")]
    public class SaveAllChapters : IEntity
    {
        public long Id { get; set; }

        public short SaveIndex { get; set; }

        public string SavePath { get; set; }

        public long Book_Id { get; set; }

        [Ignore]
        public Book Book { get; set; }

        [Ignore]
        public bool IsRun { get; set; }

        [Ignore]
        public CancellationTokenSource CancellationTokenSource { get; set; }

        [Ignore]
        public ManualResetEvent ManualResetEvent { get; set; }
    }
}
