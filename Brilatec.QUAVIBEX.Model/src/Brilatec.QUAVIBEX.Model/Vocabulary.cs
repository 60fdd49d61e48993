/*
 * Stores a vocabulary word and its meaning in the VocabularyWords table, whose name differs from
 * the class name. It also keeps the book and chapter it came from and an optional creation time.
 * ToString returns the word.
 */
using System;
using PetaPoco;

namespace Brilatec.QUAVIBEX.Model
{
    /// <summary>
    /// 生辞
    /// </summary>
    [Serializable]
    [TableName("VocabularyWords")]
    [PrimaryKey("Id")]
    public class Vocabulary : IEntity
    {
        public Vocabulary()
        {
        }

        public long Id { get; set; }

        /// <summary>
        /// 生词
        /// </summary>
        public string Word { get; set; }

        /// <summary>
        /// 含义
        /// </summary>
        public string Meaning { get; set; }

        public string BookName { get; set; }
        public string ChapterName { get; set; }

        public DateTime? CreatedTime { get; set; }

        public override string ToString()
        {
            return Word;
        }
    }
}
