/*
 * Binds each model entity type to a business-layer service interface derived from IBaseService<T>.
 * None of them adds members, so callers can only call DeleteListByIds on any of these services.
 * Every entity type named here must be a class with a public parameterless constructor, as the
 * base constraint requires. Each service sits beside a data-access interface of the same entity in
 * IDALs.
 */
using Brilatec.QUAVIBEX.Model;

namespace Brilatec.QUAVIBEX.IBLL
{
    /// <summary>
    /// A service for Book offers only the DeleteListByIds it inherits from
    /// IBaseService&lt;Book&gt;, taking a list of Book ids. Any further operation needs a new
    /// member here or in the base interface.
    /// </summary>
    public interface IBookService : IBaseService<Book> { }
    public interface IBookSourceService : IBaseService<BookSource> { }
    public interface IBookTypeService : IBaseService<BookType> { }
    public interface IBookmarkService : IBaseService<Bookmark> { }
    public interface IChapterService : IBaseService<Chapter> { }
    public interface IDigestService : IBaseService<Digest> { }
    public interface IHighlightService : IBaseService<Highlight> { }
    public interface IMusicService : IBaseService<Music> { }
    public interface IMusic_SongSheetService : IBaseService<Music_SongSheet> { }
    public interface INewsItemService : IBaseService<NewsItem> { }
    public interface IProxyService : IBaseService<Proxy> { }
    public interface IRulebookinfoService : IBaseService<Rulebookinfo> { }
    public interface IRulecontentService : IBaseService<Rulecontent> { }
    public interface IRuleexploreService : IBaseService<Ruleexplore> { }
    public interface IRulesearchService : IBaseService<Rulesearch> { }
    public interface IRuletocService : IBaseService<Ruletoc> { }
    public interface ISaveAllChaptersService : IBaseService<SaveAllChapters> { }
    public interface ISettingsService : IBaseService<Settings> { }
    public interface ISongSheetService : IBaseService<SongSheet> { }
    public interface ISpecialService : IBaseService<Special> { }
    public interface ISpecialTypeService : IBaseService<SpecialType> { }
    public interface ISpecial_SpecialTypeService : IBaseService<Special_SpecialType> { }
    public interface IVocabularyService : IBaseService<Vocabulary> { }
    public interface IVoiceItemService : IBaseService<VoiceItem> { }
    public interface IWebPageParseDataService : IBaseService<WebPageParseData> { }
    public interface IWordFilterService : IBaseService<WordFilter> { }
    public interface IQUAVIBEXTypeService : IBaseService<QUAVIBEXType> { }
}
