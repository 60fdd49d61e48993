/*
 * Stores a book source, a set of rules for one website, in the BookSources table. Its five rule
 * groups each live in their own table: Rulebookinfos, Rulecontents, Ruleexplores, Rulesearchs and
 * Ruletocs. The rule objects are [Ignore]d on BookSource, so saving a source writes only its flat
 * columns, and each rule row must be saved and loaded separately, matched by BookSourceID. Setting
 * BookSourceID pushes the same id into all five rule objects, so assigning the key after an insert
 * relinks them. No property has a [Column] attribute, so PetaPoco uses the property names,
 * lowercase ones included, as column names.
 */
using PetaPoco;

namespace Brilatec.QUAVIBEX.Model
{
        #region BookSource
        
        [TableName("BookSources")]
        [PrimaryKey("BookSourceID")]
        public class BookSource : IEntity
        {
            private long bookSourceID;
            public long BookSourceID { 
                get => bookSourceID;
                // Relies on the constructor having created all five rule objects. If any rule
                // property has been set to null, setting the id throws NullReferenceException.
                // Example: setting BookSourceID to 7 makes ruleToc.BookSourceID and the other four
                // equal 7. A rule object assigned after that keeps its own BookSourceID until the
                // id is set again.
                set 
                {
                    bookSourceID = value;
                    this.ruleBookInfo.BookSourceID = value;
                    this.ruleContent.BookSourceID = value;
                    this.ruleExplore.BookSourceID = value;
                    this.ruleToc.BookSourceID = value;
                    this.ruleSearch.BookSourceID = value;
                }
            }
            public long TypeID { get; set; }
            public string bookSourceName { get; set; }
            public string bookSourceUrl { get; set; }

            /// <summary>
            /// These XPath strings are [Ignore]d, so they exist only in memory and are empty after
            /// a load from the database.
            /// </summary>
            [Ignore] public string BookTypeUrl { get; set; }
            [Ignore] public string BookTypeXPath { get; set; }
            [Ignore] public string BookXPath { get; set; }
            [Ignore] public string AuthorXPath { get; set; }
            [Ignore] public string DescriptionXPath { get; set; }
            [Ignore] public string SearchBookXPath { get; set; }
            [Ignore] public string ChapterXPath { get; set; }
            [Ignore] public string ChapterTextXPath { get; set; }
            [Ignore] public string BookInfoXPath { get; set; }
            /// <summary>
            /// From here the rule strings without [Ignore] are stored as plain text columns on the
            /// BookSources row itself.
            /// </summary>
            public string ruleSearchUrl { get; set; }
            public string httpUserAgent { get; set; }
            public string ruleBookAuthor { get; set; }
            public string ruleBookContent { get; set; }
            public string ruleBookName { get; set; }
            public string ruleChapterList { get; set; }
            public string ruleChapterName { get; set; }
            public string ruleChapterUrl { get; set; }
            public string ruleContentUrl { get; set; }
            public string ruleCoverUrl { get; set; }
            public string ruleFindUrl { get; set; }
            public string ruleIntroduce { get; set; }
            public string ruleBookInfoInit { get; set; }
            public string ruleBookUrlPattern { get; set; }
            public string ruleChapterUrlNext { get; set; }
            public string ruleSearchAuthor { get; set; }
            public string ruleSearchCoverUrl { get; set; }
            public string ruleSearchKind { get; set; }
            public string ruleSearchLastChapter { get; set; }
            public string ruleSearchList { get; set; }
            public string ruleSearchName { get; set; }
            public string ruleSearchNoteUrl { get; set; }
            public string ruleSearchIntroduce { get; set; }
            public string ruleFindAuthor { get; set; }
            public string ruleFindCoverUrl { get; set; }
            public string ruleFindKind { get; set; }
            public string ruleFindLastChapter { get; set; }
            public string ruleFindList { get; set; }
            public string ruleFindIntroduce { get; set; }
            public string ruleFindName { get; set; }
            public string ruleFindNoteUrl { get; set; }
            public bool enable { get; set; }
            public int serialNumber { get; set; }
            public string bookSourceComment { get; set; }
            public string bookSourceGroup { get; set; }
            public int customOrder { get; set; }
            public string bookSourceType { get; set; }

