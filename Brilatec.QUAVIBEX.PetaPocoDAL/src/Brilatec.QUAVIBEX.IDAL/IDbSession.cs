/*
 * Session contract with one read-only property per data-access interface, so callers reach every
 * entity's DAL through a single object. Only getters are declared. Which instance a property
 * returns, and whether repeated reads give the same one, is left to the implementation.
 */
namespace Brilatec.QUAVIBEX.IDAL
{
    /// <summary>
    /// 数据会话层接口
    /// </summary>
    public interface IDbSession
    {
        IBookDAL BookDAL { get; }
        IBookmarkDAL BookmarkDAL { get; }
        IVocabularyDAL VocabularyDAL { get; }
        IHighlightDAL HighlightDAL { get; }
        IBookSourceDAL BookSourceDAL { get; }
        IRulebookinfoDAL RulebookinfoDAL { get; }
        IRulecontentDAL RulecontentDAL { get; }
        IRuleexploreDAL RuleexploreDAL { get; }
        IRulesearchDAL RulesearchDAL { get; }
        IRuletocDAL RuletocDAL { get; }
        IBookTypeDAL BookTypeDAL { get; }
        IChapterDAL ChapterDAL { get; }
        IDigestDAL DigestDAL { get; }
        IMusicDAL MusicDAL { get; }
        IMusic_SongSheetDAL Music_SongSheetDAL { get; }
        ISongSheetDAL SongSheetDAL { get; }
        INewsItemDAL NewsItemDAL { get; }
        IProxyDAL ProxyDAL { get; }
        ISaveAllChaptersDAL SaveAllChaptersDAL { get; }
        /// <summary>
        /// SettingsDAL is the only property whose interface goes beyond IBaseDAL, adding the
        /// UpdateDataBaseN steps and Vacuum.
        /// </summary>
        ISettingsDAL SettingsDAL { get; }
        ISpecialDAL SpecialDAL { get; }
        ISpecialTypeDAL SpecialTypeDAL { get; }
        ISpecial_SpecialTypeDAL Special_SpecialTypeDAL { get; }
        IVoiceItemDAL VoiceItemDAL { get; }
        IWebPageParseDataDAL WebPageParseDataDAL { get; }
        IWordFilterDAL WordFilterDAL { get; }
        IQUAVIBEXTypeDAL QUAVIBEXTypeDAL { get; }
    }
}
