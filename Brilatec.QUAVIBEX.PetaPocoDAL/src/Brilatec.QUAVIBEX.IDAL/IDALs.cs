/*
 * Binds each model entity type to a data-access interface derived from IBaseDAL<T>, which gives it
 * the shared add, count, delete, query, paging and update members. ISettingsDAL is the only one
 * that adds members: a row of parameterless UpdateDataBaseN steps and Vacuum. IDbSession exposes
 * exactly one property for each interface declared here.
 */
using Brilatec.QUAVIBEX.Model;

namespace Brilatec.QUAVIBEX.IDAL
{
    public interface IBookDAL : IBaseDAL<Book> { }
    public interface IBookSourceDAL : IBaseDAL<BookSource> { }
    public interface IBookTypeDAL : IBaseDAL<BookType> { }
    public interface IBookmarkDAL : IBaseDAL<Bookmark> { }
    public interface IChapterDAL : IBaseDAL<Chapter> { }
    public interface IDigestDAL : IBaseDAL<Digest> { }
    public interface IHighlightDAL : IBaseDAL<Highlight> { }
    public interface IMusicDAL : IBaseDAL<Music> { }
    public interface IMusic_SongSheetDAL : IBaseDAL<Music_SongSheet> { }
    public interface INewsItemDAL : IBaseDAL<NewsItem> { }
    public interface IProxyDAL : IBaseDAL<Proxy> { }
    public interface IRulebookinfoDAL : IBaseDAL<Rulebookinfo> { }
    public interface IRulecontentDAL : IBaseDAL<Rulecontent> { }
    public interface IRuleexploreDAL : IBaseDAL<Ruleexplore> { }
    public interface IRulesearchDAL : IBaseDAL<Rulesearch> { }
    public interface IRuletocDAL : IBaseDAL<Ruletoc> { }
    public interface ISaveAllChaptersDAL : IBaseDAL<SaveAllChapters> { }
    /// <summary>
    /// Settings access also carries the database maintenance entry points, so any code that holds
    /// the settings DAL can run them.
    /// </summary>
    public interface ISettingsDAL : IBaseDAL<Settings>
    {
        /// <summary>
        /// Each UpdateDataBaseN takes no arguments and returns void. Whether a step should run, and
        /// in what order the steps run, is decided by the implementing class and its caller; this
        /// interface does not express it.
        /// </summary>
        void UpdateDataBase1();
        void UpdateDataBase2();
        void UpdateDataBase3();
        void UpdateDataBase4();
        void UpdateDataBase6();
        void UpdateDataBase7();
        void UpdateDataBase8();
        void UpdateDataBase9();
        void UpdateDataBase10();
        void UpdateDataBase11();
        void UpdateDataBase13();
        void UpdateDataBase14();
        void UpdateDataBase15();
        void UpdateDataBase16();
        void UpdateDataBase17();
        void UpdateDataBase18();
        void Vacuum();
    }
    public interface ISongSheetDAL : IBaseDAL<SongSheet> { }
    public interface ISpecialDAL : IBaseDAL<Special> { }
    public interface ISpecialTypeDAL : IBaseDAL<SpecialType> { }
    public interface ISpecial_SpecialTypeDAL : IBaseDAL<Special_SpecialType> { }
    public interface IVocabularyDAL : IBaseDAL<Vocabulary> { }
    public interface IVoiceItemDAL : IBaseDAL<VoiceItem> { }
    public interface IWebPageParseDataDAL : IBaseDAL<WebPageParseData> { }
    public interface IWordFilterDAL : IBaseDAL<WordFilter> { }
    public interface IQUAVIBEXTypeDAL : IBaseDAL<QUAVIBEXType> { }
}