            public bool enabledExplore { get; set; }
            public string exploreUrl { get; set; }
            public string lastUpdateTime { get; set; }
            /// <summary>
            /// Each rule object is [Ignore]d here and saved to its own table. It is linked back
            /// only by the BookSourceID copied in by the setter above.
            /// </summary>
            [Ignore] public Rulebookinfo ruleBookInfo { get; set; }
            [Ignore] public Rulecontent ruleContent { get; set; }
            [Ignore] public Ruleexplore ruleExplore { get; set; }
            [Ignore] public Rulesearch ruleSearch { get; set; }
            [Ignore] public Ruletoc ruleToc { get; set; }
            public string searchUrl { get; set; }
            public int weight { get; set; }
            public string variable { get; set; }
            public string header { get; set; }
            public string rawJson { get; set; }
            [Ignore] public string jsLib { get; set; }
            [Ignore] public string loginUrl { get; set; }
            [Ignore] public string loginUi { get; set; }
            [Ignore] public string bookUrlPattern { get; set; }
            /// <summary>
            /// Display label computed from enable. It is [Ignore]d because it has no setter or
            /// column.
            /// </summary>
            [Ignore]
            public string EnabledText => enable ? "已启用" : "已禁用";

            public override string ToString()
            {
                return bookSourceName;
            }

            /// <summary>
            /// The rule objects are created before any code can set BookSourceID, which the
            /// BookSourceID setter depends on.
            /// </summary>
            public BookSource()
            {
                ruleBookInfo = new Rulebookinfo();   
                ruleContent = new Rulecontent();  
                ruleSearch = new Rulesearch();  
                ruleToc = new Ruletoc();   
                ruleExplore = new Ruleexplore();
            }
        }
        #endregion
        #region Rulebookinfo

        /// <summary>
        /// Book-detail rules for one source. RulebookinfoID is this row's own key; BookSourceID
        /// points to the owning BookSources row.
        /// </summary>
        [TableName("Rulebookinfos")]
        [PrimaryKey("RulebookinfoID")]
        public class Rulebookinfo : IEntity
        {
            public long RulebookinfoID { get; set; }
            public long BookSourceID { get; set; }
            public string author { get; set; }
            public string coverUrl { get; set; }
            public string intro { get; set; }
            public string kind { get; set; }
            public string lastChapter { get; set; }
            public string name { get; set; }
            public string tocUrl { get; set; }
        }


        #endregion
        #region Rulecontent

        /// <summary>
        /// The primary key is named RulebookcontentID, not RulecontentID, and must keep matching
        /// the property below.
        /// </summary>
        [TableName("Rulecontents")]
        [PrimaryKey("RulebookcontentID")]
        public class Rulecontent : IEntity
        {
            public long RulebookcontentID { get; set; }
            public long BookSourceID { get; set; }
            public string content { get; set; }
            public string nextContentUrl { get; set; }
        }


        #endregion
        #region Ruleexplore

        /// <summary>
        /// Has the same columns as Rulesearch but is stored in a separate table, so the two are
        /// never shared.
        /// </summary>
        [TableName("Ruleexplores")]
        [PrimaryKey("RuleexploreID")]
        public class Ruleexplore : IEntity
        {
            public long RuleexploreID { get; set; }
            public long BookSourceID { get; set; }
            public string author { get; set; }
            public string bookList { get; set; }
            public string bookUrl { get; set; }
            public string coverUrl { get; set; }
            public string intro { get; set; }
            public string kind { get; set; }
            public string lastChapter { get; set; }
            public string name { get; set; }
        }


        #endregion
        #region Rulesearch

        [TableName("Rulesearchs")]
        [PrimaryKey("RulesearchID")]
        public class Rulesearch : IEntity
        {
            public long RulesearchID { get; set; }
            public long BookSourceID { get; set; }
            public string author { get; set; }
            public string bookList { get; set; }
            public string bookUrl { get; set; }
            public string coverUrl { get; set; }
            public string intro { get; set; }
            public string kind { get; set; }
            public string lastChapter { get; set; }
            public string name { get; set; }
        }


        #endregion
        #region Ruletoc

        /// <summary>
        /// Table-of-contents rules for one source. isVip is held as a string, not a bool.
        /// </summary>
        [TableName("Ruletocs")]
        [PrimaryKey("RuletocID")]
        public class Ruletoc : IEntity
        {
            public long RuletocID { get; set; }
            public long BookSourceID { get; set; }
            public string chapterList { get; set; }
            public string chapterName { get; set; }
            public string chapterUrl { get; set; }
            public string nextTocUrl { get; set; }
            public string isVip { get; set; }
        }
        #endregion
    
}
