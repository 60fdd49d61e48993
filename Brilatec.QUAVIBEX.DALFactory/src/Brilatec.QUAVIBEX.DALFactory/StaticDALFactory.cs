using Brilatec.QUAVIBEX.IDAL;
using Brilatec.QUAVIBEX.PetaPocoDAL;

namespace Brilatec.QUAVIBEX.DALFactory
{
	/// <summary>
	/// 静态数据访问抽象工厂
	/// </summary>
	public static class StaticDALFactory
	{
		/// <summary>
		/// 获取Book数据访问对象IBookDAL
		/// </summary>
		/// <returns></returns>
		public static IBookDAL GetBookDAL()
		{
			// Every method returns a new instance from the PetaPocoDAL namespace, with no caching,
			// so callers never share a DAL object through this factory. The return types are the
			// IDAL interfaces, so changing the data provider only means changing these constructor
			// calls.
			return new BookDAL();
		}
		/// <summary>
		/// 获取Bookmark数据访问对象IBookmarkDAL
		/// </summary>
		/// <returns></returns>
		public static IBookmarkDAL GetBookmarkDAL()
		{
			return new BookmarkDAL();
		}
		/// <summary>
		/// 获取Vocabulary数据访问对象IVocabularyDAL
		/// </summary>
		/// <returns></returns>
		public static IVocabularyDAL GetVocabularyDAL()
		{
			return new VocabularyDAL();
		}
		/// <summary>
		/// 获取Highlight数据访问对象IHighlightDAL
		/// </summary>
		/// <returns></returns>
		public static IHighlightDAL GetHighlightDAL()
		{
			return new HighlightDAL();
		}
		/// <summary>
		/// 获取BookSource数据访问对象IBookSourceDAL
		/// </summary>
		/// <returns></returns>
		public static IBookSourceDAL GetBookSourceDAL()
		{
			return new BookSourceDAL();
		}
		/// <summary>
		/// 获取Rulebookinfo数据访问对象IRulebookinfoDAL
		/// </summary>
		/// <returns></returns>
		public static IRulebookinfoDAL GetRulebookinfoDAL()
		{
			return new RulebookinfoDAL();
		}
		/// <summary>
		/// 获取Rulecontent数据访问对象IRulecontentDAL
		/// </summary>
		/// <returns></returns>
		public static IRulecontentDAL GetRulecontentDAL()
		{
			return new RulecontentDAL();
		}
		/// <summary>
		/// 获取Ruleexplore数据访问对象IRuleexploreDAL
		/// </summary>
		/// <returns></returns>
		public static IRuleexploreDAL GetRuleexploreDAL()
		{
			return new RuleexploreDAL();
		}
		/// <summary>
		/// 获取Rulesearch数据访问对象IRulesearchDAL
		/// </summary>
		/// <returns></returns>
		public static IRulesearchDAL GetRulesearchDAL()
		{
			return new RulesearchDAL();
		}
		/// <summary>
		/// 获取Ruletoc数据访问对象IRuletocDAL
		/// </summary>
		/// <returns></returns>
		public static IRuletocDAL GetRuletocDAL()
		{
			return new RuletocDAL();
		}
		/// <summary>
		/// 获取BookType数据访问对象IBookTypeDAL
		/// </summary>
		/// <returns></returns>
		public static IBookTypeDAL GetBookTypeDAL()
		{
			return new BookTypeDAL();
		}
		/// <summary>
		/// 获取Chapter数据访问对象IChapterDAL
		/// </summary>
		/// <returns></returns>
		public static IChapterDAL GetChapterDAL()
		{
			return new ChapterDAL();
		}
		/// <summary>
		/// 获取Digest数据访问对象IDigestDAL
		/// </summary>
		/// <returns></returns>
		public static IDigestDAL GetDigestDAL()
		{
			return new DigestDAL();
		}
		/// <summary>
		/// 获取Music数据访问对象IMusicDAL
		/// </summary>
		/// <returns></returns>
		public static IMusicDAL GetMusicDAL()
		{
			return new MusicDAL();
		}
		/// <summary>
		/// 获取Music_SongSheet数据访问对象IMusic_SongSheetDAL
		/// </summary>
		/// <returns></returns>
		public static IMusic_SongSheetDAL GetMusic_SongSheetDAL()
		{
			// Link tables are built like any other entity here and get no special handling.
			return new Music_SongSheetDAL();
		}
		/// <summary>
		/// 获取SongSheet数据访问对象ISongSheetDAL
		/// </summary>
		/// <returns></returns>
		public static ISongSheetDAL GetSongSheetDAL()
		{
			return new SongSheetDAL();
		}
		/// <summary>
		/// 获取NewsItem数据访问对象INewsItemDAL
		/// </summary>
		/// <returns></returns>
		public static INewsItemDAL GetNewsItemDAL()
		{
			return new NewsItemDAL();
		}
		/// <summary>
		/// 获取Proxy数据访问对象IProxyDAL
		/// </summary>
		/// <returns></returns>
		public static IProxyDAL GetProxyDAL()
		{
			return new ProxyDAL();
		}
		/// <summary>
		/// 获取SaveAllChapters数据访问对象ISaveAllChaptersDAL
		/// </summary>
		/// <returns></returns>
		public static ISaveAllChaptersDAL GetSaveAllChaptersDAL()
		{
			return new SaveAllChaptersDAL();
		}
		/// <summary>
		/// 获取Settings数据访问对象ISettingsDAL
		/// </summary>
		/// <returns></returns>
		public static ISettingsDAL GetSettingsDAL()
		{
			return new SettingsDAL();
		}
		/// <summary>
		/// 获取Special数据访问对象ISpecialDAL
		/// </summary>
		/// <returns></returns>
		public static ISpecialDAL GetSpecialDAL()
		{
			return new SpecialDAL();
		}
		/// <summary>
		/// 获取SpecialType数据访问对象ISpecialTypeDAL
		/// </summary>
		/// <returns></returns>
		public static ISpecialTypeDAL GetSpecialTypeDAL()
		{
			return new SpecialTypeDAL();
		}
		/// <summary>
		/// 获取Special_SpecialType数据访问对象ISpecial_SpecialTypeDAL
		/// </summary>
		/// <returns></returns>
		public static ISpecial_SpecialTypeDAL GetSpecial_SpecialTypeDAL()
		{
			return new Special_SpecialTypeDAL();
		}
		/// <summary>
		/// 获取VoiceItem数据访问对象IVoiceItemDAL
		/// </summary>
		/// <returns></returns>
		public static IVoiceItemDAL GetVoiceItemDAL()
		{
			return new VoiceItemDAL();
		}
		/// <summary>
		/// 获取WebPageParseData数据访问对象IWebPageParseDataDAL
		/// </summary>
		/// <returns></returns>
		public static IWebPageParseDataDAL GetWebPageParseDataDAL()
		{
			return new WebPageParseDataDAL();
		}
		/// <summary>
		/// 获取WordFilter数据访问对象IWordFilterDAL
		/// </summary>
		/// <returns></returns>
		public static IWordFilterDAL GetWordFilterDAL()
		{
			return new WordFilterDAL();
		}
		/// <summary>
		/// 获取QUAVIBEXType数据访问对象IQUAVIBEXTypeDAL
		/// </summary>
		/// <returns></returns>
		public static IQUAVIBEXTypeDAL GetQUAVIBEXTypeDAL()
		{
			// This list and the getters on DbSession are kept in step by hand. An entity added to
			// one and not the other is reachable through one path only.
			return new QUAVIBEXTypeDAL();
		}
	}
}
