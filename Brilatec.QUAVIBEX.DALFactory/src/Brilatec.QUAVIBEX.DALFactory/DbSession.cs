/*
 * Gives callers one object from which to reach the data-access interfaces declared in the IDAL
 * namespace. Each property forwards to the matching StaticDALFactory method, which constructs a
 * new concrete object of the class with the same name without the leading I. The session holds no
 * fields of its own, so reading the same property twice yields two separate instances.
 */
using Brilatec.QUAVIBEX.IDAL;

namespace Brilatec.QUAVIBEX.DALFactory
{
	/// <summary>
	/// 数据会话层
	/// </summary>
	public class DbSession : IDbSession
	{
		/// <summary>
		/// The getter calls the factory on every access and caches nothing. Code that needs one
		/// object across several calls should read the property once and keep the reference rather
		/// than reading it again.
		/// </summary>
		public IBookDAL BookDAL { get { return StaticDALFactory.GetBookDAL(); } }
		public IBookmarkDAL BookmarkDAL { get { return StaticDALFactory.GetBookmarkDAL(); } }
		public IVocabularyDAL VocabularyDAL { get { return StaticDALFactory.GetVocabularyDAL(); } }
		public IHighlightDAL HighlightDAL { get { return StaticDALFactory.GetHighlightDAL(); } }
		public IBookSourceDAL BookSourceDAL { get { return StaticDALFactory.GetBookSourceDAL(); } }
		public IRulebookinfoDAL RulebookinfoDAL { get { return StaticDALFactory.GetRulebookinfoDAL(); } }
		public IRulecontentDAL RulecontentDAL { get { return StaticDALFactory.GetRulecontentDAL(); } }
		public IRuleexploreDAL RuleexploreDAL { get { return StaticDALFactory.GetRuleexploreDAL(); } }
		public IRulesearchDAL RulesearchDAL { get { return StaticDALFactory.GetRulesearchDAL(); } }
		public IRuletocDAL RuletocDAL { get { return StaticDALFactory.GetRuletocDAL(); } }
		public IBookTypeDAL BookTypeDAL { get { return StaticDALFactory.GetBookTypeDAL(); } }
		public IChapterDAL ChapterDAL { get { return StaticDALFactory.GetChapterDAL(); } }
		public IDigestDAL DigestDAL { get { return StaticDALFactory.GetDigestDAL(); } }
		public IMusicDAL MusicDAL { get { return StaticDALFactory.GetMusicDAL(); } }
		public IMusic_SongSheetDAL Music_SongSheetDAL { get { return StaticDALFactory.GetMusic_SongSheetDAL(); } }
		public ISongSheetDAL SongSheetDAL { get { return StaticDALFactory.GetSongSheetDAL(); } }
		public INewsItemDAL NewsItemDAL { get { return StaticDALFactory.GetNewsItemDAL(); } }
		public IProxyDAL ProxyDAL { get { return StaticDALFactory.GetProxyDAL(); } }
		public ISaveAllChaptersDAL SaveAllChaptersDAL { get { return StaticDALFactory.GetSaveAllChaptersDAL(); } }
		public ISettingsDAL SettingsDAL { get { return StaticDALFactory.GetSettingsDAL(); } }
		public ISpecialDAL SpecialDAL { get { return StaticDALFactory.GetSpecialDAL(); } }
		public ISpecialTypeDAL SpecialTypeDAL { get { return StaticDALFactory.GetSpecialTypeDAL(); } }
		public ISpecial_SpecialTypeDAL Special_SpecialTypeDAL { get { return StaticDALFactory.GetSpecial_SpecialTypeDAL(); } }
		public IVoiceItemDAL VoiceItemDAL { get { return StaticDALFactory.GetVoiceItemDAL(); } }
		public IWebPageParseDataDAL WebPageParseDataDAL { get { return StaticDALFactory.GetWebPageParseDataDAL(); } }
		public IWordFilterDAL WordFilterDAL { get { return StaticDALFactory.GetWordFilterDAL(); } }
		/// <summary>
		/// DbSession implements IDbSession, so a property added to that interface must also appear
		/// here. It should be paired with a StaticDALFactory method that returns the new
		/// implementation.
		/// </summary>
		public IQUAVIBEXTypeDAL QUAVIBEXTypeDAL { get { return StaticDALFactory.GetQUAVIBEXTypeDAL(); } }
	}
}
